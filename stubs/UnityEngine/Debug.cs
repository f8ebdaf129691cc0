// Stands in for the Unity engine: UnityEngine.Debug, the log. Messages go to the console (EngineHost.LogLevel
// chooses how much).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Prints only messages at least as severe as EngineHost.LogLevel, Log to standard output and
	/// the rest to standard error with their type; context arguments are ignored.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		static int Severity(LogType type)
		{
			switch (type)
			{
				case LogType.Log: return 0;
				case LogType.Warning: return 1;
				case LogType.Assert: return 2;
				case LogType.Error: return 3;
				default: return 4;
			}
		}

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (Severity(type) >= Severity(EngineHost.LogLevel))
			{
				if (type == LogType.Log) Console.Out.WriteLine(text);
				else Console.Error.WriteLine("[" + type + "] " + text + (stackTrace != null ? "\n" + stackTrace : ""));
			}
		}
	}
}
