// Stand-in for the SmartBeat crash reporter SDK (SmartBeat.SmartBeat, the class that
// src/SmartBeat/SmartBeatBehaviour.cs calls). It sends no report anywhere.
namespace SmartBeat
{
	public class SmartBeat
	{
		public static void init(string appKey, bool enabled) {}
		public static void enableScreenshot() {}
		public static void enableLog() {}
		public static void setUserId(string userId) {}
		public static void addExtraData(string key, string value) {}
		public static void onPause(bool pause) {}
	}
}
