/*
 * Tests the town data model as the town screen uses it, on a fresh engine with a Global object
 * holding the server clock and GlobalObject. Each test fills GlobalObject's static and user caches
 * from hand-written server JSON, parsed with MiniJsonWrapper. It then checks what TownUtility
 * answers from those caches. Dates are built relative to the current local time, so time-based
 * results are checked within a few seconds of tolerance.
 */
using System;
using GameClass;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The town's data model as the town screen uses it: the server's JSON read the way GetData reads
	/// it, the derived times worked out by UpdateSubInfo, and TownUtility's answers from the caches.
	/// </summary>
	[Collection("Engine")]
	public class TownDataTests
	{
		public TownDataTests()
		{
			// Each test starts from an empty engine, so no cache or Global object is left over
			// from an earlier test.
			EngineHost.Reset();
			GameObject global = new GameObject("Global");
			global.AddComponent<ServerTime>();
			global.AddComponent<GlobalObject>();
		}

		// A server date text (local time, no zone) the given seconds away from now.
		internal static string Date(int _seconds_from_now)
		{
			// The format drops fractions of a second, so a date can land up to a second earlier
			// than the offset given.
			return DateTime.Now.AddSeconds(_seconds_from_now).ToString("yyyy-MM-dd HH:mm:ss");
		}

		[Fact]
		public void Town_user_reply_gives_finished_production_and_the_shop_list_time()
		{
			string json = "{\"town_dynamic_datas\":{"
				+ "\"user_town\":{\"level\":3,\"exp\":120,\"shop_register_time\":\"" + Date(3600) + "\"},"
				+ "\"user_town_proc_items\":["
				+ "{\"building_id\":11,\"item_id\":501,\"finish_date\":\"" + Date(-60) + "\"},"
				+ "{\"building_id\":11,\"item_id\":502,\"finish_date\":\"" + Date(600) + "\"},"
				+ "{\"building_id\":12,\"item_id\":601,\"finish_date\":\"" + Date(-5) + "\"}],"
				+ "\"user_town_create_materials\":["
				+ "{\"building_id\":2,\"finish_date\":\"" + Date(-30) + "\"},"
				+ "{\"building_id\":2,\"finish_date\":\"" + Date(900) + "\"}]}}";

			// What TownManager does with the town/town_user reply.
			TownDatas datas = MiniJsonWrapper.ToObject<TownDatas>(json);
			// UpdateSubInfo works out the derived times, such as shop_register_time_sec, that the
			// checks below read. It must run before the data is put in the cache.
			datas.town_dynamic_datas.UpdateSubInfo();
			GlobalObject.Instance.serverTownUserChache = datas.town_dynamic_datas;

			// Building 11 has one item finished a minute ago and one due in ten minutes, so only
			// the past finish_date counts and the answer is 1.
			Assert.Equal(1, TownUtility.GetCreatedProductionNum(11));
			Assert.Equal(1, TownUtility.GetCreatedProductionNum(12));
			// Building 2 has one material done 30 seconds ago and one due in 900 seconds. That
			// gives a count of 1, and the remaining time comes from the unfinished one.
			Assert.Equal(1, TownUtility.GetCreatedCount(2));
			// The lower bound of 895 allows for seconds passing and being truncated between
			// building the JSON and this check.
			Assert.InRange(TownUtility.GetRemainCreatingTime(2), 895, 900);
			// The shop list was registered 3600 seconds ahead, so the remaining time is its
			// derived seconds minus the server's current seconds.
			int shop_remain = GlobalObject.Instance.serverTownUserChache.user_town.shop_register_time_sec - TownUtility.GetServerTimeSec();
			Assert.InRange(shop_remain, 3595, 3600);
		}

		[Fact]
		public void Exchange_papers_show_waiting_exchanging_or_open_by_state_and_time()
		{
			TownUserDatas user = new TownUserDatas();
			user.user_town_exchange_items = MiniJsonWrapper.ToObject<System.Collections.Generic.List<UserTownExchangeItem>>("["
				+ "{\"order_num\":1,\"reserved_state\":0,\"exchange_time\":\"" + Date(300) + "\"},"
				+ "{\"order_num\":2,\"reserved_state\":0,\"exchange_time\":\"" + Date(-300) + "\"},"
				+ "{\"order_num\":3,\"reserved_state\":1,\"exchange_time\":\"" + Date(300) + "\"}]");
			GlobalObject.Instance.serverTownUserChache = user;

			// The ship is still away until exchange_time; after it the paper is open again.
			Assert.Equal(TownUtility.eExchangePaperDisp.Break, TownUtility.GetExchangeItemFlag(1));
			// Order 2 is in state 0 and its exchange_time passed 300 seconds ago, so it is open
			// again.
			Assert.Equal(TownUtility.eExchangePaperDisp.Active, TownUtility.GetExchangeItemFlag(2));
			// State 1 gives Exchanging even though the time is still ahead, so the state decides
			// before the time does.
			Assert.Equal(TownUtility.eExchangePaperDisp.Exchanging, TownUtility.GetExchangeItemFlag(3));
			// No item has order_num 4, and a missing order gives None.
			Assert.Equal(TownUtility.eExchangePaperDisp.None, TownUtility.GetExchangeItemFlag(4));
			Assert.True(TownUtility.GetExchangeItem(2).isReserveWait());
		}

		[Fact]
		public void Town_parameters_reply_gives_the_storage_capacity_for_each_item_kind()
		{
			string json = "{\"town_buildings\":["
				+ "{\"id\":53,\"type\":5,\"area_id\":1,\"name\":\"Windmill\"},"
				+ "{\"id\":54,\"type\":6,\"area_id\":1,\"name\":\"Warehouse\"}],"
				+ "\"town_buildings_level_params\":["
				+ "{\"building_id\":53,\"level\":1,\"capacity\":50},"
				+ "{\"building_id\":53,\"level\":2,\"capacity\":80,\"need_exp\":30,\"release_town_level\":4},"
				+ "{\"building_id\":54,\"level\":1,\"capacity\":20}],"
				+ "\"town_params\":[{\"level\":1,\"total_exp\":0},{\"level\":2,\"total_exp\":100}]}";
			GlobalObject.Instance.serverTownStaticChache = MiniJsonWrapper.ToObject<TownStaticDatas>(json);
			TownUserDatas user = new TownUserDatas();
			user.user_town = new UserTown();
			user.user_town.level = 3;
			user.user_town_buildings = MiniJsonWrapper.ToObject<System.Collections.Generic.List<UserTownBuilding>>(
				"[{\"building_id\":53,\"level\":2},{\"building_id\":54,\"level\":1}]");
			GlobalObject.Instance.serverTownUserChache = user;

			// Type 5 maps to ITEMBOX_JUNIOR, the windmill, and type 6 to ITEMBOX, the warehouse.
			Assert.Equal(eBuildingType.ITEMBOX_JUNIOR, TownUtility.GetBuildingKind(53));
			Assert.Equal(54, TownUtility.GetReceiptBuildingID(eBuildingType.ITEMBOX));
			// Flowers go to the windmill, and at user level 2 its capacity is the level 2 row's
			// 80.
			Assert.Equal(80, TownUtility.GetBuildingReceipt(eProductionItemType.PRODUCTION_TYPE_FLOWER));
			// Items with no production type fall back to the warehouse's level 1 capacity of 20.
			Assert.Equal(20, TownUtility.GetBuildingReceipt(eProductionItemType.NONE));
			Assert.Equal(2, TownUtility.GetBuildingLevelMax(53, TownUtility.eLevelupType.RECEIPT_NUM));
			// The highest town_params level is 2, so town level 3 counts as the maximum rank.
			Assert.True(TownUtility.IsTownRankMax(3));
		}

		[Fact]
		public void The_windmill_levelup_marker_counts_materials_as_the_levelup_popup_does()
		{
			GlobalObject.Instance.serverTownStaticChache = MiniJsonWrapper.ToObject<TownStaticDatas>("{\"town_buildings\":["
				+ "{\"id\":53,\"type\":5,\"area_id\":1,\"name\":\"Windmill\"}],"
				+ "\"town_buildings_level_params\":["
				+ "{\"building_id\":53,\"level\":1,\"capacity\":50},"
				+ "{\"building_id\":53,\"level\":2,\"capacity\":80,\"need_exp\":30,\"release_town_level\":4}],"
				+ "\"town_params\":[{\"level\":1,\"total_exp\":0}]}");
			TownUserDatas user = new TownUserDatas();
			user.user_town = new UserTown();
			user.user_town.level = 5;
			user.user_town_buildings = MiniJsonWrapper.ToObject<System.Collections.Generic.List<UserTownBuilding>>(
				"[{\"building_id\":53,\"level\":1}]");
			GlobalObject.Instance.serverTownUserChache = user;

			// PopupTownBuildingLevelup asks the windmill (ITEMBOX_JUNIOR) for materials.
			user.user_town_storage_items = MiniJsonWrapper.ToObject<System.Collections.Generic.List<UserTownStorageItem>>(
				"[{\"item_id\":2001,\"item_production_type\":2,\"item_count\":40}]");
			// Level 2 needs 30 exp and town level 4. With town level 5, the 40 items of production
			// type 2 are enough.
			Assert.True(TownUtility.CheckTownBuildingLevelup(53, TownUtility.eLevelupType.RECEIPT_NUM));

			user.user_town_storage_items = MiniJsonWrapper.ToObject<System.Collections.Generic.List<UserTownStorageItem>>(
				"[{\"item_id\":2001,\"item_production_type\":2,\"item_count\":10},"
				+ "{\"item_id\":1001,\"item_production_type\":1,\"item_count\":40}]");
			// Only 10 items are of type 2. The 40 items of type 1 do not count toward the
			// windmill's 30, so the levelup is refused.
			Assert.False(TownUtility.CheckTownBuildingLevelup(53, TownUtility.eLevelupType.RECEIPT_NUM));
		}
	}
}
