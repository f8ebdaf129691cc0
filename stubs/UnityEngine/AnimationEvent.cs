// Stands in for the Unity engine: UnityEngine.AnimationEvent, what a clip passes to the method it calls.
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public string functionName = "";
	}
}
