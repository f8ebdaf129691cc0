using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The boot's login through the client's own request classes against the server stand-in
	/// (stubs/GameServer), started as its own process on a free loopback port.
	/// </summary>
	[Collection("Engine")]
	public class GameServerLoginTests : IDisposable
	{
		private readonly Process m_server;
		private readonly string m_data_dir = Path.Combine(Path.GetTempPath(), "game-server-login-tests-" + Guid.NewGuid().ToString("N"));

		public GameServerLoginTests()
		{
			EngineHost.Reset();
			EngineHost.PersistentDataPath = Path.Combine(m_data_dir, "persistent");

			string project = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
			ProcessStartInfo start = new ProcessStartInfo("dotnet")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			foreach (string arg in new[] { "run", "--project", Path.Combine(project, "stubs", "GameServer"), "--", "--port", "0", "--data", m_data_dir })
			{
				start.ArgumentList.Add(arg);
			}
			m_server = Process.Start(start);
			m_server.ErrorDataReceived += (sender, e) => { };
			m_server.BeginErrorReadLine();
			string first = m_server.StandardOutput.ReadLine();
			Assert.StartsWith("listening http://127.0.0.1:", first);
			Constants.SERVER_NAME = first.Substring("listening ".Length);

			GameObject go = new GameObject("CWww");
			go.AddComponent<CWww>();
			CWww.SetUp(go, Constants.APP_VERSION.ToString());
		}

		private static string SourceFile([CallerFilePath] string path = null)
		{
			return path;
		}

		public void Dispose()
		{
			m_server.Kill(true);
			m_server.WaitForExit();
			Directory.Delete(m_data_dir, true);
		}

		private static void Wait<T>(ServerManagerSingleton<T> request) where T : class, new()
		{
			Assert.True(EngineHost.RunUntil(() => request.IsFinished(), 300));
			Assert.True(request.isSuccess);
		}

		[Fact]
		public void A_new_user_logs_in_and_gets_the_game_datas()
		{
			ServerManager.CreateUser create = ServerManagerSingleton<ServerManager.CreateUser>.instance;
			create.RequestDontAnim();
			Wait(create);
			ServerManager.ReqUserResult created = create.GetData<ServerManager.ReqUserResult>();
			Assert.False(string.IsNullOrEmpty(created.user_guid));
			Assert.True(created.server_app_ver <= Constants.APP_VERSION);

			ServerManager.GetUser get_user = ServerManagerSingleton<ServerManager.GetUser>.instance;
			get_user.RequestDontAnim(created.user_guid);
			Wait(get_user);
			ServerManager.ReqUserResult user = get_user.GetData<ServerManager.ReqUserResult>();
			Assert.Equal(created.user.id, user.user.id);
			Assert.Equal(created.user.nickname, user.user.nickname);

			ServerManager.GetGameDatas get_game_datas = ServerManagerSingleton<ServerManager.GetGameDatas>.instance;
			get_game_datas.RequestDontAnim(created.user_guid);
			Wait(get_game_datas);
			GameClass.GameDatas datas = get_game_datas.GetData<GameClass.GameDatas>();
			Assert.NotEmpty(datas.userWeapons);
			Assert.All(datas.userWeapons, weapon => Assert.Contains(datas.userUnits, unit => unit.unit_id == weapon.unit_id));
			GameClass.DeckData active = Array.Find(datas.decks, deck => deck.id == user.user.active_deck_id);
			Assert.NotNull(active);
			Assert.All(Array.FindAll(active.userWeaponIds, id => id != 0), id => Assert.Contains(datas.userWeapons, weapon => weapon.id == id));
			Assert.True(datas.serverParam.genki_interval > 0);
			Assert.NotNull(datas.userCannonList.selectCannonShip);
		}
	}
}
