using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameClass;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The game's data model as the game reads it: the server's JSON turned into GameClass objects the
	/// way GetData does, written into ServerCache by its own writers, and asked the questions the
	/// world map, the deck editor and the class-up and cost liberation screens ask.
	/// </summary>
	[Collection("Engine")]
	public class GameClassTests
	{
		public GameClassTests()
		{
			EngineHost.Reset();
			EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "gameclass-tests");
		}

		// What the game holds after user/get_game_datas: a ServerCache with the reply as its game data.
		internal static GameDatas SetGameData(string _json, string _user_json = "{}")
		{
			ServerCache cache = ScriptableObject.CreateInstance<ServerCache>();
			cache.m_game_data = new GameDatas();
			// The user comes first, as get_user_data comes before get_game_datas.
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<GameClass.User>(_user_json));
			ServerCache.SetGameData(MiniJsonWrapper.ToObject<GameDatas>(_json));
			return ServerCache.cacheGameData;
		}

		// Stages of world 1: 101 cleared in NORMAL opens 102, the end point of this version in NORMAL;
		// 103 lies past it; 201 is a day stage open through its COMMON state.
		internal const string STAGES = "["
			+ "{\"id\":101,\"world_id\":1,\"chapter_id\":1,\"category\":1,\"clear_flag\":[0,2,0],\"release_stage_ids\":[102]},"
			+ "{\"id\":102,\"world_id\":1,\"chapter_id\":1,\"category\":1,\"clear_flag\":[0,1,0],\"end_point_flag\":[0,1,0],\"release_stage_ids\":[103]},"
			+ "{\"id\":103,\"world_id\":1,\"chapter_id\":2,\"category\":1,\"clear_flag\":[0,1,0]},"
			+ "{\"id\":201,\"world_id\":1,\"chapter_id\":1,\"category\":5,\"clear_flag\":[1,0,0]}]";

		[Fact]
		public void Stage_reply_gives_lookups_end_stage_and_what_is_playable_and_released()
		{
			SetGameData("{}");
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<Stage[]>(STAGES), 5, 1, null);

			Assert.Equal(5, ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version);
			Assert.Equal(2, WorldMapQuestInfo.FindStage(103).chapter_id);
			Assert.Null(WorldMapQuestInfo.FindStage(999));
			Assert.Equal(102, WorldMapQuestInfo.GetEndStageId(1, Quest.eBattleDifficultyMode.NORMAL));
			Assert.Equal(0, WorldMapQuestInfo.GetEndStageId(1, Quest.eBattleDifficultyMode.HARD));
			Assert.Equal(0, WorldMapQuestInfo.GetEndStageId(2, Quest.eBattleDifficultyMode.NORMAL));

			Stage stage102 = WorldMapQuestInfo.FindStage(102);
			Stage stage103 = WorldMapQuestInfo.FindStage(103);
			Assert.Equal(101, stage102.prev_stages.Single().id);
			Assert.True(stage102.IsPlayable(Quest.eBattleDifficultyMode.NORMAL, false, true, true));
			Assert.True(stage102.IsNew(Quest.eBattleDifficultyMode.NORMAL));
			Assert.True(WorldMapQuestInfo.FindStage(101).IsCleared(Quest.eBattleDifficultyMode.NORMAL));
			// 103 is open by its own state, but its previous stage 102 is not cleared yet.
			Assert.False(stage103.IsPlayable(Quest.eBattleDifficultyMode.NORMAL, false, true, true));
			Assert.True(stage103.IsPlayable(Quest.eBattleDifficultyMode.NORMAL, false, false, true));
			Assert.True(stage102.IsReleasableOnCurrentVersion(Quest.eBattleDifficultyMode.NORMAL));
			Assert.False(stage103.IsReleasableOnCurrentVersion(Quest.eBattleDifficultyMode.NORMAL));
			Assert.True(stage103.IsReleasableOnCurrentVersion(Quest.eBattleDifficultyMode.HARD));

			// A COMMON state counts in every difficulty unless the caller leaves it out.
			Stage day = WorldMapQuestInfo.FindStage(201);
			Assert.True(day.IsPlayable(Quest.eBattleDifficultyMode.HARD, false, true, true));
			Assert.False(day.IsPlayable(Quest.eBattleDifficultyMode.HARD, false, false, false));
			Assert.False(day.IsPlayable(Quest.eBattleDifficultyMode.COMMON, true, true, true));
		}

		[Fact]
		public void Quests_written_for_a_stage_take_its_world_and_difficulty_and_merge_by_id()
		{
			SetGameData("{}");
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<Stage[]>(STAGES), 5, 1, null);
			Stage stage = WorldMapQuestInfo.FindStage(102);
			Assert.True(stage.IsNeedQuestGetConnection(Quest.eBattleDifficultyMode.NORMAL));

			Quest[] quests = MiniJsonWrapper.ToObject<Quest[]>("["
				+ "{\"quest_ui_id\":1001,\"stage_id\":102,\"priority\":2,\"is_playable\":true},"
				+ "{\"quest_ui_id\":1002,\"stage_id\":102,\"priority\":1,\"is_playable\":true}]");
			ServerCache.WriteServerCache(quests, 102, Quest.eBattleDifficultyMode.NORMAL);

			Quest quest = WorldMapQuestInfo.FindQuest(1001);
			Assert.Equal(1, quest.world_id);
			Assert.Equal(Quest.eBattleDifficultyMode.NORMAL, quest.battle_difficulty_mode);
			Assert.False(stage.IsNeedQuestGetConnection(Quest.eBattleDifficultyMode.NORMAL));
			Assert.True(stage.IsNeedQuestGetConnection(Quest.eBattleDifficultyMode.HARD));
			Assert.Equal(new[] { 1002, 1001 }, stage.GetMyStageQuests(Quest.eBattleDifficultyMode.NORMAL, true, true).Select(_q => _q.quest_ui_id));
			Assert.Empty(stage.GetMyStageQuests(Quest.eBattleDifficultyMode.HARD));

			// The same quest again ( after a battle ) replaces the cached one in place.
			Quest again = MiniJsonWrapper.ToObject<Quest>("{\"quest_ui_id\":1001,\"stage_id\":102,\"priority\":2,\"win_play_count\":3,\"is_cleared\":1,\"is_playable\":true}");
			ServerCache.WriteServerCache(again, 102, Quest.eBattleDifficultyMode.NORMAL);
			Assert.Equal(2, ServerCache.cacheGameData.worldMapQuestInfo.quests.Length);
			Assert.Same(quest, WorldMapQuestInfo.FindQuest(1001));
			Assert.Equal(3, quest.win_play_count);
			Assert.Equal(QuestBase.eIconState.CLEAR_SILVER, quest.iconStatus);
			Assert.Equal(1002, stage.GetMyStageQuests(Quest.eBattleDifficultyMode.NORMAL, true, true).First(_q => !_q.isCleared).quest_ui_id);
		}

		[Fact]
		public void World_cache_written_after_a_battle_is_read_back_and_a_lone_file_is_thrown_away()
		{
			SetGameData("{}");
			LocalSaveData.SetUp();
			// The stages that the shipped world 1 icon file places.
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<Stage[]>("["
				+ "{\"id\":101,\"world_id\":1,\"chapter_id\":1,\"clear_flag\":[0,2,0],\"release_stage_ids\":[102]},"
				+ "{\"id\":102,\"world_id\":1,\"chapter_id\":1,\"clear_flag\":[0,1,0]}]"), 5, 1, null);
			ServerCache.WriteServerCache(MiniJsonWrapper.ToObject<Quest[]>("[{\"quest_ui_id\":1001,\"stage_id\":102,\"is_playable\":true}]"),
				102, Quest.eBattleDifficultyMode.NORMAL);
			StageDataCache.WrightCurrentCacheData(1);
			QuestDataCache.WrightCurrentCacheData(1);
			WorldMapCacheDataLoader.ClearCacheData();
			StageIconDatas icons = new StageIconDataManager().GetData(1);

			WorldMapCacheDataLoader.Load(1, icons);
			Assert.Equal(5, ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version);
			Assert.True(WorldMapQuestInfo.FindStage(101).IsCleared(Quest.eBattleDifficultyMode.NORMAL));
			Assert.True(WorldMapQuestInfo.FindQuest(1001).is_playable);

			// A stage file without its quest file is damage: both go, and the stages must be fetched again.
			LocalSaveData.DeleteFile(OKUtility.QUEST_DATA_CACHE_NAME + "_1", LocalSaveData.CacheDataPath);
			WorldMapCacheDataLoader.Load(1, icons);
			Assert.Equal(-1, ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version);
			Assert.Null(WorldMapQuestInfo.FindStage(101));
			Assert.False(LocalSaveData.IsFileExists(OKUtility.STAGE_DATA_CACHE_NAME + "_1", LocalSaveData.CacheDataPath));
		}

		[Fact]
		public void Event_with_several_windows_under_one_id_runs_while_any_of_them_runs()
		{
			GameObject global = new GameObject("Global");
			global.AddComponent<ServerTime>();
			global.AddComponent<GlobalObject>();
			string started = TownDataTests.Date(-60);
			// A coin stage's event comes back under one id: the first window is over, the second runs now.
			SetGameData("{\"event_times\":["
				+ "{\"event_time_id\":7,\"start_time\":\"" + TownDataTests.Date(-7200) + "\",\"end_time\":\"" + TownDataTests.Date(-3600) + "\"},"
				+ "{\"event_time_id\":7,\"start_time\":\"" + started + "\",\"end_time\":\"" + TownDataTests.Date(3600) + "\"},"
				+ "{\"event_time_id\":8,\"start_time\":\"" + started + "\"}]}");

			Assert.True(EventManager.IsEnableEventById(7));
			Assert.True(new Quest() { event_time_id = 7 }.isEnableEvent);
			Assert.False(EventManager.IsEnableEventById(9));
			// An event with no end still has its start date.
			Assert.Equal(started, EventManager.GetEventStartDate(8).ToString("yyyy-MM-dd HH:mm:ss"));
		}

		[Fact]
		public void Gacha_event_is_running_by_its_own_id()
		{
			GameObject global = new GameObject("Global");
			global.AddComponent<ServerTime>();
			global.AddComponent<GlobalObject>();
			// The gacha event listed first is over; the second runs now.
			SetGameData("{\"event_times\":["
				+ "{\"event_time_id\":3,\"category\":51,\"start_time\":\"" + TownDataTests.Date(-7200) + "\",\"end_time\":\"" + TownDataTests.Date(-3600) + "\"},"
				+ "{\"event_time_id\":4,\"category\":51,\"start_time\":\"" + TownDataTests.Date(-60) + "\",\"end_time\":\"" + TownDataTests.Date(3600) + "\"}]}");

			Assert.True(EventManager.IsEnableGachaEvents(4));
			Assert.False(EventManager.IsEnableGachaEvents(3));
		}

		private const string CLASS_UP_DATA = "{"
			+ "\"itemInfo\":{\"userItems\":["
			+ "{\"item_id\":501,\"count\":5,\"item_value\":1,\"completion_value\":10},"
			+ "{\"item_id\":601,\"count\":0}]},"
			+ "\"userWeapons\":[{\"id\":1,\"weapon_id\":70,\"base_id\":7,\"level\":10,\"level_max\":20}]}";

		[Fact]
		public void Class_up_state_follows_coin_items_and_the_compensable_common_items()
		{
			SetGameData(CLASS_UP_DATA, "{\"money\":1000}");
			ServerCache.SetWeaponLevelTable(MiniJsonWrapper.ToObject<WeaponLevelTable>("{\"levels\":{"
				+ "\"level_datas\":[{\"level\":11,\"need_coin\":500,\"items\":[{\"item_id\":501,\"count\":3}]}]}}"));
			ServerCache.SetWeaponLevelTableMaterial(MiniJsonWrapper.ToObject<WeaponLevelTable.WeaponMaterials[]>(
				"[{\"base_weapon_id\":7,\"level\":11,\"items\":[{\"item_id\":601,\"count\":1}]}]"));
			WeaponParams weapon = ServerCache.GetHasWeapon(1);

			Assert.True(weapon.IsNextLevelMaterialExist);
			Assert.Equal(new[] { 501, 601 }, ServerCache.cacheGameData.weaponLevelTable.FindLevel(11).FindRequireItems(weapon, true).Select(_i => _i.id));
			// The series' soul item is missing and cannot be paid for.
			Assert.Equal(WeaponLevelTable.eReinforceState.NONE, weapon.canLevelUpExistMaterialState);

			ServerCache.WriteServerCache(ServerCache.MakeVariableItem(601, 1));
			Assert.Equal(WeaponLevelTable.eReinforceState.POSSIBLE, weapon.canLevelUpExistMaterialState);
			Assert.True(weapon.canLevelUpExistMaterial);

			// Too few of the common item: it has an exchange value, so it can be made up for.
			ServerCache.WriteServerCache(ServerCache.MakeVariableItem(501, 1));
			Assert.Equal(WeaponLevelTable.eReinforceState.COMPENSATE, weapon.canLevelUpExistMaterialState);

			ServerCache.cacheUserData.money = 100;
			Assert.Equal(WeaponLevelTable.eReinforceState.NONE, weapon.canLevelUpExistMaterialState);

			weapon.level = 20;
			Assert.False(weapon.canLevelUp);
			Assert.Equal(WeaponLevelTable.eReinforceState.NONE, weapon.canLevelUpExistMaterialState);
		}

		[Fact]
		public void Cost_liberation_preview_needs_the_next_step_and_its_coins_and_raises_the_cost_by_all_liberations()
		{
			SetGameData("{\"userUnits\":[],"
				+ "\"userWeapons\":[{\"id\":1,\"weapon_id\":70,\"base_id\":7,\"rarity\":3,\"level\":1,\"hp_max\":1001,\"anima_cost\":32,\"cost_attack\":1}],"
				+ "\"weaponParamRateTabel\":{\"param_rates\":[{\"level\":1,\"param_rate\":1.0}]},\"unitParamRateTabel\":{},"
				+ "\"weaponCostLiberationTable\":{\"rarities\":[{\"rarity\":3,\"cost_up_rate\":0.1,"
				+ "\"hp\":[{\"count\":1,\"need_coin\":1000,\"parameter_up\":0.05}],"
				+ "\"atk\":[{\"count\":1,\"need_coin\":500},{\"count\":2,\"need_coin\":5000,\"parameter_up\":0.1}]}]}}",
				"{\"money\":2000}");

			CostLiberationSimulator simulator = new CostLiberationSimulator(ServerCache.GetHasWeapon(1));

			Assert.True(simulator.hasCoinHp);
			// The attack's next step ( its second ) costs more than is held; defence has no step at all.
			Assert.False(simulator.hasCoinAtk);
			Assert.False(simulator.hasCoinDef);
			// 1001 raised by 5 percent is 1051.05, shown rounded up.
			Assert.Equal(1052, simulator.paramHp);
			// Each liberation made so far and the next one raise the anima cost by 10 percent: 32 * 1.2.
			Assert.Equal(39, simulator.costHp);
		}

		[Fact]
		public void Item_overflow_is_measured_against_the_type_maximum()
		{
			int rune = (int)ItemInfo.eItemType.RUNE;
			SetGameData("{\"itemInfo\":{\"userItems\":["
				+ "{\"item_id\":801,\"item_type\":" + rune + ",\"count\":95},"
				+ "{\"item_id\":802,\"count\":95}]},"
				+ "\"itemMaxData\":{\"item_maxs\":[{\"item_type\":" + rune + ",\"max\":99}]}}");

			Assert.False(CannotSellItemCheck.IsOverflow(801, 4));
			Assert.True(CannotSellItemCheck.IsOverflow(801, 5));
			Assert.Equal(6, ServerCache.cacheGameData.itemInfo.RecieveItemOverFlowValue(801, 10));
			// A type with no maximum never overflows; an unknown item neither.
			Assert.Equal(0, ServerCache.cacheGameData.itemInfo.RecieveItemOverFlowValue(802, 10000));
			Assert.Equal(0, ServerCache.cacheGameData.itemInfo.RecieveItemOverFlowValue(999, 1));
		}

		[Fact]
		public void A_newly_held_weapon_retires_its_lower_rarity_siblings_and_leaves_another_copy_alone()
		{
			SetGameData("{\"userWeapons\":["
				+ "{\"id\":3,\"weapon_id\":70,\"base_id\":7,\"rarity\":3},"
				+ "{\"weapon_id\":71,\"base_id\":7,\"rarity\":4},"
				+ "{\"id\":5,\"weapon_id\":72,\"base_id\":7,\"rarity\":5}]}");

			// 71 comes into the hand: the rarity 3 one of its series is no longer held, the rarer one stays.
			ServerCache.WriteServerCache(new ServerCache.VariableWeapon() { user_weapon_id = 4, weapon_id = 71, level = 1 });
			Assert.Equal(0, ServerCache.GetWeapon(70).id);
			Assert.Equal(4, ServerCache.GetWeapon(71).id);
			Assert.Equal(5, ServerCache.GetWeapon(72).id);

			// 72 under another held id is another copy: the held one is not overwritten.
			ServerCache.WriteServerCache(new ServerCache.VariableWeapon() { user_weapon_id = 9, weapon_id = 72, level = 30 });
			Assert.Equal(5, ServerCache.GetWeapon(72).id);
			Assert.Equal(0, ServerCache.GetWeapon(72).level);
			// The hand shows one weapon a series, the rarest.
			Assert.Equal(72, ServerCache.GetHasWeapons().Single().weapon_id);
		}

		[Fact]
		public void Deck_editing_swaps_a_weapon_already_placed_and_moves_a_unit_already_placed()
		{
			SetGameData("{"
				+ "\"userUnits\":[{\"id\":91,\"unit_id\":1},{\"id\":92,\"unit_id\":2},{\"id\":93,\"unit_id\":3}],"
				+ "\"userWeapons\":[{\"id\":11,\"unit_id\":1},{\"id\":12,\"unit_id\":2},{\"id\":13,\"unit_id\":3},{\"id\":14,\"unit_id\":2}],"
				+ "\"decks\":[{\"id\":5,\"deck_id\":1,\"cannon_user_weapon_ids\":[11,0],\"ground_user_weapon_ids\":[12,13,99,0,0]}]}",
				"{\"active_deck_id\":5}");
			DeckManager manager = ServerCache.deckManager;
			manager.Refresh();
			DeckData deck = manager.selectDeckData;

			// 99 is not held, so Refresh empties its slot.
			Assert.Equal(new[] { 12, 13, 0, 0, 0 }, deck.ground_user_weapon_ids);
			Assert.Equal(new[] { 91, 0, 92, 93, 0, 0, 0 }, deck.userUnitIds);

			// Placing 13 where 12 is: 13 is already in the deck, so the two change places.
			manager.changeUnitWeapon.deck_type = DeckData.eDeckType.GROUND_HERO1;
			manager.changeUnitWeapon.before_unit_id = 12;
			manager.changeUnitWeapon.after_unit_id = 13;
			manager.ChangeHero();
			Assert.Equal(new[] { 13, 12, 0, 0, 0 }, deck.ground_user_weapon_ids);

			// Placing 14 ( unit 2, whose weapon 12 is in GROUND_HERO2 ) in an empty slot moves the unit.
			manager.changeUnitWeapon.deck_type = DeckData.eDeckType.GROUND_HERO3;
			manager.changeUnitWeapon.before_unit_id = 0;
			manager.changeUnitWeapon.after_unit_id = 14;
			manager.ChangeHero();
			Assert.Equal(new[] { 13, 0, 14, 0, 0 }, deck.ground_user_weapon_ids);
			Assert.True(deck.isExistsUnit(2));
			Assert.False(deck.Compare(ServerCache.cacheGameData.decks[0]));
		}

		[Fact]
		public void Auto_deck_takes_the_strongest_of_each_role_one_weapon_a_unit_and_no_supporter()
		{
			// job_type: 1 aerial, 2 attacker, 3 defender, 4 caster, 5 shooter, 6 supporter.
			SetGameData("{\"userCannonList\":{\"user_cannons\":[{\"cannon_id\":1,\"unlock_aerial_slot\":1,\"unlock_ground_slot\":4}]},"
				+ "\"userUnits\":[{\"id\":1,\"unit_id\":1,\"level\":1},{\"id\":2,\"unit_id\":2,\"level\":1},{\"id\":3,\"unit_id\":3,\"level\":1},"
				+ "{\"id\":4,\"unit_id\":4,\"level\":1},{\"id\":5,\"unit_id\":5,\"level\":1},{\"id\":6,\"unit_id\":6,\"level\":1}],"
				+ "\"userWeapons\":["
				+ "{\"id\":11,\"weapon_id\":11,\"base_id\":11,\"unit_id\":1,\"job_type\":1,\"level\":30},"
				+ "{\"id\":12,\"weapon_id\":12,\"base_id\":12,\"unit_id\":2,\"job_type\":1,\"level\":20},"
				+ "{\"id\":13,\"weapon_id\":13,\"base_id\":13,\"unit_id\":3,\"job_type\":2,\"level\":40},"
				+ "{\"id\":14,\"weapon_id\":14,\"base_id\":14,\"unit_id\":3,\"job_type\":3,\"level\":50},"
				+ "{\"id\":15,\"weapon_id\":15,\"base_id\":15,\"unit_id\":4,\"job_type\":6,\"level\":60},"
				+ "{\"id\":16,\"weapon_id\":16,\"base_id\":16,\"unit_id\":5,\"job_type\":4,\"level\":10},"
				+ "{\"id\":17,\"weapon_id\":17,\"base_id\":17,\"unit_id\":6,\"job_type\":5,\"level\":5}],"
				+ "\"decks\":[{\"id\":5,\"deck_id\":1,\"cannon_user_weapon_ids\":[0,0],\"ground_user_weapon_ids\":[0,0,0,0,0]}]}",
				"{\"active_deck_id\":5}");
			DeckManager manager = ServerCache.deckManager;
			manager.Refresh();

			manager.AutoDeckEdit();

			// The one aerial slot takes the higher level; unit 3 already fights with 13, so its
			// defender 14 stays out; the last slot goes to any role but the supporter.
			Assert.Equal(new[] { 11, 0 }, manager.selectDeckData.cannon_user_weapon_ids);
			Assert.Equal(new[] { 13, 16, 17, 12, 0 }, manager.selectDeckData.ground_user_weapon_ids);
		}
	}
}
