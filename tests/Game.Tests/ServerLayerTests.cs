/*
 * Runs ServerManager request classes against an in-process HTTP listener on a free loopback port.
 * The background Serve loop records each request's method, path and decoded form and replies with
 * m_answer. Each test then checks what was posted and what Reflection or the ServerCache calls
 * wrote into the client's state. Send and Wait drive the engine until a request finishes, so the
 * recorded fields are read only after the reply. The last two tests use no server at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The client's server layer: requests that ServerManager's own classes send through CWww to a
	/// loopback listener, what the client makes of the JSON that comes back, and the day-change reload check.
	/// </summary>
	[Collection("Engine")]
	public class ServerLayerTests : IDisposable
	{
		/// <summary>
		/// Closed in Dispose; the blocked GetContext then throws and Serve ends.
		/// </summary>
		private readonly HttpListener m_listener = new HttpListener();
		private readonly Thread m_thread;
		/// <summary>
		/// Sent for every request until a test replaces it; the default is a bare success.
		/// </summary>
		private string m_answer = "{\"result\":\"SUCCESS\"}";
		/// <summary>
		/// Written by the listener thread for the latest request and read by the test after Wait,
		/// so each request overwrites the previous one's values.
		/// </summary>
		private string m_method;
		private string m_path;
		private Dictionary<string, string> m_form;

		public ServerLayerTests()
		{
			EngineHost.Reset();
			// Account and receipt files written by the tests land in this temporary folder.
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "server-layer-tests");

			// Port 0 lets the system pick a free port, which is read and released so the
			// HttpListener can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The trailing slash is needed for an HttpListener prefix. Request paths such as
			// battle_worldmap/start_worldmap_battle are appended to it, and the listener sees them
			// as /battle_worldmap/start_worldmap_battle.
			Constants.SERVER_NAME = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(Constants.SERVER_NAME);
			m_listener.Start();
			// A background thread, so its blocking GetContext does not keep the process alive.
			m_thread = new Thread(Serve) { IsBackground = true };
			m_thread.Start();

			GameObject go = new GameObject("CWww");
			go.AddComponent<CWww>();
			CWww.SetUp(go);
		}

		/// <summary>
		/// Each test gets its own class instance, so each one opens and closes its own listener and
		/// port.
		/// </summary>
		public void Dispose()
		{
			m_listener.Close();
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = m_listener.GetContext();
					string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					Dictionary<string, string> form = new Dictionary<string, string>();
					// The body is parsed as form encoding. Empty pieces between '&' are dropped,
					// and each pair is split at its first '=' only. A key without '=' gets an
					// empty value, and a repeated key keeps its last value. For example,
					// a=1&b=x%3Dy gives a as 1 and b as x=y.
					foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
					{
						string[] kv = pair.Split('=', 2);
						form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
					}
					m_method = context.Request.HttpMethod;
					m_path = context.Request.Url.AbsolutePath;
					m_form = form;
					byte[] answer = Encoding.UTF8.GetBytes(m_answer);
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}
			}
			catch (Exception)
			{
				// The listener was closed.
			}
		}

		/// <summary>
		/// Steps the engine until the request reports finished, with a limit of 300, and fails the
		/// test if it never finishes.
		/// </summary>
		private static void Wait<T>(ServerManagerSingleton<T> request) where T : class, new()
		{
			Assert.True(EngineHost.RunUntil(() => request.IsFinished(), 300));
		}

		[Fact]
		public void WorldMapBattleCheckStart_posts_its_path_and_the_battle_params()
		{
			ServerCache.BattleStartData.Params battle_params = new ServerCache.BattleStartData.Params();
			battle_params.helper_user_id = 5;
			battle_params.helper_unit_id = 6;
			battle_params.quest_ui_id = 101;
			battle_params.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
			battle_params.deck_id = 2;
			battle_params.is_quest_counter = true;

			ServerManager.WorldMapBattleCheckStart request = ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance;
			request.Animation = false;
			request.Request("guid-1", battle_params);
			Wait(request);

			Assert.True(request.isSuccess);
			Assert.Equal("POST", m_method);
			Assert.Equal("/battle_worldmap/start_worldmap_battle", m_path);
			Assert.Equal("guid-1", m_form["uid"]);
			Assert.Equal("5", m_form["helper_user_id"]);
			Assert.Equal("6", m_form["helper_unit_id"]);
			Assert.Equal("101", m_form["quest_ui_id"]);
			// The WORLDMAP_QUEST type goes out as 1, and the true counter flag also as 1.
			Assert.Equal("1", m_form["quest_type"]);
			Assert.Equal("2", m_form["deck_id"]);
			Assert.Equal("1", m_form["is_quest_counte"]);
		}

		[Fact]
		public void GetBattleFriendInfo_result_is_read_and_kept_by_ServerCache()
		{
			ScriptableObject.CreateInstance<ServerCache>();
			m_answer = "{\"result\":\"SUCCESS\",\"battle_help_users\":[{\"user_login_time\":\"2026-12-14 04:00:00\"},{\"user_login_time\":\"2026-12-13 22:30:00\"}]}";

			ServerManager.GetBattleFriendInfo request = ServerManagerSingleton<ServerManager.GetBattleFriendInfo>.instance;
			request.Animation = false;
			request.Request("guid-2");
			Wait(request);
			Assert.True(request.isSuccess);
			// The parsed reply is handed to the cache here; the request itself is only checked for
			// success.
			ServerCache.SetBattleFriendData(request.GetData());

			Assert.Equal("/friend/get_battle_user_info", m_path);
			Assert.Equal("guid-2", m_form["uid"]);
			Assert.True(ServerCache.battleFriendCacheList.isExistFriend);
			GameClass.FriendData[] friends = ServerCache.battleFriendCacheList.battleFriends.battle_help_users;
			Assert.Equal(2, friends.Length);
			Assert.Equal(new DateTime(2026, 12, 13, 22, 30, 0), friends[1].user_login_time);
		}

		[Fact]
		public void A_failed_result_gives_its_code_title_and_unescaped_message()
		{
			// In the JSON text the message holds %20 and an escaped backslash before n, so the
			// JSON reader yields a literal backslash and n. The client then turns %20 into a space
			// and that pair into a newline.
			m_answer = "{\"result\":\"JEWEL_SHORTAGE\",\"error_title\":\"Shop\",\"error_message\":\"not%20enough\\\\nrubies\"}";

			ServerManager.BattleContinue request = ServerManagerSingleton<ServerManager.BattleContinue>.instance;
			request.Animation = false;
			request.Request("guid-3");
			Wait(request);

			// A result other than SUCCESS makes isSuccess false, and its code, title and message
			// come back through GetErrorData.
			Assert.False(request.isSuccess);
			Assert.Equal("/user/battle_continue", m_path);
			ServerErrorManager.ErrorData error = request.GetErrorData();
			Assert.Equal(ServerResult.JEWEL_SHORTAGE, error.error_code);
			Assert.Equal("Shop", error.error_title);
			Assert.Equal("not enough\nrubies", error.error_message);
		}

		[Fact]
		public void A_reply_with_text_before_its_json_is_read_from_the_brace_on()
		{
			// The notice line before the first brace is skipped, so only the object from the brace
			// on is parsed.
			m_answer = "Notice: flushed early\n{\"result\":\"SUCCESS\",\"target_user\":[{\"user_friend_flag\":true}]}";

			ServerManager.SearchUserCode request = Send<ServerManager.SearchUserCode>(_r => _r.Request("guid-10", 77));

			Assert.Equal("/friend/search_user", m_path);
			Assert.Equal("77", m_form["user_code"]);
			GameClass.FriendData found = request.GetData();
			Assert.NotNull(found);
			Assert.True(found.user_friend_flag);
		}

		// The login's account file gives GlobalObject the user's id that the requests send; its Start
		// sets up CWww again, as at the boot.
		private static void LogIn(string _guid)
		{
			GameObject global = new GameObject("Global", typeof(ServerTime));
			new GameObject("User", typeof(User)).transform.SetParent(global.transform);
			global.AddComponent<GlobalObject>().user.CreateAccountFile(_guid);
			EngineHost.Step();
		}

		/// <summary>
		/// Takes the request's singleton, lets the caller start it, waits for it and asserts
		/// success. On failure the message carries the path and the error code and message. The
		/// request is returned so the caller can call Reflection or read its data.
		/// </summary>
		private T Send<T>(Action<T> _request) where T : ServerManagerSingleton<T>, new()
		{
			T request = ServerManagerSingleton<T>.instance;
			request.Animation = false;
			_request(request);
			Wait(request);
			Assert.True(request.isSuccess, m_path + " " + (request.GetErrorData() == null ? "" : request.GetErrorData().error_code + " " + request.GetErrorData().error_message));
			return request;
		}

		[Fact]
		public void A_won_battle_result_clears_the_stage_opens_the_next_quest_and_writes_the_gains()
		{
			// Before the battle there are 2 of item 501 and 100 money. The assertions expect 9 and
			// 2000 after the reply, taken from new_item_list and battleResultUser.
			GameClassTests.SetGameData("{\"itemInfo\":{\"userItems\":[{\"item_id\":501,\"count\":2}]},\"tutorial\":{\"flag\":0}}", "{\"money\":100}");
			// The stage and quest caches are written first so that FindQuest can return quest 1001
			// to select as the played quest.
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<GameClass.Stage[]>(GameClassTests.STAGES), 5, 1, null);
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<GameClass.Quest[]>("["
				+ "{\"quest_ui_id\":1001,\"stage_id\":102,\"is_playable\":true},{\"quest_ui_id\":1002,\"stage_id\":102}]"),
				102, GameClass.Quest.eBattleDifficultyMode.NORMAL);
			WorldMapSelectQuest.Change(GameClass.WorldMapQuestInfo.FindQuest(1001));
			// The reply clears quest 1001 and stage 102 and names 1002, not playable before, as
			// the next playable quest.
			m_answer = "{\"result\":\"SUCCESS\",\"battleResultUser\":{\"money\":2000},"
				+ "\"new_item_list\":{\"userItems\":[{\"item_id\":501,\"count\":9}]},"
				+ "\"new_quest_data\":{\"quest_ui_id\":1001,\"win_play_count\":1,\"is_cleared\":2,\"is_first_clear\":true},"
				+ "\"new_stage_data\":[{\"stage_id\":102,\"clear_flag\":2,\"diffuculuty\":1}],\"next_playable_quest_ui_id\":1002}";

			// The unit ids 91 and 92 are posted as the JSON array [91,92].
			BattleResultManager.BattleResultNeedData need = new BattleResultManager.BattleResultNeedData("guid-7", true, null, 1001, new[] { 91, 92 }, 3, 3, true, false, true);
			ServerManager.WorldMapBattleResult request = Send<ServerManager.WorldMapBattleResult>(_r => _r.Request("guid-7", 1001, need));
			// Reflection writes the reply into ServerCache and into the world map quest info that
			// the assertions read.
			request.Reflection();

			Assert.Equal("/battle_worldmap/result_worldmap_battle", m_path);
			Assert.Equal("1", m_form["is_win"]);
			Assert.Equal("[91,92]", m_form["user_unit_ids"]);
			Assert.Equal("0", m_form["is_clear_mission2"]);
			Assert.Equal(2000, ServerCache.cacheUserData.money);
			Assert.Equal(9, ServerCache.cacheGameData.itemInfo.Find(501).count);
			Assert.True(GameClass.WorldMapQuestInfo.FindQuest(1001).isCleared);
			Assert.True(GameClass.WorldMapQuestInfo.FindQuest(1002).is_playable);
			Assert.True(GameClass.WorldMapQuestInfo.FindStage(102).IsCleared(GameClass.Quest.eBattleDifficultyMode.NORMAL));
			Assert.True(request.GetBattleResult().is_first_clear);
		}

		[Fact]
		public void Gacha_draw_writes_the_drawn_weapons_and_tells_a_newly_won_red_star()
		{
			// Weapon 70 is held as user weapon 3 without a red star; 80 has no user weapon id
			// until the reply gives it 4.
			GameClassTests.SetGameData("{\"userWeapons\":[{\"id\":3,\"weapon_id\":70,\"base_id\":7},{\"weapon_id\":80,\"base_id\":8}]}");
			m_answer = "{\"result\":\"SUCCESS\",\"draw_weapons\":[{\"weapon_id\":70,\"red_star\":true,\"overlap\":true},{\"weapon_id\":80}],"
				+ "\"weapons\":[{\"user_weapon_id\":3,\"weapon_id\":70,\"level\":1,\"red_star\":true},{\"user_weapon_id\":4,\"weapon_id\":80,\"level\":1}],"
				+ "\"user_belongings\":{\"present_orb\":10,\"coin\":100}}";

			ServerManager.DrawGachaScenes request = Send<ServerManager.DrawGachaScenes>(_r => _r.Request("guid-4", new[] { 1, 2 }, 1000));
			request.Reflection();

			Assert.Equal("/gacha/draw", m_path);
			Assert.Equal("[1,2]", m_form["event_time_ids"]);
			Assert.Equal(2, request.GetDrawCharacter().Length);
			Assert.Equal(4, ServerCache.GetWeapon(80).id);
			// present_orb in user_belongings is written as the user's present_jewel.
			Assert.Equal(10, ServerCache.cacheUserData.present_jewel);
			// 70 was held without its red star before the draw, so the star is new.
			Assert.True(request.IsNewRedStar(3));
		}

		[Fact]
		public void Present_and_achievement_rewards_are_marked_and_written_to_the_cache()
		{
			// Two presents are held, so after 8 is received, present 9 still keeps hasPresent
			// true.
			GameClassTests.SetGameData("{\"itemInfo\":{\"userItems\":[{\"item_id\":501,\"count\":2}]},"
				+ "\"userPresents\":{\"presentData\":[{\"id\":8},{\"id\":9}]}}");
			// ReceivePresent's Request is given no user id here; the uid asserted below comes from
			// this login.
			LogIn("guid-5");
			m_answer = "{\"result\":\"SUCCESS\",\"receive_present_id\":8,\"receive_data\":{\"items\":[{\"id\":501,\"count\":7}]}}";

			Send<ServerManager.ReceivePresent>(_r => _r.Request(8, false)).Reflection();

			Assert.Equal("/home_present/receive_present", m_path);
			Assert.Equal("guid-5", m_form["uid"]);
			Assert.Equal("8", m_form["present_id"]);
			Assert.True(ServerCache.cacheGameData.userPresents.Find(8).received);
			Assert.True(ServerCache.cacheGameData.userPresents.hasPresent);
			Assert.Equal(7, ServerCache.cacheGameData.itemInfo.Find(501).count);

			// Item 501 went from 2 to 7 with the present, and this reward sets it to 12.
			m_answer = "{\"result\":\"SUCCESS\",\"reward_data\":{\"items\":[{\"id\":501,\"count\":12}]}}";
			GameClass.AchievementInfo.AchievementData achievement = new GameClass.AchievementInfo.AchievementData() {
				achievement_id = 31, achievement_type = GameClass.AchievementInfo.eAchievementType.WEEKLY };
			Send<ServerManager.ReceiveAchievementReward>(_r => _r.Request("guid-5", achievement)).Reflection();

			Assert.Equal("/home_achievement/receive_achievement_reward", m_path);
			// The WEEKLY type goes out as the lowercase string weekly.
			Assert.Equal("weekly", m_form["achievement_type"]);
			Assert.Equal(12, ServerCache.cacheGameData.itemInfo.Find(501).count);
		}

		[Fact]
		public void Weapon_level_up_writes_the_new_level_and_what_it_cost()
		{
			// Weapon 1 is at level 10, with 5 of item 501 and 1000 money; the reply leaves level
			// 11, 500 money and 2 of the item.
			GameClassTests.SetGameData("{\"itemInfo\":{\"userItems\":[{\"item_id\":501,\"count\":5}]},"
				+ "\"userWeapons\":[{\"id\":1,\"weapon_id\":70,\"base_id\":7,\"level\":10}]}", "{\"money\":1000}");
			m_answer = "{\"result\":\"SUCCESS\",\"user_belongings\":{\"coin\":500},"
				+ "\"weapon\":{\"user_weapon_id\":1,\"weapon_id\":70,\"level\":11},\"use_item\":[{\"id\":501,\"count\":2}]}";

			Send<ServerManager.WeaponLevelUp>(_r => _r.Request("guid-6", 1, 10)).Reflection();

			Assert.Equal("/weapon_reinforce/level_up", m_path);
			Assert.Equal("1", m_form["id"]);
			Assert.Equal("10", m_form["now_level"]);
			Assert.Equal(11, ServerCache.GetHasWeapon(1).level);
			Assert.Equal(500, ServerCache.cacheUserData.money);
			Assert.Equal(2, ServerCache.cacheGameData.itemInfo.Find(501).count);
		}

		[Fact]
		public void Item_sale_writes_the_money_and_the_items_left()
		{
			// Selling 3 of 5 of item 501 takes the money from 1000 to 1300 and leaves 2, both
			// values coming from the reply.
			GameClassTests.SetGameData("{\"itemInfo\":{\"userItems\":[{\"item_id\":501,\"count\":5}]}}", "{\"money\":1000}");
			LogIn("guid-8");
			m_answer = "{\"result\":\"SUCCESS\",\"money\":1300,\"user_items\":[{\"id\":501,\"count\":2}]}";

			Send<ServerManager.SaleItem>(_r => _r.Request(501, 3, 5)).Reflection();

			Assert.Equal("/item/sale_item", m_path);
			Assert.Equal("3", m_form["sale_coutn"]);
			Assert.Equal(1300, ServerCache.cacheUserData.money);
			Assert.Equal(2, ServerCache.cacheGameData.itemInfo.Find(501).count);
		}

		[Fact]
		public void Collecting_a_buildings_products_leaves_only_those_still_in_the_making()
		{
			LogIn("guid-9");
			GameClass.TownUserDatas town = new GameClass.TownUserDatas();
			// A product of building 11 that finished 60 seconds ago counts as one ready to
			// collect.
			town.user_town_proc_items = MiniJsonWrapper.ToObject<List<GameClass.UserTownProcessedItem>>(
				"[{\"building_id\":11,\"item_id\":501,\"finish_date\":\"" + TownDataTests.Date(-60) + "\"}]");
			town.user_town_proc_items[0].UpdateSubInfo();
			GlobalObject.Instance.serverTownUserChache = town;
			Assert.Equal(1, TownUtility.GetCreatedProductionNum(11));
			// The reply's remaining product finishes in 600 seconds, so once it replaces the list,
			// no product of building 11 is ready.
			m_answer = "{\"result\":\"SUCCESS\",\"add_town_exp\":5,\"user_town\":{\"level\":3,\"exp\":125},"
				+ "\"user_town_storage_items\":[{\"item_id\":501,\"item_count\":4}],"
				+ "\"user_town_proc_items\":[{\"building_id\":11,\"item_id\":502,\"finish_date\":\"" + TownDataTests.Date(600) + "\"}]}";

			// As TownBuildingProcItem does: the controller is updated each frame until it ends.
			ServerConnectController controller = ServerManagerSingleton<ServerManager.TownCollectProcItem>.instance.Request("guid-9", "11");
			// The condition calls Update on each step, so the controller advances only while the
			// engine runs.
			Assert.True(EngineHost.RunUntil(() => { controller.Update(); return controller.isEnd; }, 300));

			Assert.True(controller.isEndSuccess);
			Assert.Equal("/town/collect_proc_item", m_path);
			Assert.Equal("11", m_form["building_id"]);
			Assert.Equal(0, TownUtility.GetCreatedProductionNum(11));
			Assert.Equal(125, GlobalObject.Instance.serverTownUserChache.user_town.exp);
			Assert.Equal(4, GlobalObject.Instance.serverTownUserChache.user_town_storage_items[0].item_count);
		}

		[Fact]
		public void A_saved_receipt_is_read_back_until_it_is_deleted()
		{
			// No server is involved: the receipt is made in memory, written to its file, read
			// back, then deleted.
			PurchaseData.MakeReceipt("jewel_pack_1", "{\"TransactionID\":\"T-1\"}", true, "JPY", 120.0);
			PurchaseData.WriteReceiptFile();

			Assert.True(PurchaseData.IsReceiptFile());
			Assert.True(PurchaseData.ReadReceiptFile());
			Assert.Equal("jewel_pack_1", PurchaseData.GetReceipt().mProductId);
			Assert.Equal("{\"TransactionID\":\"T-1\"}", PurchaseData.GetReceipt().mReceipt);

			PurchaseData.DeleteReceiptFile();
			Assert.False(PurchaseData.IsReceiptFile());
			Assert.False(PurchaseData.ReadReceiptFile());
		}

		[Fact]
		public void Day_change_reload_is_needed_only_once_the_date_has_moved_on()
		{
			GameObject global = new GameObject("Global", typeof(ServerTime));
			ServerDataReloadManager reload = global.AddComponent<ServerDataReloadManager>();
			global.AddComponent<GlobalObject>();
			DateTime now = GlobalObject.Instance.serverTime.serverDateTime;

			// One second before today's midnight falls on the previous date, so the date has moved
			// on and a reload is needed. For example, with now at 10:00, that moment is 23:59:59
			// of the day before.
			Assert.True(reload.IsNeedReload(ServerDataReloadManager.ePlace.CHANGE_DAY, now.Date.AddSeconds(-1)));
			// Earlier on the same date: no new day yet.
			Assert.False(reload.IsNeedReload(ServerDataReloadManager.ePlace.CHANGE_DAY, now.Date));
		}
	}
}
