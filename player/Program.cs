// The start: does the Unity player's part and no more. It starts the game's server stand-in on
// loopback (or takes its address from GAME_SERVER_URL), points Constants.SERVER_NAME at it, builds the
// first scene's objects with the game's own components, and runs the engine stand-in's frame loop.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		string dataDir = Path.Combine(AppContext.BaseDirectory, "player-data");
		Directory.CreateDirectory(dataDir);
		EngineHost.PlayerPrefsPath = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH") ?? Path.Combine(dataDir, "PlayerPrefs.json");
		EngineHost.PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(dataDir, "persistent");

		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(url))
		{
			url = GameServer.Server.Start(0, Path.Combine(dataDir, "server"));
		}
		Constants.SERVER_NAME = url;
		Debug.Log("server: " + url);

		// The first scene holds only DummySceneStarter, which sends the player on to SplashScene.
		EngineHost.RegisterScene("Boot", () => new GameObject("DummySceneStarter").AddComponent<DummySceneStarter>());
		EngineHost.RegisterScene("SplashScene", BuildSplashScene);
		EngineHost.LoadFirstScene("Boot");

		string scene = null;
		for (int i = 0; i < frames; i++)
		{
			EngineHost.Step();
			SceneManager sceneManager = SceneManager.Search();
			string name = sceneManager != null && sceneManager.sceneRootObject != null ? sceneManager.sceneRootObject.name : EngineHost.ActiveScene;
			if (name != scene)
			{
				scene = name;
				Debug.Log("frame " + Time.frameCount + ": screen " + scene);
			}
		}
		Debug.Log("after " + frames + " frames: screen " + scene + ", GlobalObject " + GlobalObject.Instance.State);
		GameServer.Server.Stop();
		return 0;
	}

	// SplashScene's objects: GlobalObject on "Global" (with CWww, ServerTime, ServerDataReloadManager,
	// the analytics SDK's MobileInsight and a child "User"), SoundManager on "SoundManager", the game's
	// SceneManager (tag "SceneManager", a UIRoot with the header menu below it), BlinderPanel (tag
	// "BlinderPanel", with its Animator) and SplashRootManager.
	public static void BuildSplashScene()
	{
		// The ServerCache asset the scene refers to: loading it wakes it, and it becomes the shared cache.
		ScriptableObject.CreateInstance<ServerCache>();
		GameObject global = new GameObject("Global");
		global.AddComponent<Jiggle.MobileInsight>();
		global.AddComponent<CWww>();
		global.AddComponent<ServerTime>();
		global.AddComponent<ServerDataReloadManager>();
		GameObject user = new GameObject("User");
		user.transform.parent = global.transform;
		user.AddComponent<User>();
		global.AddComponent<GlobalObject>();
		new GameObject("SoundManager").AddComponent<SoundManager>();

		GameObject sceneManager = new GameObject("SceneManager");
		sceneManager.tag = "SceneManager";
		sceneManager.AddComponent<SceneManager>();
		GameObject uiRoot = new GameObject("UI Root");
		uiRoot.transform.parent = sceneManager.transform;
		uiRoot.AddComponent<UIRoot>();
		GameObject header = new GameObject("HeaderMenu");
		header.transform.parent = uiRoot.transform;
		header.AddComponent<HeaderMenuController>();

		GameObject blinder = new GameObject("BlinderPanel");
		blinder.tag = "BlinderPanel";
		blinder.AddComponent<Animator>();
		blinder.AddComponent<BlinderPanel>();

		new GameObject("SplashRoot").AddComponent<SplashRootManager>();
	}
}
