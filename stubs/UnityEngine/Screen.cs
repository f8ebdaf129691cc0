// Stands in for the Unity engine: UnityEngine.Screen. Nothing is drawn; the size is a setting.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
		public static int sleepTimeout { get; set; } = -2;
	}
}
