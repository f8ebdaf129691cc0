// Stands in for the Unity engine: UnityEngine.Time. The clock moves only when EngineHost steps a frame,
// by a fixed step, so runs and tests are repeatable; realtimeSinceStartup is that clock unscaled.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time;
		internal static float s_UnscaledTime;
		internal static float s_DeltaTime;
		internal static float s_UnscaledDeltaTime;
		internal static float s_FixedTime;
		internal static float s_LevelLoadTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedUpdate;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;

		public static float time { get { return s_InFixedUpdate ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixedUpdate ? s_FixedDeltaTime * s_TimeScale : s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}
		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		internal static void Reset()
		{
			s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
			s_FrameCount = 0;
			s_InFixedUpdate = false;
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
		}
	}
}
