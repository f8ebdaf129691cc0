// Stands in for the Unity engine: UnityEngine.AudioClip, an art asset kept by name only; nothing is drawn or played.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
