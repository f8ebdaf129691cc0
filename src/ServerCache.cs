/*
 * Holds the client-side copy of server state in one ScriptableObject: the user, the game data,
 * notices, decks, battle friends and the parameters of the next battle. Awake stores the object in
 * a static field, and every static member reads or writes through it. Server results arrive
 * through SetGameData and the WriteServerCache overloads. These either replace a whole object, or
 * upsert into a cached array by id and rebuild the array from a List when it must grow, or patch
 * fields from the small Variable* relay classes. The lookup helpers filter and search those cached
 * arrays. Most writers do nothing when there is no instance, but any method that dereferences
 * cacheGameData or cacheUserData directly needs the instance and its data to exist already.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GameClass;
using static ServerManager;

public class ServerCache : ScriptableObject
{

	/// <summary>
	/// Set only by Awake. The checks written as (_instance) use UnityEngine.Object's bool
	/// conversion, which is false both for null and for a destroyed object, while the checks
	/// written as != null use Unity's overloaded equality.
	/// </summary>
	private static ServerCache			_instance;

	/**
	 *	@brief	ユーザーデータ取得
	 */
	public static GameClass.User cacheUserData
	{
		// This getter and the ones below return null or false instead of throwing when no instance
		// exists. Callers must handle that result.
		get { return ( _instance ) ? _instance.m_user_data : null; }
	}

	/**
	 *	@brief	ゲームデータ取得
	 */
	public static GameDatas cacheGameData
	{
		get { return ( _instance ) ? _instance.m_game_data : null; }
	}

	/**
	 *	@brief	お知らせ情報取得
	 */
	public static List<NoticeInfo >	cacheNotice
	{
		get { return ( _instance ) ? _instance.m_notice_info : null; }
	}

	/**
	 *	@brief	デッキ管理取得
	 */
	public static DeckManager deckManager
	{
		get { return ( _instance ) ? _instance.m_deck_manager : null; }
	}

	/**
	 *	@brief	バトルフレンド情報
	 */
	public static BattleFriendCacheList battleFriendCacheList
	{
		get { return (_instance) ? _instance.m_battle_friend_cache_list : null; }
	}

	/**
	 *	@brief	バトル時のフレンドデータ
	 */
	public static FriendData battleFriend
	{
		get { return ( _instance ) ? _instance.m_select_battle_friend : null; }
		// With no instance the assignment is silently dropped.
		set { if ( _instance ) _instance.m_select_battle_friend = value; }
	}

	/**
	 *	@brief	バトルの付加情報
	 */
	public static BattleStartData.Params battleDataParams
	{
		get { return ( _instance ) ? _instance.m_battle_data_params : null; }
	}

	/**
	 *	@brief	バトル開始情報
	 */
	public static BattleStartData battleStartData
	{
		get { return ( _instance ) ? _instance.m_battle_data : null; }
	}

	/**
	 *	@brief	お知らせフラグを取得する
	 */
	public static bool informationFlag
	{
		get { return ( _instance ) ? _instance.m_informatin : false; }
		set { if ( _instance ) _instance.m_informatin = value; }
	}

	/**
	 *	@brief	初回シナリオクリア報酬フラグ
	 */
	public static bool firstScenarioCompReward
	{
		get { return ( _instance ) ? _instance.m_first_scenario_comp_reward : false ;}
		set { if ( _instance ) _instance.m_first_scenario_comp_reward = value; }
	}

	/**
	 *	@brief	ゲームデータを書き込む
	 */
	public static void SetGameData( GameDatas _game_data )
	{
		// Requires m_game_data to be non-null already, for example after CleanGameData, because
		// its weaponLevelTable is read before the replacement.
		if ( _instance ) {
			WeaponLevelTable w = null;
			if(_instance.m_game_data.weaponLevelTable != null)
			{
				w = _instance.m_game_data.weaponLevelTable;
			}
			// The level table is saved before the swap and put back afterwards, so it survives
			// every full data refresh. Whatever table the incoming object carried is overwritten,
			// even by null.
			_instance.m_game_data = _game_data;
			_instance.m_game_data.weaponLevelTable = w;
			
			// A new DeckManager is created for every new data set, so no deck state from the
			// previous data carries over. WriteServerCache(DeckData[]) depends on this manager
			// existing.
			_instance.m_deck_manager = new DeckManager();
		}
	}

	/**
	 *	@brief	お知らせ情報の書き込み
	 */
	public static void AddNoticeInfo( NoticeInfo _notice )
	{
		if ( _instance ) {
			// The list is created lazily, because the serialized field can be null.
			if ( _instance.m_notice_info == null ) {
				_instance.m_notice_info = new List<NoticeInfo >();
			}

			// Upsert keyed on information_id. With cached ids [3,5], a notice with id 5 replaces
			// the entry at index 1 in place, and a notice with id 7 is appended.
			NoticeInfo info = _instance.m_notice_info.Find( x => x.information_id == _notice.information_id );
			if (info == null) {
				_instance.m_notice_info.Add( _notice );
			} else {
				int index = _instance.m_notice_info.FindIndex( x => x.information_id == _notice.information_id );
				_instance.m_notice_info[ index ] = _notice;
			}
		}
	}

	/**
	 *	@brief	バトル時のフレンド情報を書き込む
	 */
	public static void SetBattleFriendData( ServerManager.GetBattleFriendInfo.Result _battle_friend )
	{
		if ( _instance ) {
			_instance.m_battle_friend_cache_list = new BattleFriendCacheList(_battle_friend);
		}
	}

	/**
	 *	@brief	プレイヤーの戦士ユニットのみ取得
	 */
	public static GameClass.UserUnit[] GetHasPlayerUnits()
	{
		// Keeps only entries whose id and level are both positive, so entries with id 0 or level 0
		// are left out. Throws when no instance exists, because cacheGameData is then null.
		return System.Array.FindAll<UserUnit>( cacheGameData.userUnits, (unit) => 0 < unit.id && 0 < unit.level );
	}

	/**
	 *	@brief	装備が手元にあるものを抽出
	 */
	public static GameClass.WeaponParams[] GetHasWeapons()
	{
		// Collapses owned weapons to one per base_id and keeps the highest totalRarity. For
		// base_id 10 with rarities 3 and 5, the rarity 5 entry wins. On a tie the first one seen
		// stays.
		Dictionary<int, WeaponParams> weapon_list = new Dictionary<int, WeaponParams>();
		WeaponParams[] weapons = System.Array.FindAll<WeaponParams>( cacheGameData.userWeapons, (weapon) => 0 < weapon.id );
		foreach (WeaponParams tmp_weapon in weapons) {
			if ( weapon_list.ContainsKey( tmp_weapon.base_id ) )
			{
				if ( weapon_list[tmp_weapon.base_id].totalRarity < tmp_weapon.totalRarity )
				{
					weapon_list[tmp_weapon.base_id] = tmp_weapon;
				}
			} else {
				weapon_list.Add( tmp_weapon.base_id, tmp_weapon );
			}
		}
		return weapon_list.Values.ToArray();
	}

	/**
	 *	@brief	装備情報を1件取得
	 */
	public static GameClass.WeaponParams GetWeapon( int _weapon_id )
	{
		// Matches the master weapon_id and returns the first match, whether or not it is owned.
		return System.Array.Find<WeaponParams>( cacheGameData.userWeapons, w => w.weapon_id == _weapon_id );
	}

	public static GameClass.WeaponParams GetHasWeapon( int _user_weapon_id )
	{
		// Matches the per-user id. An argument of 0 returns the first unowned entry, because
		// unowned entries carry id 0.
		return System.Array.Find<WeaponParams>( cacheGameData.userWeapons, (w) => w.id == _user_weapon_id );
	}

	public static Dictionary<int, GameClass.WeaponParams> GetMasterWeapons()
	{
		Dictionary<int, GameClass.WeaponParams> dictionary = new Dictionary<int, GameClass.WeaponParams>();
		foreach (var userWeapon in cacheGameData.userWeapons)
		{
			// Dictionary.Add throws on a duplicate key, so weapon_id must be unique in
			// userWeapons.
			dictionary.Add(userWeapon.weapon_id, userWeapon);
		}

		return dictionary;
	}

	public static void WriteServerCache( GameClass.User _user )
	{
		// Replaces the whole user object. A null argument leaves the cached user unchanged.
		if ( _instance != null && _user != null ) {
			_instance.m_user_data = _user;
		}
	}

	/**
	 *	@brief	ユーザーデータの一時的な書き込み
	 */
	public class VariableUser
	{
		public int present_orb;
		public int purchase_orb;
		public int coin;
		public int ring;
		/// <summary>
		/// A value of 0 means keep the cached id, because the writer copies only positive values
		/// for these three fields.
		/// </summary>
		public int active_deck_id = 0;
		public int favorite_weapon_id = 0;
		public int favorite_unit_id = 0;
	}

	/**
	 *	ユーザーデータの書き込み
	 */
	public static void WriteServerCache( VariableUser _user )
	{
		if ( _instance && _user != null ) {
			
			// Needs cacheUserData to be non-null. The four currency values are always overwritten,
			// even with 0, but the ids below change only when they are positive.
			cacheUserData.present_jewel = _user.present_orb;
			cacheUserData.purchase_jewel = _user.purchase_orb;
			cacheUserData.money = _user.coin;
			cacheUserData.ring = _user.ring;
			if ( 0 < _user.active_deck_id ) { cacheUserData.active_deck_id = _user.active_deck_id; }
			if ( 0 < _user.favorite_weapon_id ) { cacheUserData.favorite_weapon_id = _user.favorite_weapon_id; }
			if ( 0 < _user.favorite_unit_id ) { cacheUserData.favorite_unit_id = _user.favorite_unit_id; }
		}
	}

	/**
	 *	@brief	ユーザーユニット情報の書き込み
	 */
	public static void WriteServerCache( UserUnit _unit )
	{
		if ( _instance != null && _unit != null ) {

			// Upsert keyed on the per-user unit id. A match is replaced in place, and a new unit
			// is appended by copying the array into a List, because arrays have a fixed length.
			int index = System.Array.FindIndex( cacheGameData.userUnits, unit => unit.id == _unit.id );
			if ( 0 <= index ) {

				cacheGameData.userUnits[ index ] = _unit;

			} else {

				List<UserUnit > unit_list = new List<UserUnit>( cacheGameData.userUnits );
				unit_list.Add( _unit );
				cacheGameData.userUnits = unit_list.ToArray();
			}
		}
	}

	/**
	 *	@brief	ユーザーユニット情報の書き込み
	 */
	public static void WriteServerCache( UserUnit[] _units )
	{
		if ( _instance != null && _units != null ) {
			foreach (UserUnit tmp_unit in _units) {
				// Each element goes through the single-unit overload, which skips null elements.
				WriteServerCache( tmp_unit );
			}
		}
	}

	/**
	 *	@brief	バトル結果取得時のステータスの再現
	 */
	public static void WriteServerCache( BattleResultUnit[] _battle_result_units )
	{
		if ( _instance != null && _battle_result_units != null ) {
			foreach (BattleResultUnit tmp_result in _battle_result_units) {
				// Writes the unit's post-battle snapshot from after into the cache.
				UserUnit data = tmp_result.after;
				WriteServerCache( data );
			}
		}
	}

	/**
	 *	@brief	大砲情報の書き込みを行う
	 */
	public static void WriteServerCache( UserCannon _cannon )
	{
		if ( _instance != null && _cannon != null ) {
			// The merge is left to userCannonList.Write, and the VariableCannon overload below
			// does the same.
			cacheGameData.userCannonList.Write( _cannon );
		}
	}

	/**
	 *	@brief	大砲情報の書き込みを行う
	 */
	public class VariableCannon
	{
		public int cannon_id;		// int マスター大砲ID
		public int level;			// int レベル(Lv値)
		public bool level_up_effect;// bool レベルアップエフェクトの有無
	}

	/**
	 *	@brief	大砲情報の書き込みを行う
	 */
	public static void WriteServerCache( VariableCannon _cannon )
	{
		if ( _instance != null && _cannon != null ) {
			cacheGameData.userCannonList.Write( _cannon );
		}
	}

	/**
	 *	@brief	大砲情報の書き込み(配列)
	 */
	public static void WriteServerCache( VariableCannon[] _cannons )
	{
		if ( _instance != null && _cannons != null ) {
			foreach (VariableCannon cannon in _cannons) {
				WriteServerCache( cannon );
			}
		}
	}

	/**
	 *	@brief	ユーザー装備情報の書き込み
	 */
	public static void WriteServerCache( WeaponParams _weapon )
	{
		if ( _instance != null && _weapon != null ) {
			
			// Unlike the unit upsert, weapons are keyed on the master weapon_id and not on the
			// per-user id.
			int index = System.Array.FindIndex( cacheGameData.userWeapons, weapon => weapon.weapon_id == _weapon.weapon_id );
			if ( 0 <= index ) {

				cacheGameData.userWeapons[ index ] = _weapon;

			} else {

				List<WeaponParams > weapon_list = new List<WeaponParams>( cacheGameData.userWeapons );
				weapon_list.Add( _weapon );
				cacheGameData.userWeapons = weapon_list.ToArray();
			}
		}
	}

	/**
	 *	@brief	ユーザー装備情報の書き込み
	 */
	public static void WriteServerCache( WeaponParams[] _weapons )
	{
		if ( _instance != null && _weapons != null ) {
			foreach (WeaponParams tmp_weapon in _weapons) {
				WriteServerCache( tmp_weapon );
			}
		}
	}

	/**
	 *	@brief	デッキ情報の書き込み
	 */
	public static void WriteServerCache( DeckData[] _decks )
	{
		if ( _instance != null && _decks != null ) {
			// The array must be assigned before Refresh so that the manager sees the new decks.
			// This needs the DeckManager that SetGameData creates.
			cacheGameData.decks = _decks;
			deckManager.Refresh();
		}
	}

	/**
	 *	@brief	アイテム情報の書き込み
	 */
	public class VariableItem
	{
		public int id;
		public int count;

		/// <summary>
		/// Parameterless constructor for callers that fill the fields afterwards.
		/// </summary>
		public VariableItem() {}
		public VariableItem( int _id, int _count ) { id = _id; count = _count; }
	}

	/**
	 *	@brief	アイテム生成
	 */
	public static VariableItem MakeVariableItem( int _id, int _count )
	{
		return new VariableItem( _id, _count );
	}

	/**
	 *	@brief	アイテム情報の書き込み
	 */
	public static void WriteServerCache( VariableItem _use_item )
	{
		if ( _instance != null && _use_item != null ) {
			// Only the count of an item already in itemInfo is changed. An unknown id is ignored,
			// and no entry is added.
			var item_data = cacheGameData.itemInfo.Find( _use_item.id );
			if ( item_data != null ) {
				item_data.count = _use_item.count;
			}
		}
	}

	/**
	 *	@brief	アイテム情報の書き込み(配列)
	 */
	public static void WriteServerCache( VariableItem[] _use_items )
	{
		if ( _instance != null && _use_items != null ) {
			foreach (VariableItem _use_item in _use_items) {
				WriteServerCache( _use_item );
			}
		}
	}

	/**
	 *	@brief	ユーザー装備情報の書き込み(変数情報)
	 */
	public class VariableWeapon
	{
		/// <summary>
		/// A user_weapon_id of 0 written through the matching overload marks the entry as unowned,
		/// because that value is copied into id.
		/// </summary>
		public int user_weapon_id;
		public int weapon_id;
		public int level;
		public int kizuna_skill_level;
		public bool red_star;
		public bool red_star_use_flag;
	}

	/**
	 *	@brief	ユーザー装備情報の書き込み(変数情報)
	 */
	public static void WriteServerCache( VariableWeapon _weapon )
	{
		if ( _instance != null && _weapon != null ) {
			
			int base_id = 0;
			// The target is found by master weapon_id. If it is already owned under a different
			// user id, the write stops early.
			WeaponParams weapon = System.Array.Find( cacheGameData.userWeapons, w => w.weapon_id == _weapon.weapon_id );
			if (weapon != null) {
				if ( 0 != weapon.id && weapon.id != _weapon.user_weapon_id ) {
					// 売却してクロスさせる手法をとっていますが、内部的には別物なので抑制
					return;
				}
				// base_id is recorded only when the entry was unowned before this write. That
				// turns on the sibling sweep below.
				if ( 0 == weapon.id ) {
					// 武器保有状態から売却時に退避するためのベースIDを用意する
					base_id = weapon.base_id;
				}
				weapon.id = _weapon.user_weapon_id;
				weapon.level = _weapon.level;
				weapon.kizuna_skill_level = _weapon.kizuna_skill_level;
				weapon.red_star = _weapon.red_star;
				weapon.red_star_use_flag = _weapon.red_star_use_flag;

				// Siblings that share the base_id, that are not this weapon, and whose totalRarity
				// is not above this weapon's get id 0. Example: A (base 10, rarity 3, id 40) and B
				// (base 10, rarity 5, id 0). Writing B with user id 55 gives B id 55 and resets A
				// to 0. If the base_id is 0, no sweep runs.
				if ( 0 != base_id ) {
					// 売却前の武器を未所持状態に更新する
					foreach (var w in cacheGameData.userWeapons) {
						if ( w.base_id != base_id ) continue;
						if ( w.id == weapon.id ) continue;
						// This comparison uses this weapon's totalRarity after its fields were
						// overwritten above.
						if ( w.totalRarity > weapon.totalRarity ) continue;
						// 所持状態にしない
						w.id = 0;
					}
				}
			}
		}
	}

	/**
	 *	@brief	ユーザー装備情報の書き込み(変数情報) 配列
	 */
	public static void WriteServerCache( VariableWeapon[] _weapons )
	{
		if ( _instance != null && _weapons != null ) {
			foreach (VariableWeapon tmp_weapon in _weapons) {
				WriteServerCache( tmp_weapon );
			}
		}
	}

	/**
	 *	@brief	ユーザーユニット情報の書き込み(変数情報)
	 */
	public class VariableUnit
	{
		public int user_unit_id;
		public int unit_id;
		public int level;
		public int level_max;
		public int exp;
	}

	/**
	 *	@brief	ユーザーユニット情報の書き込み(変数情報)
	 */
	public static void WriteServerCache( VariableUnit _unit )
	{
		if ( _instance && _unit != null ) {
			// Same ownership guard as for weapons, keyed on the master unit_id. A unit that is not
			// found is ignored, not appended, and no sibling sweep runs.
			var unit = System.Array.Find( cacheGameData.userUnits, u => u.unit_id == _unit.unit_id );
			if ( unit != null ) {
				if ( 0 != unit.id && unit.id != _unit.user_unit_id ) {
					// 売却してクロスさせる手法をとっていますが、内部的には別物なので抑制
					return;
				}
				unit.id = _unit.user_unit_id;
				unit.level = _unit.level;
				unit.level_max = _unit.level_max;
				unit.exp = _unit.exp;
			}
		}
	}

	/**
	 *	@brief	ユーザーユニット情報の書き込み(変数情報) 配列
	 */
	public static void WriteServerCache( VariableUnit[] _units )
	{
		if ( _instance != null && _units != null ) {
			foreach (VariableUnit tmp_unit in _units) {
				WriteServerCache( tmp_unit );
			}
		}
	}

	/**
	 *	@brief	クエストの中継用
	 */
	public abstract class AbstractVariableQuest
	{
		public int win_play_count;  // int クリア回数
		public QuestBase.eClearFlags is_cleared;            // bool is_cleared1, is_cleared2, is_cleared3, のいずれかの達成状況
		public bool is_cleared_mission1; // 達成状況1
		public bool is_cleared_mission2; // 達成状況2
		public bool is_cleared_mission3; // 達成状況3

		// この情報はサーバー登録後にManagerから渡されます。
		public QuestBase.eClearFlags is_cleared_before;     // server前のクリア情報
		public bool is_cleared_mission1_before; // 達成状況1の1つ前の情報
		public bool is_cleared_mission2_before; // 達成状況2の1つ前の情報
		public bool is_cleared_mission3_before; // 達成状況3の1つ前の情報
		public bool is_first_clear;					// 初めてクリアしたか
	}
	/**
	 *	@brief	ワールドマップクエストを管理している変数を中継する
	 */
	public class VariableWorldMapQuest : AbstractVariableQuest
	{
		public int quest_ui_id; // int クエストID
	}
	/**
	 *	@brief	ステージ情報の、上書き時の情報個別扱いデ－タ
	 */
	public class VariableWorldMapStage
	{
		public int stage_id;		// int ステージID
		public int clear_flag;		// int	クリアフラグ
		public int diffuculuty;		// int	難易度フラグ
	}

	/**
	 *	@brief	ワールドマップクエスト情報の書き込み
	 */
	public static void WriteServerCache( VariableWorldMapQuest _quest )
	{
		if ( _instance != null && _quest != null ) {
			var target = GameClass.WorldMapQuestInfo.FindQuest( _quest.quest_ui_id );
			if ( target != null ) {
				target.win_play_count = _quest.win_play_count;
				// Progress never goes backwards. The clear flag takes the larger numeric value of
				// the new and previous states, so 1 and 2 give 2, and each mission flag is ORed
				// with its previous value.
				target.is_cleared = (QuestBase.eClearFlags)Mathf.Max( (int)(_quest.is_cleared), (int)(_quest.is_cleared_before) );
				target.is_cleared_mission1 = _quest.is_cleared_mission1 || _quest.is_cleared_mission1_before;
				target.is_cleared_mission2 = _quest.is_cleared_mission2 || _quest.is_cleared_mission2_before;
				target.is_cleared_mission3 = _quest.is_cleared_mission3 || _quest.is_cleared_mission3_before;
			}
		}
	}
	/**
	 *	@brief	ウエポンクエストを管理している変数を中継する
	 */
	public class VariableWeaponQuest : AbstractVariableQuest
	{
		public int weapon_quest_id;	// int	ウエポンクエストID
	}
	/**
	 *	@brief	ウエポンクエスト情報の書き込み
	 */
	public static void WriteServerCache( VariableWeaponQuest _quest )
	{
		if ( _instance != null && _quest != null ) {
			var target = cacheGameData.weaponQuestInfo.FindQuest( _quest.weapon_quest_id );
			if ( target != null ) {
				// Copies the flags as given, without merging in the *_before values the way the
				// world map writer does.
				target.is_cleared = _quest.is_cleared;
				target.is_cleared_mission1 = _quest.is_cleared_mission1;
				target.is_cleared_mission2 = _quest.is_cleared_mission2;
				target.is_cleared_mission3 = _quest.is_cleared_mission3;
			}
		}	
	}

	/**
	 *	@brief	プレゼント情報の書き込み
	 */
	public static void WriteServerCache( PresentInfo _present_info )
	{
		// There is no instance check here, so cacheGameData must already exist.
		if ( _present_info != null )
		{
			cacheGameData.userPresents = _present_info;
		}
	}

	/**
	 *	@brief	ステージ情報の更新
	 */
	public static void WriteServerCache(GameClass.Stage[] _stages, int _stage_datas_version, int _world_id, StageIconDatas _stage_icon_datas)
	{
		// This needs worldMapQuestInfo to exist, which CleanGameData guarantees.
		cacheGameData.worldMapQuestInfo.SetStage(_stages);
		cacheGameData.worldMapQuestInfo.stage_datas_version = _stage_datas_version;
		// Walks every stage cached after SetStage, not just the incoming ones, and stamps each
		// with this world id and label.
		foreach (GameClass.Stage stage in cacheGameData.worldMapQuestInfo.stages)
		{
			string label = string.Empty;
			if (_stage_icon_datas != null)
			{
				// When icon data is given, it must have an entry for each cached stage id, because
				// the result is dereferenced at once.
				StageIconData iconData = _stage_icon_datas.GetIconData(stage.id);
				label = iconData.LabelText;
			}

			stage.UpdateCliantDataByStageConnection(_world_id, label);
		}
	}

	/**
	 *	@brief	クエスト情報の書き込み
	 */
	public static void WriteServerCache(GameClass.Quest[] _quests, int _stage_id, GameClass.Quest.eBattleDifficultyMode _difficulty)
	{
		GameClass.Stage stage = GameClass.WorldMapQuestInfo.FindStage(_stage_id);
		
		// クライアント用データを設定
		foreach (GameClass.Quest quest in _quests)
		{
			// The stage must exist in the cache. Its world and chapter, together with the
			// difficulty, are attached to every incoming quest before the merge.
			GameClass.Quest.CliantData cliantData = new GameClass.Quest.CliantData(stage.world_id, stage.chapter_id, _difficulty);
			quest.SetCliantData(cliantData);
		}
		
		List<GameClass.Quest> list = new List<GameClass.Quest>();
		list.AddRange(_quests);

		// 重複している情報を統合する
		if (cacheGameData.worldMapQuestInfo.quests != null)
		{
			// Captured once. This is fine because the cached array is not resized inside the loop.
			int length = cacheGameData.worldMapQuestInfo.quests.Length;
			bool needSearch = true;
			// Removing an item from list during the foreach would break the enumerator. So each
			// match leaves both loops and starts a new pass, until a full pass finds no match.
			// With cached ids [1,2] and incoming [2,3], quest 2 is copied into the cache and
			// removed, and then quest 3 finds no match.
			while (needSearch)
			{
				needSearch = false;
				foreach (GameClass.Quest newQuest in list)
				{
					bool exitSearch = false;
					for (int i = 0; i < length; i++)
					{
						if (newQuest.quest_ui_id == cacheGameData.worldMapQuestInfo.quests[i].quest_ui_id)
						{
							cacheGameData.worldMapQuestInfo.quests[i].CopyFrom(newQuest);
							list.Remove(newQuest);
							needSearch = true;
							exitSearch = true;
							break;
						}
					}

					if (exitSearch)
					{
						break;
					}
				}
			}
		}

		// 統合されなかった新しいクエスト情報をキャッシュデータに追加する
		List<GameClass.Quest> quest_list = new List<GameClass.Quest>();
		if (cacheGameData.worldMapQuestInfo.quests != null)
		{
			quest_list.AddRange(cacheGameData.worldMapQuestInfo.quests);
		}
		// Quests left after merging are new and are appended after the existing ones.
		foreach (GameClass.Quest quest in list)
		{
			quest_list.Add(quest);
		}

		cacheGameData.worldMapQuestInfo.SetQuest(quest_list.ToArray());

		// ステージ情報の更新
		foreach (var cached_stage in cacheGameData.worldMapQuestInfo.stages)
		{
			// Stage data is refreshed for every cached stage after the quest array is replaced.
			cached_stage.UpdateCliantDataByQuestConnection(_difficulty);
		}
	}

	/**
	 *	@brief	クエスト情報の書き込み
	 */
	public static void WriteServerCache(GameClass.Quest _quest, int _stage_id, GameClass.Quest.eBattleDifficultyMode _difficulty)
	{
		// Wraps a single quest so it takes the same merge path.
		WriteServerCache(new GameClass.Quest[] {_quest}, _stage_id, _difficulty);
	}

	/**
	 *	@brief	武器情報からユニット情報のIDを参照する
	 */
	public static int[] FindUnitIds( int[] _user_weapon_ids )
	{
		if ( _instance == null ) return null;
		// The result is parallel to the input and throws if the input is null. Slots for ids of 0
		// or less, or for weapons no unit holds, stay 0. With [12,0,30] and weapon 12 held by unit
		// 7, the result is [7,0,0].
		int[] list = new int[_user_weapon_ids.Length];

		for ( int i = 0; i < _user_weapon_ids.Length; i++ ) {
			int user_weapon_id = _user_weapon_ids[ i ];
			if ( 0 >= user_weapon_id ) continue;
			foreach (UserUnit tmp_unit in _instance.m_game_data.userUnits) {
				if ( System.Array.Exists( tmp_unit.weapons, (tmp_weapon) => tmp_weapon.id == user_weapon_id ) ) {
					// The first unit in the array that holds the weapon wins.
					list[ i ] = tmp_unit.id;
					break;
				}
			}
		}
		return list;
	}

	/**
	 *	@brief	所持している装備の重複を確認する
	 *	@param	装備の武器情報(ベースデータ)
	 *	@retval	重複していたらtrue
	 */
	public static bool CheckOverlapWeapon( int _weapon_id )
	{
		// The argument is compared with base_id, not weapon_id, and only owned entries (id above
		// 0) count.
		return System.Array.Exists( cacheGameData.userWeapons, (w) => w.base_id == _weapon_id && 0 < w.id );
	}

	/**
	 *	@brief	スキル情報取得
	 */
	public static SkillAbilityInfo GetAbilitySkill( int _idx )
	{
		// Linear search by id. A negative index, a missing array or no match returns a new empty
		// SkillAbilityInfo, never null.
		if ( cacheGameData.skill_ability_datas != null && 0 <= _idx ) {
			for (int i = 0; i < cacheGameData.skill_ability_datas.Length; i++) {
				if ( cacheGameData.skill_ability_datas[ i ].id == _idx ) {
					// Returns Clone() of the cached element, not the element itself.
					return cacheGameData.skill_ability_datas[ i ].Clone();
				}
			}
		}
		return new SkillAbilityInfo();
	}

	/**
	 *	@brief	撃滅戦ステータス取得
	 */
	public static OptionInfo GetOption( int _idx )
	{
		if ( cacheGameData.option_datas != null && 0 <= _idx ) {
			for (int i = 0; i < cacheGameData.option_datas.Length; i++) {
				if ( cacheGameData.option_datas[ i ].id == _idx ) {
					// Unlike GetAbilitySkill, no Clone is made. A negative index, a missing array
					// or no match returns a new OptionInfo.
					return cacheGameData.option_datas[ i ];
				}
			}
		}
		return new OptionInfo();
	}

	/**
	 *	@brief	撃滅戦データ用 ユーザーデータ書き込み
	 */
	public static void WriteServerCache( WeaponQuestInfo.WeaponQuest _weapon_quest )
	{
		if ( _instance == null || _weapon_quest == null ) return;
		// Upsert keyed on weapon_quest_id. A match replaces the whole cached object, and a new
		// quest grows the array through a List copy.
		int index = System.Array.FindIndex( cacheGameData.weaponQuestInfo.weaponQuests, _quest => _quest.weapon_quest_id == _weapon_quest.weapon_quest_id );
		if ( 0 <= index ) {
			cacheGameData.weaponQuestInfo.weaponQuests[ index ] = _weapon_quest;
		} else {
			List<WeaponQuestInfo.WeaponQuest > quest_list = new List<WeaponQuestInfo.WeaponQuest>( cacheGameData.weaponQuestInfo.weaponQuests );
			quest_list.Add( _weapon_quest );
			cacheGameData.weaponQuestInfo.weaponQuests = quest_list.ToArray();
		}
	}

	/**
	 *	@brief	撃滅戦データ用 ユーザーデータ書き込み
	 */
	public static void WriteServerCache( WeaponQuestInfo.WeaponQuest[] _weapon_quests )
	{
		if ( _instance == null || _weapon_quests == null ) return;
		foreach (WeaponQuestInfo.WeaponQuest quest in _weapon_quests) {
			WriteServerCache( quest );
		}
	}

	/**
	 *	@brief	武器レベル上限解放素材を持っているか
	 *
	 *	@param	is_detail	true: 詳細に
	 *	@retval	true	持っていない
	 *	@retval	false	持っている
	 */
	public static bool IsNeedLevelupMaterial(bool is_detail = false)
	{
		if(_instance != null)
		{
			// With no level table loaded the answer is always true. After CleanGameData this stays
			// true until SetWeaponLevelTable runs.
			if(_instance.m_game_data.weaponLevelTable == null)
			{
				return true;
			}
			else
			{
				// In detailed mode, any owned weapon (id not 0) with no materials entry for its
				// base_id gives true. Without is_detail, a loaded table alone gives false, as does
				// a missing instance.
				if(is_detail)
				{
					WeaponParams[] weapon_datas = System.Array.FindAll( 
						_instance.m_game_data.userWeapons, x => x.id != 0 );
					for( int i = 0; i < weapon_datas.Length; i++)
					{
						WeaponLevelTable.WeaponMaterials data = System.Array.Find(
							_instance.m_game_data.weaponLevelTable.levels.weapon_materials, x => x.base_weapon_id == weapon_datas[i].base_id );
						if(data == null)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// SetGameData keeps this table across later data replacements.
	/// </summary>
	public static void SetWeaponLevelTable(WeaponLevelTable _weaponLevelTable)
	{
		if(_instance != null)
		{
			_instance.m_game_data.weaponLevelTable = _weaponLevelTable;
		}
	}

	/// <summary>
	/// Ignored until a table has been set, because only its materials array is replaced.
	/// </summary>
	public static void SetWeaponLevelTableMaterial(WeaponLevelTable.WeaponMaterials[] _weaponmaterials)
	{
		if(_instance != null
		&& _instance.m_game_data.weaponLevelTable != null)
		{
			_instance.m_game_data.weaponLevelTable.levels.weapon_materials = _weaponmaterials;
		}
	}

	/**
	 *	@brief	BattleFriendCacheListクラス
	 */
	public class BattleFriendCacheList
	{
		/// <summary>
		/// A value of null means that no battle friend data is held.
		/// </summary>
		private GetBattleFriendInfo.Result	m_battle_friend_list;

		public BattleFriendCacheList( GetBattleFriendInfo.Result _battle_friend_list = null)
		{
			m_battle_friend_list = _battle_friend_list;
		}

		public ServerManager.GetBattleFriendInfo.Result battleFriends
		{
			get { return m_battle_friend_list; }
		}

		/**
		 *	@brief	バトル時のフレンド情報が存在しているかを確認するプロパティ
		 */
		public bool isExistFriend
		{
			// True whenever a Result object is held, whatever it contains.
			get { return !( m_battle_friend_list == null); }
		}

		/**
		 *	@brief	バトルフレンド情報の初期化を行う
		 */
		public void InitBattleFriendCacheList()
		{
			// Clears the held result, so isExistFriend becomes false.
			m_battle_friend_list = null;
		}
	}

	/**
	 *	@brief	バトル開始情報を管理するクラス
	 */
	[System.Serializable]
	public class BattleStartData
	{
		public enum eType
		{
			NONE = 0,
			WORLDMAP_QUEST = 1,
			/// <summary>
			/// Implicit values: WEAPON_QUEST is 2 and DEBUG_BATTLE is 3.
			/// </summary>
			WEAPON_QUEST,
			DEBUG_BATTLE,
		}
		[System.Serializable]
		public class Params
		{
			public eType	quest_type;		// クエストタイプ
			public int		helper_user_id;	// 助っ人ユーザーID : 新規ゲームの時点では0で初期化。
			public int		helper_unit_id;	// 助っ人ユーザーユニットID
			public int		quest_ui_id;	// ワールドマップクエストID
			public int		weapon_quest_id;// 撃滅戦クエストID
			public int		soul_item_id;	// ずっしりソウル消費アイテムID
			public bool		is_quest_counter;// クエスト挑戦ボタンからやったか
			public int		deck_id = 1;	// デッキID
			/// <summary>
			/// The stamina the selected quest needs. It is 0 when the quest is not found or for
			/// NONE and DEBUG_BATTLE.
			/// </summary>
			public int requireGenki
			{
				get {
					switch ( quest_type ) {
					case eType.WORLDMAP_QUEST:
						GameClass.Quest q = GameClass.WorldMapQuestInfo.FindQuest( quest_ui_id );
						return ( null == q ) ? 0 : q.need_stamina;
					case eType.WEAPON_QUEST:
						WeaponQuestInfo.WeaponQuest wq = cacheGameData.weaponQuestInfo.FindQuest( weapon_quest_id );
						return ( null == wq ) ? 0 : wq.need_stamina;
					}
					return 0;
				}
			}
			/// <summary>
			/// A deck_id of 0 or less falls back to 1. A negative helper user clears both helper
			/// ids, while 0 is kept as no helper.
			/// </summary>
			public void Validate()
			{
				if ( deck_id <= 0 ) deck_id = 1;
				if ( helper_user_id <  0 ) {
					helper_user_id = 0;
					helper_unit_id = 0;
				}
			}

			/// <summary>
			/// Sets every field back to its initial value, with deck 1 as the default deck.
			/// </summary>
			public void Reset()
			{
				quest_type	= eType.NONE;
				helper_user_id	= 0;
				helper_unit_id	= 0;
				quest_ui_id	= 0;
				weapon_quest_id= 0;
				deck_id = 1;
				soul_item_id = 0;
				is_quest_counter = false;
			}
		}

		public eType		quest_type;	// クエストタイプ
		public int			helper_user_id;	// 助っ人ユーザーID : 新規ゲームの時点では0で初期化。
		public int			battle_id;	// int バトルID
		public int			quest_ui_id;		// ワールドマップクエストID
		public int			weapon_quest_id;	// 撃滅戦クエストID
		public BattleData		battle_data;// Object バトルのパラメーター
		public int			deck_id = 1;// デッキID
		public int			jewel_num_at_start; //	バトル開始時の所持ジュエル
		public int			continue_cost;	// コンティニュー時の必要ジュエル

		public bool isExistBattleData
		{
			// battle_data must be non-null. The result is true only when at least one player unit
			// is present.
			get { return battle_data.playerUnits != null && 0 < battle_data.playerUnits.Count(); }
		}
		public GameClass.QuestBase questData
		{
			get {
				switch ( quest_type ) {
				case eType.WORLDMAP_QUEST:
					return WorldMapQuestInfo.FindQuest( quest_ui_id );
				case eType.WEAPON_QUEST:
					return ServerCache.cacheGameData.weaponQuestInfo.FindQuest( weapon_quest_id );
				case eType.DEBUG_BATTLE:
					// Builds a new DebugQuest on every access, so repeated reads do not return the
					// same object.
					return new DebugQuest( battle_id );
				}
				return null;
			}
		}
		/// <summary>
		/// continue_cost restarts at 1 and the jewel count is snapshotted from the current user, so
		/// cacheUserData must be non-null.
		/// </summary>
		public void Reset()
		{
			quest_type	= eType.NONE;
			helper_user_id	= 0;
			battle_id	= 0;
			quest_ui_id	= 0;
			weapon_quest_id	= 0;
			deck_id = 1;
			battle_data	= new GameClass.BattleData();
			continue_cost = 1;
			jewel_num_at_start = ServerCache.cacheUserData.jewel;
		}
	}

	/// <summary>
	/// Created at field initialization, so battleDataParams returns this object whenever an
	/// instance exists.
	/// </summary>
	public BattleStartData.Params	m_battle_data_params = new BattleStartData.Params();

	/**
	 *	@brief	ゲームを一から始める、という時にゲームデータを初期化する
	 *	@note	ほんの数フレームの間 nullを生成する
	 */
	public static void CleanGameData()
	{
		// There is no instance check. The new GameDatas has only worldMapQuestInfo set, so the
		// weapon level table and the other collections start out unset.
		_instance.m_game_data = null;
		_instance.m_game_data = new GameClass.GameDatas();
		_instance.m_game_data.worldMapQuestInfo = new WorldMapQuestInfo();
	}
	
	
//---- お問い合わせフラグ ----
	public bool	m_informatin;	// bool お知らせの有無
	
//---- 初回クリア報酬かどうかのフラグ ----
	public bool	m_first_scenario_comp_reward;

	//---- お知らせ ----
	public List<NoticeInfo >	m_notice_info = new List<NoticeInfo >();
	
//---- ユーザーデータ ----
	public GameClass.User				m_user_data;
	
//---- ゲームデータ ----
	public GameDatas			m_game_data;
	
//---- バトル側の管理 ----
	public BattleStartData	m_battle_data;
	/// <summary>
	/// Read and written through the battleFriend property.
	/// </summary>
	public FriendData			m_select_battle_friend;

	/// <summary>
	/// Starts out empty so that the battleFriendCacheList property is non-null before
	/// SetBattleFriendData replaces it.
	/// </summary>
	private BattleFriendCacheList		m_battle_friend_cache_list = new BattleFriendCacheList();

//---- デッキ情報関連 ----
	private DeckManager		m_deck_manager;

	/// <summary>
	/// Each Awake overwrites the static field, so the most recently awakened instance serves every
	/// static member.
	/// </summary>
	private void Awake()
	{
		_instance = this;
	}
}
