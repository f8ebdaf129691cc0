// Stands in for the Unity engine: UnityEngine.PlayerPrefs, kept in a JSON file (EngineHost.PlayerPrefsPath,
// from $UNITY_PLAYERPREFS_PATH or PlayerPrefs.json beside the program). Each change is written at once.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		static JObject s_Values;

		static JObject Values
		{
			get
			{
				if (s_Values == null) Reload();
				return s_Values;
			}
		}

		internal static void Reload()
		{
			s_Values = new JObject();
			string path = EngineHost.PlayerPrefsPath;
			if (!File.Exists(path)) return;
			try { s_Values = JObject.Parse(File.ReadAllText(path)); }
			catch (JsonException e) { Debug.LogWarning("PlayerPrefs file " + path + " unreadable: " + e.Message); }
		}

		public static bool HasKey(string key) { return Values[key] != null; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			JToken v = Values[key];
			return v != null && v.Type == JTokenType.Integer ? (int)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = new JValue(value);
			string path = EngineHost.PlayerPrefsPath;
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, s_Values.ToString(Formatting.Indented));
		}
	}
}
