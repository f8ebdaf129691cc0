using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The boot's login as the start runs it: the splash scene's objects with the game's own components,
	/// GlobalObject's states creating the user and loading its data from the server stand-in on loopback.
	/// </summary>
	[Collection("Engine")]
	public class GameServerLoginTests : IDisposable
	{
		private readonly string m_data_dir = Path.Combine(Path.GetTempPath(), "game-server-login-tests-" + Guid.NewGuid().ToString("N"));

		public GameServerLoginTests()
		{
			EngineHost.Reset();
			EngineHost.PlayerPrefsPath = Path.Combine(m_data_dir, "PlayerPrefs.json");
			EngineHost.PersistentDataPath = Path.Combine(m_data_dir, "persistent");
			Constants.SERVER_NAME = GameServer.Server.Start(0, Path.Combine(m_data_dir, "server"));
		}

		public void Dispose()
		{
			GameServer.Server.Stop();
			EngineHost.Reset();
			Directory.Delete(m_data_dir, true);
		}

		[Fact]
		public void The_splash_scene_creates_the_user_logs_in_and_loads_the_game_datas()
		{
			EngineHost.RegisterScene("SplashScene", Program.BuildSplashScene);
			EngineHost.LoadFirstScene("SplashScene");

			Assert.True(EngineHost.RunUntil(() => GlobalObject.Instance.isStandby, 600));

			GameClass.User user = ServerCache.cacheUserData;
			Assert.False(string.IsNullOrEmpty(GlobalObject.Instance.user_guid));
			Assert.False(string.IsNullOrEmpty(user.nickname));
			GameClass.GameDatas datas = ServerCache.cacheGameData;
			Assert.NotEmpty(datas.userWeapons);
			Assert.All(datas.userWeapons, weapon => Assert.Contains(datas.userUnits, unit => unit.unit_id == weapon.unit_id));
			GameClass.DeckData active = Array.Find(datas.decks, deck => deck.id == user.active_deck_id);
			Assert.NotNull(active);
			Assert.True(datas.serverParam.genki_interval > 0);
			Assert.NotNull(GlobalObject.Instance.serverTownStaticChache);
		}
	}
}
