// Stands in for the Unity engine: UnityEngine.ScriptableObject, a data asset. Resources.Load fills one
// from a JSON file of its fields (see Resources.cs).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.FillSerializedFields(so, 0);
			Engine.CallAwake(so);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
