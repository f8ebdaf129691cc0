using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A new user after the boot, as the start runs it: the server stand-in on loopback, the splash scene's
	/// objects with the game's own components, and GlobalObject's login run until it stands by.
	/// Screen tests build their screen's objects on top of it and act as the player.
	/// </summary>
	public sealed class LoggedInGame : IDisposable
	{
		public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		public LoggedInGame()
		{
			EngineHost.Reset();
			EngineHost.PlayerPrefsPath = Path.Combine(DataDir, "PlayerPrefs.json");
			EngineHost.PersistentDataPath = Path.Combine(DataDir, "persistent");
			Constants.SERVER_NAME = GameServer.Server.Start(0, Path.Combine(DataDir, "server"));
			EngineHost.RegisterScene("SplashScene", Program.BuildSplashScene);
			EngineHost.LoadFirstScene("SplashScene");
			Assert.True(EngineHost.RunUntil(() => GlobalObject.Instance.isStandby, 600), "login did not reach STANDBY");
		}

		/// <summary>Steps the frame loop until the condition holds; fails the test after maxFrames.</summary>
		public void RunUntil(Func<bool> condition, int maxFrames = 600, string what = "condition")
		{
			Assert.True(EngineHost.RunUntil(condition, maxFrames), what + " not reached in " + maxFrames + " frames");
		}

		/// <summary>Lets the requests in flight end first, so that the next test's login meets none.</summary>
		public void Dispose()
		{
			EngineHost.RunUntil(() => !CWww.IsConnecting(), 100);
			GameServer.Server.Stop();
			EngineHost.Reset();
			try { Directory.Delete(DataDir, true); } catch (IOException) { }
		}
	}
}
