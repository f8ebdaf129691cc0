// Stands in for the Unity engine: UnityEngine.AndroidJavaObject. There is no Java VM here: calls do nothing,
// a call that answers a Java object gets a blank one and other answers are the type's default.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject() { }

		public T Call<T>(string methodName, params object[] args) { return Blank<T>(); }
		public void Call(string methodName, params object[] args) { }
		public T GetStatic<T>(string fieldName) { return Blank<T>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public void Dispose() { }

		static T Blank<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T); }
	}
}
