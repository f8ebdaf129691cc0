// Stands in for the Unity engine: UnityEngine.Random.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static float value { get { return (float)s_Random.NextDouble(); } }

		// Between min and max, both included.
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
		// From min (included) to max (left out); min when max <= min.
		public static int Range(int min, int max) { return max > min ? s_Random.Next(min, max) : min; }
	}
}
