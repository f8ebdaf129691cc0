// Stands in for the Unity engine: UnityEngine.AndroidJavaClass (see AndroidJavaObject: no Java VM here).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}
