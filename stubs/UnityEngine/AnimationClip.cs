// Stands in for the Unity engine: UnityEngine.AnimationClip, an art asset kept by name (and the events set on it); nothing is played.
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}
}
