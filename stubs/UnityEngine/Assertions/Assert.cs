// Stands in for the Unity engine: UnityEngine.Assertions.Assert. A failed assertion is logged as in Unity.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition) { IsTrue(condition, null); }
		public static void IsTrue(bool condition, string message)
		{
			if (!condition) Debug.LogError("Assertion failed. Value was False" + (message != null ? "\n" + message : ""));
		}
		public static void IsNotNull(object value) { IsNotNull(value, null); }
		public static void IsNotNull(object value, string message)
		{
			if (value == null || (value is Object && (Object)value == null)) Debug.LogError("Assertion failed. Value was Null" + (message != null ? "\n" + message : ""));
		}
	}
}
