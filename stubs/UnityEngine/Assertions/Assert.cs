// Stands in for the Unity engine: UnityEngine.Assertions.Assert. A failed assertion is logged as in Unity.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition)
		{
			if (!condition) Debug.LogError("Assertion failed. Value was False");
		}
	}
}
