// Stands in for the Unity engine: UnityEngine.KeyCode (the keys the game reads).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
