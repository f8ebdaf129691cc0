using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Jobs of the game's own code joined by issue 20, run as a player runs them on the server stand-in.
	/// </summary>
	[Collection("Engine")]
	public class OwnCodeJobsTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		[Fact]
		public void Input_code_is_accepted_once_and_a_wrong_one_refused()
		{
			using var game = new LoggedInGame();
			GameObject screen = new GameObject("OtherInputCode");
			UIInput input = new GameObject("Input").AddComponent<UIInput>();
			OtherInputCodeManager manager = screen.AddComponent<OtherInputCodeManager>();
			Set(manager, "m_input", input);
			screen.AddComponent<OtherInputCodeServerControl>();
			ServerManager.CheckSerialCode request = ServerManagerSingleton<ServerManager.CheckSerialCode>.instance;

			string Send(string _code)
			{
				input.value = _code;
				manager.OnChange();
				manager.OnPressTransmission();
				game.RunUntil(() => request.IsFinished(), 300, "serial code answer");
				return request.isSuccess ? "SUCCESS" : request.GetErrorData().error_code;
			}

			Assert.Equal("SUCCESS", Send("HARBOR2026"));
			Assert.Equal("DB_ERROR_REGISTERED_SERIAL_CODE", Send("HARBOR2026"));
			Assert.Equal("DB_ERROR_NOT_SERIAL_CODE", Send("NO-SUCH-CODE"));
		}

		/// <summary>The quests won on the server, each as its battle posts its start and its won result.</summary>
		internal static void WinOnServer(params int[] _quests)
		{
			using HttpClient http = new HttpClient();
			foreach (int battle in _quests)
			{
				foreach (string path in new[] { "battle_worldmap/start_worldmap_battle", "battle_worldmap/result_worldmap_battle" })
				{
					FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> {
						{ "uid", GlobalObject.Instance.user_guid }, { "quest_ui_id", battle.ToString() }, { "is_win", "1" }, { "user_unit_ids", "[]" } });
					Assert.Contains("SUCCESS", http.PostAsync(Constants.SERVER_NAME + path, form).Result.Content.ReadAsStringAsync().Result);
				}
			}
		}

		[Fact]
		public void Quest_story_watched_to_its_end_clears_its_quest()
		{
			using var game = new LoggedInGame();
			string guid = GlobalObject.Instance.user_guid;
			// 1-1 and 1-2 won on the server, which opens the story quest 1-3.
			WinOnServer(10101, 10102);
			// The map's stages and stage 101's quests, as the map and its quest list fetch them.
			ServerManager.GetStageData stages = ServerManagerSingleton<ServerManager.GetStageData>.instance;
			stages.Request(guid, 1, GlobalObject.Instance.stageIconDataManager.GetData(1));
			game.RunUntil(() => stages.IsFinished(), 300, "stages");
			stages.Reflection();
			ServerManager.GetQuestDataByStage quests = ServerManagerSingleton<ServerManager.GetQuestDataByStage>.instance;
			quests.Request(guid, new[] { 101 }, GameClass.Quest.eBattleDifficultyMode.NORMAL);
			game.RunUntil(() => quests.IsFinished(), 300, "quests");
			quests.Reflection();
			GameClass.Quest story = GameClass.WorldMapQuestInfo.FindQuest(10103);
			Assert.True(story.isScenario && story.isPlayable && !story.isCleared);

			// The story was played from the quest list (PlayScenario) and watched to its end (GotoScene).
			WorldMapSelectQuest.Change(story, true, false, false);
			WorldMapManager.endQuestScenario = true;
			WorldMapManager map = new GameObject("WorldMap").AddComponent<WorldMapManager>();
			game.RunUntil(() => map.isLoaded, 300, "world map loaded");

			Assert.True(GameClass.WorldMapQuestInfo.FindQuest(10103).isCleared);
			Assert.True(ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.GetBattleResult().is_first_clear);
		}

		[Fact]
		public void Capsule_shop_fetches_its_lineup_again_after_the_reload_time()
		{
			using var game = new LoggedInGame();
			// The lineup of an earlier visit, a day ago; it has changed on the server since.
			ServerManager.GetExchangeShopLineupItem lineup = ServerManagerSingleton<ServerManager.GetExchangeShopLineupItem>.instance;
			lineup.Request(GlobalObject.Instance.user_guid);
			game.RunUntil(() => lineup.IsFinished(), 300, "lineup");
			lineup.Reflection();
			lineup.GetExchangeItems[0].exchange_count = -1;
			GlobalObject.Instance.serverDataReloadManager.capsule_shop_get_data = GlobalObject.Instance.serverTime.serverDateTime.AddDays(-1);

			new GameObject("CapsuleShop").AddComponent<CapsuleShopManager>();
			game.RunUntil(() => lineup.GetExchangeItems[0].exchange_count != -1, 300, "lineup fetched again");
		}

		[Fact]
		public void Tap_on_a_paused_story_line_goes_on()
		{
			EngineHost.Reset();
			new GameObject("SoundManager").AddComponent<SoundManager>();
			new GameObject("Global").AddComponent<GlobalObject>();
			GameObject root = new GameObject("Scenario");
			GameObject ui = Child(root, "Camera(10)UI");
			Child(ui, "Panel(02)UI/BackLog/ScrollView/Lbl1_Title").AddComponent<UILabel>();
			Child(ui, "Panel(60)Mask");
			ScenarioViewer viewer = root.AddComponent<ScenarioViewer>();
			ScenarioEngine engine = root.GetComponent<ScenarioEngine>();
			// A line ending in an [l] pause, then a 5 second wait.
			Set(engine, "m_infos", new List<ScenarioInfo> {
				new ScenarioInfo(0f, Vector3.zero, ScenarioInfo.eCommand.PAUSE),
				new ScenarioInfo(0f, Vector3.zero, ScenarioInfo.eCommand.WAIT_TIME, null, false, 0, 5f) });
			typeof(ScenarioEngine).GetMethod("ExecuteEvents", Private).Invoke(engine, new object[] { 0, null });

			viewer.OnClick();
			EngineHost.Step();

			Assert.Equal(5f, Get<float>(viewer, "m_wait"));
		}
	}
}
