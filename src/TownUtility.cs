/*
 * Answers questions about the town game from the static and user server caches held by
 * GlobalObject: levels and exp, buildings and their level rows, storage counts, production timers,
 * exchange and import lists, quests and medals. Most methods are lookups over those cached lists
 * and return 0, -1, null, NONE or an empty value when a row is missing, so callers must check for
 * those values. A building level-up check runs through CheckTownBuildingLevelup, which reads the
 * user's level, the top level, the item cost and the town-level unlock from the level-param rows.
 * The class also keeps a little static state: a stack of keys that block touch input, camera and
 * touch flags, newly added quests and a saved exp value used to measure gains. Nested types supply
 * the enums, a builder for the level-up unlock list UI and a keyed container for UI objects.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using GameClass;
using GameDefine;

// 共通ユーティリティクラス
public static class TownUtility
{
	#region Constant
	// 最大値
	public const int TOWN_GRADE_MAX = 5;								// 格上げ最大
	public const int MATERIALSHOP_BUY_MAX = 10;							// 交易客最大値

	// 大メダル名の接尾辞
	public const string BIG_MEDAL_NAME_SURFIX = "_Chara";

	// AssetBundle 名
	public const string TOWN_ASSETBUNDLE	= "Town";					// Townシーン用AssetBundle名

	// エモーションのパス
	public const string TOWN_EMOTION_PATH = "Emotion/";

	// xmlファイル
	private const string NAME_AREA_DATA = "MBg";				// xml(エリア名が入っている)
	private const string NAME_BUILDING_DATA = "MBuild";		// xml(建物名が入っている)

	// ボタン系
	public static readonly Color TEXT_COLOR_ON_RUCK_MATERIAL = Color.red;	// 購入ボタン押した時のテキスト色
	#endregion

	#region Medal
	/// <summary>
	/// メダル種類 <=> スプライト名
	/// </summary>
	public static readonly string[] MEDAL_SPRITE_NAME = {
		null,
		"Icon_MedalGold",
		"Icon_MedalSilver",
		"Icon_MedalBronze",
	};
	#endregion

	#region privates
	/// <summary>
	/// Saved by RegisterCurrentTownExp and subtracted by GetAddTownExp. Register before an action
	/// that grants exp, then read the gain after the cache has been updated.
	/// </summary>
	private static int	s_register_town_exp = 0;		// 登録した時の港経験値
	#endregion

	#region Input & Move
	/// <summary>
	/// Each key marks one reason touch is blocked. Input counts as enabled only while the stack is
	/// empty. PushCantTouchStack ignores keys already present, so each key is held at most once.
	/// </summary>
	private static Stack<string>	m_cant_touch_stack	= new Stack<string>();	// ホーム画面入力可能か求めるStack
	/// <summary>
	/// Starts false, so CanMoveCamera returns false until some caller sets canMoveCamera to true,
	/// whatever the tutorial flag holds.
	/// </summary>
	private static bool				m_can_move_camera = false;	// カメラの移動可能か
	/// <summary>
	/// Starts false, so CanTouch returns false until canTouch is set, even with an empty key stack
	/// and no popup open.
	/// </summary>
	private static bool				m_can_touch = false;	// ユニットをタッチ可能か
	/// <summary>
	/// The two tutorial flags start true and act as an extra gate. CanMoveCamera and CanTouch need
	/// both the normal flag and its tutorial flag to be true.
	/// </summary>
	private static bool				m_can_move_camera_for_tutorial = true;	// チュートリアル用変数
	private static bool				m_can_touch_for_tutorial = true;
	/// <summary>
	/// Only stored and returned through isMoveCamera. No method in this class reads it to make a
	/// decision.
	/// </summary>
	private static bool				m_is_move_camera = false;				// カメラが動いているのか？
	#endregion

	#region Unit & Building
	// ユニットID <=> 建物ID
	private static readonly Dictionary<int, int> UNIT_ID_TO_BUILDING_ID = new Dictionary<int, int>()
	{
		{ (int)TownUnitId.FLOWER,		(int)TownBuildingId.FLOWER },				// 花
		{ (int)TownUnitId.MATERIAL,		(int)TownBuildingId.MATERIAL },				// 売店
		{ (int)TownUnitId.EXCHANGEBOARD,(int)TownBuildingId.TRADING },				// 交易小屋
		{ (int)TownUnitId.MATERIALSHOP,	(int)TownBuildingId.MATERIALSHOP },			// 来交易客の受付
		{ (int)TownUnitId.WINDMILL,		(int)TownBuildingId.WINDMILL },				// 風車小屋
		{ (int)TownUnitId.WAREHOUSE,	(int)TownBuildingId.WAREHOUSE },			// 倉庫
		{ (int)TownUnitId.RESTAURANT,	(int)TownBuildingId.RESTAURANT },			// お土産品屋さんの受付
		{ (int)TownUnitId.TOKUSAN,		(int)TownBuildingId.TOKUSAN },				// 特産物工房
		{ (int)TownUnitId.KARAKURI,		(int)TownBuildingId.KARAKURI },				// からくり工房
		{ (int)TownUnitId.DIVINATION,	(int)TownBuildingId.DIVINATION },			// 占いの館
	};

	// 建物ID <=> 建物管理コンポーネント
	private static readonly Dictionary<int, Type> BUILDING_ID_TO_COMPONENT = new Dictionary<int, Type>()
	{
		{ (int)TownBuildingId.FLOWER,		typeof(TownBuildingCreateFlower) },			// 花
		{ (int)TownBuildingId.MATERIAL,		typeof(TownBuildingCreateMaterial) },		// 売店
		{ (int)TownBuildingId.TRADING,		typeof(TownBuildingExchangeItem) },			// 交易小屋
		{ (int)TownBuildingId.MATERIALSHOP,	typeof(TownBuildingImportItem) },			// 来交易客の受付
		{ (int)TownBuildingId.WINDMILL,		typeof(TownBuildingStorageMaterial) },		// 風車小屋
		{ (int)TownBuildingId.WAREHOUSE,	typeof(TownBuildingStorageWarehouse) },		// 倉庫
		{ (int)TownBuildingId.RESTAURANT,	typeof(TownBuildingProcItem) },				// お土産品屋さんの受付
		{ (int)TownBuildingId.TOKUSAN,		typeof(TownBuildingProcItem) },				// 特産物工房
		{ (int)TownBuildingId.KARAKURI,		typeof(TownBuildingProcItem) },				// からくり工房
		{ (int)TownBuildingId.DIVINATION,	typeof(TownBuildingDivination) },			// 占いの館
	};

	#endregion

	#region NewTownQuest
	/// <summary>
	/// Collects quests that CheckAddQuest finds to be new against the cached quest list.
	/// CheckAddQuest only appends to it.
	/// </summary>
	private static List<UserTownQuest>	m_add_town_quest = new List<UserTownQuest>();
	/// <summary>
	/// Returns the live list rather than a copy, so callers that add or remove entries change what
	/// GetAddUserTownQuestData sees.
	/// </summary>
	public static List<UserTownQuest> addTownQuest{ get{ return m_add_town_quest; } }
	/// <summary>
	/// Compares a fresh server quest list with the cached one and appends each uncleared quest
	/// whose quest_id is not in the cache. It must run before the cache is replaced, as
	/// UpdateUserTownQuest does.
	/// </summary>
	public static void CheckAddQuest( List<UserTownQuest> _user_town_quest )
	{
		// 空だったら返す
		if( _user_town_quest == null || _user_town_quest.Count == 0 ) return;

		// 最初のデータなら何もしない
		if( GlobalObject.Instance.serverTownUserChache.user_town_quests == null ) {
			// A null cache means no quest list has been stored yet. Returning here keeps the first
			// list received from being treated as all new quests.
			return;
		}

		// サーバーから持ってきたクエストをチェックしていきます
		_user_town_quest.ForEach( (UserTownQuest new_quest) => {
			// クリアしてる場合はもう見なくていい
			if( new_quest.quest_clear_flag ) return;

			// 同じクエストがあったら追加しない
			bool has = GlobalObject.Instance.serverTownUserChache.user_town_quests.Find( (UserTownQuest old_quest) => {
				// Quests match by quest_id alone, so a cached quest whose other fields changed
				// still counts as already known.
				return old_quest.quest_id == new_quest.quest_id;
			}) != null;

			// Duplicates are checked only against the cache, not against m_add_town_quest itself.
			// Calling this twice with the same list before the cache is updated would append the
			// same quest twice.
			if( !has ) {
				addTownQuest.Add( new_quest );
			}
		});
	}

	/// <summary>
	/// A null list is ignored entirely, so neither the new-quest list nor the cache changes.
	/// </summary>
	public static void UpdateUserTownQuest( List<UserTownQuest> _quests )
	{
		if( _quests == null ) return;

		// Must come before the assignment below. Once the cache holds _quests, every incoming
		// quest would be found in it and nothing would be reported as new.
		CheckAddQuest( _quests );
		GlobalObject.Instance.serverTownUserChache.user_town_quests = _quests;

	}

	/// <summary>
	/// _id is a position in the new-quest list, not a quest id. Out-of-range positions, negative or
	/// past the end, return null instead of throwing.
	/// </summary>
	public static UserTownQuest GetAddUserTownQuestData( int _id )
	{
		if( _id < 0 || m_add_town_quest.Count <= _id ) return null;
		return m_add_town_quest[ _id ];
	}
	#endregion

	#region Area & Building & Param
	/// <summary>
	/// 港レベルパラメーターを取得
	/// </summary>
	/// <param name="_level">レベル</param>
	/// <returns>港レベルパラメーター</returns>
	public static TownParam GetTownParam( int _level )
	{
		// Returns the first town_params row whose level equals _level, or null when no row has
		// that level.
		TownParam param = GlobalObject.Instance.serverTownStaticChache.town_params.Find( tp => tp.level == _level );

		if( param == null ) return null;

		return param;
	}

	/// <summary>
	/// 指定レベルの累計経験値取得
	/// </summary>
	/// <param name="_level"></param>
	/// <returns></returns>
	public static int GetNeedTotalExp( int _level )
	{
		// Two sentinels: -1 when _level is at or below zero or above the number of rows, and 0
		// when the level is in range but no row carries it. For example, with 10 rows, level 11
		// gives -1.
		if( _level <= 0 ) return -1;
		if( _level > GlobalObject.Instance.serverTownStaticChache.town_params.Count ) return -1;

		TownParam param = GlobalObject.Instance.serverTownStaticChache.town_params.Find( tp => tp.level == _level );

		if( param == null ) return 0;

		return param.total_exp;
	}

	/// <summary>
	/// 港ランクの最大値だっていうのを知らせる
	/// </summary>
	/// <returns><c>true</c>, if town rank max was ised, <c>false</c> otherwise.</returns>
	/// <param name="_level">Level.</param>
	public static bool IsTownRankMax( int _level )
	{
		// Treats the row count as the top rank, which holds only while town_params holds one row
		// per level from 1 upward. With 10 rows, levels 10 and above return true.
		return _level >= GlobalObject.Instance.serverTownStaticChache.town_params.Count;
	}

	/// <summary>
	/// 指定IDのスタティックエリアデータ取得
	/// </summary>
	/// <param name="_area_id">エリアid</param>
	/// <returns>スタティックエリアデータ</returns>
	public static TownArea GetStaticArea( int _area_id )
	{
		// Returns null when no static area has that id.
		TownArea area_param = GlobalObject.Instance.serverTownStaticChache.town_areas.Find( ta => ta.id == _area_id );

		return area_param;
	}

	/// <summary>
	/// ユーザが持ってるエリアデータ取得
	/// </summary>
	/// <param name="_area_id">エリアid</param>
	/// <returns>ユーザが持ってるエリアデータ</returns>
	public static UserTownArea GetUserArea( int _area_id )
	{
		// Guards both the user cache and its area list, so this returns null instead of throwing
		// before the user data has loaded.
		if( GlobalObject.Instance.serverTownUserChache != null
			&& GlobalObject.Instance.serverTownUserChache.user_town_areas != null )
		{
			return GlobalObject.Instance.serverTownUserChache.user_town_areas.Find( uta => uta.area_id == _area_id );
		}

		return null;
	}

	/// <summary>
	/// 指定IDのエリアグレード取得
	/// </summary>
	/// <param name="_area_id">エリアid</param>
	/// <returns>エリアグレード</returns>
	public static int GetAreaGrade( int _area_id )
	{
		UserTownArea area = GetUserArea( _area_id );

		if( area == null )
		{
			// A missing user area is logged and reported as grade 0, which callers cannot tell
			// apart from a real grade 0.
			Debug.LogWarning( "該当するエリアIDのユーザーデータがなかった : " + _area_id );
			return 0;
		}
		
		return area.grade;
	}

	/// <summary>
	/// 指定IDのスタティック建物データ取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <returns>スタティック建物データ</returns>
	public static TownBuilding GetStaticBuilding( int _building_id )
	{
		// Returns the first static building row with this id, or null.
		TownBuilding building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find( tb => tb.id == _building_id );

		return building;
	}

	/// <summary>
	/// 指定IDの建物種類取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <returns>建物種類</returns>
	public static eBuildingType GetBuildingKind( int _building_id )
	{
		TownBuilding building = GetStaticBuilding( _building_id );

		// An unknown id maps to eBuildingType.NONE, so type checks in the level-up methods fall
		// through to their default branches.
		if( building == null ) return eBuildingType.NONE;

		return building.type;
	}

	/// <summary>
	/// 指定IDの建物名取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <returns>建物名</returns>
	public static string GetBuildingName( int _building_id )
	{
		TownBuilding building = GetStaticBuilding( _building_id );

		// Unknown ids give an empty name rather than null, so the result can be formatted straight
		// into UI text.
		if( building == null ) return string.Empty;

		return building.name;
	}

	/// <summary>
	/// 指定IDの建物レベルパラメータ取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_level">設定するレベル</param>
	/// <param name="_type">設定するレベルのタイプ</param>
	/// <returns>建物レベルパラメータ</returns>
	public static TownBuildingLevelParam GetStaticBuildingParam( int _building_id, int _level, eLevelupType _type )
	{
		// Finds the first level-param row for the building whose level column, chosen by _type,
		// equals _level. CREATE_NUM compares level_sub; SPEED, RECEIPT_NUM and SPEED_AND_CREATE
		// compare level.
		return GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.Find( tblp => {
			if( tblp.building_id != _building_id ) return false;

			int temp_level = 0;
			switch( _type )
			{
			case eLevelupType.CREATE_NUM :
				// The create-count track keeps its own level in level_sub, separate from the main
				// level column.
				temp_level = tblp.level_sub;
				break;
			case eLevelupType.SPEED :
			case eLevelupType.RECEIPT_NUM :
			case eLevelupType.SPEED_AND_CREATE :
				temp_level = tblp.level;
				break;
			default :
				// Any _type value outside the four named members matches no row, so the whole
				// search returns null.
				return false;
			}

			if( temp_level != _level ) return false;

			return true;
		});
	}

	/// <summary>
	/// 指定IDの施設建物データ取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <returns>施設建物データ</returns>
	public static UserTownBuilding GetUserBuilding( int _building_id )
	{
		// Returns null when the user does not own the building yet, which the level getters below
		// turn into 0 or 1.
		return GlobalObject.Instance.serverTownUserChache.user_town_buildings.Find( utb => utb.building_id == _building_id );
	}

	/// <summary>
	/// 指定IDの施設建物に付加されているレベル取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <returns>施設建物のレベル</returns>
	public static int GetBuildingReceiptLevel( int _building_id )
	{
		// The receipt level is the building's main level column, so it follows the same level as
		// the speed track.
		UserTownBuilding b = GetUserBuilding( _building_id );

		if( b == null ) return 0;

		return b.level;
	}

	/// <summary>
	/// 指定した生産物タイプを入庫する施設の入庫数取得
	/// </summary>
	/// <param name="_type">生産物タイプ</param>
	/// <returns>入庫数</returns>
	public static int GetBuildingReceipt( eProductionItemType _type )
	{
		// Maps the product type to its storage building (see GetBuildingId_ProductionItemType) and
		// returns that building's capacity at its current level.
		int building_id = GetBuildingId_ProductionItemType(_type);

		return GetBuildingReceipt( building_id );
	}
		/// <summary>
	/// 指定IDの施設の入庫数取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_level">レベル</param>
	/// <returns>入庫数</returns>
	public static int GetBuildingReceipt( int _building_id, int _level = 0 )
	{
		// A positive _level overrides the user's level, for example to preview capacity at the
		// next level. Zero or below means the owned level is used.
		int level = _level;

		if( level <= 0 )
		{
			level = GetBuildingReceiptLevel( _building_id );
			// A building the user does not own has level 0, so its capacity is reported as 0
			// without a table lookup.
			if( level <= 0 ) return 0;
		}

		// Capacity is read from the RECEIPT_NUM row, which matches on the main level column.
		TownBuildingLevelParam param = GetStaticBuildingParam( _building_id, level, eLevelupType.RECEIPT_NUM );

		// A level with no param row also yields 0, the same as an unowned building.
		if( param == null ) return 0;

		return param.capacity;
	}

	/// <summary>
	/// 指定した納品物の合計値取得
	/// </summary>
	/// <param name="_item_type"></param>
	/// <returns>納品物の合計値</returns>
	public static int GetTownItemTotalNum( eProductionItemType _item_type )
	{
		// A missing storage list counts as zero items instead of throwing.
		if( GlobalObject.Instance.serverTownUserChache.user_town_storage_items == null ) return 0;

		int item_num = 0;
		// Adds item_count over every storage row of the given production type. For example, rows
		// of 5 and 12 of that type give 17.
		GlobalObject.Instance.serverTownUserChache.user_town_storage_items.ForEach( _item => {
			if( _item.item_production_type == _item_type ) item_num += _item.item_count;
		});
		return item_num;
	}

	/// <summary>
	/// 建物の基本速度を取得
	/// </summary>
	/// <returns>建物の基本速度</returns>
	public static int GetMaterialCreateBaseSpeed( int _building_id )
	{
		// Guards the user cache and the create-time array, so 0 is returned before the data
		// arrives.
		if( GlobalObject.Instance.serverTownUserChache != null
			&& GlobalObject.Instance.serverTownUserChache.town_item_create_time != null )
		{
			TownItemCreateTime[] create_times = GlobalObject.Instance.serverTownUserChache.town_item_create_time;
			for( int i = 0, m = create_times.Length; i < m; i++ )
			{
				if( create_times[i].building_id == _building_id )
				{
					// Returns the create_time of the first entry for the building. Entries after
					// it for the same building are not read.
					return create_times[i].create_time;
				}
			}
		}
		
		return 0;
	}

	/// <summary>
	/// 指定した交換アイテム取得
	/// </summary>
	/// <param name="_exchange_index">交換アイテムのインデックス</param>
	/// <returns>交換アイテム</returns>
	public static UserTownExchangeItem GetExchangeItem( int _exchange_index )
	{
		// Returns null when the exchange list has not been received.
		if( GlobalObject.Instance.serverTownUserChache.user_town_exchange_items == null ) return null;

		// Exchange items are addressed by order_num, and only the first row with that order number
		// is returned.
		return GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.Find( item => item.order_num == _exchange_index );
	}

	/// <summary>
	/// 指定した交換アイテムの表示状態取得
	/// </summary>
	/// <param name="_exchange_index">交換アイテムのインデックス</param>
	/// <returns>表示状態</returns>
	public static eExchangePaperDisp GetExchangeItemFlag( int _exchange_index )
	{
		// The order of the checks decides the result: missing gives None, then exchanged gives
		// Break, then reserved gives Exchanging, and anything else is Active.
		UserTownExchangeItem item = GetExchangeItem( _exchange_index );

		if( item == null ) return eExchangePaperDisp.None;
		// isExchanged is true for a RESERVE_WAIT item whose exchange time is still in the future.
		// A RESERVE_WAIT item whose time has passed falls through to Active.
		if( isExchanged( item ) ) return eExchangePaperDisp.Break;
		if( isReserved( item ) ) return eExchangePaperDisp.Exchanging;

		return eExchangePaperDisp.Active;
	}

	/// <summary>
	/// 次の商館登録時刻をミリ秒で取得
	/// </summary>
	/// <returns>次の商館登録時刻</returns>
	public static long GetNextShopRegisterTimeMilliSec()
	{
		// shop_register_time is parsed by OKUtility into Unix milliseconds. Without a user_town
		// record the result is 0.
		if( GlobalObject.Instance.serverTownUserChache.user_town != null )
		{
			return OKUtility.GetUnixTimeMilliSec( GlobalObject.Instance.serverTownUserChache.user_town.shop_register_time );
		}

		return 0;
	}

	/// <summary>
	/// 商館リスト更新までの残り時間をミリ秒で取得
	/// </summary>
	/// <returns>残り時間(ミリ秒)</returns>
	public static long GetImportItemListRemainTimeMilliSec()
	{
		// Goes negative once the register time has passed, and also when no user_town exists,
		// because the first term is then 0.
		return GetNextShopRegisterTimeMilliSec() - GetServerTimeMilliSec();
	}

	/// <summary>
	/// 所持しているタウンアイテムのリスト取得
	/// </summary>
	/// <returns>タウンアイテムのリスト</returns>
	public static List<UserTownStorageItem> GetTownItemList()
	{
		// A new list is built on each call, so callers may change it without touching the cache.
		List<UserTownStorageItem> list = new List<UserTownStorageItem>();

		if( GlobalObject.Instance.serverTownUserChache.user_town_storage_items == null ) return list;

		GlobalObject.Instance.serverTownUserChache.user_town_storage_items.ForEach( item => {
			// Keeps only rows whose production type is the enum's default (zero) value. Every
			// other production type is skipped.
			if( item.item_production_type != default(eProductionItemType) ) return;
			// Rows with a zero count are left out, so the list holds only items actually held.
			if( item.item_count == 0 ) return;

			list.Add( item );
		});

		return list;
	}

	/// <summary>
	/// 所持しているタウンアイテムの合計数取得
	/// </summary>
	/// <returns>タウンアイテムの合計数</returns>
	public static int GetTownItemNum()
	{
		// Sums the same filtered rows as GetTownItemList, so zero-count rows and rows of other
		// production types never add to the total.
		List<UserTownStorageItem> list = GetTownItemList();

		int item_num = 0;
		list.ForEach( item => {
			item_num += item.item_count;
		});

		return item_num;
	}

	/// <summary>
	/// 指定した生産物タイプを入庫する施設のレベル取得
	/// </summary>
	/// <param name="_item_type">生産物タイプ</param>
	/// <param name="_type">レベルのタイプ</param>
	/// <returns>レベル</returns>
	public static int GetBuildingLevel( eProductionItemType _item_type, eLevelupType _type )
	{
		// Resolves the storage building for the product type first, then reads that building's
		// level for the given track.
		int building_id = GetBuildingId_ProductionItemType( _item_type );

		return GetBuildingLevel( building_id, _type );
	}

	/// <summary>
	/// 指定IDの施設のレベル取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_type">レベルのタイプ</param>
	/// <returns>レベル</returns>
	public static int GetBuildingLevel( int _building_id, eLevelupType _type )
	{
		int level = 0;

		// Finds the user's row for the building and, inside the predicate, records the level
		// column that belongs to _type. An unknown _type matches nothing, so 0 is returned.
		UserTownBuilding user_building = GlobalObject.Instance.serverTownUserChache.user_town_buildings.Find( building => {
			if( building.building_id != _building_id ) return false;

			switch( _type )
			{
			case eLevelupType.SPEED :
			case eLevelupType.RECEIPT_NUM :
				// SPEED and RECEIPT_NUM share the main level column.
				level = building.level;
				return true;
			case eLevelupType.CREATE_NUM :
			case eLevelupType.SPEED_AND_CREATE :
				// SPEED_AND_CREATE reads level_sub here, so its level comes from the create-count
				// column.
				level = building.level_sub;
				return true;
			default :
				return false;
			}
		});

		// An unowned building, or an unknown _type, reports level 0.
		if( user_building == null ) return 0;

		return level;
	}

	/// <summary>
	/// 倉庫系の建物ID取得
	/// </summary>
	/// <param name="_building_kind">建物種類</param>
	/// <returns>建物ID</returns>
	public static int GetReceiptBuildingID( eBuildingType _building_kind )
	{
		// Only the two item-box kinds are accepted. Every other kind returns 0 without searching.
		if( _building_kind != eBuildingType.ITEMBOX && _building_kind != eBuildingType.ITEMBOX_JUNIOR ) return 0;

		// Returns the id of the first static building of that kind.
		TownBuilding building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find( tb => tb.type == _building_kind );

		if( building == null ) return 0;

		return building.id;
	}

	/// <summary>
	/// 指定IDの施設の最大レベル取得
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_type">レベルのタイプ</param>
	/// <returns>最大レベル</returns>
	public static int GetBuildingLevelMax( int _building_id, eLevelupType _type )
	{
		// The maximum starts at 1, so a building with no param rows still reports a top level of
		// 1.
		int level_max_value = 1;

		GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.ForEach( building => {
			// Rows of other buildings are skipped, and an unknown _type leaves the maximum at 1.
			if( building.building_id != _building_id ) return;

			int level = 0;
			switch( _type )
			{
			case eLevelupType.CREATE_NUM :
				level = building.level_sub;
				break;
			case eLevelupType.SPEED :
			case eLevelupType.RECEIPT_NUM :
			case eLevelupType.SPEED_AND_CREATE :
				level = building.level;
				break;
			default :
				return;
			}

			// The result is the largest value seen in the chosen column. For example, rows with
			// level 1, 2 and 5 give 5.
			level_max_value = Math.Max( level_max_value, level );
		});

		return level_max_value;
	}

	/// <summary>
	/// 指定レベルの次のレベルが存在するかチェック
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_level">現在のレベル</param>
	/// <param name="_type">レベルのタイプ</param>
	/// <returns>次のレベルがあればtrue</returns>
	public static bool CheckTownBuildingLevelup( int _building_id, int _level, eLevelupType _type )
	{
		// True only when a row exists at _level + 1 in the column chosen by _type. Find is used
		// only to stop at the first hit; its return value is ignored.
		bool enable_levelup = false;

		GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.Find( building => {
			if( building.building_id != _building_id ) return false;

			switch( _type )
			{
			case eLevelupType.CREATE_NUM :
				// CREATE_NUM looks for a row one step up in level_sub. For example, _level 3 needs
				// a row with level_sub 4.
				if( building.level_sub == _level + 1 )
				{
					enable_levelup = true;
					return true;
				}
				break;
			case eLevelupType.SPEED :
			case eLevelupType.RECEIPT_NUM :
			case eLevelupType.SPEED_AND_CREATE :
				// The other three types look one step up in the main level column.
				if( building.level == _level + 1 )
				{
					enable_levelup = true;
					return true;
				}
				break;
			}

			return false;
		});

		return enable_levelup;
	}

	/// <summary>
	/// 施設がレベルアップ可能かチェック
	/// </summary>
	/// <param name="_buildingId">建物id</param>
	/// <param name="_levelupType">レベルアップのタイプ</param>
	/// <returns>レベルアップ可能ならtrue</returns>
	public static bool CheckTownBuildingLevelup( int _buildingId, eLevelupType _levelupType )
	{
		// Gathers the building kind, the current and top level for the track, the town stocks of
		// material and flowers, and the cost of the next level before choosing which stock pays.
		eBuildingType building_type = GetBuildingKind( _buildingId );
		int level = GetBuildingLevel( _buildingId, _levelupType );
		// Compared with the current level just below. Because the top level is at least 1, a
		// building at level 1 with no param rows cannot level up.
		int level_max = GetBuildingLevelMax( _buildingId, _levelupType );

		// 最大レベルなら不可
		if( level >= level_max ) return false;

		// Both stocks are read up front because the release-level branch below checks one of them
		// again, depending on use_material.
		int material_num = GetTownItemTotalNum( eProductionItemType.PRODUCTION_TYPE_MATERIAL );
		int flower_num = GetTownItemTotalNum( eProductionItemType.PRODUCTION_TYPE_FLOWER );
		// Cost of the step from level to level + 1, looked up in the column that fits the building
		// kind and track.
		int need_num = GetNeedLevelupItemNum( _buildingId, building_type, _levelupType, level );
		int have_num = 0;
		int release_level = 0;
		bool use_material = false;

		// Chooses which stock pays for the levelup and the town level that unlocks it. The flower
		// building in SPEED_AND_CREATE mode and both item boxes pay with material, as the levelup
		// popup shows. The other material and speed cases pay with flowers. PROCESSED_ITEM pays
		// with ring and has no unlock level.
		if( building_type == eBuildingType.CREATE_MATERIAL )
		{
			if( _levelupType == eLevelupType.SPEED_AND_CREATE )
			{
				// The flower-track helper returns 0 when the next level is already unlocked by
				// town level, the unlock level when it is not yet reached, and -1 when no row
				// exists.
				release_level = CheckLevelCapFlowerBuilding( _buildingId, level + 1 );
				// Only the FLOWER building pays with material on this track. Other CREATE_MATERIAL
				// buildings pay with flowers.
				if( _buildingId == (int)TownBuildingId.FLOWER )
				{
					have_num = material_num;
					use_material = true;
				}
				else
				{
					have_num = flower_num;
				}
			}
			else
			{
				have_num = flower_num;
				// For SPEED and CREATE_NUM the helper reads the matching level and unlock columns.
				// Any other type returns -1, which skips the unlock check.
				release_level = CheckLevelCapMaterialBuilding( _buildingId, level + 1, _levelupType );
			}
		}
		else if( building_type == eBuildingType.ITEMBOX_JUNIOR )
		{
			have_num = material_num;
			// GetLevelCapWarehouse returns the raw unlock level even when it is already reached,
			// so the release-level branch below always runs when a row exists.
			release_level = GetLevelCapWarehouse( _buildingId, level + 1, _levelupType );
			use_material = true;
		}
		else if( building_type == eBuildingType.ITEMBOX )
		{
			have_num = material_num;
			release_level = GetLevelCapWarehouse( _buildingId, level + 1, _levelupType );
			use_material = true;
		}
		else if( building_type == eBuildingType.PROCESSED_ITEM )
		{
			// Processed-item buildings pay with the user's ring balance from the general user
			// cache instead of town stock.
			have_num = ServerCache.cacheUserData.ring;
			release_level = 0;
		}

		// 解放レベルがある場合
		if( release_level > 0 )
		{
			// Locked by town level: the next level's unlock level is above the user's current town
			// level.
			if( release_level > GlobalObject.Instance.serverTownUserChache.user_town.level ) return false;

			if( use_material )
			{
				// With an unlock level present, the cost is checked against the chosen stock
				// directly rather than against have_num. For example, a cost of 30 with 25
				// materials returns false.
				if( need_num > material_num ) return false;
			}
			else if( need_num > flower_num )
			{
				return false;
			}

			return true;
		}

		// Reached when no unlock level applies (0 or -1). For example, a flower-paid step costing
		// 12 with 15 flowers returns true. Building kinds not named above keep have_num at 0, so
		// any positive cost fails.
		return need_num <= have_num;
	}

	/// <summary>
	/// 港ランクで施設がレベルアップ可能かチェック
	/// </summary>
	/// <param name="_building_id">建物id</param>
	/// <param name="_lvup_type">レベルアップのタイプ</param>
	/// <returns>レベルアップ可能ならtrue</returns>
	public static bool CheckEnableLevelUpByRank( int _building_id, eLevelupType _lvup_type )
	{
		// Answers only whether the town level allows the next step, ignoring item costs.
		eBuildingType building_type = GetBuildingKind( _building_id );
		int level = GetBuildingLevel( _building_id, _lvup_type );
		int release_level = 0;

		if( building_type == eBuildingType.CREATE_MATERIAL )
		{
			if( _lvup_type == eLevelupType.SPEED_AND_CREATE )
			{
				release_level = CheckLevelCapFlowerBuilding( _building_id, level + 1 );
			}
			else
			{
				release_level = CheckLevelCapMaterialBuilding( _building_id, level + 1, _lvup_type );
			}
			// For CREATE_MATERIAL, 0 means already unlocked. -1, no row, falls to the check below
			// and returns false.
			if( release_level == 0 ) return true;
		}
		else if( building_type == eBuildingType.ITEMBOX_JUNIOR )
		{
			// For the item boxes, a non-RECEIPT_NUM track gives -1 and thus false. Otherwise the
			// raw unlock level is compared with the town level below.
			release_level = GetLevelCapWarehouse( _building_id, level + 1, _lvup_type );
		}
		else if( building_type == eBuildingType.ITEMBOX )
		{
			release_level = GetLevelCapWarehouse( _building_id, level + 1, _lvup_type );
		}
		else if( building_type == eBuildingType.PROCESSED_ITEM )
		{
			// Processed-item buildings have no rank unlock here, so they always get false from the
			// check below, as do unlisted kinds.
			release_level = 0;
		}

		// For the CREATE_MATERIAL branch, the Check* helpers return 0 when the level is already
		// unlocked, which returns true above. Only GetLevelCapWarehouse returns the raw
		// unlock level.
		if( release_level <= 0 ) return false;

		// For example, an unlock level of 7 with town level 7 gives true, and with town level 6
		// gives false.
		return release_level <= GlobalObject.Instance.serverTownUserChache.user_town.level;
	}

	/// <summary>
	/// レベルアップに必要なアイテム数取得
	/// </summary>
	/// <param name="_buildingId">建物id</param>
	/// <param name="_buildingType">建物種類</param>
	/// <param name="_levelupType">レベルアップのタイプ</param>
	/// <param name="_level">現在のレベル</param>
	/// <returns>必要なアイテム数</returns>
	public static int GetNeedLevelupItemNum( int _buildingId, eBuildingType _buildingType, eLevelupType _levelupType, int _level )
	{
		// Dispatches to the lookup that fits the building kind and track. Every lookup targets
		// _level + 1, so the result is the price of the next step.
		if( _buildingType == eBuildingType.CREATE_MATERIAL )
		{
			// The flower track's cost is read from sub_need_exp through a CREATE_NUM lookup on
			// level_sub, which matches GetBuildingLevel reading level_sub for SPEED_AND_CREATE.
			if( _levelupType == eLevelupType.SPEED_AND_CREATE ) return GetNeedMaterialCreateFlowerBuilding( _buildingId, _level + 1 );
			if( _levelupType == eLevelupType.SPEED ) return GetCreateMaterialNeedSpeedLevelupParam( _buildingId, _level + 1 );
			if( _levelupType == eLevelupType.CREATE_NUM ) return GetCreateMaterialNeedCreateNumLevelupParam( _buildingId, _level + 1 );
		}
		else
		{
			if( _buildingType == eBuildingType.ITEMBOX_JUNIOR || _buildingType == eBuildingType.ITEMBOX )
			{
				// Both item-box kinds use the receipt cost whatever _levelupType is.
				return GetWarehouseNeedReceiptLevelupParam( _buildingId, _level + 1 );
			}
			if( _buildingType == eBuildingType.PROCESSED_ITEM )
			{
				// Processed-item buildings support only the SPEED and CREATE_NUM tracks. Other
				// tracks fall to the final 0.
				if( _levelupType == eLevelupType.SPEED ) return GetProcessedGoodBuildingsNeedSpeedLevelupParam( _buildingId, _level + 1 );
				if( _levelupType == eLevelupType.CREATE_NUM ) return GetProcessedGoodBuildingsNeedCreateNumLevelupParam( _buildingId, _level + 1 );
			}
		}

		// Reached for unsupported kind and track pairs. A cost of 0 lets CheckTownBuildingLevelup
		// pass its final stock comparison.
		return 0;
	}

	/// <summary>
	/// 指定ユニットの未クリアのクエスト取得
	/// </summary>
	/// <param name="_unit_type">ユニットタイプ</param>
	/// <param name="_unit_id">ユニットID</param>
	/// <returns>クエスト</returns>
	public static UserTownQuest GetUserTownQuest( int _unit_type, int _unit_id )
	{
		// Returns null when no quest list is cached.
		if( GlobalObject.Instance.serverTownUserChache.user_town_quests == null ) return null;
		// Only unit type 1 is handled. Every other type returns null without searching.
		if( _unit_type != 1 ) return null;

		foreach( UserTownQuest quest in GlobalObject.Instance.serverTownUserChache.user_town_quests )
		{
			if( quest.quest_clear_flag ) continue;
			// Returns the first uncleared quest, in cache order, whose npc_id equals the unit id.
			if( quest.npc_id == _unit_id ) return quest;
		}

		return null;
	}

	/// <summary>
	/// 生産物タイプから入庫する建物ID取得
	/// </summary>
	/// <param name="_type">生産物タイプ</param>
	/// <returns>建物ID</returns>
	private static int GetBuildingId_ProductionItemType( eProductionItemType _type )
	{
		// Flower and material products go to the ITEMBOX_JUNIOR building. Every other product
		// type, NONE included, goes to ITEMBOX.
		eBuildingType building_kind;
		switch( _type )
		{
		case eProductionItemType.PRODUCTION_TYPE_FLOWER :
		case eProductionItemType.PRODUCTION_TYPE_MATERIAL :
			building_kind = eBuildingType.ITEMBOX_JUNIOR;
			break;
		default :
			building_kind = eBuildingType.ITEMBOX;
			break;
		}

		// Takes the first static building of that kind. A missing one gives 0, so later lookups by
		// that id find nothing.
		TownBuilding building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find( tb => tb.type == building_kind );

		if( building == null ) return 0;

		return building.id;
	}

	/// <summary>
	/// 必要アイテムが足りているかチェック
	/// </summary>
	/// <param name="_exchange_index">交換アイテムのインデックス</param>
	/// <returns></returns>
	public static bool CheckNeedItem( int _exchange_index )
	{
		// Walks every exchange row with this order number and fails on the first one whose needed
		// item is short.
		foreach( UserTownExchangeItem item in GlobalObject.Instance.serverTownUserChache.user_town_exchange_items )
		 {
			if( _exchange_index != item.order_num ) continue;
			// GetItemNum checks town storage first, then general user items, so a needed item can
			// come from either store.
			int have_need_item_num = GetItemNum( item.need_item_id );
			if( have_need_item_num < item.need_item_count ) {
				return false;
			}
		}
		
		// Also returned when no row has this order number, so an unknown index counts as
		// satisfied.
		return true;
	}
	
	/// <summary>
	/// 最高値に到達しているかどうか
	/// </summary>
	/// <param name="_exchange_index">交換アイテムのインデックス</param>
	/// <returns></returns>
	public static bool CheckHaveMax( int _exchange_index )
	{
		// Only the first row with a matching order number decides the result, because both
		// branches below return.
		foreach( UserTownExchangeItem item in GlobalObject.Instance.serverTownUserChache.user_town_exchange_items )
		{
			if( _exchange_index != item.order_num ) continue;
			// The reward item is looked up in town storage first. Its cap comes from the item
			// type's maximum in the game data.
			UserTownStorageItem item_storage = GlobalObject.Instance.serverTownUserChache.user_town_storage_items.Find( (UserTownStorageItem itm) => {
				return itm.item_id == item.item_id;
			});
			if( item_storage != null ) {
				// For example, 99 held with a type maximum of 99 returns true.
				return item_storage.item_count >= TownUtility.GetItemMax( item_storage.item_type );
			}
			
			// Reached when the item is not in town storage. The general user item list is checked
			// against the same type cap.
			ItemInfo.ItemData item_data = Array.Find( ServerCache.cacheGameData.itemInfo.userItems, (ItemInfo.ItemData itm) => {
					return itm.item_id == item.item_id;
			});
			if( item_data != null ) {
				return item_data.count >= TownUtility.GetItemMax( item_data.item_type );
			}
			
		}
		
		// False when no row matches the index, or when the matching row's item exists in neither
		// store.
		return false;
	}

	/// <summary>
	/// Townが有効か知らせる
	/// </summary>
	/// <returns><c>true</c>, if town enable was ised, <c>false</c> otherwise.</returns>
	public static bool IsTownEnable( )
	{
		// Delegates to the function-release manager's TOWN switch.
		return FunctionReleaseManager.Instance.IsEnable( FunctionReleaseManager.eFunction.TOWN );
	}
	#endregion

	#region item

	/// <summary>
	/// アイテムの最大数取得
	/// </summary>
	/// <param name="_item_type"></param>
	/// <returns>アイテムの最大値</returns>
	public static int GetItemMax( GameClass.ItemInfo.eItemType _item_type )
	{
		// The cap per item type comes from the cached item-max table in the game data.
		return ServerCache.cacheGameData.itemMaxData.getItemTypeMax( _item_type );
	}

	#endregion

	#region Exp & TownLevel
	/// <summary>
	/// 港ランクが上がるまでのEXPを返す
	/// </summary>
	/// <returns>次のレベルに上がるまでのexp</returns>
	public static int GetTownLevelNextExp()
	{
		// Uses the next level's cumulative total_exp, so the result is the exp still missing. For
		// example, total 500 at the next level with 380 exp gives 120.
		int nextLevel = GlobalObject.Instance.serverTownUserChache.user_town.level + 1;

		TownParam param = GlobalObject.Instance.serverTownStaticChache.town_params.Find( tp => tp.level == nextLevel );
		if( param != null )
		{
			return param.total_exp - GlobalObject.Instance.serverTownUserChache.user_town.exp;
		}

		// No row for the next level, as at the top rank, gives 0.
		return 0;
	}

	/// <summary>
	/// 港ランクが上がるまでのEXP割合を返す
	/// </summary>
	/// <returns></returns>
	public static float GetTownLevelNextExpRate()
	{
		// Computes progress through the current level as a fraction between the current level's
		// total and the next level's total.
		int nowLevel = GlobalObject.Instance.serverTownUserChache.user_town.level;

		TownParam param = GlobalObject.Instance.serverTownStaticChache.town_params.Find( tp => tp.level == ( nowLevel+1 ) );
		if( param != null )
		{
			int needExp = GetNeedTotalExp( nowLevel );
			// For example, totals of 300 for the current level and 500 for the next, with 380 exp,
			// give (380 - 300) / (500 - 300) = 0.4.
			return (float)( GlobalObject.Instance.serverTownUserChache.user_town.exp - needExp ) / (float)( param.total_exp - needExp );
		}
		
		// With no next-level row, as at the top rank, the bar is reported full.
		return 1.0f;
	}

	/// <summary>
	/// 現在のTownのexpを登録する
	/// </summary>
	public static void RegisterCurrentTownExp()
	{
		// Overwrites any earlier snapshot, so only the most recent registration counts.
		s_register_town_exp = GlobalObject.Instance.serverTownUserChache.user_town.exp;
	}

	/// <summary>
	/// 追加したTownのexpを取得する
	/// </summary>
	/// <returns>追加したTownのexp</returns>
	public static int GetAddTownExp()
	{
		// For example, 1200 saved and 1350 now gives 150. Before any registration the saved value
		// is 0, so the whole exp is returned.
		return GlobalObject.Instance.serverTownUserChache.user_town.exp - s_register_town_exp;
	}

	/// <summary>
	/// お知らせマークを付けるか建物
	/// </summary>
	/// <param name="building_id"></param>
	/// <returns></returns>
	public static bool CheckTownQuestEnable( int building_id )
	{
		// Only the first quest whose rewards include this building decides the result. Later
		// quests are never checked.
		foreach( UserTownQuest town_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests )
		{
			// 報酬にこの建物が含まれるクエストか
			TownQuestReward reward = Array.Find( town_quest.rewards, ( TownQuestReward tq_r ) => {
				return tq_r.quest_reward_type == eTownQuestRewardType.TOWN_BUILDING && tq_r.quest_reward_id == building_id;
			});

			if( reward == null ) continue;

			UserTownUnitAction req_unit_action =
				GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.Find(
					( UserTownUnitAction x ) => { 
						return x.quest_id == town_quest.quest_id;
					}
				);

			// The mark is on only if some unit action carries that quest's id.
			return ( req_unit_action != null );
		}

		// No quest rewards this building.
		return false;
	}			

	#endregion

	#region AssetBundle

	/// <summary>
	/// AssetBundle開く
	/// </summary>
	/// <param name="path">開くAssetBundle名</param>
	/// <returns>成功か失敗か</returns>
	public static bool OpenAssetBundle( string path )
	{
		// An empty path fails. Any other path returns true, whether the bundle was just opened or
		// was already open.
		if( string.IsNullOrEmpty( path ) ) return false;

		//ローカルリストにないかチェック
		if( !ResourceManager.IsOpenAB( path ) )
		{
			//ローカルリストに入る前にマネージャーにbundle入れる
			if( TownManager.instance != null )
			{
				// The bundle is handed to TownManager only on first open, and only while a
				// TownManager instance exists.
				TownManager.instance.AddOpenAB( path );
			}

			//通常読み込み
			ResourceManager.OpenAB( path );
		}
		
		// Success reflects only that a path was given, not whether ResourceManager managed to load
		// the bundle.
		return true;
	}

	/// <summary>
	/// AssetBundleからオブジェクト取得
	/// </summary>
	/// <param name="path">開くAssetBundle名</param>
	/// <param name="assetName">アセット名</param>
	/// <returns>GameObject　失敗時null</returns>
	public static GameObject LoadAssetBundle( string path, string assetName )
	{
		// An empty asset name gives null before any bundle is opened.
		if( string.IsNullOrEmpty( assetName ) ) return null;

		// OpenAssetBundle fails only for an empty path, so this branch runs only in that case.
		if( !OpenAssetBundle( path ) )
		{
			Debug.LogWarning( path + " is opened " );
			return null;
		}
		else
		{
			// Loads the named GameObject from the bundle. The result may be null if
			// ResourceManager finds no such asset.
			return ResourceManager.LoadToAB<GameObject>( path, assetName, true );
		}
	}

	/// <summary>
	/// AssetBundle閉じる
	/// </summary>
	/// <param name="path">閉じるAssetBundle名</param>
	public static void CloseAssetBundle( string path )
	{
		if( string.IsNullOrEmpty( path ) ) return;

		if( ResourceManager.IsOpenAB( path ) )
		{
		}
	}

	#endregion

	#region Effect
	/// <summary>
	/// 港Expが増えるエフェクトを作成
	/// </summary>
	/// <returns></returns>
	public static TownEffectSpline CreateExpEffect()
	{
		// Creates the spline effect registered under "expMove" through TownEffectManager, which
		// must exist by then.
		return TownEffectManager.instance.CreateEffect<TownEffectSpline>( "expMove" );
	}

	/// <summary>
	/// 港Expが増えるエフェクトを作成
	/// </summary>
	/// <param name="worldPos"></param>
	/// <param name="add_exp"></param>
	/// <returns></returns>
	public static TownEffectSpline CreateExpEffect( Vector3 worldPos, int add_exp )
	{
		//座標はHeader基準なのでHeaderに変換
		TownStatus status = HeaderMenuController.instance.townStatus;

		//箱庭からtownStatus
		Vector3 local_pos = status.hakoniwaTrans.InverseTransformPoint( worldPos );
		// The start point is moved up 150 units in that local space, and z is flattened so the
		// spline runs on the UI plane.
		local_pos.y += 150;
		local_pos.z = 0;

		// The world position has now been converted, so the shared local-space routine builds the
		// effect.
		return CreateExpEffectByLocal( local_pos, add_exp );
	}

	public static TownEffectSpline CreateExpEffectByLocal( Vector3 local_pos, int add_exp )
	{
		// The status is captured by the end callback, so the exp animation plays on the same
		// status object the flight started from.
		TownStatus status = HeaderMenuController.instance.townStatus;
		// Only x and y of the start point are used, since the spline works in 2D.
		Vector2 destLocalPos = new Vector2( local_pos.x, local_pos.y );
		Vector2 endPos = Vector2.zero;
		// 終点は箱庭の位置
		endPos = (Vector2)status.hakoniwaTrans.localPosition;

		// May be null if the effect cannot be created. The method then returns null and no exp
		// animation is played.
		TownEffectSpline effect = CreateExpEffect();
		if( effect != null )
		{
			// Parenting comes before SetSplineParam, so the start and end points are read in the
			// new parent's space.
			effect.SetParent( HeaderMenuController.instance.townStatus.hakoniwaTrans );
			effect.SetSplineParam( destLocalPos, endPos, new Vector3( 0.3f, -10f, 50f ), 0.6f );

			// Runs when the flight ends and plays the exp gain for add_exp on the status display.
			effect.endFunc = () => {
				//指定の場所に飛んできたらEXP加算演出する
				status.PlayGetHakoniwaExp( add_exp );
			};

			// The effect moves only after RequestStart, so it can be set up fully beforehand.
			effect.RequestStart();
		}

		return effect;
	}
	#endregion

	#region time
	/// <summary>
	/// [時]:分:秒で返す(秒で指定)
	/// </summary>
	/// <param name="_second">秒</param>
	/// <returns>[時]:分:秒</returns>
	public static string ConvTimeString( long _second )
	{
		// Negative durations are clamped to zero, so an expired timer shows "0:00:00".
		if( _second < 0 ) _second = 0;

		// For example, 3725 seconds gives hour 1 with 125 left, then minute 2 and second 5.
		long hour = _second / 3600;
		_second = _second % 3600;
		
		long minute = _second / 60;
		_second = _second % 60;

		long sec = _second;

		// Hours are not padded and may exceed 24, while minutes and seconds are padded to two
		// digits, so 3725 gives "1:02:05".
		return hour.ToString() + ":" + minute.ToString( "D2" ) + ":" + sec.ToString( "D2" );
	}

	/// <summary>
	/// ms指定でtimeStringに変更
	/// </summary>
	/// <param name="_milliSec">ミリ秒単位</param>
	/// <returns>[時]:分:秒</returns>
	public static string ConvTimeStringMilliSec( long _milliSec )
	{
		// Milliseconds are scaled to seconds as a float and truncated, so 90500 ms gives 90
		// seconds, "0:01:30".
		return ConvTimeString( (long)( _milliSec * 0.001f ) );
	}

	/// <summary>
	/// 現在のサーバ時刻をミリ秒で取得
	/// </summary>
	/// <returns>現在のサーバ時刻</returns>
	public static long GetServerTimeMilliSec()
	{
		// Delegates to GlobalObject's server clock rather than the device clock, so timers follow
		// server time.
		return GlobalObject.Instance.GetServerTimeMilliSec();
	}

	/// <summary>
	/// 現在のサーバ時刻を秒で取得
	/// </summary>
	/// <returns>現在のサーバ時刻(秒)</returns>
	public static int GetServerTimeSec()
	{
		// Narrowed to int so the result matches the int finish times in the user cache.
		return (int)GlobalObject.Instance.GetServerTimeSec();
	}

	/// <summary>
	/// 残り時間を計算
	/// </summary>
	/// <param name="_text"></param>
	/// <returns></returns>
	public static int GetRemainTimeSec( string _text )
	{
		// The target time string is parsed to Unix seconds. A result of zero or below means the
		// time has passed.
		return (int)OKUtility.GetUnixTimeSec( _text ) - GetServerTimeSec();
	}

	public static int GetRemainTimeSec( int _targetTime )
	{
		// Positive while the target is in the future, zero or negative once it is reached.
		return _targetTime - GetServerTimeSec();
	}

	#endregion

	#region Input & Camera
	/// <summary>
	/// 入力ストップのスタッククリア
	/// </summary>
	public static void ClearTouchStack()
	{
		// Drops every key at once, whichever code pushed it.
		if( m_cant_touch_stack.Count > 0 )
		{
			m_cant_touch_stack.Clear();
		}
	}

	/// <summary>
	/// 入力ストップのスタック追加
	/// </summary>
	/// <param name="key">スタック追加するキー</param>
	public static void PushCantTouchStack( string key )
	{
		// 存在チェック
		if( m_cant_touch_stack.Contains( key ) ) return;

		// Reached only for a key not already in the stack, which keeps one entry per key.
		m_cant_touch_stack.Push( key );
	}

	/// <summary>
	/// 入力ストップのスタック削除
	/// </summary>
	/// <param name="key">削除するキー</param>
	public static void PopCantTouchStack( string key )
	{
		// 何もないと余計なものを消さないようにしよう
		if( m_cant_touch_stack.Count == 0 ) return;
		// トップにあるとき消そう
		if( m_cant_touch_stack.Peek() != key ) return;
		// 存在チェック
		if( !m_cant_touch_stack.Contains( key ) ) return;

		// Removes the top entry, which is the given key.
		m_cant_touch_stack.Pop();
	}

	/// <summary>
	/// 触れるかどうか
	/// </summary>
	/// <returns><c>true</c>, if executable was ised, <c>false</c> otherwise.</returns>
	public static bool IsEnableTouch()
	{
		// Touch is enabled only while no blocking key remains.
		return m_cant_touch_stack.Count == 0;
	}


	public static bool canMoveCamera{
		get{ return m_can_move_camera; }
		set{ m_can_move_camera = value; }
	}

	public static bool canMoveCameraForTutorial{
		get{ return m_can_move_camera_for_tutorial; }
		set{ m_can_move_camera_for_tutorial = value; }
	}

	public static bool canTouch{
		get{ return m_can_touch; }
		set{ m_can_touch = value; }
	}
	public static bool canTouchForTutorial{
		get{ return m_can_touch_for_tutorial; }
		set{ m_can_touch_for_tutorial = value; }
	}

	public static bool isMoveCamera {
		get{ return m_is_move_camera; }
		set{ m_is_move_camera = value; }
	}

	/// <summary>
	/// Combines the live checks: no connection in progress, no popup open in the town scene, both
	/// touch flags set and an empty key stack.
	/// </summary>
	public static bool CanTouch()
	{
		// 接続中は余計なのが反応しないように
		if( CWww.IsConnecting() ) return false;
		// シーンがヌルならダメよ
		if( TownManager.instance != null && TownManager.instance.sceneRoot != null )
		{
			// ポップアップが開いていたら触れない
			if( TownManager.instance.sceneRoot.popupStack.Count > 0 ) return false;
		}

		return canTouch && canTouchForTutorial && IsEnableTouch();
	}

	public static bool CanMoveCamera()
	{
		// Both the normal flag and the tutorial flag must be true.
		return canMoveCamera && canMoveCameraForTutorial;
	}
	#endregion

	#region ExchangeItem
	/// <summary>
	/// 指定した交換アイテムが交換待ちか
	/// </summary>
	/// <param name="_item"></param>
	/// <returns></returns>
	public static bool isReserveWait( this UserTownExchangeItem _item )
	{
		// Waiting and past its exchange time. This is the complement of isExchanged within the
		// RESERVE_WAIT state.
		return ( _item.reserved_state == (int)ExchangeState.RESERVE_WAIT && GetRemainTimeSec( _item.exchangeTimeSec ) <= 0 );
	}

	/// <summary>
	/// 指定した交換アイテムが交換予約中か
	/// </summary>
	/// <param name="_item"></param>
	/// <returns></returns>
	public static bool isReserved( this UserTownExchangeItem _item )
	{
		// Depends only on the state field, not on time.
		return ( _item.reserved_state == (int)ExchangeState.RESERVED );
	}

	/// <summary>
	/// 指定した交換アイテムが交換済みか
	/// </summary>
	/// <param name="_item"></param>
	/// <returns></returns>
	public static bool isExchanged( this UserTownExchangeItem _item )
	{
		// RESERVE_WAIT with time still remaining. GetExchangeItemFlag shows such items as Break.
		return ( _item.reserved_state == (int)ExchangeState.RESERVE_WAIT
			&& GetRemainTimeSec( _item.exchangeTimeSec ) > 0 );
	}
	#endregion

	#region PNG
	/// <summary>
	/// png画像読み込んで返す
	/// </summary>
	/// <param name="_path"></param>
	/// <returns></returns>
	public static Texture2D ReadPng( string _path )
	{
		// The whole file is read into memory, and a missing or unreadable path throws from the
		// file stream.
		byte[] bytes = ReadPngFile( _path );
		
		// A PNG holds an 8-byte signature and then the IHDR chunk's length and type, so width
		// starts at byte 16.
		int pos = 16;
		int width = 0;
		// Each dimension is a 4-byte big-endian number. For example, bytes 00 00 01 00 give 256.
		for( int i = 0; i < 4; i++ ) width = width * 256 + bytes[ pos++ ];
		
		int height = 0;
		for( int i = 0; i < 4; i++ ) height = height * 256 + bytes[ pos++ ];
		
		// The texture is created at the header size, then filled with the decoded image data.
		Texture2D im = new Texture2D( width, height );
		im.LoadImage( bytes );
		
		return im;
	}
	
	/// <summary>
	/// png画像をバイトで読み込んで返す
	/// </summary>
	/// <param name="_path"></param>
	/// <returns></returns>
	private static byte[] ReadPngFile( string _path )
	{
		// Opens for reading only. FileStream throws if the file does not exist.
		FileStream fileStream = new FileStream( _path, FileMode.Open, FileAccess.Read );
		BinaryReader bin = new BinaryReader( fileStream );
		// Reads the full length in one call, which requires a file smaller than int range.
		byte[] values = bin.ReadBytes( (int)bin.BaseStream.Length );
		
		// Closing the reader also closes the underlying file stream.
		bin.Close();
		
		return values;
	}
	
	/// <summary>
	/// ファイルを削除
	/// </summary>
	/// <param name="_path"></param>
	public static void FileDelete( string _path )
	{
		// File.Delete does not throw when the file does not exist, but does throw for an invalid
		// path or a locked file.
		File.Delete( _path );
	}
	
	#endregion

	#region Unit & Building
	
	/// <summary>
	/// 交換アイテムの予約状態
	/// </summary>
	public enum ExchangeState
	{
		/// <summary>
		/// The values match the reserved_state integers compared in isReserveWait, isReserved and
		/// isExchanged.
		/// </summary>
		RESERVE_WAIT		= 0,
		RESERVED			= 1,
	}

	/// <summary>
	/// 加工品施設のユニット会話IDオフセット
	/// </summary>
	public enum ProcItemUnitTalkIdOffset
	{
		None				= 0,
		Receive				= 1,
	}

	/// <summary>
	/// 交換アイテムの表示状態
	/// </summary>
	public enum eExchangePaperDisp
	{
		/// <summary>
		/// None for a missing item, Active for one that can be exchanged, Exchanging for one that
		/// is reserved, Break for one waiting out its time.
		/// </summary>
		None				= 0,
		Active				= 1,
		Exchanging			= 2,
		Break				= 3,
	}

	/// <summary>
	/// レベルアップのタイプ
	/// </summary>
	public enum eLevelupType
	{
		/// <summary>
		/// Selects the level column: CREATE_NUM uses level_sub in the static lookups, the others
		/// use level. In GetBuildingLevel, SPEED_AND_CREATE reads level_sub from the user row.
		/// </summary>
		SPEED				= 0,
		CREATE_NUM			= 1,
		RECEIPT_NUM			= 2,
		SPEED_AND_CREATE	= 3,
	}

	/// <summary>
	/// タウンアイテムID
	/// </summary>
	public enum eTownItemId
	{
		NONE				= -1,
		AETHER				= 0,
		MATERIAL			= 1,
		FUND_ITEM			= 2,
	}

	// ユニットID定義
	public enum TownUnitId
	{
		NONE				= 0,

		/// <summary>
		/// The unit ids start at 1001 and pair one-to-one with the building ids through
		/// UNIT_ID_TO_BUILDING_ID.
		/// </summary>
		FLOWER				= 1001,		// 花
		MATERIAL			= 1002,		// 売店
		EXCHANGEBOARD		= 1003,		// 交易小屋
		MATERIALSHOP		= 1004,		// 来交易客の受付
		WINDMILL			= 1005,		// 風車小屋
		WAREHOUSE			= 1006,		// 倉庫
		RESTAURANT			= 1007,		// お土産品屋さんの受付
		TOKUSAN				= 1008,		// 特産物工房
		KARAKURI			= 1009,		// からくり工房
		DIVINATION			= 1010,		// 占いの館
	}

	/// <summary>
	/// 建物ID定義
	/// </summary>
	/// <remarks>
	/// S_TownBuilding.tableの定義と合わせること
	/// </remarks>
	public enum TownBuildingId
	{
		NONE				= 0,

		/// <summary>
		/// GetBuildingIconName switches on the raw numbers 1, 2, 53 and 54, so a change here must
		/// be mirrored there.
		/// </summary>
		FLOWER				= 1,		// 花
		MATERIAL			= 2,		// 売店
		RESTAURANT			= 11,		// お土産品屋さんの受付
		TOKUSAN				= 12,		// 特産物工房
		KARAKURI			= 13,		// からくり工房
		TRADING				= 51,		// 交易小屋	
		MATERIALSHOP		= 52,		// 来交易客の受付
		WINDMILL			= 53,		// 風車小屋
		WAREHOUSE			= 54,		// 倉庫
		DIVINATION			= 91,		// 占いの館
	}

	/// <summary>
	/// ユニットIDから建物ID取得
	/// </summary>
	/// <param name="unitId"></param>
	/// <returns></returns>
	public static int GetBuildingIdFromTownUnitId( int unitId )
	{
		// TryGetValue leaves result at 0 on a miss, which equals TownBuildingId.NONE.
		int result = 0;
		UNIT_ID_TO_BUILDING_ID.TryGetValue( unitId, out result );
		return result;
	}

	/// <summary>
	/// 建物ユニットかどうかチェック
	/// </summary>
	/// <param name="unitId"></param>
	/// <returns></returns>
	public static bool IsBuildingUnit( int unitId )
	{
		// True only for the ten unit ids listed in the unit-to-building table.
		return UNIT_ID_TO_BUILDING_ID.ContainsKey( unitId );
	}

	/// <summary>
	/// 建物IDから建物コンポーネント取得
	/// </summary>
	/// <param name="_buildingId"></param>
	/// <returns></returns>
	public static Type GetBuildingComponent( int _buildingId )
	{
		// Restaurant, tokusan and karakuri share one component type. Unknown ids return null.
		if( BUILDING_ID_TO_COMPONENT.ContainsKey( _buildingId ) )
		{
			return BUILDING_ID_TO_COMPONENT[ _buildingId ];
		}

		return null;
	}
	#endregion

	#region Sprite Icon

	/// <summary>
	/// エリアアイコン取得
	/// </summary>
	/// <param name="areaId"></param>
	/// <returns></returns>
	public static string GetAreaIconName( int areaId)
	{
		// The area id is padded to two digits, so area 5 gives "Icon_Town_Menu05".
		return "Icon_Town_Menu" + areaId.ToString( "D2" );
	}

	/// <summary>
	/// 施設アイコン取得
	/// </summary>
	/// <param name="buildingId"></param>
	/// <param name="grade"></param>
	/// <returns></returns>
	public static string GetBuildingIconName( int buildingId, int grade)
	{
		// Windmill uses a fixed icon while the warehouse icon changes with grade. For example,
		// grade 3 gives "Icon_WarehouseGrade03".
		switch (buildingId)
		{
			case 1:
				//花
				return "Icon_Town_Menu02";
			case 2:
				//売店
				return "Icon_Town_Menu01";
			case 53:
				//風車小屋
				return "Icon_LowWareHouse_02";
			case 54:
				//倉庫
				return "Icon_WarehouseGrade" + grade.ToString( "D2" );
			default:
				break;
		}

		// 無かったら空っぽを返す
		return string.Empty;
	}
	#endregion

	#region Data Make
	/// <summary>
	/// お知らせ用コンテンツ解放データ
	/// </summary>
	public class NewReleaseContentsInfo
	{
		/// <summary>
		/// The first area whose release level equals the level. Null when none unlocks there.
		/// </summary>
		private GameClass.TownArea					m_town_area;			// 新規エリアデータ
		/// <summary>
		/// The first area grade that unlocks at the level. Its area_id is later resolved to an area
		/// for display.
		/// </summary>
		private GameClass.TownAreaGrade				m_town_area_grade;		// 施設段階アップデータ
		/// <summary>
		/// Create-material rows unlocking at the level for buildings the user already owns. Left
		/// null when there are none.
		/// </summary>
		private GameClass.TownCreateMaterial[]		m_town_create_materials;// 新規生成物データ
		/// <summary>
		/// Every building level row that unlocks at the level. Left null when there are none.
		/// </summary>
		private GameClass.TownBuildingLevelParam[]	m_town_bld_lv_params;
		
		/// <summary>
		/// Set by SetContentsUI before any row is built. The _Create methods instantiate under it.
		/// </summary>
		private UIGrid	m_grid_contents;
		private GameObject	m_item_content_obj;
		private GameObject	m_area_content_obj;

		/// <summary>
		/// Chooses the "Pre" text-key variant for every label this instance writes.
		/// </summary>
		private bool	m_is_next_level;

		/// <summary>
		/// Defaults to a normal unlock display rather than the "Pre" variant.
		/// </summary>
		public NewReleaseContentsInfo( int level ):this( level, false )
		{
		}

		/// <summary>
		/// Snapshots the unlocks for one town level from the caches at construction time. Later
		/// cache changes do not affect this instance.
		/// </summary>
		public NewReleaseContentsInfo( int level, bool isNextLevel )
		{
			m_is_next_level = isNextLevel;

			#region キャッシュデータから該当コンテンツ解放データ作成
			// 開放データ作成
			m_town_area = GlobalObject.Instance.serverTownStaticChache.town_areas.Find( ( TownArea area ) => { return area.release_town_level == level; } );
			// Only the first area grade with this release level is kept, even if several share it.
			m_town_area_grade = GlobalObject.Instance.serverTownStaticChache.town_area_grades.Find( ( TownAreaGrade al ) => { return al.release_town_level == level; } );

			// 開放される品物
			List<TownCreateMaterial> listTCM = new List<TownCreateMaterial>();
			// Each create-material row is kept only if it unlocks at this level and its building
			// appears in the user's buildings.
			GlobalObject.Instance.serverTownStaticChache.town_create_materials.ForEach( ( TownCreateMaterial tcm ) => {
				// このLvで解放されないならリターン
				if( tcm.release_town_level != level ) return;

				// ユーザーデータからどの施設かチェック
				UserTownBuilding utb = GlobalObject.Instance.serverTownUserChache.user_town_buildings.Find( ( UserTownBuilding ub ) => { return ub.building_id == tcm.building_id; } );

				// この施設ならリストに入れる
				if( utb != null )
				{
					listTCM.Add( tcm );
				}
			} );

			// An empty result leaves the array null. totalCount and SetContentsUI both test for
			// null.
			if( listTCM.Count > 0 )
			{
				// 最終結果
				m_town_create_materials = listTCM.ToArray();
			}

			// 建物レベルアップ解放 Lvパラメータ
			List<TownBuildingLevelParam> nodes = GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.FindAll(
				(node)=>{
					// Matches on release_town_level only. The sub-track unlock column is not
					// considered here.
					return node.release_town_level == level;
				}
			);
			// FindAll returns an empty list rather than null, so the count check is what leaves
			// the array null.
			if( nodes != null && nodes.Count > 0 ) m_town_bld_lv_params = nodes.ToArray();
			#endregion
		}

		/// <summary>
		/// Appended to each common text key, so the same layout shows either the normal or the
		/// "Pre" wording.
		/// </summary>
		private string textKeySurfix{ get{ return m_is_next_level ? "Pre" : string.Empty; } }

		/// <summary>
		/// One entry each for a new area and an area grade, plus one per create-material row and
		/// one per level row. For example, an area, no grade, two items and three level rows give
		/// 6.
		/// </summary>
		public int totalCount{
			get{
				int num = 0;

				if( m_town_area != null ) num++;
				if( m_town_area_grade != null ) num++;
				if( m_town_create_materials != null && m_town_create_materials.Length > 0 ) num += m_town_create_materials.Length;
				if( m_town_bld_lv_params != null && m_town_bld_lv_params.Length > 0 ) num += m_town_bld_lv_params.Length;

				return num;
			}
		}

		/// <summary>
		/// True only when a whole new area opens at this level.
		/// </summary>
		public bool isNewAreaRelease{
			get{ return ( m_town_area != null ); }
		}

		/// <summary>
		/// 表示アイテムを作成して返す
		/// </summary>
		/// <param name="grid"></param>
		public void SetContentsUI( UIGrid grid, GameObject textContentObj, GameObject itemContentObj, GameObject areaContentObj )
		{
			// Without a grid nothing is created and the object prefabs are not stored.
			if( grid == null ) return;

			// The grid and prefabs must be stored first, because every _Create method below reads
			// them.
			m_grid_contents = grid;
			m_item_content_obj = itemContentObj;
			m_area_content_obj = areaContentObj;

			// 新規エリア
			CreateAreaContentsData( m_town_area );
			// 新規エリアの格上げ
			if( m_town_area_grade != null ) CreateAreaGradeContentsData( m_town_area_grade.area_id );
			// 新規生産物
			if( m_town_create_materials != null && m_town_create_materials.Length > 0 )
			{
				for( int j = 0; j < m_town_create_materials.Length; j++ )
				{
					CreateItemContentsData( m_town_create_materials[ j ].item_id, m_town_create_materials[j].building_id );
				}
			}
			// 建物段階アップ
			if( m_town_bld_lv_params != null && m_town_bld_lv_params.Length > 0 )
			{
				for( int i = 0; i < m_town_bld_lv_params.Length; i++ )
				{
					CreateBuildingUpperLevelData( m_town_bld_lv_params[ i ] );
				}
			}

			// Called once after all rows exist, so the layout is computed with every child
			// present.
			grid.Reposition();
		}

		private void CreateAreaContentsData( GameClass.TownArea town_area )
		{
			// A null area is ignored inside _CreateAreaContent, so this call is safe when no area
			// unlocks.
			_CreateAreaContent( town_area, "TownLevelUp_AreaOpen" );
		}

		private void CreateAreaGradeContentsData( int area_id )
		{
			// The grade row points to an area by id, which is resolved to the static area before
			// display.
			_CreateAreaContent( GlobalObject.Instance.serverTownStaticChache.town_areas.Find( ( TownArea ta ) => { return ta.id == area_id; } ),
				"TownLevelUp_AreaGreadUp" );
		}

		private void _CreateAreaContent( GameClass.TownArea town_area, string msgKey )
		{
			// A missing area, or an area grade whose id has no static area, adds no row.
			if( town_area == null ) return;

			// Without an area prefab nothing is created, and the row is dropped silently.
			if( m_area_content_obj != null )
			{
				// エリア解放タイトル
				GameObject area_content_obj = Common.GoCreate( m_grid_contents.gameObject, m_area_content_obj );
				// The label and icon are found by fixed child paths in the prefab. A missing child
				// skips only that part.
				UILabel txtArea = Common.ComponentFindChild<UILabel>( area_content_obj, "Lbl1_Content" );
				if( txtArea != null )
				{
					// The message key plus the "Pre" suffix picks the text, and the area name
					// fills the format slot.
					txtArea.text = txtArea.text = string.Format( StaticTextLoader.GetCommonTextByKey( msgKey + textKeySurfix ), town_area.name );
				}
					
				UISprite sprite = Common.ComponentFindChild<UISprite>( area_content_obj, "AreaIcon/Icon" );
				// The icon name is built from the area id, as in GetAreaIconName.
				if( sprite != null ) sprite.spriteName = GetAreaIconName( town_area.id );

				// アタッチ元が非アクティブなのでアクティブにする
				Common.GoSetActive( area_content_obj, true );
			}
		}

		private void CreateBuildingUpperLevelData( GameClass.TownBuildingLevelParam bldLvParam )
		{
			// A null level row, or a building id with no static building, adds no row.
			if( bldLvParam == null ) return;
			int building_id = bldLvParam.building_id;
			GameClass.TownBuilding building = GetStaticBuilding( building_id );
			if( building == null ) return;

			if( m_area_content_obj != null )
			{
				// 建物格上げ解放タイトル
				GameObject area_content_obj = Common.GoCreate( m_grid_contents.gameObject, m_area_content_obj );
				// Reuses the area prefab for building level unlocks, with its own message key.
				UILabel txtArea = Common.ComponentFindChild<UILabel>( area_content_obj, "Lbl1_Content" );
				if( txtArea != null )
				{
					txtArea.text = string.Format(
										StaticTextLoader.GetCommonTextByKey( "TownLevelUp_AreaGreadOpen" + textKeySurfix ),
										building.name 
									);
				}

				UISprite sprite = Common.ComponentFindChild<UISprite>( area_content_obj, "AreaIcon/Icon" );
				if( sprite != null )
				{
					// Uses the row's grade, so warehouse icons follow the unlocked grade.
					// Buildings that GetBuildingIconName does not list get an empty sprite name.
					sprite.spriteName = GetBuildingIconName( building_id, bldLvParam.grade );
					// ここはSimpleにする
					sprite.type = UIBasicSprite.Type.Simple;
				}

				// アタッチ元が非アクティブなのでアクティブにする
				Common.GoSetActive( area_content_obj, true );
			}

		}

		private void CreateItemContentsData( int item_id, int building_id )
		{
			// The item's display data comes from the general user item list. Items missing from it
			// add no row.
			ItemInfo.ItemData data = Array.Find( ServerCache.cacheGameData.itemInfo.userItems, (ItemInfo.ItemData a) => {
				return a.item_id == item_id;
			});
			if( data == null )
			{
				 return;
			}

			if( m_item_content_obj != null )
			{
				// 生産品タイトル
				GameObject item_content_obj = Common.GoCreate( m_grid_contents.gameObject, m_item_content_obj );
				// The producing building is looked up to pick the text and fill its name into the
				// message.
				GameClass.TownBuilding building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find( (x) => { return x.id == building_id; } );
				UILabel txtContent = Common.ComponentFindChild<UILabel>( item_content_obj, "Lbl1_Content" );
				if( txtContent != null )
				{
					string bit24PxKey = "TownLevelUp_ContentOpen";
					// Import-item buildings use their own message key. Every other building type
					// uses the default one.
					if( building.type == eBuildingType.IMPORT_ITEM )
					{
						bit24PxKey = "TownLevelUp_MaterialShopContentOpen";
					}
					txtContent.text = string.Format(
						StaticTextLoader.GetCommonTextByKey( bit24PxKey + textKeySurfix ),
						building.name, data.name );
				}

				// The item icon is created under the prefab's "Attach" child and filled with the
				// found item data.
				IconItem icon = IconItem.Create(
							Common.GoFindChild( item_content_obj, "Attach" ).transform,
							"ItemIcon"
						);
				icon.SetData( data );

				// アタッチ元が非アクティブなのでアクティブにする
				Common.GoSetActive( item_content_obj, true );
			}
		}
	}

	/// <summary>
	/// キーと座標のデータ
	/// </summary>
	[Serializable]
	public class PosData
	{
		/// <summary>
		/// A key paired with a position. Marked Serializable so Unity can store it in serialized
		/// fields.
		/// </summary>
		public string key;
		public Vector3 pos;

		public PosData( string _key, Vector3 _pos )
		{
			key = _key;
			pos = _pos;
		}
	}

	/// <summary>
	/// UIオブジェクトの検索情報
	/// </summary>
	public struct UiObjectInfo
	{
		/// <summary>
		/// key names the entry in UiObjectContainer, type picks what is stored, and search_path is
		/// the child path under the root.
		/// </summary>
		public string key;
		public Type type;
		public string search_path;

		public UiObjectInfo( string _key, Type _type, string _path )
		{
			key = _key;
			type = _type;
			search_path = _path;
		}
	}

	/// <summary>
	/// UIオブジェクトをキーで保持するコンテナ
	/// </summary>
	public class UiObjectContainer
	{
		/// <summary>
		/// Values are GameObjects, Transforms or components, stored as object and cast back in
		/// GetObject.
		/// </summary>
		private Dictionary<string, object> m_object_dict = new Dictionary<string, object>();

		public UiObjectContainer()
		{
		}

		public void Setup( Transform rootTrans, UiObjectInfo[] infos )
		{
			// A null root or an empty info list leaves the container unchanged.
			if( rootTrans == null ) return;
			if( infos == null || infos.Length == 0 ) return;

			Transform trans = null;
			Type type = null;
			for( int i = 0, m = infos.Length; i < m; i++ )
			{
				// Paths are relative to rootTrans. A missing child is logged with the root's name
				// and skipped, so its key is never added.
				trans = rootTrans.FindChild( infos[i].search_path );
				if( trans == null )
				{
					Debug.LogWarning( "not found [" + infos[i].search_path + "] @ " + rootTrans.gameObject.name );
					continue;
				}

				type = infos[i].type;
				object obj = null;
				// GameObject and Transform are special-cased because neither is fetched with
				// GetComponent. Any other type is read as a component of the found child.
				if( type == typeof(GameObject) )
				{
					obj = trans.gameObject;
				}
				else if( type == typeof(Transform) )
				{
					obj = trans;
				}
				else
				{
					// A child without that component stores null under the key, and GetObject then
					// returns null without a warning.
					obj = trans.GetComponent( type );
				}

				// Dictionary.Add throws on a repeated key, so keys must be unique per info list,
				// and Setup cannot run twice on the same keys without Release in between.
				m_object_dict.Add( infos[i].key, obj );
			}
		}

		public T GetObject<T>( string key ) where T : class
		{
			// Empty or null keys return null without a warning.
			if( string.IsNullOrEmpty( key ) ) return null;

			if( m_object_dict.ContainsKey( key ) )
			{
				// A direct cast: asking for a type other than the one stored throws
				// InvalidCastException.
				return (T)m_object_dict[ key ];
			}

			Debug.LogWarning( "not found dict >> " + key );
			return null;
		}

		public void Release()
		{
			// Empties the dictionary so Setup can be run again with the same keys.
			m_object_dict.Clear();
		}
	}
	#endregion

	#region MedalData
	/// <summary>
	/// 指定ユニットがアクションのメダルを取得済みか
	/// </summary>
	/// <param name="_unit_id"></param>
	/// <returns></returns>
	public static bool IsGetMedal( int _unit_id, int _action_id )
	{
		// False when the user has no medal data cached yet.
		if( GlobalObject.Instance.serverTownUserChache.user_unit_medal_datas == null ) return false;

		TownUnitMedal temp_medal = null;
		foreach( TownUnitMedal medal in GlobalObject.Instance.serverTownStaticChache.town_unit_medals )
		{
			if( medal.action_id != _action_id ) continue;
			// The loop does not stop at the first match, so the last static medal row with this
			// action id decides which medal type is checked.
			temp_medal = medal;
		}

		if( temp_medal == null ) return false;

		// True when any user medal row has both this unit id and that medal type.
		foreach( UserUnitMedal medal_data in GlobalObject.Instance.serverTownUserChache.user_unit_medal_datas )
		{
			if( medal_data.unit_id != _unit_id ) continue;
			if( medal_data.medal_type != temp_medal.medal_type ) continue;
			return true;
		}

		return false;
	}

	/// <summary>
	/// アクションIDからメダルのデータを取得する。
	/// </summary>
	/// <param name="_action_id"></param>
	/// <returns></returns>
	public static TownUnitMedal GetTownunitMedalData( int _action_id )
	{
		// Returns the first medal row for the action, or null.
		foreach( TownUnitMedal medal in GlobalObject.Instance.serverTownStaticChache.town_unit_medals )
		{
			if( medal.action_id != _action_id ) continue;
			return medal;
		}

		return null;
	}

	/// <summary>
	/// キャラを指定して手持ちのメダルの種類リストを返す
	/// </summary>
	/// <param name="_unit_id"></param>
	/// <returns></returns>
	public static List<int> GetHasMedalTypeList( int _unit_id )
	{
		// One entry per matching user medal row in cache order, so repeated rows give repeated
		// types.
		List<int> get_medal_type = new List<int>();
		GlobalObject.Instance.serverTownUserChache.user_unit_medal_datas.FindAll( (medal_data) => medal_data.unit_id == _unit_id ).ForEach( (medal_data) => {
			get_medal_type.Add( medal_data.medal_type );
		});
		return get_medal_type;
	}

	/// <summary>
	/// ユニットのオブジェクトを配置してあるかどうか
	/// </summary>
	/// <param name="_unit_id"></param>
	/// <returns></returns>
	public static bool GetUnitObjectIsSet( int _unit_id )
	{
		// Returns false when the unit has no medal object row at all, as well as when its set flag
		// is false.
		UserTownObject medal_object = GlobalObject.Instance.serverTownUserChache.user_town_medal_objects.Find(( x ) => {
			return x.unit_id == _unit_id;
		});

		if( medal_object == null ) return false;
		return medal_object.object_set_flag;
	}

	/// <summary>
	/// フラグをメダルオブジェクトにセットする
	/// </summary>
	/// <param name="_unit_id"></param>
	/// <param name="_flag"></param>
	public static void SetMedalObjectFlag( int _unit_id, bool _flag )
	{
		// Edits the cached object in place. Only the first row for the unit changes, and a missing
		// list or unit is ignored.
		if( GlobalObject.Instance.serverTownUserChache.user_town_medal_objects == null ) return;

		foreach( UserTownObject medal_object in GlobalObject.Instance.serverTownUserChache.user_town_medal_objects )
		{
			if( medal_object.unit_id == _unit_id )
			{
				medal_object.object_set_flag = _flag;
				return;
			}
		}
	}

	/// <summary>
	/// オブジェクト状態データを出す
	/// </summary>
	/// <param name="_unit_id">ユニットID</param>
	/// <returns></returns>
	public static UserTownObject GetMedalObjectData( int _unit_id )
	{
		// Returns the cached object itself, so changes to it edit the cache.
		if( GlobalObject.Instance.serverTownUserChache.user_town_medal_objects == null ) return null;

		foreach( UserTownObject medal_object in GlobalObject.Instance.serverTownUserChache.user_town_medal_objects )
		{
			if( medal_object.unit_id == _unit_id )
			{
				return medal_object;
			}
		}

		return null;
	}

	/// <summary>
	/// アイテムIDからアイテム総数を取得する
	/// </summary>
	/// <param name="_town_item_id"></param>
	/// <returns></returns>
	public static int GetItemNum( int _town_item_id )
	{
		// Town storage takes priority. If the id is found there, the general user items are not
		// checked even when the storage count is 0.
		UserTownStorageItem item =  GlobalObject.Instance.serverTownUserChache.user_town_storage_items.Find( storage_item => storage_item.item_id == _town_item_id );

		if( item != null ) return item.item_count;

		// Reached only when town storage has no row for the id.
		ItemInfo.ItemData gearItem = Array.Find(ServerCache.cacheGameData.itemInfo.userItems, (ItemInfo.ItemData item2) => {
			return item2.item_id == _town_item_id;
		});
		if (gearItem != null) {
			return gearItem.count;
		}
		return 0;
	}

	/// <summary>
	/// Searches only the general user item list, not town storage.
	/// </summary>
	public static ItemInfo.ItemData GetItemData(int _item_id)
	{
		return Array.Find(ServerCache.cacheGameData.itemInfo.userItems, (ItemInfo.ItemData item2) => {
			return item2.item_id == _item_id;
		});
	}

	/// <summary>
	/// アイテムタイプによってアイテムデータを返します。
	/// </summary>
	/// <param name="_type"></param>
	/// <returns></returns>
	public static ItemInfo.ItemData[] GetItemDatasByItemType(ItemInfo.eItemType _type)
	{
		// A missing game-data cache gives an empty array rather than null, so callers can loop
		// over the result directly.
		if (ServerCache.cacheGameData == null || ServerCache.cacheGameData.itemInfo == null)
		{
			return new ItemInfo.ItemData[0];
		}

		List<ItemInfo.ItemData> ret = new List<ItemInfo.ItemData>();
		ItemInfo.ItemData[] userItems = ServerCache.cacheGameData.itemInfo.userItems;
		int i = 0;
		int n = userItems.Length;
		for (; i < n; ++i)
		{
			if (userItems[i].item_type == _type) // 品物のタイプが一緒ならば
			{
				ret.Add(userItems[i]); //結果に追加する
			}
		}
		// Items appear in the same order as in userItems.
		return ret.ToArray();
	}


	/// <summary>
	/// 生産物スタティックデータ取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>生産物スタティックデータ</returns>
	public static TownCreateMaterial GetTownCreateMaterial( int _building_id )
	{
		// Returns the first create-material row for the building. GetStaticMaterial performs the
		// same search.
		return GlobalObject.Instance.serverTownStaticChache.town_create_materials.Find( tcm => tcm.building_id == _building_id );
	}

	/// <summary>
	/// 生産物ID取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>生産物ID</returns>
	public static int GetProductionItemId( int _building_id )
	{
		TownCreateMaterial material_data = GetTownCreateMaterial( _building_id );
		
		// A building with no create-material row gives item id 0.
		if( material_data == null ) return 0;

		return material_data.item_id;
	}

	/// <summary>
	/// 指定した生産物IDのタウン物資タイプ取得
	/// </summary>
	/// <param name="_item_id">アイテムのid</param>
	/// <returns>タウン物資タイプ</returns>
	public static eProductionItemType GetProductionItemType( int _item_id )
	{
		// Only town storage is consulted. Items held only in the general list report NONE.
		if( GlobalObject.Instance.serverTownUserChache.user_town_storage_items == null ) return eProductionItemType.NONE;

		// storageにある
		UserTownStorageItem item = GlobalObject.Instance.serverTownUserChache.user_town_storage_items.Find( utwi => {
			return utwi.item_id == _item_id;
		});

		if( item == null ) return eProductionItemType.NONE;
		return item.item_production_type;
	}

	/// <summary>
	/// タウン生産アイテムスタティックデータ取得
	/// </summary>
	/// <param name="_item_id">アイテムのid</param>
	/// <returns>タウン生産アイテムデータ</returns>
	public static TownProcessedItem GetTownProductionItem( int _item_id )
	{
		// Returns the first processed-item row with this item id, or null.
		foreach( TownProcessedItem param in GlobalObject.Instance.serverTownStaticChache.town_processed_items )
		{
			if( param.item_id == _item_id ) return param;
		}

		return null;
	}

	/// <summary>
	/// 花Lvレベルアップチェック
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <returns></returns>
	public static int CheckLevelCapFlowerBuilding( int _building_id, int _next_level )
	{
		// Unlock check for the flower track using the main level column. It returns 0 when the
		// unlock is reached, the unlock level when it is not, and -1 when there is no row.
		foreach( TownBuildingLevelParam param in GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params )
		{
			if( param.building_id == _building_id && param.level == _next_level )
			{
				// For example, a next-level row unlocking at 8 gives 0 at town level 9 and 8 at
				// town level 6.
				if( param.release_town_level <= GlobalObject.Instance.serverTownUserChache.user_town.level ) return 0;
				return param.release_town_level;
			}
		}

		// -1 means no row for that level exists.
		return -1;
	}

	/// <summary>
	/// 売店Lvレベルアップチェック
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <param name="_type">検索タイプ</param>
	/// <returns></returns>
	public static int CheckLevelCapMaterialBuilding( int _building_id, int _next_level, eLevelupType _type )
	{
		// Same result rules as the flower check, but the columns depend on the track: CREATE_NUM
		// reads level_sub and sub_release_town_level, SPEED reads level and release_town_level.
		foreach( TownBuildingLevelParam param in GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params )
		{
			if( param.building_id == _building_id )
			{
				if( _type == eLevelupType.CREATE_NUM )
				{
					if( param.level_sub == _next_level )
					{
						// The create-count track has its own unlock column, separate from the
						// speed track's.
						if( param.sub_release_town_level <= GlobalObject.Instance.serverTownUserChache.user_town.level ) return 0;
						return param.sub_release_town_level;
					}
				}
				else if( _type == eLevelupType.SPEED )
				{
					if( param.level == _next_level )
					{
						if( param.release_town_level <= GlobalObject.Instance.serverTownUserChache.user_town.level ) return 0;
						return param.release_town_level;
					}
				}
			}
		}
		
		// Also reached for any track other than CREATE_NUM or SPEED, since no row is ever matched
		// for them.
		return -1;
	}
	/// <summary>
	/// 今生産中のものの完成時刻を上書きして完成済みにする
	/// </summary>
	/// <param name="_building_id"></param>
	public static void OverWriteTimeCutData( int _building_id )
	{
		// Only the material and flower buildings are affected. Other ids return without any
		// change.
		if( _building_id == (int)TownBuildingId.MATERIAL || _building_id == (int)TownBuildingId.FLOWER )
		{
			List<UserTownCreateMaterial> tcm_data = GlobalObject.Instance.serverTownUserChache.user_town_create_materials;
			if( tcm_data != null && tcm_data.Count > 0 )
			{
				for( int i = 0, m = tcm_data.Count; i < m; i++ )
				{
					if( tcm_data[i].building_id == _building_id )
					{
						// Setting every matching entry's finish time to 1 puts it in the past, so
						// GetCreatedCount counts it as done and GetRemainCreatingTime skips it.
						tcm_data[i].finish_date_sec = 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// 倉庫、加工作物小屋、サンドイッチ屋Lvレベルアップチェック
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <param name="_type">検索タイプ</param>
	/// <returns></returns>
	public static int CheckLevelCapWarehouse( int _building_id, int _next_level, eLevelupType _type )
	{
		// Only the receipt track has warehouse unlocks. Any other track gives -1.
		if( _type != eLevelupType.RECEIPT_NUM ) return -1;

		foreach( TownBuildingLevelParam param in GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params )
		{
			if( param.building_id == _building_id && param.level == _next_level )
			{
				// Returns 0 once the unlock is reached. GetLevelCapWarehouse instead returns the
				// raw unlock level.
				if( param.release_town_level <= GlobalObject.Instance.serverTownUserChache.user_town.level ) return 0;
				return param.release_town_level;
			}
		}

		return -1;
	}

	/// <summary>
	/// 倉庫、加工作物小屋、サンドイッチ屋Lvレベルアップの解放レベル取得
	/// </summary>
	/// <param name="_building_id"></param>
	/// <param name="_next_level"></param>
	/// <param name="_type"></param>
	/// <returns></returns>
	public static int GetLevelCapWarehouse( int _building_id, int _next_level, eLevelupType _type )
	{
		// Same search as CheckLevelCapWarehouse, but the unlock level is returned even when
		// already reached, which CheckTownBuildingLevelup and CheckEnableLevelUpByRank compare
		// themselves.
		if( _type != eLevelupType.RECEIPT_NUM ) return -1;
		
		foreach( TownBuildingLevelParam param in GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params )
		{
			if( param.building_id == _building_id && param.level == _next_level )
			{
				// The first row at the next level decides the result.
				return param.release_town_level;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// 作成速度倍率計算
	/// </summary>
	/// <returns>作成速度倍率</returns>
	/// <param name="_buildingId">施設ID</param>
	/// <param name="_lv">レベル</param>
	public static float GetCreateSpeedRate( int _buildingId, int _lv)
	{
		// 各施設のLVマスタがIDとレベルが一致しているレコードを探す
		if (GlobalObject.Instance.serverTownStaticChache != null)
		{
			// Searches for the row at this building and main level. The static cache is
			// null-checked, but its list is not.
			for( int i = 0, m = GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.Count; i < m ; ++i )
			{
				TownBuildingLevelParam param = GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params[i];
				if ( param.building_id == _buildingId && param.level == _lv)
				{
					return param.speed;
				}
			}
		}
		// Without a row the rate defaults to 1.0, unlike GetCreateSpeedCoefficient, which gives 0.
		return 1.0f;
	}

	/// <summary>
	/// キャラアクションステップが変わる必要があるかチェックを行い、変わる場合trueを返す
	/// </summary>
	/// <param name="_unit_id"></param>
	/// <param name="_user_town_unit_actions"></param>
	/// <returns></returns>
	public static bool CheckChangeUnitAction( int _unit_id, List<UserTownUnitAction> _user_town_unit_actions)
	{
		// True when the given list holds any action for the unit, whatever its contents.
		UserTownUnitAction user_town_unit_action = _user_town_unit_actions.Find(
			( UserTownUnitAction unit_action ) => {
				return unit_action.unit_id == _unit_id;
			}
		);

		return ( user_town_unit_action != null );
	}

	/// <summary>
	/// ページ番号で比較
	/// </summary>
	private static int CompareByPageNum( s_town_unit_talks.Record a, s_town_unit_talks.Record b )
	{
		// Ascending page order. For example, pages 3 and 1 give a positive value, so page 1 sorts
		// first.
		return a.page_num - b.page_num;
	}

	/// <summary>
	/// 会話IDからユニット会話データをページ順で取得
	/// </summary>
	/// <param name="talk_id">会話ID</param>
	/// <returns>ユニット会話データ</returns>
	public static List<s_town_unit_talks.Record> GetUnitTalkDatasByTalkId( int talk_id )
	{
		// FindAll returns a new list, so sorting it leaves the loader's records untouched.
		List<s_town_unit_talks.Record> talks = StaticTextLoader.s_mTownUnitTalks.records.FindAll( data => data.talk_id == talk_id );

		if( talks.Count > 1 )
		{
			// List.Sort is not stable, so records with the same page number may come back in any
			// order.
			talks.Sort( CompareByPageNum );
		}

		return talks;
	}

	/// <summary>
	/// 生産中のものの残り時間を取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>残り時間(秒)</returns>
	public static int GetRemainCreatingTime( int _building_id )
	{
		// Returns the remaining seconds of the first entry in list order for the building that is
		// still unfinished. This need not be the one that finishes soonest.
		int now_date_sec = (int)GlobalObject.Instance.GetServerTimeSec();

		List<UserTownCreateMaterial> user_town_create_materials = GlobalObject.Instance.serverTownUserChache.user_town_create_materials;
		if( user_town_create_materials != null && user_town_create_materials.Count > 0 )
		{
			UserTownCreateMaterial	item = null;

			for( int i = 0, m = user_town_create_materials.Count; i < m; i++ )
			{
				item = user_town_create_materials[i];
				if( item == null ) continue;

				// For example, a finish time of 1000 at server time 940 gives 60.
				if( item.building_id == _building_id && item.finish_date_sec > now_date_sec )
				{
					return item.finish_date_sec - now_date_sec;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// 生産中のもの全部が完成するまでの残り時間を取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>残り時間(秒)</returns>
	public static int GetRemainCreatingTimeAll( int _building_id )
	{
		// Returns the seconds until the last unfinished entry of the building is done.
		int now_date_sec = (int)GlobalObject.Instance.GetServerTimeSec();

		List<UserTownCreateMaterial> user_town_create_materials = GlobalObject.Instance.serverTownUserChache.user_town_create_materials;
		if( user_town_create_materials != null && user_town_create_materials.Count > 0 )
		{
			int finish_max = -1;
			UserTownCreateMaterial	item = null;

			for( int i = 0, m = user_town_create_materials.Count; i < m; i++ )
			{
				item = user_town_create_materials[i];
				if( item == null ) continue;

				if( item.building_id == _building_id && item.finish_date_sec > now_date_sec )
				{
					// Keeps the latest finish time among unfinished entries only. Finished entries
					// are skipped.
					finish_max = Mathf.Max( finish_max, item.finish_date_sec );
				}
			}

			// finish_max stays -1 when nothing is unfinished, so 0 is returned.
			if( finish_max > 0 ) return finish_max - now_date_sec;
		}

		return 0;
	}

	/// <summary>
	/// 建物ごとの生産物の最終完成時刻テーブルを取得
	/// </summary>
	/// <returns>最終完成時刻テーブル</returns>
	public static int[] GetAllMaterialFinishTimeSecMaxTbl()
	{
		// Builds one value per consecutive run of the same building id: the latest finish time in
		// that run. Building ids are not stored, so callers rely on list order.
		List<int> finish_times = new List<int>();

		List<UserTownCreateMaterial> user_town_create_materials = GlobalObject.Instance.serverTownUserChache.user_town_create_materials;
		if( user_town_create_materials != null && user_town_create_materials.Count > 0 )
		{
			// The first entry's building starts the first run.
			int building_id = user_town_create_materials[0].building_id;
			int finish_max = 0;

			for( int i = 0, m = user_town_create_materials.Count; i < m; i++ )
			{
				// 建物が変わったら記録する
				if( building_id != user_town_create_materials[i].building_id )
				{
					// A change of building id closes the current run. A building that appears in
					// two separate runs gets two entries.
					finish_times.Add( finish_max );
					building_id = user_town_create_materials[i].building_id;
					finish_max = 0;
				}

				finish_max = Mathf.Max( finish_max, user_town_create_materials[i].finish_date_sec );
			}

			// The last run is recorded after the loop. For example, ids 1, 1, 2 with finish times
			// 100, 150, 90 give [150, 90].
			finish_times.Add( finish_max );
		}

		return finish_times.ToArray();
	}

	public static int GetCreateTownItemTime( int _building_id, int _level = 0 )
	{
		// Base time from the first create-material row of the building, then divided by the speed
		// rate of the level.
		int create_time = 0;
		
		// 生産時間の入ってるリストを探す
		foreach( TownCreateMaterial param in GlobalObject.Instance.serverTownStaticChache.town_create_materials )
		{
			if( param.building_id != _building_id ) continue;
			create_time = param.create_time;
			break;
		}
		
		// 見つからなかった
		if( create_time == 0 ) return -1;
		
		// 建物のレベル取得
		int currentSpeedLevel = GetCreateTownItemSpeedLevel( _building_id );
		// レベル指定があればそちらを使う
		if( _level > 0 ) currentSpeedLevel = _level;
		
		// 作るのに使う時間を計算
		float rate = GetCreateSpeedCoefficient( _building_id, currentSpeedLevel );
		// The base time is divided by the speed rate. For example, 600 seconds at rate 1.5 gives
		// 400. If there is no level row the rate is 0, and -1 is returned as when no time is found.
		if( rate <= 0 ) return -1;
		create_time = (int)( create_time / rate );
		
		return create_time;
	}

	/// <summary>
	/// Returns the main level column. Unlike GetCreateNumLevel, an unowned building gives 0 here.
	/// </summary>
	public static int GetCreateTownItemSpeedLevel( int _building_id )
	{
		// 建物のレベル取得
		UserTownBuilding building = GetUserBuilding( _building_id );
		// もし今開いてない場合はレベル0
		if( building == null ) return 0;
		
		return building.level;
	}

	/// <summary>
	/// Reads the speed column of the SPEED row at the given level.
	/// </summary>
	public static float GetCreateSpeedCoefficient( int _building_id, int _level )
	{
		// LV設定
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, _level, eLevelupType.SPEED );
		// Returns 0 when no row exists, and GetCreateTownItemTime then returns -1.
		if( levelParam == null ) return 0;
		return levelParam.speed;
	}

	public static float GetCreateSpeedCoefficient( int _building_id )
	{
		// Uses the user's current main level, which is 0 for an unowned building.
		int level = GetCreateTownItemSpeedLevel( _building_id );
		return GetCreateSpeedCoefficient( _building_id, level );
	}

	/// <summary>
	/// 生産数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_level">任意で指定できるレベル</param>
	/// <returns>生産数</returns>
	public static int GetCreateTownItemNum( int _building_id, int _level = 0 )
	{
		// 初期化
		int level = 0;
		
		// レベル指定があればそちら
		if( _level > 0 )
			level = _level;
		else
			level = GetCreateNumLevel( _building_id );
		
		// LV設定
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, level, eLevelupType.CREATE_NUM );
		if( levelParam == null ) return 0;
		// production_max comes from the CREATE_NUM row matched on level_sub.
		return levelParam.production_max;
	}
	
	/// <summary>
	/// 表示生産数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_level">任意で指定できるレベル</param>
	/// <returns>生産数</returns>
	public static int GetDisplayCreatingNum( int _building_id, int _level = 0 )
	{
		// 初期化
		int level = 0;
		
		// レベル指定があればそちら
		if( _level > 0 )
			level = _level;
		else
			level = GetCreateNumLevel( _building_id );
		
		// LV設定
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, level, eLevelupType.CREATE_NUM );
		if( levelParam == null ) return 0;
		// Same lookup as GetCreateTownItemNum, but returns the display_count column instead of
		// production_max.
		return levelParam.display_count;
	}

	/// <summary>
	/// 入庫数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_level">レベル</param>
	/// <returns>入庫数</returns>
	public static int GetReceiptNum( int _building_id, int _level )
	{
		// LV設定
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, _level, eLevelupType.RECEIPT_NUM );
		// No level fallback: _level is used as given, so 0 usually finds no row and returns 0.
		if( levelParam == null ) return 0;
		return levelParam.capacity;
	}

	/// <summary>
	/// 生産数レベルを取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>生産数レベル</returns>
	public static int GetCreateNumLevel( int _building_id )
	{
		// 初期化
		UserTownBuilding building = GetUserBuilding( _building_id );
		// 開いてない場合はレベル1
		if( building == null ) return 1;
		
		// level_sub is the create-count track, separate from the main level.
		return building.level_sub;
	}

	/// <summary>
	/// 今できている個数を取得する。
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>今できている個数（int）</returns>
	public static int GetCreatedCount( int _building_id )
	{
		// できあがり時間を求めるためにサーバー時間取得
		int now_date_sec = (int)GlobalObject.Instance.GetServerTimeSec();
		// できた数
		int created_count = 0;
		
		// リストが存在する場合
		List<UserTownCreateMaterial> user_town_create_materials = GlobalObject.Instance.serverTownUserChache.user_town_create_materials;
		if( user_town_create_materials != null && user_town_create_materials.Count > 0 )
		{
			UserTownCreateMaterial	item = null;
			
			// 建物のIDから生産物を調べ時間を計算する
			for( int i = 0, m = user_town_create_materials.Count; i < m; i++ )
			{
				item = user_town_create_materials[i];
				if( item == null ) continue;
				
				// 生産品のビルIDと渡されたビルIDが一緒で、かつ終わる時間が今現在の時間以前のものを数える
				if( item.building_id == _building_id && item.finish_date_sec <= now_date_sec )
				{
					created_count++;
				}
			}
		}
		
		return created_count;
	}

	/// <summary>
	/// 倉庫入庫Lvレベルアップ条件取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_receipt_level">次のレベル</param>
	/// <returns>必要素材数</returns>
	public static int GetWarehouseNeedReceiptLevelupParam( int _building_id, int _receipt_level )
	{
		// The receipt cost for reaching _receipt_level, read from need_exp of the row matched on
		// the main level.
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, _receipt_level, eLevelupType.RECEIPT_NUM );

		// なかったら０
		if( levelParam == null ) return 0;
		// A missing row gives a cost of 0.
		return levelParam.need_exp;
	}

	/// <summary>
	/// 生産物のスピードのLvレベルアップ条件取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_speed_level">次のレベル</param>
	/// <returns>必要素材数</returns>
	public static int GetCreateMaterialNeedSpeedLevelupParam( int _building_id, int _speed_level )
	{
		// The speed-track cost, also from need_exp on the main level column.
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, _speed_level, eLevelupType.SPEED );

		// なかったら０
		if( levelParam == null ) return 0;
		return levelParam.need_exp;
	}

	/// <summary>
	/// 生産物の生産数のLvレベルアップ条件取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_create_num_level">次のレベル</param>
	/// <returns>必要素材数</returns>
	public static int GetCreateMaterialNeedCreateNumLevelupParam( int _building_id, int _create_num_level )
	{
		// The create-count cost comes from sub_need_exp on the row matched by level_sub.
		TownBuildingLevelParam levelParam = GetStaticBuildingParam( _building_id, _create_num_level, eLevelupType.CREATE_NUM );

		// なかったら０
		if( levelParam == null ) return 0;
		return levelParam.sub_need_exp;
	}

	/// <summary>
	/// 指定しLvへ向けて花商館の生産数のLvアップに必要なアイテム数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <returns>必要な素材数</returns>
	public static int GetNeedMaterialCreateFlowerBuilding( int _building_id, int _next_level )
	{
		// The flower track is priced like the create-count track, so this forwards to it.
		return GetCreateMaterialNeedCreateNumLevelupParam( _building_id, _next_level );
	}

	/// <summary>
	/// 指定しLvへ向けて加工作物小屋かサンドイッチ屋のスピードのLvアップに必要なアイテム数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <returns>必要な素材数</returns>
	public static int GetProcessedGoodBuildingsNeedSpeedLevelupParam( int _building_id, int _next_level )
	{
		// Processed-item buildings use the same speed-cost lookup as material buildings.
		return GetCreateMaterialNeedSpeedLevelupParam( _building_id, _next_level );
	}

	/// <summary>
	/// 指定しLvへ向けて加工作物小屋かサンドイッチ屋の生産数のLvアップに必要なアイテム数取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_next_level">次のレベル</param>
	/// <returns>必要な素材数</returns>
	public static int GetProcessedGoodBuildingsNeedCreateNumLevelupParam( int _building_id, int _next_level )
	{
		// Processed-item buildings use the same create-count cost lookup as material buildings.
		return GetCreateMaterialNeedCreateNumLevelupParam( _building_id, _next_level );
	}

	/// <summary>
	/// 生産物スタティックデータ取得
	/// ( 花、素材から製作した物 )
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <returns>生産物スタティックデータ</returns>
	public static TownCreateMaterial GetStaticMaterial( int _building_id )
	{
		// Same search as GetTownCreateMaterial: the first create-material row for the building.
		return GlobalObject.Instance.serverTownStaticChache.town_create_materials.Find( tcm => tcm.building_id == _building_id );
	}

	/// <summary>
	/// 加工物データを取得
	/// </summary>
	/// <param name="_id">加工物のインデックス番号</param>
	/// <returns>加工物データ</returns>
	public static UserTownProcessedItem GetProcessedGoods( int _id )
	{
		// _id is a position in the processed-item list, not an item id. Negative or out-of-range
		// positions return null.
		if( _id < 0 ) return null;

		List<UserTownProcessedItem> process_items = GlobalObject.Instance.serverTownUserChache.user_town_proc_items;

		if( process_items == null || process_items.Count <= _id ) return null;

		return process_items[_id];
	}

	/// <summary>
	/// 交易小屋リストデータ取得
	/// </summary>
	/// <param name="_exchange_index">交換アイテムのインデックス</param>
	/// <returns>残り時間表示用データ</returns>
	public static UserTownExchangeItem GetUserTownExchangeItem( int _exchange_index )
	{
		// 一つのindexに対して複数のデータがある番号を取得
		UserTownExchangeItem user_town_exchange_index = GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.Find(
			( UserTownExchangeItem utei ) => { return utei.order_num == _exchange_index; } );

		// Returns the first exchange row for this order number, or null. Same search as
		// GetExchangeItem, without the null guard on the list.
		if( user_town_exchange_index == null ) return null;

		return user_town_exchange_index;
	}
	
	/// <summary>
	/// 交易小屋リストデータ取得
	/// </summary>
	/// <param name="_exchange_index">交易品のインデックス</param>
	/// <returns>残り時間表示用データ</returns>
	public static List<UserTownExchangeItem> GetUserTownExchangeItemList( int _exchange_index )
	{
		// ユーザーデータ分指定したIDのインデックスリストを取得
		List<UserTownExchangeItem> exchange_item_list = new List<UserTownExchangeItem>();
		// Collects every exchange row with the order number, in cache order.
		GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.ForEach( ( utei ) => {
			if( utei.order_num == _exchange_index )
			{
				exchange_item_list.Add( utei );
			}
		});

		return exchange_item_list;
	}

	/// <summary>
	/// インポートアイテムを商館から取得
	/// </summary>
	/// <param name="_import_order_num">インポートアイテムのインデックス番号</param>
	/// <returns>インポートアイテムデータ</returns>
	public static UserTownImportItem GetUserTownImportItem( int _import_order_num )
	{
		// 商館に該当するアイテムがあるか調べる
		UserTownImportItem item = GlobalObject.Instance.serverTownUserChache.user_town_import_items.Find( ii => ii.order_num == _import_order_num );
		
		// Returns the first import row with this order number, or null.
		if( item == null ) return null;
		
		return item;
	}

	/// <summary>
	/// 商館リストデータ取得
	/// </summary>
	/// <param name="_import_item_index">交易品のインデックス</param>
	/// <returns>残り時間表示用データ</returns>
	public static List<UserTownImportItem> GetUserTownImportItemList( int _import_item_index )
	{
		List<UserTownImportItem> import_item_list = new List<UserTownImportItem>();
		// Collects every import row with this order number, in cache order.
		GlobalObject.Instance.serverTownUserChache.user_town_import_items.ForEach( ( utii ) =>{
			if( utii.order_num == _import_item_index )
			{
				import_item_list.Add( utii );
			}
		});

		return import_item_list;
	}

	/// <summary>
	/// 時間短縮に必要な資金アイテム数を出す
	/// </summary>
	/// <param name="_time_sec">時間（秒）</param>
	/// <returns>アイテムの数</returns>
	public static int GetTownTimeCrunchFundItem( int _building_id, float _time_sec )
	{
		int ret_item_num = 0;

		// One fund item per started block of town_time_crunch_seconds, plus one. With 600-second
		// blocks, 1500 s gives (int)(2.5 + 1) = 3, and exactly 1200 s also gives 3.
		if( _time_sec > 0 ) ret_item_num = (int)(( _time_sec / GlobalObject.Instance.serverTownStaticChache.town_time_crunch_seconds ) + 1 );

		// Zero or negative time costs nothing.
		return ret_item_num;
	}

	/// <summary>
	/// 交換品のリストの最大数を取得
	/// </summary>
	/// <returns>リストの最大数</returns>
	public static int GetExchangeItemNum()
	{
		// 最初は０からスタートだ
		int exchange_item_num = 0;

		// ユーザーデータの配列全部回して最大の番号を検索する
		GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.ForEach( ( utei ) => {
			// The largest order_num among exchange rows. An empty list gives 0.
			exchange_item_num = Math.Max( exchange_item_num, utei.order_num );
		});

		return exchange_item_num;
	}

	/// <summary>
	/// 生産品リストを返す
	/// </summary>
	/// <param name="_building_id"></param>
	/// <returns></returns>
	public static List<TownProcessedItem> GetProductItems( int _building_id )
	{
		// Returns the building's unlocked processed items sorted by unlock level, then at most one
		// locked item: the one that unlocks soonest.
		List<TownProcessedItem> processed_goods = new List<TownProcessedItem>();


		TownProcessedItem add_over_level_item = null;

		int nowTownLv = GlobalObject.Instance.serverTownUserChache.user_town.level;

		// リリースレベルより低い数を確保する
		GlobalObject.Instance.serverTownStaticChache.town_processed_items.ForEach( ( item ) => {
			// Rows for other buildings are ignored.
			if( item.building_id == _building_id )
			{
				if( item.release_town_level <= nowTownLv )
				{
					processed_goods.Add( item );
				}
				else
				{
					// Keeps the locked item with the lowest unlock level. Among equal levels the
					// first one seen stays.
					if( add_over_level_item == null || add_over_level_item.release_town_level > item.release_town_level )
					{
						add_over_level_item = item;
					}
				}
			}
		});

		// 作るのに必要な町レベル順に並び替える
		if( processed_goods.Count > 1 )
		{
			// Ascending unlock level. Sort is not stable, so items with the same level may swap.
			processed_goods.Sort( ( a, b ) => { return a.release_town_level - b.release_town_level; } );
		}

		if( add_over_level_item != null )
		{
			// Added after sorting, so the next locked item always sits last. For example, unlocked
			// levels 1 and 3 with locked 5 and 7 give 1, 3, 5.
			processed_goods.Add( add_over_level_item );
		}

		return processed_goods;
	}

	/// <summary>
	/// 生産物データ取得
	/// </summary>
	/// <param name="_item_id">アイテムのid</param>
	/// <returns>生産物データ</returns>
	public static TownProcessedItem GetProductionItem( int _item_id )
	{
		TownProcessedItem item = GlobalObject.Instance.serverTownStaticChache.town_processed_items.Find( tpg => tpg.item_id == _item_id );
		return item;
	}

	/// <summary>
	/// アイテムのidから生産できるか知らせる
	/// </summary>
	/// <param name="_item_id"></param>
	/// <returns></returns>
	public static bool CheckCreateProductionItem( int _item_id )
	{
		// True only when the item exists and its unlock level is at or below the current town
		// level.
		TownProcessedItem item = GlobalObject.Instance.serverTownStaticChache.town_processed_items.Find( item_id => { 
				return item_id.item_id == _item_id && item_id.release_town_level <= GlobalObject.Instance.serverTownUserChache.user_town.level;
			}
		);
		
		return ( item != null );
	}

	/// <summary>
	/// 生産物が生産される港レベル取得
	/// </summary>
	/// <param name="_item_id">アイテムのid</param>
	/// <returns>港レベル</returns>
	public static int GetCreateProductionTownLevel( int _item_id)
	{
		// アイテムIDからデータ取得
		TownProcessedItem item = GetProductionItem( _item_id );

		// とれなかったら0
		if( item == null ) return 0;
		
		return item.release_town_level;
	}

	/// <summary>
	/// できあがっている生産物数を取得
	/// </summary>
	/// <param name="_building_id"></param>
	/// <returns></returns>
	public static int GetCreatedProductionNum( int _building_id )
	{
		int created_count = 0;
		
		// 生産物のキャッシュが0でない場合初めて計算開始
		List<UserTownProcessedItem> user_town_pro_items = GlobalObject.Instance.serverTownUserChache.user_town_proc_items;
		// A missing or empty list gives 0 without asking for server time.
		if( user_town_pro_items != null && user_town_pro_items.Count > 0 )
		{
			int current_date_sec = GetServerTimeSec();

			for( int i = 0, m = user_town_pro_items.Count; i < m; i++ )
			{
				UserTownProcessedItem item = user_town_pro_items[ i ];
				// Finished means a finish time at or before now, the same rule as GetCreatedCount.
				if( item.building_id == _building_id && item.finish_date_sec <= current_date_sec )
				{
					created_count++;
				}
			}
		}
		
		return created_count;
	}

	/// <summary>
	/// 生産物が生産される建物ID取得
	/// </summary>
	/// <param name="_item_id">アイテムのid</param>
	/// <returns>建物ID</returns>
	public static int GetCreateProductionBuildingId( int _item_id)
	{
		// アイテムIDからデータ取得
		TownProcessedItem item = GetProductionItem( _item_id );
		
		// とれなかったら0
		if( item == null ) return 0;
		
		return item.building_id;
	}

	/// <summary>
	/// 施設のグレード取得
	/// </summary>
	/// <param name="_building_id">建物のid</param>
	/// <param name="_level">現在のティアのレベル</param>
	/// <param name="_levelup_type">タウンレベルアップ方法</param>
	/// <returns></returns>
	public static int GetBuildingGrade( int _building_id, int _level, eLevelupType _levelup_type )
	{
		// Defaults to grade 1 when no row matches, so a missing level looks like the first grade.
		int grade_level = 1;

		GlobalObject.Instance.serverTownStaticChache.town_buildings_level_params.Find( building => {
			// The first row for the building whose level column, chosen by the track, equals
			// _level supplies the grade.
			if( building.building_id != _building_id ) return false;

			switch( _levelup_type )
			{
			case eLevelupType.CREATE_NUM :
				if( building.level_sub == _level )
				{
					// The create-count track reads grades from rows matched on level_sub.
					grade_level = building.grade;
					return true;
				}
				break;
			case eLevelupType.SPEED :
			case eLevelupType.RECEIPT_NUM :
			case eLevelupType.SPEED_AND_CREATE :
				if( building.level == _level )
				{
					grade_level = building.grade;
					return true;
				}
				break;
			default :
				break;
			}

			return false;
		});

		return grade_level;
	}

	/// <summary>
	/// 建物がLvアップして施設(I, II, III)が上がったか確認
	/// </summary>
	/// <param name="_building_id"></param>
	/// <param name="_levelup_type"></param>
	/// <returns></returns>
	public static bool CheckBuildingGrade( int _building_id, eLevelupType _levelup_type )
	{
		// The current level is treated as the new one, so this is meant to run after the level-up
		// is in the cache.
		int next_level = GetBuildingLevel( _building_id, _levelup_type ) ;
		// For example, at level 4, grade 2 at level 4 and grade 1 at level 3 give true. At level
		// 1, level 0 has no row and counts as grade 1.
		int current_level = next_level - 1;
		int current_grade = GetBuildingGrade( _building_id, current_level, _levelup_type );
		int next_grade = GetBuildingGrade( _building_id, next_level, _levelup_type );

		// 比較して上がっていたらtrue
		if( current_grade < next_grade ) return true;

		// ここに来たら変わってない
		return false;
	}

	
	/// <summary>
	/// 交易品の残り購入可能数を取得
	/// </summary>
	/// <param name="_import_item_index">交易品のインデックス</param>
	/// <returns>残りの交易品の数</returns>
	public static int GetBuyRemainCount( int _import_item_index )
	{
		// ユーザーデータ分指定したIDのインデックスリストを取得
		UserTownImportItem import_item = GetUserTownImportItem( _import_item_index );
		// An unknown index gives 0, so nothing can be bought.
		if( import_item == null ) return 0;

		// 最大で買える数　-　買った数 = 残り買える数
		return GlobalObject.Instance.serverTownUserChache.user_town.import_buy_count_max - import_item.buy_count;
	}

	/// <summary>
	/// 交易品に対して指定したIDのタウン資金アイテム数をとってくる
	/// </summary>
	/// <param name="_exchange_index"></param>
	/// <returns></returns>
	public static int GetNeedFundItemNumToExchangeItem( int _exchange_index )
	{
		// Sums over every exchange row with the order number: each shortfall times that row's
		// need_special_item_count.
		int need_corn_item_num = 0;
		int have_need_item_num = 0;

		// IDごとに数取得
		foreach( UserTownExchangeItem item in GlobalObject.Instance.serverTownUserChache.user_town_exchange_items )
		{
			if( _exchange_index == item.order_num )
			{
				// Holdings come from storage first, then general items, through GetItemNum.
				have_need_item_num = GetItemNum( item.need_item_id );
				
				// 所持数が必要数より低いか
				if( have_need_item_num < item.need_item_count )
				{
					// 計算
					need_corn_item_num += ( item.need_item_count - have_need_item_num ) * item.need_special_item_count;
				}
			}
		}

		return need_corn_item_num;
	}

	/// <summary>
	/// 制作物に対して指定したIDのタウン資金アイテム数をとってくる
	/// </summary>
	/// <param name="_create_item_id"></param>
	/// <returns></returns>
	public static int GetNeedFundItemNumToCreateProductionItem( int _create_item_id )
	{
		// Uses only the first processed-item row with the id, then stops.
		int need_corn_item_num = 0;
		int have_need_item_num = 0;

		foreach( TownProcessedItem param in GlobalObject.Instance.serverTownStaticChache.town_processed_items )
		{
			if( param.item_id == _create_item_id )
			{
				// Each needed item adds its shortfall times funditem_cost. For example, needing 5,
				// holding 2, at 4 each adds 12.
				foreach( TownProcessedGoodsNeedItem item in param.need_items )
				{
					have_need_item_num = GetItemNum( item.item_id );
					
					// 所持数が必要数より低いか
					if( have_need_item_num < item.item_num )
					{
						need_corn_item_num += ( item.item_num - have_need_item_num ) * item.funditem_cost;
					}
				}

				// Stops after the first matching row, so a later duplicate row never adds to the
				// total.
				break;
			}
		}

		return need_corn_item_num;
	}
	#endregion
}
