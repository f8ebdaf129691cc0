// Stands in for the Unity engine: the player's side of the engine, which Unity keeps out of its API.
// The start program and the tests drive the frame loop from here (see /work/coord/unity-api.md).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();

		// Game time that one frame lasts (before Time.timeScale).
		public static float FrameTime = 1f / 30f;

		// When true an exception thrown by the game's Awake/Update/coroutines/messages goes up to the caller of
		// Step; when false (as in Unity) it is logged and the frame goes on.
		public static bool ThrowExceptions;

		// The least serious log entry that is written to the console.
		public static LogType LogLevel = LogType.Log;

		// When true each frame first waits (real time, up to WWW's timeout) for the HTTP requests in flight,
		// so that game time does not run ahead of the network.
		public static bool WaitForNetwork = true;

		// Folder of the data files Resources.Load reads: $UNITY_RESOURCES_PATH, else Resources/ beside the program.
		public static string ResourcesPath = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH") ?? Path.Combine(AppContext.BaseDirectory, "Resources");

		// File PlayerPrefs are kept in: $UNITY_PLAYERPREFS_PATH, else PlayerPrefs.json beside the program.
		public static string PlayerPrefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH") ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

		// Application.persistentDataPath: $UNITY_PERSISTENT_DATA_PATH, else persistent/ beside the program.
		public static string PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");

		// Registers what a scene holds (a scene file can't be had): build() runs when SceneManager loads it,
		// and creates the scene's objects.
		public static void RegisterScene(string name, Action build)
		{
			s_SceneBuilders[name] = build;
		}

		// The name of the scene loaded last ("" before any).
		public static string ActiveScene { get { return Engine.s_ActiveSceneName; } }

		// Loads a scene at once, as the player does with the first scene.
		public static void LoadFirstScene(string name)
		{
			SceneManager.LoadScene(name);
			Engine.ProcessSceneLoad();
		}

		// Runs one frame: FixedUpdate steps, Start of new behaviours, Update, Invoke calls, coroutines,
		// the engine's animators and particles, LateUpdate, end-of-frame coroutines, delayed Destroy, scene loads.
		public static void Step()
		{
			if (WaitForNetwork) WWW.WaitForPending();
			float dt = FrameTime;
			Time.s_FrameCount++;
			Time.s_UnscaledDeltaTime = dt;
			Time.s_UnscaledTime += dt;
			Time.s_DeltaTime = dt * Time.timeScale;
			Time.s_Time += Time.s_DeltaTime;
			Input.BeginFrame();
			while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
			{
				Time.s_FixedTime += Time.fixedDeltaTime;
				Time.s_InFixedUpdate = true;
				try { Engine.RunFixedUpdate(); }
				finally { Time.s_InFixedUpdate = false; }
			}
			Engine.RunUpdate();
			Engine.RunLateUpdate();
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		// Runs frames until the given game time (unscaled) has passed.
		public static void RunFor(float seconds)
		{
			float end = Time.s_UnscaledTime + seconds;
			while (Time.s_UnscaledTime < end - 1E-05f) Step();
		}

		// Runs frames until the condition holds; false when it still doesn't after maxFrames.
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		// Presses or releases a mouse button at a screen position; GetMouseButtonDown/Up see it in the next frame.
		public static void SetMouse(Vector3 screenPosition, int button, bool down)
		{
			Input.s_MousePosition = screenPosition;
			Input.s_Buttons[button] = down;
		}

		// A click: press in one frame, release in the next.
		public static void Click(Vector3 screenPosition)
		{
			SetMouse(screenPosition, 0, true);
			Step();
			SetMouse(screenPosition, 0, false);
			Step();
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down) Input.s_Keys.Add(key);
			else Input.s_Keys.Remove(key);
		}

		// Forgets every object, coroutine, Invoke, pending load, the clock, input and cached assets, and reloads
		// PlayerPrefs from its file. Registered scenes and the settings above stay.
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			Resources.ClearCache();
			Physics2D.Reset();
			PlayerPrefs.Reload();
		}
	}
}
