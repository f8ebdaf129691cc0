using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	/// <summary>
	/// Jobs of the game's own code, run as a player runs them on the server stand-in.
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
		public void Capsule_shop_after_a_weapon_prize_shows_the_servers_new_lineup()
		{
			using var game = new LoggedInGame();
			// The sword held already, received again from the present box, turns into the capsule the prize costs.
			MenuJobsTests.ReceivePresent(game, 1011);
			SceneManager scenes = SceneManager.Search();
			new GameObject("Popups").AddComponent<PopupListManager>();
			// The shop screen's prefab (its grid and the row it copies for each prize) and the confirmation's.
			GameObject prefab = Resources.Load<GameObject>("Scenes/CapsuleShop");
			prefab.AddComponent<SceneRoot>();
			prefab.AddComponent<ResourceABLoadList>();
			CapsuleShopManager shop = prefab.AddComponent<CapsuleShopManager>();
			Set(shop, "m_grid", Child<UIGrid>(prefab, "Grid"));
			FollowUpJobsTests.Fill(Set(shop, "m_item_original", Child<CapsuleShopExchangeItem>(prefab, "Row")));
			FollowUpJobsTests.Fill(PopupPrefab<PopupCapsuleShopConfirmation>());
			// The rows' item and weapon icons, as their prefabs hold them.
			GameObject item_icon = Resources.Load<GameObject>("IconItem/IconItemPrefab/IconItem");
			Child(item_icon, "Pivot/ItemInfo/RaritySoul");
			IconWeapon weapon_icon = Resources.Load<GameObject>("IconUnit/Weapon/WeaponPrefab/IconWeapon").AddComponent<IconWeapon>();
			foreach (IconBase icon in new IconBase[] { item_icon.AddComponent<IconItem>(), weapon_icon })
			{
				FollowUpJobsTests.Fill(icon);
				icon.gameObject.AddComponent<UIButton>();
			}
			GameObject info = Get<GameObject>(weapon_icon, "m_icon_info");
			for (int rare = 1; rare <= 5; rare++)
			{
				Child(info, "Rarity/Rare" + rare);
				Child(info, "RarityBack/Rare" + rare);
			}
			foreach (string label in new[] { "Level/Lbl1_Level", "Hp/Lbl1_Hp", "Atk/Lbl1_Atk", "Def/Lbl1_Def", "Cost/Lbl1_Cost", "BaseLevel/Lbl1_Level" })
			{
				Child<UILabel>(info, label);
			}
			new GameObject("TapEffect", typeof(Camera)).tag = "TapEffect";
			Transform Row(int _index) => scenes.sceneRootObject?.transform.Find("Grid/ExchangeItem" + _index);
			scenes.ChangeScene("CapsuleShop");
			GameObject first = scenes.sceneRootObject;
			game.RunUntil(() => Row(2) != null, 300, "the shop's lineup");

			// The one-time sword is tapped and its exchange confirmed; the receive screen comes up, and its Done
			// brings the shop back.
			Row(2).GetComponent<CapsuleShopExchangeItem>().OnClickExchange();
			MenuJobsTests.Opened<PopupCapsuleShopConfirmation>(game).OnClickDone();
			game.RunUntil(() => ServerManagerSingleton<ServerManager.ExchangePrize>.instance.IsFinished(), 300, "exchange");
			GameObject figure = Resources.Load<GameObject>("Units/Weapon_1012/Weapon_1012");
			figure.AddComponent<Animator>();
			figure.AddComponent<AnimationOverride>();
			CharacterReceiveManager receive = FollowUpJobsTests.ReceiveScreen();
			game.RunUntil(() => receive.isLoaded, 10, "receive screen");
			receive.charaReceiveResult.OnClickDone();
			BlinderPanel blinder = BlinderPanel.instance;
			game.RunUntil(() => blinder.animator.GetCurrentAnimatorStateInfo(0).IsName("Blind"), 100, "blinder closing");
			blinder.OnCloseEnd();
			game.RunUntil(() => scenes.sceneRootObject != first && Row(2) != null, 300, "the shop again");

			Assert.Equal("0", Get<UILabel>(Row(2).GetComponent<CapsuleShopExchangeItem>(), "m_exchange_count").text);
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

		[Fact]
		public void Stamina_notification_is_set_for_when_the_stamina_is_full_on_the_device_clock()
		{
			using var game = new LoggedInGame();
			// The server's clock is an hour ahead of the device's; two stamina points (300 s each) are missing.
			Set(GlobalObject.Instance.serverTime, "m_server_date_time", System.DateTime.Now.AddHours(1));
			Set(GlobalObject.Instance.serverTime, "m_receive_time", Time.realtimeSinceStartup);
			ServerCache.cacheUserData.genki_point = ServerCache.cacheUserData.genki_point_max - 2;

			GlobalObject.Instance.localNotification.Refresh();

			List<ELANNotification> scheduled = (List<ELANNotification>)typeof(ELANManager).GetField("s_scheduled", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			ELANNotification stamina = scheduled.Find(n => n.message == StaticTextLoader.GetNotificationText(0).Text);
			double seconds = 2 * 300 - GlobalObject.Instance.elapsedTime;
			Assert.InRange((stamina.fireDate - System.DateTime.Now).TotalSeconds, seconds - 5, seconds);
		}
	}
}
