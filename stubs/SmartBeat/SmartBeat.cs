// Stand-in for the SmartBeat crash reporter SDK (SmartBeat.SmartBeat, the class that
// src/SmartBeat/SmartBeatBehaviour.cs calls). It keeps what it is told and sends no report anywhere.
using System.Collections.Generic;

namespace SmartBeat
{
	public class SmartBeat
	{
		static string s_app_key;
		static bool s_enabled;
		static bool s_screenshot;
		static bool s_log;
		static string s_user_id;
		static Dictionary<string, string> s_extra_data = new Dictionary<string, string>();

		public static void init(string appKey, bool enabled)
		{
			s_app_key = appKey;
			s_enabled = enabled;
		}

		public static void enableScreenshot()
		{
			s_screenshot = true;
		}

		public static void enableLog()
		{
			s_log = true;
		}

		public static void setUserId(string userId)
		{
			s_user_id = userId;
		}

		public static void addExtraData(string key, string value)
		{
			s_extra_data[key] = value;
		}

		public static void onPause(bool pause)
		{
		}
	}
}
