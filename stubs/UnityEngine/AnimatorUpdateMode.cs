// Stands in for the Unity engine: UnityEngine.AnimatorUpdateMode; UnscaledTime runs an Animator by
// Time.unscaledDeltaTime.
namespace UnityEngine
{
	public enum AnimatorUpdateMode
	{
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2
	}
}
