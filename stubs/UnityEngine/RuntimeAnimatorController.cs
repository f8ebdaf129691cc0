// Stands in for the Unity engine: UnityEngine.RuntimeAnimatorController, an art asset kept by name only; nothing is drawn or played.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		// The clips live in the controller asset, which can't be had.
		public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}
}
