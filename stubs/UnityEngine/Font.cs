// Stands in for the Unity engine: UnityEngine.Font, an art asset kept by name only; nothing is drawn or played.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
