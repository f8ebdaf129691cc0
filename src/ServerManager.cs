/*
 * Groups one nested class per server endpoint inside the partial ServerManager; most derive from
 * ServerManagerSingleton and are used through their single instance. A call usually starts with
 * Request, which packs the user guid and endpoint fields into CWww.Param string pairs and hands
 * them to ServerRequest with a path appended to Constants.SERVER_NAME. After the exchange
 * finishes, Reflection, GetResult or a similar method reads the reply through GetData and copies
 * it into ServerCache, the GlobalObject town caches, or fields the class keeps for later getters.
 * Town endpoints instead return a ServerConnectController wired to the singleton's finish, success
 * and error checks, often with Reflection as its callback. Static helpers at the top serialize
 * collections and apply received rewards, and scenario results reuse
 * WorldMapBattleResult.UpdateStageClearFlag.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using GameClass;
using MiniJSON;
using UnityEngine;

/// <summary>
/// サーバーマネージャー
/// </summary>
public partial class ServerManager
{
	/// <summary>
	/// コレクションからJsonを作る
	/// </summary>
	/// <param name="_collection"></param>
	/// <returns></returns>
	private static string CollectionToJson<T>( IEnumerable<T> _collection )
	{
		// Builds a JSON array by hand. Each element is serialized with MiniJsonWrapper.ToJson, and
		// the flag suppresses the comma before the first one. For two decks A and B the result is
		// "[" + json(A) + "," + json(B) + "]", and an empty collection gives "[]". The foreach
		// dereferences the collection, so a null argument throws NullReferenceException before
		// anything is built; SetDeck relies on this helper for its decks parameter.
		bool is_first = true;
		string result = "[";
		foreach( var data in _collection )
		{
			// カンマ
			result += is_first ? string.Empty : ",";
			// dataをJson化
			result += MiniJsonWrapper.ToJson( data );
			is_first = false;
		}
		// 最後に]で閉じる
		result += "]";
		return result;
	}

	/// <summary>
	/// リザルトの結果を受け取る処理
	/// </summary>
	/// <param name="_present_result"></param>
	public static void ReflectionRecieveData( GameClass.ReceiveReward _present_result )
	{
		// Applies a reward to ServerCache in a fixed order: user data, then items, then new units,
		// then new weapons. Any part the server leaves null is skipped, so the cached values for
		// that part stay as they were. The reward object itself is dereferenced without a check,
		// so callers must pass a non-null reward; ServerSnsShare checks for null before calling,
		// while the others pass the response field straight through.
		if( _present_result.user_data != null )
		{
			ServerCache.WriteServerCache( _present_result.user_data );
		}
		
		//獲得内容の反映
		if( _present_result.items != null )
		{
			ServerCache.WriteServerCache( _present_result.items );
		}
		//新規
		if( _present_result.unit != null )
		{
			ServerCache.WriteServerCache( _present_result.unit );
		}
		//新規
		if( _present_result.weapon != null )
		{
			ServerCache.WriteServerCache( _present_result.weapon );
		}
	}

	#region ワールドマップ
	/// <summary>
	/// クエストバトルの開始できるかどうか通信
	/// </summary>
	public class WorldMapBattleCheckStart : ServerManagerSingleton<WorldMapBattleCheckStart>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			/// <summary>
			/// deck_id is initialized to 1, while every other field starts at its type default
			/// until the response fills it. lockStageState and battle_data are reference types and
			/// can stay null, which Reflection checks only for lockStageState.
			/// </summary>
			public string result;		//SUCCSESS以外は失敗する。
			public int deck_id = 1;
			public int helper_user_id;
			public int quest_battle_id;
			public int quest_ui_id;
			public int genki;
			public int genki_time;
			public userLockStageStates lockStageState;
			public BattleData battle_data;
			public int continue_cost;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, ServerCache.BattleStartData.Params _battle_params )
		{
			// Every value is sent as a string: ids use ToString, quest_type is sent as its enum
			// integer, and is_quest_counter becomes "1" or "0". The key is sent exactly as written
			// here ("is_quest_counte"), so it must stay identical to what the server reads.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "helper_user_id", _battle_params.helper_user_id.ToString() ),
				new CWww.Param( "helper_unit_id", _battle_params.helper_unit_id.ToString() ),
				new CWww.Param( "quest_ui_id", _battle_params.quest_ui_id.ToString() ),
				new CWww.Param( "quest_type", ((int)_battle_params.quest_type).ToString() ),
				new CWww.Param( "deck_id", _battle_params.deck_id.ToString() ),
				new CWww.Param( "is_quest_counte", _battle_params.is_quest_counter ? "1" : "0" ),
			};
			// Reflection reads the reply of this request through GetData, so it has to be called
			// only after the request has completed.
			ServerRequest( Constants.SERVER_NAME + "battle_worldmap/start_worldmap_battle", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Both battleStartData and battleDataParams are reset before any field is written. As
			// a result, everything set below replaces the previous battle's setup instead of
			// merging with it, so a weapon_quest_id left from an earlier weapon quest does not
			// survive into this world-map battle.
			Result result = GetData<Result>();

			// バトルデータ削除
			ServerCache.battleStartData.Reset();
			ServerCache.battleDataParams.Reset();

			// Stamina comes from the response rather than being decremented locally, so the cache
			// matches what the server charged for starting the battle.
			ServerCache.cacheUserData.genki_point = result.genki;
			// A zero or negative elapsed time is clamped to 0 before it is cached. For example, -5
			// is stored as 0, while 120 is stored unchanged.
			if( result.genki_time <= 0 )
			{
				result.genki_time = 0;
			}
			ServerCache.cacheUserData.genki_elapsed_time = result.genki_time;

			// GenkiTrigger gets true only while stamina is below its maximum. For example, 8 of 10
			// passes true and 10 of 10 passes false. It runs after genki_point has been
			// overwritten, so it sees the new value.
			GlobalObject.Instance.GenkiTrigger( ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max );

			// quest_type is fixed to WORLDMAP_QUEST here rather than taken from the response.
			// quest_ui_id and the battle id come from the reply, which may differ from what was
			// requested.
			ServerCache.battleStartData.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
			ServerCache.battleStartData.quest_ui_id = result.quest_ui_id;
			ServerCache.battleStartData.battle_id = result.quest_battle_id;
			ServerCache.battleStartData.deck_id = result.deck_id;
			ServerCache.battleStartData.helper_user_id = result.helper_user_id;

			// When the reply carries a lock-stage state, the cached array is rebuilt. The entry
			// with the same stage_id is swapped for the new state, and all other entries are
			// copied in their original order. When the cached array is null, the result holds only
			// the new state. When the array exists but has no matching stage_id, the new state is
			// not added; LockStageOpen.Reflection appends it in that case.
			if( result.lockStageState != null )
			{
				//更新
				List<GameClass.userLockStageStates> new_states = new List<userLockStageStates>();
				if( ServerCache.cacheGameData.userLockStageStates != null )
				{
					for( int i = 0; i < ServerCache.cacheGameData.userLockStageStates.Length; i++ )
					{
						if( ServerCache.cacheGameData.userLockStageStates[i].stage_id == result.lockStageState.stage_id )
						{
							new_states.Add( result.lockStageState );
						}
						else
						{
							new_states.Add( ServerCache.cacheGameData.userLockStageStates[i] );
						}
					}
				}
				else
				{
					new_states.Add( result.lockStageState );
				}
				// The list is converted with ToArray, so the cached field gets a new array
				// reference instead of being modified in place.
				ServerCache.cacheGameData.userLockStageStates = new_states.ToArray();
			}

			// バトルデータを受け取る
			ServerCache.battleStartData.battle_data = result.battle_data;
			// continue_cost is stored beside the battle data so a later continue can read its
			// price from the same battle setup.
			ServerCache.battleStartData.continue_cost = result.continue_cost;
		}
	}

	/// <summary>
	/// クエストバトルの開始できるかどうか通信
	/// </summary>
	public class WeaponQuestBattleCheckStart : ServerManagerSingleton<WeaponQuestBattleCheckStart>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;		//SUCCSESS以外は失敗する。
			public int deck_id = 1;
			public int helper_user_id;
			public int quest_battle_id;
			public int weapon_quest_id;
			public int genki;
			public int genki_time;
			public BattleData battle_data;
			public int continue_cost;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, ServerCache.BattleStartData.Params _battle_params )
		{
			// Same shape as the world-map start request, but it sends weapon_quest_id and
			// soul_item_id instead of quest_ui_id and the quest-counter flag.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "helper_user_id", _battle_params.helper_user_id.ToString() ),
				new CWww.Param( "helper_unit_id", _battle_params.helper_unit_id.ToString() ),
				new CWww.Param( "weapon_quest_id", _battle_params.weapon_quest_id.ToString() ),
				new CWww.Param( "quest_type", ((int)_battle_params.quest_type).ToString() ),
				new CWww.Param( "deck_id", _battle_params.deck_id.ToString() ),
				new CWww.Param( "soul_item_id", _battle_params.soul_item_id.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "battle_weapon_quest/start_weapon_quest_battle", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Follows the same sequence as the world-map start: reset both battle caches, update
			// stamina with the clamped elapsed time and refresh GenkiTrigger, then copy the battle
			// setup. There is no lock-stage handling. quest_type is set to WEAPON_QUEST, and
			// weapon_quest_id is stored in place of quest_ui_id.
			Result result = GetData<Result>();

			// バトルデータ削除
			ServerCache.battleStartData.Reset();
			ServerCache.battleDataParams.Reset();

			ServerCache.cacheUserData.genki_point = result.genki;
			// As in the world-map start, an elapsed time at or below zero is stored as 0.
			if( result.genki_time <= 0 )
			{
				result.genki_time = 0;
			}
			ServerCache.cacheUserData.genki_elapsed_time = result.genki_time;

			GlobalObject.Instance.GenkiTrigger( ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max );

			ServerCache.battleStartData.quest_type = ServerCache.BattleStartData.eType.WEAPON_QUEST;
			ServerCache.battleStartData.battle_id = result.quest_battle_id;
			ServerCache.battleStartData.weapon_quest_id = result.weapon_quest_id;
			ServerCache.battleStartData.deck_id = result.deck_id;
			ServerCache.battleStartData.helper_user_id = result.helper_user_id;
			// バトルデータを受け取る
			ServerCache.battleStartData.battle_data = result.battle_data;
			ServerCache.battleStartData.continue_cost = result.continue_cost;
		}
	}

	/// <summary>
	/// クエストバトルの開始できるかどうか通信
	/// </summary>
	public class DebugQuestBattleStart : ServerManagerSingleton<DebugQuestBattleStart>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;		//SUCCSESS以外は失敗する。
			public int deck_id = 1;
			public int helper_user_id;
			public int quest_battle_id;
			public BattleData battle_data;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _quest_battle_id, int _deck_id = 1, int _helper_user_id = 0 )
		{
			// quest_type is always sent as the DEBUG_BATTLE integer, whatever the caller does.
			// deck_id defaults to 1 and helper_user_id defaults to 0 when they are omitted.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "quest_battle_id", _quest_battle_id.ToString() ),
				new CWww.Param( "quest_type", ( (int)ServerCache.BattleStartData.eType.DEBUG_BATTLE ).ToString() ),
				new CWww.Param( "deck_id", _deck_id.ToString() ),
				new CWww.Param( "helper_user_id", _helper_user_id.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "battle_debug/debug_quest_battle", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public BattleData GetResult()
		{
			// Only battleStartData is reset; battleDataParams and stamina are left untouched. The
			// battle data is both cached and returned, so the caller does not have to read it back
			// from ServerCache.
			Result result = GetData<Result>();

			// バトルデータ削除
			ServerCache.battleStartData.Reset();

			ServerCache.battleStartData.quest_type = ServerCache.BattleStartData.eType.DEBUG_BATTLE;
			ServerCache.battleStartData.battle_id = result.quest_battle_id;
			ServerCache.battleStartData.deck_id = result.deck_id;
			ServerCache.battleStartData.helper_user_id = result.helper_user_id;

			// バトルデータを受け取る
			ServerCache.battleStartData.battle_data = result.battle_data;
			return result.battle_data;
		}
	}

	/// <summary>
	/// クエストバトルの開始できるかどうか通信
	/// </summary>
	public class ResumeQuestBattleStart : ServerManagerSingleton<ResumeQuestBattleStart>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			/// <summary>
			/// Unlike the start replies, this one carries quest_type, because a resumed battle can
			/// be of any kind.
			/// </summary>
			public string result;		//SUCCSESS以外は失敗する。
			public ServerCache.BattleStartData.eType quest_type;
			public int deck_id = 1;
			public int helper_user_id;
			public int quest_battle_id;
			public int quest_ui_id;
			public int weapon_quest_id;
			public BattleData battle_data;
			public int continue_cost;
		}

		/// <summary>
		/// Bundles the two values a resuming caller needs in one return: the battle data and the
		/// quest_ui_id.
		/// </summary>
		public class ReturnResult
		{
			public BattleData battleData;
			public int quest_ui_id;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			// No battle identifier is sent. Every battle field, including its kind, comes back in
			// the reply.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "battle_resume/get_battle", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public ReturnResult GetResult()
		{
			// quest_type comes from the reply, so the resumed battle keeps the kind it was started
			// with. Both quest_ui_id and weapon_quest_id are copied, and whichever one that kind
			// does not use holds whatever the server returned. battleDataParams is not reset here.
			Result result = GetData<Result>();

			// バトルデータ削除
			ServerCache.battleStartData.Reset();

			ServerCache.battleStartData.quest_type = result.quest_type;
			ServerCache.battleStartData.quest_ui_id = result.quest_ui_id;
			ServerCache.battleStartData.weapon_quest_id = result.weapon_quest_id;
			ServerCache.battleStartData.battle_id = result.quest_battle_id;
			ServerCache.battleStartData.deck_id = result.deck_id;
			ServerCache.battleStartData.helper_user_id = result.helper_user_id;

			// バトルデータを受け取る
			ServerCache.battleStartData.battle_data = result.battle_data;
			ServerCache.battleStartData.continue_cost = result.continue_cost;

			// The return object is built after the cache writes, so the caller sees the same
			// battle_data reference that ServerCache now holds.
			ReturnResult new_return_resule = new ReturnResult();
			new_return_resule.battleData = result.battle_data;
			new_return_resule.quest_ui_id = result.quest_ui_id;
			return new_return_resule;
		}
	}

	/// <summary>
	/// 再生するバトルバイナリを取得
	/// </summary>
	public class FlashbackBattleStart : ServerManagerSingleton<FlashbackBattleStart>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;		//SUCCSESS以外は失敗する。
			public BattleData battle_data;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "battle_flashback/get_battle_data", param );
		}

		/// <summary>
		/// 結果を取得
		/// </summary>
		public BattleData GetResult()
		{
			// A null reply gives null, and otherwise battle_data is returned, which may itself be
			// null. Nothing is written to ServerCache, so replaying a battle leaves the current
			// battle setup alone.
			Result result = GetData<Result>();

			if( result != null )
			{		
				return result.battle_data;
			}
			return null;
		}
	}

	/// <summary>
	/// クエスト終了通信
	/// </summary>
	public class WorldMapBattleResult : ServerManagerSingleton<WorldMapBattleResult>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;			//SUCCSESS以外は失敗する。
			public GameClass.User battleResultUser;
			public GameClass.BattleResultUnit[] battleResultUnits;
			public DropItemInfo[] dropItemInfo;
			public int unitExp;
			public int difficultyBonusPer;  // 難易度別ボーナス表示用
			public int userGold;
			public GameClass.ItemInfo new_item_list;
			public int selled_money;
			public ServerCache.VariableWorldMapQuest new_quest_data;
			public ServerCache.VariableWorldMapStage[] new_stage_data;
			public ServerCache.VariableCannon[] cannon_data;
			public int next_playable_quest_ui_id;
			public ServerCache.VariableUnit[] join_unit;
			public ServerCache.VariableWeapon[] join_weapon;
			public GameClass.ScenarioEvent scenario;
			public int review_display_count;
			public WeaponLevelTable weaponLevelTable;
			public WeaponLevelTable.WeaponMaterials[] weaponSoulMaterials;
		}
		/// <summary>
		/// Keeps the last reflected reply so GetBattleResult can build its summary later. It stays
		/// null until Reflection runs, and GetBattleResult then returns a BattleResult with default
		/// fields.
		/// </summary>
		private Result m_result;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _quest_ui_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// Booleans go as "1" or "0". Unit ids are serialized with MiniJSON's Json.Serialize,
			// so ids 11 and 12 become "[11,12]". The two material flags are computed from
			// ServerCache.IsNeedLevelupMaterial when the request is built, with false for level
			// materials and true for soul materials. The reply's weapon tables are then applied
			// only if present.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param(      "uid", _guid ) );
			param.Add( new CWww.Param( "quest_ui_id", _quest_ui_id.ToString() ) );
			param.Add( new CWww.Param(    "is_win", _battle_result_need_data.m_is_win ? "1" : "0" ) );
			param.Add( new CWww.Param( "user_unit_ids", Json.Serialize( _battle_result_need_data.m_user_unit_ids ) ) );
			param.Add( new CWww.Param(       "wave", _battle_result_need_data.m_wave.ToString() ) );
			param.Add( new CWww.Param( "is_clear_mission1", _battle_result_need_data.m_is_clear_mission1 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission2", _battle_result_need_data.m_is_clear_mission2 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission3", _battle_result_need_data.m_is_clear_mission3 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_level_material", ServerCache.IsNeedLevelupMaterial(false) ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_material_soul", ServerCache.IsNeedLevelupMaterial(true) ? "1" : "0" ) );
			ServerRequest( Constants.SERVER_NAME + "battle_worldmap/result_worldmap_battle", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, int _quest_ui_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// Changes AnimationType to OUT_SIDE, while the other RequestDontAnim methods switch
			// Animation off. It is set before Request so that it is already in place when
			// ServerRequest runs.
			AnimationType = ConnectingPanel.eType.OUT_SIDE;
			Request( _guid, _quest_ui_id, _battle_result_need_data );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Stores the reply first so GetBattleResult can use it, then writes it through the
			// static helper. The static form lets other code apply a Result it already holds
			// without sending a request.
			m_result = GetData<Result>();
			WrightResultToServerCache(m_result);
		}

		/// <summary>
		/// 関わる全てのデータをキャッシュに書いていく。
		/// </summary>
		/// <param name="result"></param>
		public static void WrightResultToServerCache( Result result )
		{
			//ユーザーデータの反映
			ServerCache.WriteServerCache(       result.battleResultUser  );
			//ユニットデータの反映 
			ServerCache.WriteServerCache(      result.battleResultUnits  );
			//クエストデータの反映
			ServerCache.WriteServerCache(        result.new_quest_data   );
			//キャノン艦キャノン状態の反映
			ServerCache.WriteServerCache(         result.cannon_data     );

			//獲得アイテムの反映
			foreach( var item_data in result.new_item_list.userItems )
			{
				// Each gained item is wrapped in a VariableItem built from its item_id and count,
				// then written. new_item_list and its userItems are dereferenced, so the reply
				// must include them. User, unit, quest and cannon data are written unconditionally
				// above. Release flags are refreshed after those writes so they see the new cache,
				// and stage flags are updated after that.
				ServerCache.VariableItem tmp_var = new ServerCache.VariableItem( item_data.item_id, item_data.count );
				ServerCache.WriteServerCache( tmp_var );
			}

			//解放フラグの更新
			FunctionReleaseManager.Instance.Refresh( ServerCache.cacheGameData );

			//ステージ情報を更新
			UpdateStageClearFlag( result.new_stage_data, result.next_playable_quest_ui_id );

			//参加ユニットの反映
			if( result.join_unit != null )
			{
				// Joined units and weapons are written only when present, so a reply without them
				// leaves the cached lists as they were.
				ServerCache.WriteServerCache( result.join_unit );
			}
			//参加武器の反映
			if( result.join_weapon != null )
			{
				ServerCache.WriteServerCache( result.join_weapon );
			}

			//スロットマスターの反映
			if( result.weaponLevelTable != null )
			{
				// Weapon level tables are replaced only when the reply carries them; an absent
				// table keeps the cached one.
				ServerCache.SetWeaponLevelTable( result.weaponLevelTable );
			}
			//進化に必要なソウルアイテム情報の反映
			if( result.weaponSoulMaterials != null )
			{
				ServerCache.SetWeaponLevelTableMaterial( result.weaponSoulMaterials );
			}
		}

		/// <summary>
		/// ステージ情報の反転
		/// </summary>
		public static void UpdateStageClearFlag( ServerCache.VariableWorldMapStage[] new_stage_data, int next_playable_quest_ui_id )
		{
			// world_id is read from WorldMapSelectQuest.data before anything changes. It decides
			// which world's stage and quest cache files are rewritten at the end.
			int world_id = WorldMapSelectQuest.data.world_id;
			//ステージデータの反映
			if( new_stage_data != null )
			{
				foreach( var new_stage in new_stage_data )
				{
					// The FindStage result is used without a null check, so every stage_id in the
					// reply must already be loaded. The clear flag is indexed by the difficulty
					// number and cast to eClearFlags. For example, diffuculuty 1 with clear_flag 2
					// sets clear_flag[1] to the enum member whose value is 2.
					GameClass.Stage stage = GameClass.WorldMapQuestInfo.FindStage( new_stage.stage_id );

					stage.clear_flag[ new_stage.diffuculuty ] = (GameClass.Stage.eClearFlags)new_stage.clear_flag;
				}
			}

			//次に解放するクエストを解放
			GameClass.Quest next_quest = GameClass.WorldMapQuestInfo.FindQuest( next_playable_quest_ui_id );
			// A quest id that FindQuest does not resolve is skipped, so a missing next quest
			// unlocks nothing. WorldMapScenarioResult passes -1 when its reply leaves the id
			// unset.
			if( next_quest != null )
			{
				next_quest.is_playable = true;
			}

			// Both cache files are written after all in-memory changes, so the saved copies
			// include the new clear flags and the unlocked quest.
			StageDataCache.WrightCurrentCacheData( world_id );
			QuestDataCache.WrightCurrentCacheData( world_id  );
		}

		/// <summary>
		/// 結果を取得
		/// </summary>
		public GameClass.BattleResult GetBattleResult()
		{
			// Builds a new BattleResult from the stored reply, so callers never get the Result
			// itself. If Reflection has not run, the object comes back with defaults. When
			// new_quest_data is missing, is_first_clear is set to false and a warning is logged
			// instead of throwing.
			GameClass.BattleResult result = new GameClass.BattleResult();

			if( m_result != null )
			{
				result.battleResultUser = m_result.battleResultUser;
				result.battleResultUnits = m_result.battleResultUnits;
				result.dropItemInfo = m_result.dropItemInfo;
				result.unitExp = m_result.unitExp;
				result.difficultyBonusPer = m_result.difficultyBonusPer;
				result.userGold = m_result.userGold;
				result.scenario = m_result.scenario;
				result.new_quest_data = m_result.new_quest_data;
				
				if( null != m_result.new_quest_data )
				{
					result.is_first_clear = m_result.new_quest_data.is_first_clear;
				}
				else
				{
					Debug.LogWarning( "new_quest_data nothing" );
					result.is_first_clear = false;
				}

				result.selled_money = m_result.selled_money;
				result.review_display_count = m_result.review_display_count;
			}

			return result;
		}
	}
	
	/// <summary>
	/// クエスト終了通信
	/// </summary>
	public class WeaponQuestBattleResult : ServerManagerSingleton<WeaponQuestBattleResult>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;			//SUCCSESS以外は失敗する。
			public GameClass.User battleResultUser;
			public GameClass.BattleResultUnit[] battleResultUnits;
			public DropItemInfo[] dropItemInfo;
			public int unitExp;
			public int userGold;
			public GameClass.ScenarioEvent scenario;
			public GameClass.ItemInfo new_item_list;
			public int selled_money;
			public ServerCache.VariableWeaponQuest new_weapon_quest_data;
			public string fraud;										//不正
		}
		/// <summary>
		/// Holds the last reflected reply for GetBattleResult; it stays null until Reflection runs.
		/// </summary>
		private Result m_result;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _weapon_quest_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// Same fields as the world-map result request minus the two material flags, with
			// weapon_quest_id in place of quest_ui_id.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param(      "uid", _guid ) );
			param.Add( new CWww.Param(    "is_win", _battle_result_need_data.m_is_win ? "1" : "0" ) );
			param.Add( new CWww.Param( "weapon_quest_id", _weapon_quest_id.ToString() ) );
			param.Add( new CWww.Param( "user_unit_ids", Json.Serialize( _battle_result_need_data.m_user_unit_ids ) ) );
			param.Add( new CWww.Param(       "wave", _battle_result_need_data.m_wave.ToString() ) );
			param.Add( new CWww.Param( "is_clear_mission1", _battle_result_need_data.m_is_clear_mission1 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission2", _battle_result_need_data.m_is_clear_mission2 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission3", _battle_result_need_data.m_is_clear_mission3 ? "1" : "0" ) );
			
			ServerRequest( Constants.SERVER_NAME + "battle_weapon_quest/result_weapon_quest_battle", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, int _weapon_quest_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// Animation is switched off on the singleton before Request, so this request is sent
			// without the default result animation. The setting is made before sending so that it
			// applies to this request.
			Animation = false;
			Request( _guid, _weapon_quest_id, _battle_result_need_data );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Applies user data, units, weapon-quest progress and gained items. Release flags,
			// stage flags and join data are not handled here. new_item_list must be present
			// because its userItems are iterated.
			m_result = GetData<Result>();

			//ユーザーデータの反映
			ServerCache.WriteServerCache( m_result.battleResultUser );

			//ユニットデータの反映
			ServerCache.WriteServerCache( m_result.battleResultUnits );

			//ステージデータの反映
			ServerCache.WriteServerCache( m_result.new_weapon_quest_data );

			foreach( var item_data in m_result.new_item_list.userItems )
			{
				ServerCache.VariableItem tmp_var = new ServerCache.VariableItem( item_data.item_id, item_data.count );
				ServerCache.WriteServerCache( tmp_var );
			}
		}

		/// <summary>
		/// 結果を取得
		/// </summary>
		public GameClass.BattleResult GetBattleResult()
		{
			// Copies fewer fields than the world-map version: difficultyBonusPer and
			// review_display_count are not set. new_quest_data is given the weapon-quest record,
			// and is_first_clear falls back to false without a warning when that record is
			// missing.
			GameClass.BattleResult result = new GameClass.BattleResult();

			if( m_result != null )
			{
				result.battleResultUser = m_result.battleResultUser;
				result.battleResultUnits = m_result.battleResultUnits;
				result.dropItemInfo = m_result.dropItemInfo;
				result.unitExp = m_result.unitExp;
				result.userGold = m_result.userGold;
				result.scenario = m_result.scenario;
				if( null != m_result.new_weapon_quest_data )
				{
					result.is_first_clear = m_result.new_weapon_quest_data.is_first_clear;
				}
				else
				{
					result.is_first_clear = false;
				}
				result.selled_money = m_result.selled_money;

				result.new_quest_data = m_result.new_weapon_quest_data;
			}

			return result;
		}
	}
	
	/// <summary>
	/// クエスト終了通信
	/// </summary>
	public class DebugBattleResult : ServerManagerSingleton<DebugBattleResult>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result;			//SUCCSESS以外は失敗する。
			public GameClass.User battleResultUser;
			public GameClass.BattleResultUnit[] battleResultUnits;
			public DropItemInfo[] dropItemInfo;
			public int unitExp;
			public int userGold;
			public GameClass.ScenarioEvent scenario;
			public bool firstClearRewardFlag;
			public GameClass.ItemInfo new_item_list;
			public int selled_money;
			public string fraud;										//不正
		}
		private Result m_result;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _quest_battle_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// Sends quest_battle_id rather than a quest or weapon-quest id, and no material flags.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param(      "uid", _guid ) );
			param.Add( new CWww.Param(    "is_win", _battle_result_need_data.m_is_win ? "1" : "0" ) );
			param.Add( new CWww.Param( "quest_battle_id", _quest_battle_id.ToString() ) );
			param.Add( new CWww.Param( "user_unit_ids", Json.Serialize( _battle_result_need_data.m_user_unit_ids ) ) );
			param.Add( new CWww.Param(       "wave", _battle_result_need_data.m_wave.ToString() ) );
			param.Add( new CWww.Param( "is_clear_mission1", _battle_result_need_data.m_is_clear_mission1 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission2", _battle_result_need_data.m_is_clear_mission2 ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_clear_mission3", _battle_result_need_data.m_is_clear_mission3 ? "1" : "0" ) );
			ServerRequest( Constants.SERVER_NAME + "battle_debug/result_debug_battle", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, int _weapon_quest_id, BattleResultManager.BattleResultNeedData _battle_result_need_data )
		{
			// The parameter is named _weapon_quest_id, but it is passed into Request as
			// _quest_battle_id.
			Animation = false;
			Request( _guid, _weapon_quest_id, _battle_result_need_data );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Applies only user data, units and gained items. firstClearRewardFlag from the reply
			// is stored in m_result but not written anywhere here.
			m_result = GetData<Result>();

			//ユーザーデータの反映
			ServerCache.WriteServerCache( m_result.battleResultUser );
			//ユニットデータの反映
			ServerCache.WriteServerCache( m_result.battleResultUnits );

			foreach( var item_data in m_result.new_item_list.userItems )
			{
				ServerCache.VariableItem tmp_var = new ServerCache.VariableItem( item_data.item_id, item_data.count );
				ServerCache.WriteServerCache( tmp_var );
			}
		}

		/// <summary>
		/// 結果を取得
		/// </summary>
		public GameClass.BattleResult GetBattleResult()
		{
			// is_first_clear and new_quest_data are not set, so the summary carries only battle
			// numbers, drops and scenario.
			GameClass.BattleResult result = new GameClass.BattleResult();

			if( m_result != null )
			{
				result.battleResultUser = m_result.battleResultUser;
				result.battleResultUnits = m_result.battleResultUnits;
				result.dropItemInfo = m_result.dropItemInfo;
				result.unitExp = m_result.unitExp;
				result.userGold = m_result.userGold;
				result.scenario = m_result.scenario;
				result.selled_money = m_result.selled_money;
			}

			return result;
		}
	}

	/// <summary>
	/// シナリオクエストバトルの終了処理
	/// </summary>
	public class WorldMapScenarioResult : ServerManagerSingleton<WorldMapScenarioResult>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public ServerCache.VariableUser user_belongings;
			public ServerCache.VariableWorldMapQuest new_quest_data;
			public bool firstClearRewardFlag;
			/// <summary>
			/// Starts at -1, so a reply that leaves it unset passes -1 to UpdateStageClearFlag,
			/// which then unlocks nothing if FindQuest resolves nothing for it.
			/// </summary>
			public int next_playable_quest_ui_id = -1;
			/// <summary>
			/// 次のシナリオinfo
			/// </summary>
			public ServerCache.VariableWorldMapStage[] new_stage_data;
			/// <summary>
			/// 参加ユニット
			/// </summary>
			public ServerCache.VariableUnit[] join_unit;
			/// <summary>
			/// 参加武器
			/// </summary>
			public ServerCache.VariableWeapon[] join_weapon;

		}
		private Result m_result;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _quest_ui_id, bool _is_skip, bool _is_retry = false )
		{
			// is_skip and is_retry go as "1" or "0", and is_retry defaults to false.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param(    "uid",   _guid ) );
			param.Add( new CWww.Param( "quest_ui_id", _quest_ui_id.ToString() ) );
			param.Add( new CWww.Param(    "is_skip", _is_skip ? "1" : "0" ) );
			param.Add( new CWww.Param(   "is_retry", _is_retry ? "1" : "0" ) );
			ServerRequest( Constants.SERVER_NAME + "battle_scenario/worldmap_scenario_result", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Follows the world-map result path for user, quest, release flags, stage flags and
			// join data. In addition, firstClearRewardFlag is stored in
			// ServerCache.firstScenarioCompReward. Release flags are refreshed after the user and
			// quest writes and before the stage flags change, matching the order in
			// WorldMapBattleResult.
			m_result = GetData<Result>();

			//ユーザーデータの反映 
			ServerCache.WriteServerCache( m_result.user_belongings );
			//クエストデータの反映 
			ServerCache.WriteServerCache( m_result.new_quest_data  );
			//チュートリアルは特別なのでとってくる
			ServerCache.firstScenarioCompReward = m_result.firstClearRewardFlag;

			//解放フラグの更新
			FunctionReleaseManager.Instance.Refresh( ServerCache.cacheGameData );

			//ステージ情報を更新
			ServerManager.WorldMapBattleResult.UpdateStageClearFlag( m_result.new_stage_data, m_result.next_playable_quest_ui_id );

			//参加ユニットの反映
			if( m_result.join_unit != null )
			{
				ServerCache.WriteServerCache( m_result.join_unit );
			}
			//参加武器の反映
			if( m_result.join_weapon != null )
			{
				ServerCache.WriteServerCache( m_result.join_weapon );
			}
		}
		/// <summary>
		/// A lighter path that applies only user belongings and the first-clear reward flag. Quest,
		/// stage and join data in the same reply are left unapplied, although m_result still holds
		/// them for GetBattleResult.
		/// </summary>
		public void TutorialReflection()
		{
			m_result = GetData<Result>();

			//ユーザーデータの反映 
			ServerCache.WriteServerCache( m_result.user_belongings );
			//チュートリアルは特別なのでとってくる
			ServerCache.firstScenarioCompReward = m_result.firstClearRewardFlag;
		}

		/// <summary>
		/// 結果を取得
		/// </summary>
		public GameClass.BattleResult GetBattleResult()
		{
			// Only is_first_clear is filled. It dereferences new_quest_data, so when m_result is
			// set its quest data must be present.
			GameClass.BattleResult result = new GameClass.BattleResult();

			if( m_result != null )
			{
				result.is_first_clear = m_result.new_quest_data.is_first_clear;
			}
			return result;
		}
	}

	/// <summary>
	/// シナリオクエストバトルの終了処理
	/// </summary>
	public class WeaponQuestScenarioResult : ServerManagerSingleton<WeaponQuestScenarioResult>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public ServerCache.VariableUser user_belongings;
			public bool firstClearRewardFlag;
			public ServerCache.VariableWeaponQuest new_weapon_quest_data;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _weapon_quest_id, bool _is_skip, bool _is_retry )
		{
			// Unlike the world-map scenario request, is_retry has no default and must be supplied.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "weapon_quest_id", _weapon_quest_id.ToString() ) );
			param.Add( new CWww.Param( "is_skip", _is_skip ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_retry", _is_retry ? "1" : "0" ) );
			ServerRequest( Constants.SERVER_NAME + "battle_scenario/weapon_quest_scenario_result", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// The reply is kept in a local only, so this class offers no getter for it afterwards.
			Result result = GetData<Result>();

			//ユーザーデータの反映 
			ServerCache.WriteServerCache( result.user_belongings );
			//ステージデータの反映 
			ServerCache.WriteServerCache( result.new_weapon_quest_data );
			//チュートリアルは特別なのでとってくる
			ServerCache.firstScenarioCompReward = result.firstClearRewardFlag;
		}
	}

	/// <summary>
	/// バトルのコンティニュー通信
	/// </summary>
	public class BattleContinue : ServerManagerSingleton<BattleContinue>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		private class Result
		{
			/// <summary>
			/// result starts as an empty string, so Reflection's StartsWith check returns false for
			/// a reply that leaves it unset instead of throwing.
			/// </summary>
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public int present_jewel;
			public int purchase_jewel;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			ServerRequest( Constants.SERVER_NAME + "user/battle_continue", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public bool Reflection()
		{
			// Jewel counts are written before the status check, so they are applied even when the
			// result does not start with SUCCESS. The return value is the only success signal.
			// "SUCCESS" or any longer string beginning with it returns true, while lowercase
			// "success" returns false, because StartsWith(string) compares case-sensitively.
			Result result = GetData<Result>();
			ServerCache.cacheUserData.present_jewel = result.present_jewel;
			ServerCache.cacheUserData.purchase_jewel = result.purchase_jewel;

			//SUCCESSから始まっていればOK
			return result.result.StartsWith( "SUCCESS" );
		}
	}

	/// <summary>
	/// サーバータイム取得
	/// </summary>
	public class GetServerTime : ServerManagerSingleton<GetServerTime>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		[System.Serializable]
		public class Result
		{
			public string result;							//SUCCSESS以外は失敗する。	
			public string server_time;							
		}

		/// <summary>
		/// リクエストを送ります
		/// </summary>
		public bool Request()
		{
			// Uses the guid held by GlobalObject rather than a parameter, and returns
			// ServerRequest's bool so the caller knows whether sending started.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
			};
			return ServerRequest( Constants.SERVER_NAME + "game_time/get_game_time", param );
		}

		/// <summary>
		/// リクエストを送ります ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public bool RequestDontAnim()
		{
			Animation = false;
			return Request();
		}

		/// <summary>
		/// 受け取ったサーバー時間を返す
		/// </summary>
		/// <returns></returns>
		public string GetResultServerTime()
		{
			// Returns the server time exactly as sent, as a string; any parsing is up to the
			// caller.
			Result result = GetData< Result >();
			return result.server_time;
		}
	}
	
	/// <summary>
	/// ユーザーデータゲットリクエスト
	/// </summary>
	public class ReqUserResult
	{
		/// <summary>
		/// Plain holder for the user-data reply with no request logic. Every string field starts as
		/// an empty string, server_app_ver starts at 100, and user starts null.
		/// </summary>
		public GameClass.User							user;
		public string      			   result = string.Empty;
		public int   		   server_app_ver = 100;
		public string   		  user_guid = string.Empty;
		public string    	  app_store_url = string.Empty;
		
		public string    	   dev_ab_dl_url = string.Empty;
		public string    	  dev_banner_url = string.Empty;
		public string       	   ab_dl_url = string.Empty;
		public string       	  banner_url = string.Empty;
	};
	
	/// <summary>
	/// Only sends the request; no method in this class reads the reply.
	/// </summary>
	public class GetUser : ServerManagerSingleton<GetUser>
	{
		/// <summary>
		/// ユーザーデータのリクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			// user_agent is the integer value of the enum returned by Constants.GetUserAgent.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "user_agent", ((int)Constants.GetUserAgent()).ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/get_user_data", param );
		}

		/// <summary>
		/// ユーザーデータのリクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}
	}
	
	/// <summary>
	/// Sends no uid, only the user agent, so it can run before the device has a user guid.
	/// </summary>
	public class CreateUser : ServerManagerSingleton<CreateUser>
	{
		/// <summary>
		/// ユーザーデータのリクエストを送る
		/// </summary>
		public void Request()
		{
			CWww.Param[] param = new CWww.Param[]{ 
				new CWww.Param( "user_agent", ((int)Constants.GetUserAgent()).ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/initialize", param );
		}

		/// <summary>
		/// ユーザーデータのリクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim()
		{
			Animation = false;
			Request();
		}
	}
	
	/// <summary>
	/// Sends only uid; no method in this class reads the reply.
	/// </summary>
	public class GetGameDatas : ServerManagerSingleton<GetGameDatas>
	{
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/get_game_datas", param );
		}

		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}
	}

	/// <summary>
	/// Fetches the app version, asset bundle versions and event times for the current user.
	/// </summary>
	public class GetVerstionDatas : ServerManagerSingleton<GetVerstionDatas>
	{
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/get_game_version_data", param );
		}

		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}

		private class Result
		{
			public string result = string.Empty;
			public int server_app_version;
			public ABDownloadManager.ABVersion[] ab_versions;
			//イベント時間
			public EventTimes[] event_times;
		}

		/// <summary>
		/// The server app version goes to GlobalObject, and the bundle versions and event times go
		/// to cacheGameData. Each is overwritten directly, so a missing array in the reply leaves
		/// null in the cache.
		/// </summary>
		public void Reflection()
		{
			Result result = this.GetData< Result >();
			GlobalObject.Instance.server_app_version	= result.server_app_version;
		    ServerCache.cacheGameData.ABVersions		= result.ab_versions;
            ServerCache.cacheGameData.event_times 		= result.event_times;
		}
	}
	#endregion

	#region フレンド関連
	/// <summary>
	/// フレンド申請
	/// </summary>
	public class FriendApply : ServerManagerSingleton<FriendApply>
	{
		/// <summary>
		/// 受け取る
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int follow_count;
			public int follower_count;
			public GameClass.FriendData[] follow_list;
			public GameClass.FriendData[] follower_list;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="_guid">user_guid</param>
		/// <param name="user_id">申請するユーザーのIDを配置してください</param>
		public void Request( string _guid, int _target_id, bool _is_need_data = false )
		{
			// is_need_data defaults to false. Reflection handles both reply shapes, using full
			// lists when they come back and bare counts otherwise.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "target_user_id", _target_id.ToString() ),
				new CWww.Param( "is_need_data", _is_need_data ? "1" : "0" ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/apply", param );
		}

		public void Reflection()
		{
			// For each direction, a returned list replaces the cached one and its length becomes
			// the count. Without a list, only the count is updated from follow_count or
			// follower_count, and the old list stays. For example, a follow_list of 3 entries sets
			// follow_count to 3 whatever follow_count says. The battle-friend list is rebuilt
			// afterwards so it reflects the new lists.
			Result result = this.GetData<Result>();
			if( result.follow_list != null )
			{
				ServerCache.cacheGameData.userFriends.follow_list = result.follow_list;
				ServerCache.cacheGameData.userFriends.follow_count = result.follow_list.Length;
			}
			else
			{
				ServerCache.cacheGameData.userFriends.follow_count = result.follow_count;
			}

			if( result.follower_list != null )
			{
				ServerCache.cacheGameData.userFriends.follower_list = result.follower_list;
				ServerCache.cacheGameData.userFriends.follower_count = result.follower_list.Length;
			}
			else
			{
				ServerCache.cacheGameData.userFriends.follower_count = result.follower_count;
			}
			ServerCache.battleFriendCacheList.InitBattleFriendCacheList();
		}
	}

	/// <summary>
	/// フレンド申請を却下
	/// </summary>
	public class FriendRefuse : ServerManagerSingleton<FriendRefuse>
	{
		/// <summary>
		/// 受け取る
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.FriendData[] follow_list;
			public GameClass.FriendData[] follower_list;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="_guid">user_guid</param>
		/// <param name="user_id">申請するユーザーのIDを配置してください</param>
		public void Request( string _guid, int _target_id )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "target_user_id", _target_id.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/refuse", param );
		}

		public void Reflection()
		{
			// Only lists that come back are applied, with counts taken from their lengths. An
			// absent list leaves both the list and its count unchanged, unlike FriendApply, which
			// still updates the count. The battle-friend list is rebuilt at the end.
			Result result = this.GetData<Result>();
			//拒否の通信を行ったらフレンド情報を変化させる
			if( result.follower_list != null )
			{
				ServerCache.cacheGameData.userFriends.follower_list = result.follower_list;
				ServerCache.cacheGameData.userFriends.follower_count = result.follower_list.Length;
			}
			if( result.follow_list != null )
			{
				ServerCache.cacheGameData.userFriends.follow_list = result.follow_list;
				ServerCache.cacheGameData.userFriends.follow_count = result.follow_list.Length;
			}
			ServerCache.battleFriendCacheList.InitBattleFriendCacheList();
		}
	}

	/// <summary>
	/// フレンド解除
	/// </summary>
	public class FriendDissolve : ServerManagerSingleton<FriendDissolve>
	{
		/// <summary>
		/// 受け取る
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.FriendData[] follow_list;
			public GameClass.FriendData[] follower_list;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="_guid">user_guid</param>
		/// <param name="user_id">申請するユーザーのIDを配置してください</param>
		public void Request( string _guid, int _target_id )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "target_user_id", _target_id.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/dissolve", param );
		}

		public void Reflection()
		{
			// Same update as FriendRefuse: returned lists replace the cache with their lengths as
			// counts, and the battle-friend list is rebuilt.
			Result result = this.GetData<Result>();
			if( result.follow_list != null )
			{
				ServerCache.cacheGameData.userFriends.follow_list = result.follow_list;
				ServerCache.cacheGameData.userFriends.follow_count = result.follow_list.Length;
			}
			if( result.follower_list != null )
			{
				ServerCache.cacheGameData.userFriends.follower_list = result.follower_list;
				ServerCache.cacheGameData.userFriends.follower_count = result.follower_list.Length;
			}
			ServerCache.battleFriendCacheList.InitBattleFriendCacheList();
		}
	}

	/// <summary>
	/// フレンド情報を受け取る
	/// </summary>
	public class FriendGetFolloer : ServerManagerSingleton<FriendGetFolloer>
	{
		/// <summary>
		/// 受け取る
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.FriendData[] follow_list;
			public GameClass.FriendData[] follower_list;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="_guid">user_guid</param>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/get_follower", param );
		}

		public void Reflection()
		{
			// Same list-and-count update as the dissolve request, but the battle-friend list is
			// not rebuilt.
			Result result = this.GetData<Result>();
			if( result.follow_list != null )
			{
				ServerCache.cacheGameData.userFriends.follow_list = result.follow_list;
				ServerCache.cacheGameData.userFriends.follow_count = result.follow_list.Length;
			}
			if( result.follower_list != null )
			{
				ServerCache.cacheGameData.userFriends.follower_list = result.follower_list;
				ServerCache.cacheGameData.userFriends.follower_count = result.follower_list.Length;
			}
		}
	}

	/// <summary>
	/// ユーザーコードからフレンド情報を検索
	/// </summary>
	public class SearchUserCode : ServerManagerSingleton<SearchUserCode>
	{
		/// <summary>
		/// 受け取る
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.FriendData[] target_user;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		/// <param name="_guid">user_guid</param>
		/// <param name="user_id">ユーザーコード</param>
		public void Request( string _guid, int _user_code )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "user_code", _user_code.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/search_user", param );
		}

		/// <summary>
		/// Returns the first entry of target_user. It gives null when the reply, its list, or the
		/// list's contents are missing, and any further entries are ignored. Nothing is cached.
		/// </summary>
		public GameClass.FriendData GetData()
		{
			// this.GetData<Result>() calls the inherited generic method, not this parameterless
			// overload, so there is no recursion.
			Result result = this.GetData<Result>();
			if( result == null )
			{
				return null;
			}
			if( result.target_user == null )
			{
				return null;
			}
			if( result.target_user.Length <= 0 )
			{
				return null;
			}
			return result.target_user[0];
		}
	}

	/// <summary>
	/// バトルフレンド表示状態に行くのでフレンド情報をゲットする専用通信のサーバーリクエスト
	/// </summary>
	public class GetBattleFriendInfo : ServerManagerSingleton<GetBattleFriendInfo>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		public class Result
		{
			public string result;
			public GameClass.FriendData[] battle_help_users;
		}

		/// <summary>
		/// サーバーリクエスト
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "friend/get_battle_user_info", param );
		}

		/// <summary>
		/// バトルフレンドリストを返します
		/// </summary>
		/// <returns></returns>
		public Result GetData()
		{
			// Returns the raw reply without writing any cache, leaving the helper list to the
			// caller.
			Result result = this.GetData< Result >();
		
			return result;
		}
	}
	#endregion

	#region スタミナ情報
	/// <summary>
	/// スタミナ情報
	/// </summary>
	public class GetStaminaElapsedTime : ServerManagerSingleton<GetStaminaElapsedTime>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int elapsed_time;
			public int genki;
		}

		/// <summary>
		/// リクエストを送ります
		/// </summary>
		/// <returns></returns>
		public bool Request( string _guid )
		{
			// A null guid returns false without sending, so the caller can tell that nothing was
			// requested. An empty string is still sent.
			if( _guid == null )
			{
				return false;
			}
			
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			return ServerRequest( Constants.SERVER_NAME + "user/get_stamina_elapsed_time", param );
		}

		/// <summary>
		/// リクエストを送ります ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		/// <returns></returns>
		public bool RequestDontAnim( string _guid )
		{
			Animation = false;
			return Request( _guid );
		}

		/// <summary>
		/// Besides returning the elapsed time, this writes stamina and elapsed time into the user
		/// cache and refreshes GenkiTrigger. A null reply returns 0 and changes nothing. Otherwise
		/// the elapsed time, clamped at 0, is both stored and returned, so -3 gives 0.
		/// </summary>
		public int GetData()
		{
			Result result = this.GetData< Result >();
			if( result == null )
			{
				return 0;
			}

			ServerCache.cacheUserData.genki_point = result.genki;
			if( result.elapsed_time <= 0 )
			{
				result.elapsed_time = 0;
			}
			ServerCache.cacheUserData.genki_elapsed_time = result.elapsed_time;

			GlobalObject.Instance.GenkiTrigger( ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max );

			return result.elapsed_time;
		}
	}

	/// <summary>
	/// 使えるスタミナを最大値にまで回復
	/// </summary>
	public class RecoveryStaminaMax : ServerManagerSingleton<RecoveryStaminaMax>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int stamina;
			public int purchase_jewel;
			public int present_jewel;
		}

		/// <summary>
		/// リクエストを送ります
		/// </summary>
		/// <returns></returns>
		public void Request( string _guid )
		{
			// A null guid returns without sending and without telling the caller, unlike
			// GetStaminaElapsedTime, which returns false.
			if( _guid == null )
			{
				return;
			}
			
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/recovery_stamina_max", param );
		}

		/// <summary>
		/// リクエストを送ります ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		/// <returns></returns>
		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			this.Request( _guid );
		}

		public void Reflection()
		{
			// After a full recovery the elapsed time is reset to 0, and GenkiTrigger gets false
			// directly instead of comparing against the maximum. Both jewel balances are replaced
			// because the recovery is paid from them.
			Result result = this.GetData< Result >();

			ServerCache.cacheUserData.genki_point = result.stamina;
			ServerCache.cacheUserData.genki_elapsed_time = 0;

			GlobalObject.Instance.GenkiTrigger( false );

			ServerCache.cacheUserData.purchase_jewel = result.purchase_jewel;
			ServerCache.cacheUserData.present_jewel = result.present_jewel;
		}
	}
	#endregion

	#region 引継ぎリクエスト
	/// <summary>
	/// 端末パスワードの設定
	/// </summary>
	public class ReqSetUserPass : ServerManagerSingleton<ReqSetUserPass>
	{
		public class Result
		{
			public string result;
			public string export_user_pass = string.Empty;
			
		}

		/// <summary>
		/// Uses GlobalObject's guid and sends the password as given, without any local checks.
		/// </summary>
		public void Request( string set_user_password )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "set_user_password", set_user_password ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/set_user_pass", param );
		}

		public void Reflection()
		{
			// The cached export_user_pass is replaced only by a non-empty value, so an empty or
			// missing one keeps the old value.
			Result result = this.GetData<Result>();
			if( string.IsNullOrEmpty( result.export_user_pass ) == false )
			{
				ServerCache.cacheUserData.export_user_pass = result.export_user_pass;
			}
		}
	}

	/// <summary>
	/// 引継用パスワードの発行
	/// </summary>
	public class ReqIssueMovingPassword : ServerManagerSingleton<ReqIssueMovingPassword>
	{
		private class Result
		{
			public string result = string.Empty;
			public string export_pass = string.Empty;
		}

		public void Request()
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/get_user_pass", param );
		}

		public void Reflection()
		{
			Result result = this.GetData< Result >();
			// Overwritten unconditionally, so an empty reply clears the cached password to an
			// empty string.
			ServerCache.cacheUserData.export_pass = result.export_pass;
		}
	}

	/// <summary>
	/// 引継ぎ取り消し
	/// </summary>
	public class ReqCancelMoving : ServerManagerSingleton<ReqCancelMoving>
	{
		public void Request()
		{
		}

		public void Reflection()
		{
			// Works on local state only: is_export is set to 0.
			ServerCache.cacheUserData.is_export = 0;
		}
	}

	/// <summary>
	/// 引継ぎユーザ確認
	/// </summary>
	public class ReqMovingUserConfirm : ServerManagerSingleton<ReqMovingUserConfirm>
	{
		/// <summary>
		/// Cleared at the start of each Request so a previous check's user is not shown, and filled
		/// by Reflection.
		/// </summary>
		GameClass.User m_export_user = null;

		private class Result
		{
			public string result = string.Empty;
			public GameClass.User export_user;
		}

		public void Request( string _export_pass, string _user_pass )
		{
			m_export_user = null;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "export_pass", _export_pass ),
				new CWww.Param( "user_pass", _user_pass ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/export_user_check", param );
		}

		public void Reflection()
		{
			// Besides storing the export user, it deletes the local cache folder and drops the
			// in-memory stage and quest data, so world-map data from before the check stays
			// neither on disk nor in memory.
			Result result = this.GetData< Result >();
			m_export_user = result.export_user;

			// とりあえずゲームデーターのキャッシュフォルダーを削除しておく
			LocalSaveData.CleanCacheFolder(LocalSaveData.CacheDataPath);

			// ユーザーデーターの書き換え。
			ServerCache.cacheGameData.worldMapQuestInfo.SetStage(null);
			ServerCache.cacheGameData.worldMapQuestInfo.SetQuest(null);
		}

		public GameClass.User GetExportUser
		{ 
			get
			{
				// Returns null until Reflection has run for the latest Request.
				return m_export_user;
			}
		}
	}

	/// <summary>
	/// 引継ぎ実行
	/// </summary>
	public class ReqMovingExcute : ServerManagerSingleton<ReqMovingExcute>
	{
		/// <summary>
		/// If either password is null or empty, nothing is sent and the caller gets no signal. The
		/// user agent is included so the server receives the device kind along with the transfer.
		/// </summary>
		public void Request( string _export_pass, string _user_pass )
		{
			// エラー
			if( string.IsNullOrEmpty( _export_pass ) || string.IsNullOrEmpty( _user_pass ) ) 
			{
				return;
			}
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "export_pass", _export_pass ),
				new CWww.Param( "user_pass", _user_pass ),
				new CWww.Param( "user_agent", ((int)Constants.GetUserAgent()).ToString() ),
			};

			ServerRequest( Constants.SERVER_NAME + "user/export_excute", param );
		}
	}
	#endregion

	#region ブラウザ起動、SNSシェア
	public class ServerSnsShare : ServerManagerSingleton<ServerSnsShare>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.ReceiveReward reward_data;
		}


		/// <summary>
		/// Sent as its integer value: UNKNOWN is 0 and TOWN is 1.
		/// </summary>
		public enum ePlace
		{
			UNKNOWN = 0,	//不明
			TOWN,			//街人
		}
		
		/// <summary>
		/// リクエストを送ります
		/// </summary>
		/// <returns></returns>
		public void Reqest( ePlace _place )
		{
			// client_jewel sends the jewel count the client currently shows alongside the share
			// place.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "share_place", ( (int)_place ).ToString() ),
				new CWww.Param( "client_jewel", ServerCache.cacheUserData.jewel.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/sns_share", param );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// The reward is stored for getReceiveData and written to the cache only when present,
			// so a share without reward leaves the cache untouched.
			Result result = this.GetData< Result >();
			m_reward_data = result.reward_data;
			if( m_reward_data != null )
			{
				ServerManager.ReflectionRecieveData( m_reward_data );
			}
		}

		GameClass.ReceiveReward m_reward_data;

		/// <summary>
		/// Returns the stored reward, which is null before Reflection or when the share gave
		/// nothing.
		/// </summary>
		public GameClass.ReceiveReward getReceiveData
		{
			get
			{
				if( m_reward_data != null )
				{
					return m_reward_data;
				}
				return null;
			}
		}
	}
	#endregion

	#region プレゼント入力チェック
	/// <summary>
	/// プレゼント入力チェック
	/// </summary>
	public class CheckSerialCode : ServerManagerSingleton<CheckSerialCode>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
		}

		/// <summary>
		/// リクエストを送ります
		/// </summary>
		/// <returns></returns>
		public void Request( string _guid, string _serial_code )
		{
			// Sends only the code; this class has no method that reads the reply.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "serial_code", _serial_code ),
			};
			ServerRequest( Constants.SERVER_NAME + "user/check_serial_code", param );
		}
	}
	#endregion

	#region 武器関連 
	/// <summary>
	/// 武器強化素材のリスト
	/// </summary>
	public class GetWeaponLevelupMaterial : ServerManagerSingleton<GetWeaponLevelupMaterial>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.WeaponLevelTable weaponLevelTable;
			public GameClass.WeaponLevelTable.WeaponMaterials[] weaponSoulMaterials;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request()
		{
			// The two flags come from ServerCache.IsNeedLevelupMaterial at send time, with false
			// for level materials and true for soul materials, as in the world-map result request.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", GlobalObject.Instance.user_guid ) );
			param.Add( new CWww.Param( "is_level_material", ServerCache.IsNeedLevelupMaterial(false) ? "1" : "0" ) );
			param.Add( new CWww.Param( "is_material_soul", ServerCache.IsNeedLevelupMaterial(true) ? "1" : "0" ) );
			ServerRequest( Constants.SERVER_NAME + "unit/get_weapon_levelup_material_datas", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Each table is replaced only when present, so an absent one keeps the cached table.
			Result result = this.GetData<Result>();

			//スロットマスターの反映
			if( result.weaponLevelTable != null )
			{
				ServerCache.SetWeaponLevelTable( result.weaponLevelTable );
			}
			//進化に必要なソウルアイテム情報の反映
			if( result.weaponSoulMaterials != null )
			{
				ServerCache.SetWeaponLevelTableMaterial( result.weaponSoulMaterials );
			}

		}
	}

	/// <summary>
	/// 武器の強化
	/// </summary>
	public class WeaponLevelUp : ServerManagerSingleton<WeaponLevelUp>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableUser user_belongings;
			public ServerCache.VariableWeapon weapon;
			public ServerCache.VariableItem[] use_item;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_weapon_id, int _now_level )
		{
			// id is the user's weapon id and now_level the level the caller currently has for it.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			param.Add( new CWww.Param( "now_level", _now_level.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/level_up", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// User belongings, the weapon and the used items are written in that order.
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.user_belongings );
			ServerCache.WriteServerCache( result.weapon );
			ServerCache.WriteServerCache( result.use_item );
		}
	}

	/// <summary>
	/// チュートリアル最初限定で使えるレベルアップ
	/// </summary>
	public class WeaponLevelUpTutorial : ServerManagerSingleton<WeaponLevelUpTutorial>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableUser		user_belongings;
			public ServerCache.VariableWeapon   weapon;
			public ServerCache.VariableItem[]   use_item;
			public Tutorial tutorial_flag;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void TutorialRequest( string _guid, int _user_weapon_id, int _now_level )
		{
			// Same parameters as WeaponLevelUp, sent to a separate tutorial endpoint.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			param.Add( new CWww.Param( "now_level", _now_level.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/tutorial_level_up", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void TutorialReflection()
		{
			// Applies the same three writes as WeaponLevelUp and also replaces the tutorial flags
			// unconditionally.
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.user_belongings );
			ServerCache.WriteServerCache( result.weapon );
			ServerCache.WriteServerCache( result.use_item );
			ServerCache.cacheGameData.tutorial = result.tutorial_flag;
		}
	}

	/// <summary>
	/// 武器進化
	/// </summary>
	public class WeaponEvolution : ServerManagerSingleton<WeaponEvolution>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public GameClass.WeaponParams weapon;
			public GameClass.DeckData[] decks;
			public ServerCache.VariableUser user_belongings;
			public ServerCache.VariableItem[] use_item;
		}
		/// <summary>
		/// Id of the weapon from the last Reflection; it stays 0 until then.
		/// </summary>
		private int evolution_user_weapon_id;

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_weapon_id, int _now_level )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			param.Add( new CWww.Param( "now_level", _now_level.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/evolution", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Weapon, used items, decks and user belongings are written before the id is recorded.
			// result.weapon is dereferenced for its id, so the reply must include it.
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.weapon );
			ServerCache.WriteServerCache( result.use_item );
			ServerCache.WriteServerCache( result.decks );
			ServerCache.WriteServerCache( result.user_belongings );
			// 進化した武器のuser_weapon_idを控えておく。
			evolution_user_weapon_id = result.weapon.id;
		}


		public WeaponParams GetEvolutionWeapon()
		{
			// Searches the cached weapons for the recorded id and returns the first match or null.
			// Ids of 0 or below never match, so before any evolution (id 0) the result is null.
			return Array.Find( ServerCache.cacheGameData.userWeapons, w => 0 < w.id && w.id == evolution_user_weapon_id );
		}
	}

	/// <summary>
	/// 裏面の着せ替え
	/// </summary>
	public class WeaponStyleChange : ServerManagerSingleton<WeaponStyleChange>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableWeapon weapon;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_weapon_id )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/style_change", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Writes only the weapon's new state.
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.weapon );
		}
	}

	/// <summary>
	/// シルバーリクエスト
	/// </summary>
	public class WeaponRequestRedStar : ServerManagerSingleton<WeaponRequestRedStar>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableWeapon weapon;
			public ServerCache.VariableItem use_item;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_weapon_id )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/request_red_star", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// The weapon and the single used item are written; use_item is one item here, not an
			// array.
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.weapon );
			ServerCache.WriteServerCache( result.use_item );
		}
	}

	/// <summary>
	/// 各ステータスの解放
	/// </summary>
	public class LevelUpCostLiberation : ServerManagerSingleton<LevelUpCostLiberation>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int user_weapon_id;
			public int cost_hp;
			public int cost_attack;
			public int cost_defense;
			public int possession_money;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_weapon_id, ClassSpecialPowerUpManager.eParameterType _type )
		{
			// The parameter type is sent as its enum integer.
			string new_type = ((int)_type).ToString();

			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			param.Add( new CWww.Param( "type", new_type ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/cost_liberation", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Finds the cached weapon by user_weapon_id and overwrites its three cost values, then
			// the money. Array.Find gives null when no weapon matches, so the weapon must already
			// be in the cache before this runs.
			Result result = this.GetData<Result>();

			//武器データのキャッシュに値を書き込み
			WeaponParams weapon = Array.Find( ServerCache.cacheGameData.userWeapons, w => w.id == result.user_weapon_id );
			weapon.cost_hp = result.cost_hp;
			weapon.cost_attack = result.cost_attack;
			weapon.cost_defense = result.cost_defense;

			//プレイヤー情報のキャッシュに値を書き込み
			ServerCache.cacheUserData.money = result.possession_money;
		}
	}

	/// <summary>
	/// 絆レベルのレベルアップ 
	/// </summary>
	public class KizunaSkillLevelUp : ServerManagerSingleton<KizunaSkillLevelUp>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableWeapon weapon;
			public ServerCache.VariableItem use_item;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( int _user_weapon_id, int kizuna_skill_lv, int have_item_count )
		{
			// Uses GlobalObject's guid, and sends the current skill level and the item count the
			// caller holds.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", GlobalObject.Instance.user_guid ) );
			param.Add( new CWww.Param( "id", _user_weapon_id.ToString() ) );
			param.Add( new CWww.Param( "kizuna_skill_lv", kizuna_skill_lv.ToString() ) );
			param.Add( new CWww.Param( "have_item_count", have_item_count.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "weapon_reinforce/kizuna_level_up", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			Result result = this.GetData<Result>();
			ServerCache.WriteServerCache( result.weapon );
			ServerCache.WriteServerCache( result.use_item );
		}
	}
	#endregion

	#region ユニット

	/// <summary>
	/// ヒーローレベル限界突破
	/// </summary>
	public class HeroLevelLimitBreak : ServerManagerSingleton<HeroLevelLimitBreak>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public ServerCache.VariableUnit unit;
			public ServerCache.VariableItem use_item;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_unit_id )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "id", _user_unit_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "unit/hero_level_limit_break", param.ToArray() );

		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Writes the unit and the consumed item.
			Result result = this.GetData<Result>();

			ServerCache.WriteServerCache( result.unit );
			ServerCache.WriteServerCache( result.use_item );
		}
	}

	/// <summary>
	/// ユニットのアビリティ(オプションを設定するのに必要な通信)
	/// </summary>
	public class SetUnitOption : ServerManagerSingleton<SetUnitOption>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int user_unit_id;
			public int[] option_ids;
			public int ring;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, int _user_unit_id, int _option_index )
		{
			// option_index selects which option the server sets on the unit.
			CWww.Param[] param = new CWww.Param[] {
				new CWww.Param( "uid"           , _guid ),
				new CWww.Param( "user_unit_id"  , _user_unit_id.ToString() ),
				new CWww.Param( "option_index"  , _option_index.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "unit/set_unit_option", param );
		}

		/// <summary>
		/// 反映処理だよ。
		/// </summary>
		public void Reflection()
		{
			// The ring count is updated first. Option ids are set only on a cached unit matching
			// user_unit_id, and a missing unit is skipped without error.
			Result result = this.GetData<Result>();
			ServerCache.cacheUserData.ring = result.ring;

			UserUnit unit = Array.Find( ServerCache.cacheGameData.userUnits, _unit => _unit.id == result.user_unit_id );
			if( unit != null )
			{
				unit.unit_option = result.option_ids;
			}
		}
	}
	#endregion ユニット

	#region デッキ関連
	public class SetDeck : ServerManagerSingleton<SetDeck>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;
			public int active_deck_id;
			public DeckData[] decks;
		}

		/// <summary>
		/// リクエスト
		/// </summary>
		public void Request( string _guid, DeckData[] _decks, int _selected_user_deck_id )
		{
			// Decks are turned into a JSON array string by CollectionToJson, so a null array
			// throws inside that helper.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "decks", CollectionToJson<DeckData>( _decks ) ) );
			param.Add( new CWww.Param( "selected_user_deck_id", _selected_user_deck_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "user_deck/set_decks", param.ToArray() );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// The active deck id and all returned decks replace the cached ones.
			Result result = this.GetData<Result>();
			ServerCache.cacheUserData.active_deck_id = result.active_deck_id;
			ServerCache.WriteServerCache( result.decks );
		}
	}
	#endregion

#region 街
/// <summary>
	/// 街の情報
	/// </summary>
	public class TownLevelupInfo
	{
		/// <summary>
		/// Payload nested in several town replies. Its Reflection pushes each list into the
		/// GlobalObject town caches.
		/// </summary>
		public List<UserTownExchangeItem> user_town_exchange_items;
		public List<UserTownArea> user_town_areas;
		public List<UserTownQuest> user_town_quests;
		public List<UserTownUnitAction> user_town_unit_actions;
		public List<UserTownImportItem> user_town_import_items;
		public List<TownParam> town_params;

		public void Reflection()
		{
			// Quests pass through TownUtility.UpdateUserTownQuest while the other lists are
			// assigned directly. town_params goes to the static cache rather than the user cache.
			// The resident count is not handled here; callers set it themselves.
			TownUtility.UpdateUserTownQuest( user_town_quests );
			GlobalObject.Instance.serverTownUserChache.user_town_unit_actions = user_town_unit_actions;
			GlobalObject.Instance.serverTownUserChache.user_town_areas = user_town_areas;
			GlobalObject.Instance.serverTownUserChache.user_town_import_items = user_town_import_items;
			GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = user_town_exchange_items;
			GlobalObject.Instance.serverTownStaticChache.town_params = town_params;
		}
	}

	public class TownStaticData : ServerManagerSingleton<TownStaticData>
	{
		/// <summary>
		/// Only sends; this class has no method that reads the reply.
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
            ServerRequest( Constants.SERVER_NAME + "town/town_parameters", param );
		}

		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}
	}

	public class TownDynamicData : ServerManagerSingleton<TownDynamicData>
	{
		/// <summary>
		/// Returns a ServerConnectController wired to this singleton's IsFinished, IsSuccess and
		/// GetErrorData, so the caller can check completion, success and errors through one object.
		/// No reflectFunc is set, so the controller gets no reflection callback from here.
		/// </summary>
		public ServerConnectController Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "town/town_user", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );

			return serverConnectController;
		}

		/// <summary>
		/// The controller returned by Request is discarded, so callers of this variant cannot use
		/// it.
		/// </summary>
		public void RequestDontAnim( string _guid )
		{
			Animation = false;
			Request( _guid );
		}
	}

	/// <summary>
	/// タウンメダル集め
	/// </summary>
	public class TownCollectUnitMedal : ServerManagerSingleton<TownCollectUnitMedal>
	{
		public class Result : IResult
		{
			public string result;
			public UserTown user_town;
			public int get_exp;
			public bool is_comp_flag;
			public GameClass.User new_user_data;
			public List<UserTownObject> user_town_medal_objects;
			public List<UserUnitMedal> user_unit_medal_datas;
			public int user_town_resident_count;
			public TownLevelupInfo levelup_info;
		}

		public TownCollectUnitMedal()
		{
		}

		/// <summary>
		/// Animation is forced off for every call. reflectFunc is set to Reflection so the
		/// controller can apply the reply.
		/// </summary>
		public ServerConnectController Request( string _guid, int _unit_id, int _action_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "unit_id", _unit_id.ToString() ),
				new CWww.Param( "action_id", _action_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town/collect_unit_medal", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// A null reply changes nothing and is returned as null. Medal data and objects are
			// assigned directly, and the town's sub-info is recomputed before it is cached.
			// Level-up info is applied only when present, while the resident count is always
			// overwritten.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				GlobalObject.Instance.serverTownUserChache.user_unit_medal_datas = result.user_unit_medal_datas;
				GlobalObject.Instance.serverTownUserChache.user_town_medal_objects = result.user_town_medal_objects;

				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					//　街情報を更新する時に街の中心座標を更新するように
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;

				//ユーザーデータの反映
				ServerCache.WriteServerCache( result.new_user_data );
				if( result.levelup_info != null )
				{
					result.levelup_info.Reflection();
				}
				GlobalObject.Instance.serverTownUserChache.user_town_resident_count = result.user_town_resident_count;
			}
			return result;
		}
	}

	/// <summary>
	/// タウンレベルアップ
	/// </summary>
	public class TownLevelupBuilding : ServerManagerSingleton<TownLevelupBuilding>
	{
		public class Result : IResult
		{
			public string result;
			public GameClass.User user;
			public UserTown user_town;
			public List<UserTownBuilding> user_town_buildings;
			public List<UserTownCreateMaterial> user_town_create_materials;
			public List<UserTownProcessedItem> user_town_proc_items;
			public List<UserTownStorageItem> user_town_storage_items;
			public int user_town_resident_count;
		}

		public TownLevelupBuilding()
		{
		}

		/// <summary>
		/// is_sub is sent as an integer string, not as "1" or "0" from a bool.
		/// </summary>
		public ServerConnectController Request( string _guid, int _building_id, int _building_lv, int _is_sub )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
					new CWww.Param( "uid", _guid ),
					new CWww.Param( "building_id", _building_id.ToString() ),
                    new CWww.Param( "building_level", _building_lv.ToString() ),
                    new CWww.Param( "is_sub", _is_sub.ToString() )
			};
        ServerRequest( Constants.SERVER_NAME + "town/levelup_building", param );

		ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// User data is written first. Each created material and processed item gets
			// UpdateSubInfo before its list is cached. Lists are assigned even when null or empty,
			// so they always replace the previous ones.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				//ユーザーデータの反映
				ServerCache.WriteServerCache( result.user );

				//街情報の反映
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;

				GlobalObject.Instance.serverTownUserChache.user_town_buildings = result.user_town_buildings;
				if( result.user_town_create_materials != null && result.user_town_create_materials.Count > 0 )
				{
					for( int i = 0, n = result.user_town_create_materials.Count; i < n; i++ )
					{
						result.user_town_create_materials[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_create_materials = result.user_town_create_materials;

				if( result.user_town_proc_items != null && result.user_town_proc_items.Count > 0 )
				{
					for( int i = 0, n = result.user_town_proc_items.Count; i < n; i++ )
					{
						result.user_town_proc_items[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_proc_items = result.user_town_proc_items;

				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;

				GlobalObject.Instance.serverTownUserChache.user_town_resident_count = result.user_town_resident_count;
			}
			return result;
		}
	}

	/// <summary>
	/// 短縮
	/// </summary>
	public class TownTimeCut : ServerManagerSingleton<TownTimeCut>
	{
		public class Result : IResult
		{
			public string result;
			public GameClass.User user;
			public List<UserTownProcessedItem> user_town_proc_items;
		}

		public TownTimeCut()
		{
		}

		public ServerConnectController Request( string _guid, int _building_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "building_id", _building_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town/town_time_cut", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Writes user data, then recomputes each processed item's sub-info before replacing
			// the list.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				//ユーザーデータの反映
				ServerCache.WriteServerCache( result.user );

				if( result.user_town_proc_items != null && result.user_town_proc_items.Count > 0 )
				{
					for( int i = 0, n = result.user_town_proc_items.Count; i < n; i++ )
					{
						result.user_town_proc_items[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_proc_items = result.user_town_proc_items;
			}
			return result;
		}
	}

	/// <summary>
	/// FCGET専用
	/// </summary>
	public class SetTownMedalObjectData : ServerManagerSingleton<SetTownMedalObjectData>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			/// <summary>
			/// Starts as an empty list rather than null.
			/// </summary>
			public List<UserTownObject> user_town_medal_objects = new List<UserTownObject>();
		}

		public SetTownMedalObjectData()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, int _unit_id, int _is_set )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "unit_id", _unit_id.ToString() ),
				new CWww.Param( "is_set", _is_set.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town/set_town_medal_object", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Replaces only the medal object list.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				//ユーザーデータの反映
				GlobalObject.Instance.serverTownUserChache.user_town_medal_objects = result.user_town_medal_objects;
			}
			return result;
		}
	}

	/// <summary>
	/// 病院追加
	/// </summary>
	public class SetTownAreaAddCheck : ServerManagerSingleton<SetTownAreaAddCheck>
	{
		public SetTownAreaAddCheck()
		{
			// FCGET専用
		}

		/// <summary>
		/// No reply handling; the controller gets no reflectFunc.
		/// </summary>
		public ServerConnectController Request( string _guid, int _area_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "area_id", _area_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town/set_town_area_add_check", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			return serverConnectController;
		}
	}

	/// <summary>
	/// 予約
	/// </summary>
	public class SetTownExchangeItemReserved : ServerManagerSingleton<SetTownExchangeItemReserved>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public List<UserTownExchangeItem> user_town_exchange_items;
			public List<UserTownStorageItem> user_town_storage_items;
		}

		public SetTownExchangeItemReserved()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, int _exchange_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "exchange_id", _exchange_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town_exchange/trade_exchange_item_reserved", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Replaces the exchange and storage lists, even when the reply leaves them null.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.user_town_exchange_items;
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;
			}
			return result;
		}
	}

	/// <summary>
	/// 交換
	/// </summary>
	public class SetTownExchangeItem : ServerManagerSingleton<SetTownExchangeItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public ReceiveReward reward_data;
			public UserTown user_town;
			public List<UserTownCreateMaterial> user_town_create_materials;
			public List<UserTownStorageItem> user_town_storage_items;
			public List<UserTownExchangeItem> user_town_exchange_items;
			public int user_town_resident_count;
			public TownLevelupInfo levelup_info;
		}

		public SetTownExchangeItem()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, int _exchange_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "exchange_id", _exchange_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town_exchange/trade_exchange_item", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// reward_data goes straight to ReflectionRecieveData, which dereferences it, so the
			// reply must include it. Storage items are overwritten even when null, while exchange
			// items are replaced only when non-null. Level-up info is applied when present, and
			// the resident count is always overwritten.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				ServerManager.ReflectionRecieveData( result.reward_data );

				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				if( result.user_town_create_materials != null && result.user_town_create_materials.Count > 0 )
				{
					for( int i = 0, n = result.user_town_create_materials.Count; i < n; i++ )
					{
						result.user_town_create_materials[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_create_materials = result.user_town_create_materials;
				//兵糧はこの経路のみ(現在使われなし、念のため
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;
				if( result.user_town_exchange_items != null )
				{
					//兵糧はこの経路のみ(現在使われなし、念のため
					GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.user_town_exchange_items;
				}
				if( result.levelup_info != null )
				{
					result.levelup_info.Reflection();
				}
				GlobalObject.Instance.serverTownUserChache.user_town_resident_count = result.user_town_resident_count;
			}
			return result;
		}
	}

	/// <summary>
	/// 出し切っているかを判別する通信
	/// </summary>
	public class SetExchangeItemFlag : ServerManagerSingleton<SetExchangeItemFlag>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public List<UserTownExchangeItem> user_town_exchange_items;
		}


		public SetExchangeItemFlag()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, int _exchange_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "exchange_id", _exchange_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town_exchange/set_exchange_item_flag", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Replaces the exchange list, even with null.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.user_town_exchange_items;
			}
			return result;
		}
	}

	/// <summary>
	/// 交換時に必要に応じてアイテムを使う通信
	/// </summary>
	public class GetExchangeItemUseFundItem : ServerManagerSingleton<GetExchangeItemUseFundItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public GameClass.User user;
			public List<UserTownExchangeItem> user_town_exchange_items;
		}

		public GetExchangeItemUseFundItem()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, int _exchange_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "exchange_id", _exchange_id.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town_exchange/get_exchange_item_use_funditem", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Writes user data, then replaces the exchange list.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				//ユーザーデータの反映
				ServerCache.WriteServerCache( result.user );
				GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.user_town_exchange_items;
			}
			return result;
		}
	}

	/// <summary>
	/// Serializable so that JsonUtility can write it inside RequestParam; JsonUtility serializes
	/// public fields of such types.
	/// </summary>
	[Serializable]
	public struct ItemParam
	{
		public ItemParam( ItemInfo.ItemData _itemData, int _cnt )
		{
			// A null item data gives id 0 and held count 0, while the requested count is kept
			// either way. For example, item 7 held 5 times with _cnt 2 gives item_id 7,
			// item_have_cnt 5 and item_cnt 2.
			if( _itemData != null )
			{
				item_id = _itemData.item_id;
				item_have_cnt = _itemData.count;
			}
			else
			{
				item_id = 0;
				item_have_cnt = 0;
			}
			item_cnt = _cnt;
		}

		/// <summary>
		/// Sets all three fields directly, in the order id, requested count, held count.
		/// </summary>
		public ItemParam( int _id, int _cnt, int _have_cnt )
		{
			item_id = _id;
			item_cnt = _cnt;
			item_have_cnt = _have_cnt;
		}

		public int item_id;
		public int item_cnt;
		public int item_have_cnt;
	}

	public class TownExchangeArcana : ServerManagerSingleton<TownExchangeArcana>
	{
		public class Result : IResult
		{
			public string result;
			public ServerCache.VariableItem[] item_datas;
		}

		/// <summary>
		/// リクエストするときにjsonにして送るやつ。
		/// </summary>
		public struct RequestParam
		{
			/// <summary>
			/// Pairs the source items with the target item id for one exchange.
			/// </summary>
			public RequestParam( ItemParam[] _srcTbl, int _targetId )
			{
				src_items      = _srcTbl;
				target_item_id = _targetId;
			}
			public ItemParam[] src_items;
			public int target_item_id;
		}

		public TownExchangeArcana()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, RequestParam _param )
		{
			// JsonUtility.ToJson writes the struct's public fields. One source item gives
			// {"src_items":[{"item_id":7,"item_cnt":2,"item_have_cnt":5}],"target_item_id":9}.
			// Animation is not changed here.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"       , _guid ),
				new CWww.Param( "param_json", JsonUtility.ToJson( _param ) ),
			};
			ServerRequest( Constants.SERVER_NAME + "town_exchange/execute_exchange_arcana", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Items are written only when the array is non-empty.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				if( result.item_datas != null && result.item_datas.Length > 0 )
				{
					ServerCache.WriteServerCache( result.item_datas );
				}
			}
			return result;
		}
	}

	/// <summary>
	/// 街の購入可能アイテムを購入
	/// </summary>
	public class BuyTownImportItem : ServerManagerSingleton<BuyTownImportItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public ItemInfo.ItemData[] user_items;
			public List<UserTownStorageItem> user_town_storage_items;
			public List<UserTownImportItem> user_town_import_items;
			public Tutorial tutorial_flag;
		}

		public ServerConnectController Request( string _guid, int _import_item_index )
		{
			Animation = false;
			// The index is sent under the key import_id.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "import_id", _import_item_index.ToString() )
			};
			ServerRequest( Constants.SERVER_NAME + "town_shop/buy_item", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Each bought item becomes a variable item through MakeVariableItem and is written.
			// user_items must be present, because Array.ForEach throws on null. The tutorial flags
			// are replaced only when returned.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				Array.ForEach( result.user_items, item =>
				{
					ServerCache.WriteServerCache( ServerCache.MakeVariableItem( item.item_id, item.count ) );
				} );
				GlobalObject.Instance.serverTownUserChache.user_town_import_items = result.user_town_import_items;
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;

				// チュートリアル更新
				if( result.tutorial_flag != null )
				{
					ServerCache.cacheGameData.tutorial = result.tutorial_flag;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// 街の購入可能アイテムリストを更新
	/// </summary>
	public class TownShopUpdateList : ServerManagerSingleton<TownShopUpdateList>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public UserTown user_town;
			public List<UserTownImportItem> user_town_import_items;
		}

		public TownShopUpdateList()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid )
			};
			ServerRequest( Constants.SERVER_NAME + "town_shop/update_list", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Recomputes the town's sub-info before caching it, then replaces the import list.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				GlobalObject.Instance.serverTownUserChache.user_town_import_items = result.user_town_import_items;
			}
			return result;
		}
	}

	/// <summary>
	/// 街の購入可能アイテムリストの更新
	/// </summary>
	public class ChangeTownImportItem : ServerManagerSingleton<ChangeTownImportItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public GameClass.User user;
			public UserTown user_town;
			public List<UserTownImportItem> user_town_import_items;
		}

		public ChangeTownImportItem()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid )
			};
			ServerRequest( Constants.SERVER_NAME + "town_shop/change_item", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Same as the list update, plus a user data write.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				ServerCache.WriteServerCache( result.user );
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				GlobalObject.Instance.serverTownUserChache.user_town_import_items = result.user_town_import_items;
			}
			return result;
		}
	}

	/// <summary>
	/// 大坂製錬開始
	/// </summary>
	public class TownStartProcItem : ServerManagerSingleton<TownStartProcItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public GameClass.User user;
			public List<UserTownProcessedItem> user_town_proc_items;
			public List<UserTownStorageItem> user_town_storage_items;
		}

		public TownStartProcItem()
		{
			// FCGET専用
		}

		/// <summary>
		/// All ids arrive as strings and are sent as given; is_use_special_item is a string too, so
		/// the caller chooses its format.
		/// </summary>
		public ServerConnectController Request( string _guid, string _item_id, string _building_id, string _is_use_special_item )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
                    new CWww.Param( "uid", _guid ),
                    new CWww.Param( "item_id", _item_id ),
                    new CWww.Param( "building_id", _building_id ),
                    new CWww.Param( "is_use_special_item", _is_use_special_item ),
				};
			ServerRequest( Constants.SERVER_NAME + "town/start_proc_item", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;

			return serverConnectController;
		}



		public Result Reflection()
		{
			// Writes user data, recomputes each processed item's sub-info, then replaces the
			// processed and storage lists.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				//ユーザーデータの反映
				ServerCache.WriteServerCache( result.user );

				if( result.user_town_proc_items != null && result.user_town_proc_items.Count > 0 )
				{
					for( int i = 0, n = result.user_town_proc_items.Count; i < n; i++ )
					{
						result.user_town_proc_items[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_proc_items = result.user_town_proc_items;
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;
			}
			return result;
		}
	}

	/// <summary>
	/// 建物から兵糧を回収
	/// </summary>
	public class TownCollectCreatedMaterial : ServerManagerSingleton<TownCollectCreatedMaterial>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public UserTown user_town;
			public List<UserTownStorageItem> user_town_storage_items;
			public List<UserTownCreateMaterial> user_town_create_materials;
			public int user_town_resident_count;
			public TownLevelupInfo levelup_info;
		}

		public TownCollectCreatedMaterial()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, string _building_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "building_id", _building_id )
			};
			ServerRequest( Constants.SERVER_NAME + "town/collect_created_material", param );

			// The controller is returned without reflectFunc; Reflection stays public for the
			// caller to run.
			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Level-up info is applied inline rather than through TownLevelupInfo.Reflection, so
			// quests and town_params are not touched. The resident count is updated only inside
			// that branch.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				if( result.user_town_create_materials != null && result.user_town_create_materials.Count > 0 )
				{
					for( int i = 0, n = result.user_town_create_materials.Count; i < n; i++ )
					{
						result.user_town_create_materials[i].UpdateSubInfo();
					}
				}

				GlobalObject.Instance.serverTownUserChache.user_town_create_materials = result.user_town_create_materials;
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;

				if( result.levelup_info != null )
				{
					GlobalObject.Instance.serverTownUserChache.user_town_unit_actions = result.levelup_info.user_town_unit_actions;
					GlobalObject.Instance.serverTownUserChache.user_town_areas = result.levelup_info.user_town_areas;
					GlobalObject.Instance.serverTownUserChache.user_town_import_items = result.levelup_info.user_town_import_items;
					GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.levelup_info.user_town_exchange_items;
					GlobalObject.Instance.serverTownUserChache.user_town_resident_count = result.user_town_resident_count;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// 建物から製錬品を回収
	/// </summary>
	public class TownCollectProcItem : ServerManagerSingleton<TownCollectProcItem>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			public int add_town_exp;
			public UserTown user_town;
			public List<UserTownStorageItem> user_town_storage_items;
			public List<UserTownProcessedItem> user_town_proc_items;
			public int user_town_resident_count;
			public TownLevelupInfo levelup_info;
		}

		public TownCollectProcItem()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, string _building_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "building_id", _building_id )
			};
			ServerRequest( Constants.SERVER_NAME + "town/collect_proc_item", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;

			return serverConnectController;
		}



		public Result Reflection()
		{
			// Like the created-material collection, level-up info is applied inline. Unit actions,
			// quests and town_params are not updated, and the resident count changes only inside
			// that branch.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;

				if( result.user_town_proc_items != null && result.user_town_proc_items.Count > 0 )
				{
					for( int i = 0, n = result.user_town_proc_items.Count; i < n; i++ )
					{
						result.user_town_proc_items[i].UpdateSubInfo();
					}
				}
				GlobalObject.Instance.serverTownUserChache.user_town_proc_items = result.user_town_proc_items;

				if( result.levelup_info != null )
				{
					GlobalObject.Instance.serverTownUserChache.user_town_areas = result.levelup_info.user_town_areas;
					GlobalObject.Instance.serverTownUserChache.user_town_import_items = result.levelup_info.user_town_import_items;
					GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.levelup_info.user_town_exchange_items;
					GlobalObject.Instance.serverTownUserChache.user_town_resident_count = result.user_town_resident_count;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// 街クエストを遂行したかどうかをチェック
	/// </summary>
	public class TownCheckQuest : ServerManagerSingleton<TownCheckQuest>
	{
		public class Result : IResult
		{
			public string result = string.Empty;
			/// <summary>
			/// Starts as an empty array, so the ForEach in Reflection has something to walk if the
			/// reply leaves the field unset.
			/// </summary>
			public ItemInfo.ItemData[] user_items = new ItemInfo.ItemData[0];
			public List<UserTownArea> user_town_areas;
			public List<UserTownBuilding> user_town_buildings;
			public List<UserTownStorageItem> user_town_storage_items;
			public List<UserTownUnitAction> user_town_unit_actions;
			public List<UserTownQuest> user_town_quests;
			public PresentInfo user_presents;
		}

		public TownCheckQuest()
		{
			// FCGET専用
		}

		public ServerConnectController Request( string _guid, string _quest_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "quest_id", _quest_id )
			};
			ServerRequest( Constants.SERVER_NAME + "town/check_quest", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// Writes items, storage, buildings, presents and areas. Unit actions and quests in the
			// reply are not applied here.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				Array.ForEach( result.user_items, item =>
				{
					ServerCache.WriteServerCache( ServerCache.MakeVariableItem( item.item_id, item.count ) );
				} );
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;
				GlobalObject.Instance.serverTownUserChache.user_town_buildings = result.user_town_buildings;
				ServerCache.cacheGameData.userPresents = result.user_presents;
				GlobalObject.Instance.serverTownUserChache.user_town_areas = result.user_town_areas;
			}
			return result;
		}
	}

	/// <summary>
	/// チュートリアル専用建物追加通信
	/// </summary>
	public class AddTutorialBuilding : ServerManagerSingleton<AddTutorialBuilding>
	{
		public class Result : IResult
		{
			public string result;
			public UserTownBuilding user_town_building;
			public UserTownUnitAction[] user_town_unit_actions;
			public UserTownQuest[] user_town_quests;
		}

		/// <summary>
		/// Returns nothing, unlike most town requests; no controller is built.
		/// </summary>
		public void Request( string _guid, int _building_id )
		{
			Animation = false;
			CWww.Param[] param = new CWww.Param[]{
                    new CWww.Param( "uid", _guid ),
                    new CWww.Param( "building_id", _building_id.ToString() )
                };
			ServerRequest( Constants.SERVER_NAME + "town/add_tutorial_building", param );
		}

		public Result Reflection()
		{
			// If a building with the same id is already cached, it returns null and changes
			// nothing, so a repeated reply cannot add a duplicate. Otherwise the building is
			// appended and unit actions are replaced by a new list copied from the array.
			// user_town_buildings must already exist, and a null unit action array makes the List
			// constructor throw.
			Result result = GetData<Result>();

			if( result != null && result.user_town_building != null )
			{
				UserTownBuilding userTownBuilding = GlobalObject.Instance.serverTownUserChache.user_town_buildings.Find( building => building.building_id == result.user_town_building.building_id );
				if( userTownBuilding != null )
				{
					return null;
				}

				GlobalObject.Instance.serverTownUserChache.user_town_buildings.Add( result.user_town_building );
				GlobalObject.Instance.serverTownUserChache.user_town_unit_actions = new List<UserTownUnitAction>( result.user_town_unit_actions );
			}

			return result;
		}
	}

	/// <summary>
	/// ワールドマップマップで見れる街情報
	/// </summary>
	public class TownWorldMapTownUser : ServerManagerSingleton<TownWorldMapTownUser>
	{
		public class Result : IResult
		{
			public string result;
			public UserTown user_town;
			public List<UserTownCreateMaterial> user_town_create_materials;
			public List<UserTownProcessedItem> user_town_proc_items;
			public List<UserTownExchangeItem> user_town_exchange_items;
		}

		/// <summary>
		/// Animation is not changed, so the default connection display is used.
		/// </summary>
		public ServerConnectController Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "town/worldmap_town_user", param );

			ServerConnectController serverConnectController = new ServerConnectController();
			serverConnectController.Setup(
				new ServerConnectController.CheckFinishFunc( IsFinished ),
				new ServerConnectController.CheckSuccessFunc( IsSuccess ),
				new ServerConnectController.GetErrorFunc( GetErrorData ) );
			serverConnectController.reflectFunc = Reflection;
			return serverConnectController;
		}

		public Result Reflection()
		{
			// The town cache object is created when missing so the assignments below have a
			// target. The town's sub-info and each created material and processed item are
			// recomputed before caching.
			Result result = this.GetData<Result>();
			if( result != null )
			{
				if( GlobalObject.Instance.serverTownUserChache == null )
				{
					GlobalObject.Instance.serverTownUserChache = new TownUserDatas();
				}
				UserTown user_town = result.user_town;
				if( user_town != null )
				{
					user_town.UpdateSubInfo();
				}
				GlobalObject.Instance.serverTownUserChache.user_town = user_town;
				if( result.user_town_create_materials != null && result.user_town_create_materials.Count > 0 )
				{
					for( int i = 0, n = result.user_town_create_materials.Count; i < n; i++ )
					{
						result.user_town_create_materials[i].UpdateSubInfo();
					}
				}

				GlobalObject.Instance.serverTownUserChache.user_town_create_materials = result.user_town_create_materials;

				if( result.user_town_proc_items != null && result.user_town_proc_items.Count > 0 )
				{
					for( int i = 0, n = result.user_town_proc_items.Count; i < n; i++ )
					{
						result.user_town_proc_items[i].UpdateSubInfo();
					}
				}

				GlobalObject.Instance.serverTownUserChache.user_town_proc_items = result.user_town_proc_items;

				GlobalObject.Instance.serverTownUserChache.user_town_exchange_items = result.user_town_exchange_items;
			}
			return result;
		}
	}

#endregion

	#region ホーム
	/// <summary>
	/// ホームのプレートのお知らせ情報
	/// </summary>
	public class GetNoticeNewsList : ServerManagerSingleton<GetNoticeNewsList>
	{
		/// <summary>
		/// HomeのNoticeInfo取得
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public NoticeInfoSimple[] notice_info_simple;
			
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_notice/get_notice_info", param );
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		public NoticeInfoSimple[] GetResult()
		{
			// A missing list is replaced with an empty array, so callers get an array rather than
			// null. The reply itself must be non-null.
			Result result = this.GetData< Result >();
			if( result.notice_info_simple == null )
			{
				result.notice_info_simple = new NoticeInfoSimple[ 0 ];
			}
			return result.notice_info_simple;
		}
	}

	/// <summary>
	///  Homeのお知らせのList
	/// </summary>
	public class GetNotice : ServerManagerSingleton<GetNotice>
	{
		/// <summary>
		/// お知らせ配列
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public NoticeInfo notice;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int _notice_id )
		{
			// Uses GlobalObject's guid and the given notice id.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "notice_id", _notice_id.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_notice/get_notice", param );
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		public NoticeInfo GetResult()
		{
			Result result = this.GetData< Result >();
			return result.notice;
		}
	}

	/// <summary>
	/// ホームプレゼントの受け取れるやつ
	/// </summary>
	public class GetPresentInfo : ServerManagerSingleton<GetPresentInfo>
	{
		/// <summary>
		/// プレゼント結果
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public PresentInfo present_info;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_present/get_present_info", param );
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		public PresentInfo GetResult()
		{
			// Returns the present info without caching it.
			Result result = this.GetData< Result >();
			return result.present_info;
		}
	}

	/// <summary>
	/// プレゼントを受けとる通信
	/// </summary>
	public class ReceivePresent : ServerManagerSingleton<ReceivePresent>
	{
		/// <summary>
		/// プレゼント結果
		/// </summary>
		private class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public int receive_present_id;			
			public ReceiveReward receive_data;
		}
		/// <summary>
		/// Cleared at each Request so GetRewardData returns null until Reflection has run for that
		/// request.
		/// </summary>
		private ReceiveReward m_receive_data;
		/// <summary>
		/// For each received weapon that overlaps one already owned, holds a snapshot of the owned
		/// weapon with the same base id, taken before the reward is written. IsRarityUp compares
		/// the current weapon against it.
		/// </summary>
		private readonly List<PresentCacheData> m_present_cache_datas = new List<PresentCacheData>();

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int _present_id, bool is_reparation )
		{
			m_receive_data = null;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"        , GlobalObject.Instance.user_guid ),
				new CWww.Param( "present_id" , _present_id.ToString() ),
				new CWww.Param( "is_reparation" , is_reparation ? "1" : "0" ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_present/receive_present", param );
		}

		/// <summary>
		/// プレゼント獲得したアイテムなどのキャッシュに書き込む処理
		/// </summary>
		public void Reflection()
		{
			// The snapshot is taken before ReflectionRecieveData writes the reward, which lets the
			// old rarity be compared with the new one. Each step is wrapped in try/catch, so a
			// missing owned list or overlap list only leaves the snapshot short and the reward is
			// still applied.
			Result result = this.GetData< Result >();

			m_present_cache_datas.Clear();
			WeaponParams[] have_weapon = null;
			try
			{
				have_weapon = ServerCache.GetHasWeapons();
			}
			catch
			{
				Debug.Log( "現在所持している武器データが見つかりません。" );
			}
			WeaponParams[] result_same_seriese = null;
			try
			{
				result_same_seriese = result.receive_data.overlap_weapons.Select( _item => _item.weaponData ).ToArray();
			}
			catch
			{
				Debug.Log( "リザルトのデータが見つかりませんでした。" );
			}
			try
			{
				// If result_same_seriese stayed null, this foreach throws and the catch logs it,
				// leaving the snapshot empty.
				foreach( var _weapon in result_same_seriese )
				{
					WeaponParams newWeapon = null;
					if( have_weapon != null )
					{
						// For each received weapon, the first owned weapon of the same base id is
						// recorded.
						newWeapon = have_weapon.FirstOrDefault( item => item.base_id == _weapon.base_id );
					}

					if( newWeapon != null )
					{
						m_present_cache_datas.Add( new PresentCacheData()
						{
							base_id = newWeapon.base_id,
							red_star = newWeapon.red_star,
							rarity = newWeapon.rarity,
							weapon_id = newWeapon.weapon_id
						} );
					}
				}
			}
			catch( Exception e )
			{
				Debug.Log( e );
			}


			// The reward is stored first, then the present is marked received and its contents
			// written.
			m_receive_data = result.receive_data;
			//獲得したプレゼントを受取済みにする。
			ServerCache.cacheGameData.userPresents.Receive( result.receive_present_id );

			//獲得内容の反映
			ServerManager.ReflectionRecieveData( result.receive_data );
		}

		/// <summary>
		/// レアリティアップフラグはここから呼ぶ。
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public bool IsRarityUp( int _id )
		{
			// An empty snapshot returns true, treating the weapon as rarity-up. Otherwise the
			// result is true when a snapshot with the same base_id had a lower rarity; for
			// example, snapshot 3 and current 4 gives true, while 4 and 4 gives false. now_weapon
			// is used only in the non-empty case.
			var now_weapon = ServerCache.GetHasWeapon( _id );

			if (this.PresentCacheDatas.Count <= 0)
			{
				//requestできなかった
				return true;
			}

			return this.PresentCacheDatas.Exists( x => x.base_id == now_weapon.base_id && x.rarity < now_weapon.rarity );
		}

		/// <summary>
		/// Same check, but an empty snapshot gives false instead of true.
		/// </summary>
		public bool IsRarityUpHaveSameSeriesWeapon( int _user_id )
		{
			if( this.PresentCacheDatas.Count <= 0 )
			{
				return false;
			}

			return this.IsRarityUp( _user_id );
		}

		public List<PresentCacheData> PresentCacheDatas
		{
			// The live list is returned, so callers see it change at the next Reflection.
			get { return m_present_cache_datas; }
		}

		/// <summary>
		/// 獲得内容を取得
		/// </summary>
		/// <returns></returns>
		public ReceiveReward GetRewardData()
		{
			return m_receive_data;
		}

		/// <summary>
		/// プレゼントの強化キャッシュの構造体。
		/// </summary>
		public struct PresentCacheData
		{
			public int weapon_id;
			public int base_id;
			public bool red_star;
			public int rarity;
		}
	}

	/// <summary>
	/// おくったもの削除
	/// </summary>
	public class ReceivedPresentDelete : ServerManagerSingleton<ReceivedPresentDelete>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public PresentInfo present_info;		
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_present/received_present_delete", param );
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		/// <returns></returns>
		public PresentInfo GetResult()
		{
			// Returns the remaining present info without caching it.
			Result result = this.GetData< Result >();
			return result.present_info;
		}
	}
	#endregion ホーム

	#region 砲艦
	public class CannonViewUpdate : ServerManagerSingleton<CannonViewUpdate>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public UserCannonList userCannonList;
		}


				/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int cannnon_ship_id, int lv_body, int lv_air_tank, int lv_generator, int lv_cannon )
		{
			// The generator level is sent under the key lv_air_generator.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"                , GlobalObject.Instance.user_guid ),
				new CWww.Param( "cannon_ship_id"     , cannnon_ship_id.ToString() ),
				new CWww.Param( "lv_body"            , lv_body.ToString() ),
				new CWww.Param( "lv_air_tank"        , lv_air_tank.ToString() ),
				new CWww.Param( "lv_air_generator"   , lv_generator.ToString() ),
				new CWww.Param( "lv_cannon"          , lv_cannon.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "cannon_ship/update_cannon_ship_view", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// The whole cannon list is replaced by the returned one.
			Result result = this.GetData< Result >();
			ServerCache.cacheGameData.userCannonList = result.userCannonList;
		}

	}

	public class CannonShipSlotEdit : ServerManagerSingleton<CannonShipSlotEdit>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public GameClass.User user_data;
			public UserCannonList userCannonList;
		}


				/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int cannnon_ship_id, int slot_type )
		{
			// client_jewel carries the jewel count the client currently shows.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"               , GlobalObject.Instance.user_guid ),
				new CWww.Param( "cannon_ship_id"    , cannnon_ship_id.ToString() ),
				new CWww.Param( "slot_type"         , slot_type.ToString() ),
				new CWww.Param( "client_jewel"      , ServerCache.cacheUserData.jewel.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "cannon_ship/unlock_ship_slot", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Writes user data, then replaces the cannon list.
			Result result = this.GetData< Result >();
			ServerCache.WriteServerCache( result.user_data );
			ServerCache.cacheGameData.userCannonList = result.userCannonList;
		}
	}

	#endregion 砲艦

	#region 実績
	/// <summary>
	/// リクエスト送る用
	/// </summary>
	public class GetAchievementInformation : ServerManagerSingleton<GetAchievementInformation>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;
			public AchievementInfo achievement_info;
			public string weekly_limit_date = string.Empty;
		}
		private AchievementInfo m_achievement_info;
		/// <summary>
		/// Holds the construction time until Reflection parses the server value.
		/// </summary>
		private DateTime m_weekly_limit_date = DateTime.Now;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_achievement/get_achievement_info", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			Result result = this.GetData< Result >();
			
			m_achievement_info = result.achievement_info;
			// DateTime.Parse uses the current culture and throws FormatException on an empty or
			// unreadable string, so weekly_limit_date must be present.
			m_weekly_limit_date = DateTime.Parse( result.weekly_limit_date );
		}

		/// <summary>
		/// 実績の情報を取得
		/// </summary>
		/// <returns></returns>
		public AchievementInfo GetAchievementInfo()
		{
			return m_achievement_info;
		}

		/// <summary>
		/// 前回の受け取り日時を取得
		/// </summary>
		/// <returns></returns>
		public DateTime GetWeeklyLimitDate()
		{
			return m_weekly_limit_date;
		}
	}

	/// <summary>
	/// リクエスト送る用
	/// </summary>
	public class ReceiveAchievementReward : ServerManagerSingleton<ReceiveAchievementReward>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;
			public AchievementInfo achievement_info;
			public ReceiveReward reward_data;
		}

		private AchievementInfo m_achievement_info;
		private ReceiveReward m_receive_reward_data;
		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, AchievementInfo.AchievementData _achievement )
		{
			// The type is sent as its ToString() in lower case, so a value printing "Weekly" is
			// sent as "weekly".
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "achievement_id", _achievement.achievement_id.ToString() ),
				new CWww.Param( "achievement_type", _achievement.achievement_type.ToString().ToLower() ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_achievement/receive_achievement_reward", param );
		}

		public void Reflection()
		{
			// Stores the info and reward for the getters, then applies the reward; reward_data
			// must be present.
			Result result = this.GetData< Result >();
			m_achievement_info = result.achievement_info;
			m_receive_reward_data = result.reward_data;
			ServerManager.ReflectionRecieveData( result.reward_data );
		}

		/// <summary>
		/// 実績の情報を取得
		/// </summary>
		/// <returns></returns>
		public AchievementInfo GetAchievementInfo()
		{
			return m_achievement_info;
		}

		/// <summary>
		/// 報酬データを取得
		/// </summary>
		/// <returns></returns>
		public ReceiveReward GetRecieveRewardData()
		{
			return m_receive_reward_data;
		}
	}
	#endregion 実績

	#region フォロー関連

	#region フォローのプレゼント受け取り処理

	/// <summary>
	/// フォローのプレゼント受け取り処理
	/// </summary>
	public class ReceiveFollowPresent : ServerManagerSingleton<ReceiveFollowPresent>
	{
		/// <summary>
		/// プレゼント結果
		/// </summary>
		private class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public GameClass.User user_data;
			public ServerCache.VariableItem[] item;
			public int overflow_sale_value;
		}
		/// <summary>
		/// Reset to 0 at each Request and set by Reflection, so the getter reports only the latest
		/// receipt.
		/// </summary>
		private int m_sale_value;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			m_sale_value = 0;
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			ServerRequest( Constants.SERVER_NAME + "home_present/receive_follow_present", param );
		}

		public void Reflection()
		{
			// User data is written only when present, while items are written either way. The
			// overflow value is kept for GetOverFlowSaleValue.
			Result result = this.GetData< Result >();
			if( result.user_data != null )
			{
				ServerCache.WriteServerCache( result.user_data );
			}
			ServerCache.WriteServerCache( result.item );
			m_sale_value = result.overflow_sale_value;
		}

		public int GetOverFlowSaleValue
		{
			get
			{
				return m_sale_value;
			}
		}
	}
	#endregion フォローのプレゼント受け取り処理

	#endregion フォロー関連

	#region ガチャ

	/// <summary>
	/// ガチャの情報を取得
	/// </summary>
	public class GetGachaInfo : ServerManagerSingleton<GetGachaInfo>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;									//SUCCSESS以外は失敗する。
			public int once_gacha_price;
			public GachaInfo main_gacha = new GachaInfo();
			public GachaInfo event_gacha = new GachaInfo();
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};

			// 白背景にしたくないので
			AnimationType = ConnectingPanel.eType.OUT_SIDE;
			ServerRequest( Constants.SERVER_NAME + "gacha/get_gacha_info", param );
		}


		/// <summary>
		/// 結果を受け取る
		/// </summary>
		/// <returns></returns>
		public Result GetResult()
		{
			// A null gacha entry is replaced with an empty GachaInfo, so callers can read both
			// without null checks.
			Result result = this.GetData< Result >();
			
			if( result.main_gacha == null )
			{
				result.main_gacha = new GachaInfo();
			}
			
			if( result.event_gacha == null )
			{
				result.event_gacha = new GachaInfo();
			}

			return result;
		}
	}


	/// <summary>
	/// ガチャ引く
	/// </summary>
	public class DrawGachaScenes : ServerManagerSingleton<DrawGachaScenes>
	{

		/// <summary>
		/// リザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;									//SUCCSESS以外は失敗する。
			public GachaScenesManager.DrawCharacter[] draw_weapons;
			public ServerCache.VariableUnit[] units;
			public ServerCache.VariableWeapon[] weapons;
			public ServerCache.VariableUser user_belongings;
			public DeckData[] decks;
			public GachaScenesManager.eBookmarkEffectType[] bookmark_types;
		}
		/// <summary>
		/// Starts as an empty array, so GetDrawCharacter returns non-null before any draw.
		/// </summary>
		private GachaScenesManager.DrawCharacter[] m_draw_weapons = new GachaScenesManager.DrawCharacter[ 0 ];
		private GachaScenesManager.eBookmarkEffectType[] m_bookmark_types;
		/// <summary>
		/// Snapshots of owned weapons sharing a base id with a drawn weapon, taken before the draw
		/// is written; the red-star and rarity checks compare against them.
		/// </summary>
		private readonly List<GachaCacheData> m_gacha_cache_datas = new List<GachaCacheData>();

		public struct GachaCacheData
		{
			public int weapon_id;
			public int base_id;
			public bool red_star;
			public int rarity;
		}

		public List<GachaCacheData> GachaCacheDatas
		{
			get { return m_gacha_cache_datas; }
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int[] _event_time_ids, int _server_time_sec )
		{
			// Event time ids become a bracketed list, so {3, 7} gives "[3,7]" and an empty array
			// gives "[]". A null array throws in the foreach.
			List<string> idList = new List<string>();

			foreach ( int id in _event_time_ids )
			{
				idList.Add( id.ToString() );
			}

			string event_time_ids = "[" + string.Join( ",", idList.ToArray() ) + "]";

			CWww.Param[] param = null;
			param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "event_time_ids", event_time_ids ),
				new CWww.Param( "track_number", _server_time_sec.ToString() ),
			};

			ServerRequest( Constants.SERVER_NAME + "gacha/draw", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Takes the same snapshot as ReceivePresent before writing units, weapons, belongings
			// and decks. Every failure is swallowed silently here and only shortens the snapshot.
			// The draw list and bookmark types are kept for the getters.
			Result result = this.GetData< Result >();
			
			m_gacha_cache_datas.Clear();
			WeaponParams[] have_weapon = null;
			try
			{
				have_weapon = ServerCache.GetHasWeapons();
			}
			catch
			{
			}
			WeaponParams[] result_same_seriese = null;
			try
			{
				result_same_seriese = result.draw_weapons.Select(_item=>_item.weaponData).ToArray();
			}
			catch
			{
			}
			try
			{
				foreach( var _weapon in result_same_seriese )
				{
					WeaponParams newWeapon = null;
					if( have_weapon != null )
					{
						newWeapon = have_weapon.FirstOrDefault( item => item.base_id == _weapon.base_id );
					}

					if( newWeapon != null )
					{
						m_gacha_cache_datas.Add( new GachaCacheData()
						{
							base_id = newWeapon.base_id,
							red_star = newWeapon.red_star,
							rarity = newWeapon.rarity,
							weapon_id = newWeapon.weapon_id
						} );
					}
				}
			}
			catch( Exception )
			{
			}

			//ユニットデータの反映
			ServerCache.WriteServerCache( result.units );
			ServerCache.WriteServerCache( result.weapons );
			ServerCache.WriteServerCache( result.user_belongings );
			ServerCache.WriteServerCache( result.decks );

			m_draw_weapons = result.draw_weapons;

			m_bookmark_types = result.bookmark_types;
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		public GachaScenesManager.DrawCharacter[] GetDrawCharacter()
		{
			return m_draw_weapons;
		}

		public GachaScenesManager.eBookmarkEffectType[] GetBookmarkEffectTypes()
		{
			return m_bookmark_types;
		}

		/// <summary>
		/// 今のユニットが赤星貰えるかどうか ( 新規 && 同じ武器じゃない場合はTrueを帰す仕様 )
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public bool IsNewRedStar( int _user_id )
		{
			// An empty snapshot returns true. Otherwise the result is true only when the weapon
			// now has red_star and a snapshot with the same base_id did not; for example, no star
			// before and a star now gives true.
			var now_weapon = ServerCache.GetHasWeapon( _user_id );

			if( m_gacha_cache_datas.Count <= 0 )
			{
				//requestできなかった
				return true;
			}

			return now_weapon.red_star && m_gacha_cache_datas.Exists( _x => _x.base_id == now_weapon.base_id && !_x.red_star );
		}

		/// <summary>
		/// 今のユニットが赤星貰えるかどうか (衣装違いも含めて)
		/// </summary>
		/// <param name="_user_id"></param>
		/// <returns></returns>
		public bool IsNewRedStarHaveSameSeriesWeapon( int _user_id )
		{
			// Same check, but an empty snapshot gives false.
			if( m_gacha_cache_datas.Count <= 0 )
			{
				//requestできなかった
				return false;
			}

			return this.IsNewRedStar( _user_id );
		}

		public bool IsRarityUp(int _id)
		{
			// An empty snapshot returns true; otherwise the rarity is compared as in
			// ReceivePresent.IsRarityUp.
			var now_weapon = ServerCache.GetHasWeapon( _id );


			if( m_gacha_cache_datas.Count <= 0 )
			{
				//requestできなかった
				return true;
			}

			// True when an owned weapon of the same base had a lower rarity before the draw.
			return m_gacha_cache_datas.Exists( x => x.base_id == now_weapon.base_id && x.rarity < now_weapon.rarity );
		}

		/// <summary>
		/// レアリティアップフラグ ( 同じ名前の武器もレアリティアップしているかのフラグ )
		/// </summary>
		/// <param name="_id"></param>
		/// <returns></returns>
		public bool IsRarityUpHaveSameSeriesWeapon( int _user_id )
		{
			// Same check, but an empty snapshot gives false.
			if( m_gacha_cache_datas.Count <= 0 )
			{
				//requestできなかった
				return false;
			}

			return this.IsRarityUp( _user_id );
		}
	}

	/// <summary>
	/// チュートリアルでのガチャ引く
	/// </summary>
	public class DrawTutorialGacha : ServerManagerSingleton<DrawTutorialGacha>
	{
		/// <summary>
		/// リザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;    //SUCCSESS以外は失敗する。
			public GachaScenesManager.DrawCharacter[] draw_weapons;
			public ServerCache.VariableUnit[] units;
			public ServerCache.VariableWeapon[] weapons;
			public ServerCache.VariableUser user_belongings;
			public DeckData[] decks;
			public GachaScenesManager.eBookmarkEffectType[] bookmark_types;

		}
		private GachaScenesManager.DrawCharacter[] m_draw_weapons = new GachaScenesManager.DrawCharacter[0];
		private GachaScenesManager.eBookmarkEffectType[] m_bookmark_types;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _server_time_sec )
		{
			// track_number carries the server time in seconds given by the caller; no event ids
			// are sent.
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "track_number", _server_time_sec.ToString() ),
			};

			ServerRequest( Constants.SERVER_NAME + "gacha/tutorial_draw", param );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Writes the same data as DrawGachaScenes but takes no snapshot, so there are no
			// red-star or rarity checks here.
			Result result = this.GetData< Result >();

			//ユニットデータの反映
			ServerCache.WriteServerCache( result.units );
			ServerCache.WriteServerCache( result.weapons );
			ServerCache.WriteServerCache( result.user_belongings );
			ServerCache.WriteServerCache( result.decks );

			m_draw_weapons = result.draw_weapons;

			m_bookmark_types = result.bookmark_types;
		}

		/// <summary>
		/// 結果を受け取る
		/// </summary>
		public GachaScenesManager.DrawCharacter[] GetDrawCharacter()
		{
			return m_draw_weapons;
		}

		public GachaScenesManager.eBookmarkEffectType[] GetBookmarkEffectTypes()
		{
			return m_bookmark_types;
		}
	}
	#endregion ガチャ

	#region ログインボーナス関連
	/// <summary>
	/// ログインボーナス情報取得
	/// </summary>
	public class LoginBonusData : ServerManagerSingleton<LoginBonusData>
	{
		/// <summary>
		/// ログインボーナス配列
		/// </summary>
		public class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public GameClass.LoginBonusData[] loginBonusDatas;
		}
		/// <summary>
		/// Public field set by Reflection, and also returned by getLoginBonusDatas.
		/// </summary>
		public GameClass.LoginBonusData[] m_loginBonusDatas;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			ServerRequest( Constants.SERVER_NAME + "login_bonus/get_login_bonus", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Replaces the stored array, with null when the reply leaves it out.
			Result result = this.GetData< Result >();
			m_loginBonusDatas = result.loginBonusDatas;
		}

		/// <summary>
		/// ログインボーナス情報を返す
		/// </summary>
		/// <returns></returns>
		public GameClass.LoginBonusData[] getLoginBonusDatas()
		{
			return m_loginBonusDatas;

		}

	}
	/// <summary>
	/// ログインボーナスの受け取り
	/// </summary>
	public class SelectLoginBonusReward : ServerManagerSingleton<SelectLoginBonusReward>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;              //SUCCSESS以外は失敗する。
			public GameClass.ReceiveReward present_result;
			public GameClass.LoginBonus loginBonus;
		}
		/// <summary>
		/// Reward from the last Reflection, exposed as a public field and through
		/// getLoginBonusPresent.
		/// </summary>
		public GameClass.ReceiveReward m_loginBonusRecieve;

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _sel_index )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "select_index", _sel_index.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "login_bonus/receive_login_bonus", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// The reward is stored, then applied; present_result must be present. The login bonus
			// state is replaced afterwards.
			Result result = this.GetData< Result >();
			m_loginBonusRecieve = result.present_result;

			//獲得内容の反映
			ServerManager.ReflectionRecieveData( result.present_result );
			ServerCache.cacheGameData.loginBonus = result.loginBonus;
		}

		/// <summary>
		/// ログインボーナスで手に入れた報酬
		/// </summary>
		/// <returns></returns>
		public GameClass.ReceiveReward getLoginBonusPresent()
		{
			return m_loginBonusRecieve;
		}
	}

	#endregion ログインボーナス関連

	#region カプセルショップ関連

	/// <summary>
	/// カプセルショップのリストを取得。
	/// </summary>
	public class GetExchangeShopLineupItem : ServerManagerSingleton<GetExchangeShopLineupItem>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		public class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			/// <summary>
			/// Starts as an empty array.
			/// </summary>
			public CapsuleShopManager.ExchangePrize[] exchange_item_list = new CapsuleShopManager.ExchangePrize[0];
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			ServerRequest( Constants.SERVER_NAME + "gacha_exchange_shop/get_main_shop_info", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			Result result = this.GetData< Result >();
			// The stored list is replaced by the reply's, which may be null if the server sends
			// null explicitly.
			m_exchange_item_list = result.exchange_item_list;
		}

		//交換所リストを返す
		private CapsuleShopManager.ExchangePrize[] m_exchange_item_list = new CapsuleShopManager.ExchangePrize[0];

		/// <summary>
		/// 交換所リストを返します
		/// </summary>
		/// <returns></returns>
		public CapsuleShopManager.ExchangePrize[] GetExchangeItems
		{
			get
			{
				return m_exchange_item_list;
			}
		}

	}

	/// <summary>
	/// 景品を交換
	/// </summary>
	public class ExchangePrize : ServerManagerSingleton<ExchangePrize>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;						//SUCCSESS以外は失敗する。
			public ReceiveReward reward_datas;
			public CapsuleShopManager.ExchangePrize[] exchange_item_list = new CapsuleShopManager.ExchangePrize[ 0 ];
		}
		private ReceiveReward m_receive_data;
		private CapsuleShopManager.ExchangePrize[] m_exchange_item_list = new CapsuleShopManager.ExchangePrize[ 0 ];

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int _exchange_id )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"		    , GlobalObject.Instance.user_guid ) );
			param.Add( new CWww.Param( "exchange_id"	, _exchange_id.ToString() ) );
			// client_capsule carries the client's ring count, and client_jewel its jewel count.
			param.Add( new CWww.Param( "client_capsule"	, ServerCache.cacheUserData.ring.ToString() ) );
			param.Add( new CWww.Param( "client_jewel"	, ServerCache.cacheUserData.jewel.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "gacha_exchange_shop/exchange_prize", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Stores the reward and the new lineup for the getters, then applies the reward;
			// reward_datas must be present.
			Result result = this.GetData< Result >();
			m_receive_data = result.reward_datas;
			m_exchange_item_list = result.exchange_item_list;


			//獲得内容の反映
			ServerManager.ReflectionRecieveData( result.reward_datas );
		}

		/// <summary>
		/// 交換所リストを返します
		/// </summary>
		/// <returns></returns>
		public CapsuleShopManager.ExchangePrize[] GetExchangeItems()
		{
			return m_exchange_item_list;
		}

		/// <summary>
		/// 獲得内容を返します
		/// </summary>
		/// <returns></returns>
		public GameClass.ReceiveReward GetReceiveDatas()
		{
			return m_receive_data;
		}
	}
	#endregion カプセルショップ関連

	#region 売却系のもの
	/// <summary>
	/// アイテム売却
	/// </summary>
	public class SaleItem : ServerManagerSingleton<SaleItem>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public int money;
			public ServerCache.VariableItem[] user_items;
			public List<UserTownStorageItem> user_town_storage_items;
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( int _item_id, int _sale_count, int _have_coutn )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"        , GlobalObject.Instance.user_guid ) );
			param.Add( new CWww.Param( "item_id"	, _item_id.ToString() ) );
			// The keys are sent as spelled here (sale_coutn, have_coutn).
			param.Add( new CWww.Param( "sale_coutn"	, _sale_count.ToString() ) );
			param.Add( new CWww.Param( "have_coutn"	, _have_coutn.ToString() ) );

			ServerRequest( Constants.SERVER_NAME + "item/sale_item", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Money is overwritten. Items and storage are replaced only when present.
			Result result = this.GetData< Result >();
			ServerCache.cacheUserData.money = result.money;
			if( result.user_items != null )
			{
				ServerCache.WriteServerCache( result.user_items );
			}
			//丼上限超えて船に行った場合は_user_town_storage_itemsが含まれない
			if( result.user_town_storage_items != null )
			{
				GlobalObject.Instance.serverTownUserChache.user_town_storage_items = result.user_town_storage_items;
			}
		}
	}

	#endregion 売却系のもの
	#region プロフィール編集周り

	/// <summary>
	/// プロフィール設定の変更
	/// </summary>
	public class SetProfileInfo : ServerManagerSingleton<SetProfileInfo>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		public class Result : IResult
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public int unit_user_id;
			public int weapon_user_id;
			public string nickname;
		}


		/// <summary>
		/// リクエストを送る
		/// </summary>
		public bool Request( string _guid, int _unit_user_id, int _weapon_user_id, string _nickname, bool animation = true )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"				, _guid ) );
			param.Add( new CWww.Param( "unit_user_id"		, _unit_user_id.ToString() ) );
			param.Add( new CWww.Param( "weapon_user_id"		, _weapon_user_id.ToString() ) );
			param.Add( new CWww.Param( "nickname"			, _nickname ) );
			// Animation is set from the parameter on each call, defaulting to true, so an earlier
			// false does not carry over. The bool from ServerRequest is returned.
			Animation = animation;
			return ServerRequest( Constants.SERVER_NAME + "user/set_profile_info", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public Result Reflection()
		{
			// Writes the favourite unit, favourite weapon and nickname into the user cache, and
			// returns the reply.
			Result result = this.GetData< Result >();

			ServerCache.cacheUserData.favorite_unit_id = result.unit_user_id;
			ServerCache.cacheUserData.favorite_weapon_id = result.weapon_user_id;
			ServerCache.cacheUserData.nickname = result.nickname;

			return result;
		}
	}
	#endregion

	#region プレイヤー情報

	#region プレイヤー名設定

	/// <summary>
	/// プレイヤー情報設定
	/// </summary>
	public class SetNickname : ServerManagerSingleton<SetNickname>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public string nickname;
            }


		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, string _nickname )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"				, _guid ) );
			param.Add( new CWww.Param( "nickname"			, _nickname ) );
			ServerRequest( Constants.SERVER_NAME + "user/set_nickname", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, string _nickname )
		{
			Animation = false;
			Request( _guid, _nickname );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Replaces the cached nickname with the server's value, which may differ from what was
			// sent.
			Result result = this.GetData< Result >();
			ServerCache.cacheUserData.nickname = result.nickname;
		}
	}

	#endregion

	#region チュートリアルフラグ

	/// <summary>
	/// チュートリアル
	/// </summary>
	public class SetTutorialFlag : ServerManagerSingleton<SetTutorialFlag>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public Tutorial tutorial_flag;
		}


		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _tutorial_id )
		{
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"				, _guid ) );
			param.Add( new CWww.Param( "tutorial_id"		, _tutorial_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "user/set_tutorial_flag", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, int _tutorial_id )
		{
			Animation = false;
			Request( _guid, _tutorial_id );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			Result result = this.GetData< Result >();
			// Replaces the tutorial flags with the returned set.
			ServerCache.cacheGameData.tutorial = result.tutorial_flag;
		}
	}
	#endregion チュートリアルフラグ

	#endregion プレイヤー情報
	#region 課金関連

	/// <summary>
	/// 課金前処理(BuyJewelBefore)
	/// </summary>
	public class PurchaseJewelBefore : ServerManagerSingleton<PurchaseJewelBefore>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
		}


		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, string _product_id )
		{
			// Animation is forced on for this request.
			Animation = true;
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"				, _guid ) );
			param.Add( new CWww.Param( "product_id"			, _product_id ) );
			ServerRequest( Constants.SERVER_NAME + "payment/buy_jewel_before", param.ToArray() );
		}
	}

	/// <summary>
	/// 課金(BuyJewel)
	/// </summary>
	public class PurchaseJewel : ServerManagerSingleton<PurchaseJewel>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
			public int purchase_jewel;
			public int present_jewel;
			public PaymentHistory[] paymentHistories;
			#region セール関連

			/// <summary>
			/// セールを終了させるか ( -1だったらセールが新しく立っている [0] 以上だったら削除させます [そのセールにいるユーザーを追い出す])
			/// </summary>
			public int now_on_sale = -1;

			/// <summary>
			/// 立っている新しいユーザーの情報を送る。
			/// </summary>
			public int sale_id = -1;
			/// <summary>
			/// 今度セールが開始される時刻を送る
			/// </summary>
			public string sale_restart_time;
			#endregion
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, string _product_id, string _receipt )
		{
			Animation = true;
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid", _guid ) );
			param.Add( new CWww.Param( "product_id", _product_id ) );
			param.Add( new CWww.Param( "receipt", _receipt ) );
			ServerRequest( Constants.SERVER_NAME + "payment/buy_jewel", param.ToArray() );
		}

		/// <summary>
		/// どれが選択されているかの反映
		/// </summary>
		public void Reflection()
		{
			// Jewels and payment history are replaced. Sale fields use -1 to mean not sent: a
			// now_on_sale of 0 or more is stored and clears GlobalObject's sale info, and a
			// sale_id of 0 or more is stored. The restart time only moves later: a newer value
			// replaces the cached one, an earlier or equal one is ignored, and an empty cache
			// takes any value. Both strings must parse as DateTime.
			Result result = this.GetData< Result >();
			ServerCache.cacheUserData.purchase_jewel = result.purchase_jewel;
			ServerCache.cacheUserData.present_jewel = result.present_jewel;
			ServerCache.cacheGameData.paymentHistories = result.paymentHistories;
			#region セール情報
			if( result.now_on_sale >= 0 )
			{
				ServerCache.cacheGameData.sale_info.now_on_sale = result.now_on_sale;
				
				GlobalObject.Instance.ClearSaleInfo();
			}
			if( result.sale_id >= 0 )
			{
				ServerCache.cacheGameData.sale_info.sale_id = result.sale_id;
			}
			if( string.IsNullOrEmpty( result.sale_restart_time ) == false )
			{
				if( string.IsNullOrEmpty( ServerCache.cacheGameData.sale_info.sale_restart_time ) == false )
				{
					if( DateTime.Parse( ServerCache.cacheGameData.sale_info.sale_restart_time ) < DateTime.Parse( result.sale_restart_time ) )
					{
						ServerCache.cacheGameData.sale_info.sale_restart_time = result.sale_restart_time;
					}
				}
				else
				{
					ServerCache.cacheGameData.sale_info.sale_restart_time = result.sale_restart_time;
				}
			}

			#endregion セール情報



		}
	}

	/// <summary>
	/// セールを開く通信
	/// </summary>
	public class OpenSale : ServerManagerSingleton<OpenSale>
	{
		/// <summary>
		/// サーバーリザルト
		/// </summary>
		private class Result
		{
			public string result = string.Empty;          //SUCCSESS以外は失敗する。
		}

		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _sale_id )
		{
			// Sends the sale id; no method reads the reply.
			List<CWww.Param> param = new List<CWww.Param>();
			param.Add( new CWww.Param( "uid"				, _guid ) );
			param.Add( new CWww.Param( "sale_id"			, _sale_id.ToString() ) );
			ServerRequest( Constants.SERVER_NAME + "user/open_sale", param.ToArray() );
		}

		/// <summary>
		/// リクエストを送る ( Resultのアニメーションのデフォルトを外します )
		/// </summary>
		public void RequestDontAnim( string _guid, int _sale_id )
		{
			Animation = false;
			Request( _guid, _sale_id );
		}


	}
	#endregion
	#region 獲得した報酬を受け取ったかどうかの通信

	/// <summary>
	/// Static call that bypasses the singleton. CWww.RequestAutoDelete receives an empty completion
	/// handler, so the reply is not read.
	/// </summary>
	public class RewardReceivedConfirm
	{
		public static void Request()
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"				, GlobalObject.Instance.user_guid ),
			};
			CWww.RequestAutoDelete( Constants.SERVER_NAME + "home_present/reward_recieved_confirm", param, OnComplete, null, true );
		}

		static void OnComplete()
		{
		}
	}
	#endregion

	#region 配置した武器がNewかどうかを切る用
	public class WeaponNewChecked
	{
		public enum eTarget
		{
			GENERAL,//・全般
			TOWN,   //・街
		}
		/// <summary>
		/// Indexed by the eTarget integer, so the order must match the enum: GENERAL 0 sends
		/// "general" and TOWN 1 sends "town". An enum member without a matching entry here throws
		/// IndexOutOfRangeException.
		/// </summary>
		static private string[] mTargetName = new string[] {
			"general",
			"town",
		};

		public static void Request( int weapon_id, eTarget target )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid"				, GlobalObject.Instance.user_guid ),
				new CWww.Param( "weapon_id"			, weapon_id.ToString() ),
				new CWww.Param( "target"			, mTargetName[(int)target] ),
			};
			CWww.RequestAutoDelete( Constants.SERVER_NAME + "weapon/check_newmark", param, OnComplete, null, true );
		}

		static void OnComplete()
		{
		}
	}
	#endregion

	#region 武器クエストのタブ押したときに取ってくる専用の通信
	public class GetWeaponQuest : ServerManagerSingleton<GetWeaponQuest>
	{
		private class Result
		{
			public string result = string.Empty;                 //SUCCSESS以外は失敗する。
			public WeaponQuestInfo weaponQuestInfo;
		}

		public void Request( int[] _base_ids )
		{
			// Base ids become a bracketed list, so {101, 202} gives "[101,202]".
			string stringIdList = "[" + string.Join(",", _base_ids.Select(_id=>_id.ToString()).ToArray()) + "]";

			CWww.Param[] param = new CWww.Param[]
			{
				new CWww.Param( "uid"		 , GlobalObject.Instance.user_guid ),
				new CWww.Param( "base_ids"	 , stringIdList ),
			};

			ServerRequest( Constants.SERVER_NAME + "weapon/get_weapon_quests", param );
		}

		public void Reflection()
		{
			// weaponQuestInfo is dereferenced, so the reply must include it.
			Result result = this.GetData< Result >();

			//武器クエストデータの反映
			ServerCache.WriteServerCache( result.weaponQuestInfo.weaponQuests );
		}
	}
	#endregion 武器クエストのタブ押したときに取ってくる専用の通信

	#region ワールドマップ情報

	/// <summary>
	/// StageDataの取得処理
	/// </summary>
	public class GetStageData : ServerManagerSingleton<GetStageData>
	{
		/// <summary>
		/// サーバーレスポンス用クラス
		/// </summary>
		public class Result
		{
			public string result;       //SUCCSESS以外は失敗する。
			public int version;
			public Stage[] stages;
			public int achievementClearCount;
			public InfoBanner[] banner_info;
			public int guardrank_clear_count;
			public bool is_update_end_point;
			public bool is_update_end_point_hard;
		}

		/// <summary>
		/// エンドポイント取得更新キー
		/// </summary>
		public static readonly string[] END_POINT_UPDATE_KEY = { "END_POINT_UPDATE_KEY_COMMON", "END_POINT_UPDATE_KEY_NORMAL", "END_POINT_UPDATE_KEY_HARD" };


		/// <summary>
		/// サーバーに要求したワールドID
		/// </summary>
		private int requested_world_id;
		/// <summary>
		/// サーバーに要求したステージのアイコン情報
		/// </summary>
		private StageIconDatas stage_icon_datas;



		/// <summary>
		/// リクエストを送る
		/// </summary>
		public void Request( string _guid, int _world_id, StageIconDatas _stage_icon_datas )
		{
			// For each difficulty the end stage id is looked up. When the id is above 0 and the
			// stage is loaded, its cleared state for that difficulty is sent; otherwise false is
			// sent. The cached stage_datas_version is sent so Reflection can compare versions.
			bool normal_clear = false;
			bool hard_clear = false;
			
			int normal_stage_id = GameClass.WorldMapQuestInfo.GetEndStageId(_world_id, Quest.eBattleDifficultyMode.NORMAL);
			int hard_stage_id = GameClass.WorldMapQuestInfo.GetEndStageId(_world_id, Quest.eBattleDifficultyMode.HARD);
			
			if (normal_stage_id > 0) {
				Stage normal_stage = GameClass.WorldMapQuestInfo.FindStage(normal_stage_id);
				if (normal_stage != null) {
					normal_clear = normal_stage.IsCleared(Quest.eBattleDifficultyMode.NORMAL);
				}
			}
			
			if (hard_stage_id > 0) {
				Stage hard_stage = GameClass.WorldMapQuestInfo.FindStage(hard_stage_id);
				if (hard_stage != null) {
					hard_clear = hard_stage.IsCleared(Quest.eBattleDifficultyMode.HARD);
				}
			}


			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "world_id", _world_id.ToString() ),
				new CWww.Param( "version", ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version.ToString() ),
				new CWww.Param( "normal_end_stage_id", normal_stage_id.ToString()),
                new CWww.Param( "is_normal_end_cleared", normal_clear ? "1" : "0"),
				new CWww.Param( "hard_end_stage_id", hard_stage_id.ToString() ),
				new CWww.Param( "is_hard_end_cleared", hard_clear ? "1" : "0")
			};

			ServerRequest( Constants.SERVER_NAME + "worldmap/get_stage_datas", param );

			// The world id and icon data are kept after sending because Reflection needs them to
			// write the stages; a second Request before Reflection overwrites them.
			requested_world_id = _world_id;
			stage_icon_datas = _stage_icon_datas;
		}

		/// <summary>
		/// リクエスト時にアニメーションを表示しない
		/// </summary>
		/// <param name="_guid"></param>
		/// <param name="_world_id"></param>
		/// <param name="_stage_icon_datas"></param>
		public void RequestDontAnim( string _guid, int _world_id, StageIconDatas _stage_icon_datas )
		{
			this.Animation = false;
			this.Request( _guid, _world_id, _stage_icon_datas );
		}

		/// <summary>
		/// 反映処理
		/// </summary>
		public void Reflection()
		{
			// Each end-point flag sets a PlayerPrefs int of 1 under the key at that difficulty's
			// enum index in END_POINT_UPDATE_KEY. This code only sets the flags and does not clear
			// them.
			Result result = this.GetDataUtility< Result >();

			// エンド地点更新フラグを保存
			if (result.is_update_end_point)
			{
				PlayerPrefs.SetInt(END_POINT_UPDATE_KEY[ (int)Quest.eBattleDifficultyMode.NORMAL ], 1);
			}
			if (result.is_update_end_point_hard)
			{
				PlayerPrefs.SetInt(END_POINT_UPDATE_KEY[ (int)Quest.eBattleDifficultyMode.HARD ], 1);
			}

			// A newer server version rewrites the stage master cache and the current world's stage
			// cache. It also deletes every cache file whose path contains QUEST_DATA_CACHE_NAME
			// and clears in-memory quests and the selected quest, so quest data stored before the
			// version change is not reused.
			if( result.version > ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version )
			{
				////////////////////////////////////////////
				//バージョンが更新されていればマスターキャッシュ更新
				ServerCache.WriteServerCache( result.stages, result.version, requested_world_id, stage_icon_datas );

				//stage情報現状の世界の難易度だけを書き換える
				StageDataCache.WrightCurrentCacheData( requested_world_id );

				// クエストのキャッシュファイルは削除
				var allCacheFilePath = Directory.GetFiles( LocalSaveData.CacheDataPath , "*" , SearchOption.AllDirectories );
				foreach( var cache_file_path in allCacheFilePath )
				{
					// IndexOf searches the full path, so a match anywhere in a directory or file
					// name deletes the file; -1 means no match.
					var cache_file_name_start_index = cache_file_path.IndexOf( OKUtility.QUEST_DATA_CACHE_NAME );
					if( cache_file_name_start_index >= 0 )
					{
						File.Delete( cache_file_path );
					}
				}
				//クエストのデータメモリもクリアしておく
				ServerCache.cacheGameData.worldMapQuestInfo.SetQuest( null );
				WorldMapSelectQuest.Clear();
				////////////////////////////////////////////
			}
			else if( result.is_update_end_point || result.is_update_end_point_hard )
			{
				////////////////////////////////////////////
				//バージョンが上がっていないけど
				//エンド地点のクリア数が足りた場合はistrueになるので
				//ステージキャッシュ情報
				ServerCache.WriteServerCache( result.stages, result.version, requested_world_id, stage_icon_datas );
				// Reached only without a version change but with an end-point flag set. The stages
				// are written again with the same version number, and each cached stage refreshes
				// its client data for both NORMAL and HARD.
				foreach( var stage in ServerCache.cacheGameData.worldMapQuestInfo.stages )
				{
					//クイックではなくnormalなので, 現在どっちをさしているかにかかわらず
					// 更新しておいたほうがよさそうな
					//両方を更新するのは
					//そうでないとメインメニュ→エクストラメニュ→メインメニに戻ったときに
					//そこには、ボスが出てなかったりするからです。
					stage.UpdateCliantDataByQuestConnection( Quest.eBattleDifficultyMode.NORMAL );
					stage.UpdateCliantDataByQuestConnection( Quest.eBattleDifficultyMode.HARD );
				}
				//stage情報現状の世界の難易度だけを書き換える
				StageDataCache.WrightCurrentCacheData( requested_world_id );

				WorldMapSelectQuest.Clear();
				////////////////////////////////////////////
			}
			//クエスト数上げておく
			ServerCache.cacheGameData.AchievementClearCount = result.achievementClearCount;
			WorldMapInformation.DrawBadgeAchievement();
			// The guard rank clear count is updated only while the GUARD_RANK tutorial flag is not
			// on.
			if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.GUARD_RANK)) {
				ServerCache.cacheGameData.guardrankClearCount = result.guardrank_clear_count;
			}

			// バナー情報更新
			ServerCache.cacheGameData.worldMapQuestInfo.SetBannerInfo( result.banner_info );
			// 通常通りここには来ない
			if( ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo == null )
			{
				Debug.LogError( "バナー情報の取得に失敗しました。" );
			}
		}
	}
	#endregion

	#region クエスト情報

	/// <summary>
	/// クエストの取得処理
	/// </summary>
	public class GetQuestDataByStage : ServerManagerSingleton<GetQuestDataByStage>
	{
		public class Result
		{
			public string result;       //SUCCSESS以外は失敗する。
			public GameClass.Quest[] quests;
			public GameClass.Quest[] common_quests;
		}

		/// <summary>
		/// The requested ids and difficulty are kept so Reflection can split the reply by stage.
		/// </summary>
		int[] requested_stage_ids;
		Quest.eBattleDifficultyMode requested_difficulty;

		public void Request( string _guid, int [] _stage_ids, Quest.eBattleDifficultyMode _difficulty )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "stage_ids", Json.Serialize(_stage_ids) ),
				new CWww.Param( "battle_difficulty_mode", ((int)_difficulty).ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "worldmap/get_quest_datas", param );

			requested_stage_ids = _stage_ids;
			requested_difficulty = _difficulty;
		}

		public void RequestDontAnim( string _guid, int[] _stage_ids, Quest.eBattleDifficultyMode _difficulty )
		{
			Animation = false;
			Request( _guid, _stage_ids, _difficulty );
		}

		public void Reflection()
		{
			// Nothing is written when both lists are null or empty; the requested ids are logged
			// instead.
			Result result = this.GetDataUtility< Result >();

			if( result.quests==null || result.quests.Length == 0 )
			{
				if( result.common_quests == null || result.common_quests.Length == 0 )
				{
					string errorMsg = string.Empty;
					foreach( var stage_id in requested_stage_ids )
					{
						errorMsg += " stage_id:" + stage_id;
					}
					Debug.LogError( "クエストがサーバーから一つも返ってきていません." + errorMsg );
					return;
				}
			}
		
			// For each requested stage, matching quests from quests are cached under the requested
			// difficulty and those from common_quests under COMMON. The stage is then told its
			// quests arrived. A loaded stage with no matching quests in either list still gets
			// OnRequestedGetQuestDatas.
			for( int i = 0 ; i<requested_stage_ids.Length ; i++ )
			{
				if( result.quests != null )
				{
					var quests = Array.FindAll( result.quests , q => q.stage_id == requested_stage_ids[i] );
					if( quests != null && quests.Length > 0 )
					{
						ServerCache.WriteServerCache( quests , requested_stage_ids[i] , requested_difficulty );
					}
				}
				if( result.common_quests != null )
				{
					var quests = Array.FindAll( result.common_quests , q => q.stage_id == requested_stage_ids[i] );
					if( quests != null && quests.Length > 0 )
					{
						ServerCache.WriteServerCache( quests , requested_stage_ids[i] , Quest.eBattleDifficultyMode.COMMON );
					}
				}

				var stage = GameClass.WorldMapQuestInfo.FindStage( requested_stage_ids[i] );
				if( stage != null )
				{
					stage.OnRequestedGetQuestDatas();
				}

			}

			// world_id comes from the first quest, with the first common quest as fallback. The
			// early return above means common_quests has entries whenever quests was empty.
			int world_id = -1;
			if( result.quests != null )
			{
				foreach( Quest quest in result.quests )
				{
					world_id = quest.world_id;
					break;
				}
			}
			if( world_id < 0 )
			{
				foreach( Quest quest in result.common_quests )
				{
					world_id = quest.world_id;
					break;
				}
			}

			QuestDataCache.WrightCurrentCacheData( world_id );
			StageDataCache.WrightCurrentCacheData( world_id );
		}
	}

	/// <summary>
	/// クエストカウンター取得専用通信
	/// </summary>
	public class GetQuestCounterData : ServerManagerSingleton<GetQuestCounterData>
	{
		public class Result
		{
			public string result;       //SUCCSESS以外は失敗する。
			public Quest[] quests;
			public int[] stage_ids;
		}
		private Stage stage_data;

		public void Request( string _guid, Stage _stage_data )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
			};
			// The stage is stored before sending because Reflection hands it the returned quests.
			stage_data = _stage_data;
			ServerRequest( Constants.SERVER_NAME + "worldmap/get_quest_counter_data", param );
		}

		public void Reflection()
		{
			// quests and stage_ids are parallel: quest i belongs to stage_ids[i]. Quests are
			// grouped per stage and each group cached as COMMON, so stage_ids [5,5,8] gives stage
			// 5 two quests and stage 8 one. A length mismatch is only logged, and a shorter
			// stage_ids throws at the index.
			Result result = this.GetDataUtility< Result >();

			Dictionary<int , List<Quest>> splittedQuestByStageId = new Dictionary<int, List<Quest>>();
			int quest_num = result.quests.Length;
			if( quest_num != result.stage_ids.Length )
			{
				Debug.LogError( "questsとstage_idsの長さが異なります。quests:" + quest_num + "stage_ids:" + result.stage_ids.Length );
			}
			for( int i = 0 ; i < quest_num ; i++ )
			{
				if( ! splittedQuestByStageId.ContainsKey( result.stage_ids[i] ) )
				{
					splittedQuestByStageId.Add( result.stage_ids[i] , new List<Quest>() );
				}
				splittedQuestByStageId[result.stage_ids[i]].Add( result.quests[i] );
			}

			foreach( var quests in splittedQuestByStageId )
			{
				ServerCache.WriteServerCache( quests.Value.ToArray() , quests.Key , Quest.eBattleDifficultyMode.COMMON );
			}

			// Each returned quest is looked up by quest_ui_id after the writes, and the found
			// objects are handed to the stored stage.
			List<Quest> newQuestList = new List<Quest>();
			foreach( Quest quest in result.quests )
			{
				newQuestList.Add( WorldMapQuestInfo.FindQuest( quest.quest_ui_id ) );
			}

			stage_data.UpdateCliantDataByQuestCounterConnection( newQuestList.ToArray() );

			// world_id stays -1 when no quests came back, and that value is passed to both cache
			// writers.
			int world_id = -1;
			foreach( Quest quest in result.quests )
			{
				world_id = quest.world_id;
				break;
			}
			QuestDataCache.WrightCurrentCacheData( world_id );
			StageDataCache.WrightCurrentCacheData( world_id );
		}
	}

	public class GetQuestDataById : ServerManagerSingleton<GetQuestDataById>
	{
		public class Result
		{
			public string result;       //SUCCSESS以外は失敗する。
			public Quest[] quests;
			public int[] stage_ids;
			public int[] difficulties;
		}

		public void Request( string _guid, int[] _questIds )
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", _guid ),
				new CWww.Param( "quest_ui_ids", Json.Serialize(_questIds) ),
			};
			ServerRequest( Constants.SERVER_NAME + "worldmap/find_quest_data", param );
		}

		public void RequestDontAnim( string _guid , int[] _questIds )
		{
			Animation = false;
			Request( _guid, _questIds );
		}

		public void Reflection()
		{
			// Three parallel arrays: each quest is written with its own stage id and difficulty,
			// with difficulties[i] cast to eBattleDifficultyMode. A mismatch is only logged and
			// iteration uses the quest count, so a shorter companion array throws.
			Result result = this.GetDataUtility< Result >();
			int length = result.quests.Length;
			int stage_id_length = result.stage_ids.Length;
			int difficulties_length = result.difficulties.Length;
			if (length != stage_id_length || length != difficulties_length)
			{
				Debug.LogError("要素の数が正しくありません。添え時の番号がクエストの数と一致している必要があります。 questLength:" + length + " stageIdLength:" + stage_id_length + " difficultyLength:" + difficulties_length);
			}
			for (int i=0; i<length; i++) {
				ServerCache.WriteServerCache(result.quests[i], result.stage_ids[i], (Quest.eBattleDifficultyMode)result.difficulties[i]);
			}

			int world_id = -1;
			foreach( Quest quest in result.quests )
			{
				world_id = quest.world_id;
				break;
			}

			QuestDataCache.WrightCurrentCacheData( world_id );
			StageDataCache.WrightCurrentCacheData( world_id );
		}
	}

	#endregion

	#region 特定のステージを開けるのに使う通信

	/// <summary>
	/// 特定のステージを開けるのに使う通信
	/// </summary>
	public class LockStageOpen : ServerManagerSingleton<LockStageOpen>
	{
		#region 通信結果取得用クラス
		public class Result
		{
			public string result;
			public userLockStageStates lockStageState;
			public GameClass.User user_data;
			public ServerCache.VariableItem[] user_item;
		}
		#endregion

		/// <summary>
		/// is_item_use is an int defaulting to 0 and is sent as its number.
		/// </summary>
		public void Request(int stage_id, int quest_ui_id, int is_item_use = 0)
		{
			CWww.Param[] param = new CWww.Param[]{
				new CWww.Param( "uid", GlobalObject.Instance.user_guid ),
				new CWww.Param( "stage_id", stage_id.ToString() ),
				new CWww.Param( "quest_ui_id" , quest_ui_id.ToString() ),
				new CWww.Param( "is_item_use" , is_item_use.ToString() ),
			};
			ServerRequest( Constants.SERVER_NAME + "worldmap/open_lock_stage", param);
		}

		public void Reflection()
		{
			// User and item data are written only when present.
			Result result = this.GetData< Result >();

			if( result.user_data != null )
			{
				ServerCache.WriteServerCache( result.user_data );
			}
			if( result.user_item != null )
			{
				ServerCache.WriteServerCache( result.user_item );
			}


			//更新
			List<GameClass.userLockStageStates> new_states = new List<userLockStageStates>();
			// The matching stage's state is replaced, or the new state is appended when absent,
			// including when the cached array is null. For example, a cache of [stage 3, stage 7]
			// with a new state for stage 9 becomes [3, 7, 9]. lockStageState must be present,
			// since its stage_id is read.
			bool exist_stage = false;
			if( ServerCache.cacheGameData.userLockStageStates != null )
			{
				for( int i = 0 ; i < ServerCache.cacheGameData.userLockStageStates.Length ; i++ )
				{
					if( ServerCache.cacheGameData.userLockStageStates[i].stage_id == result.lockStageState.stage_id )
					{
						exist_stage = true;
						new_states.Add( result.lockStageState );
					}
					else
					{
						new_states.Add( ServerCache.cacheGameData.userLockStageStates[i] );
					}
				}
			}
			if( ! exist_stage )
			{
				new_states.Add( result.lockStageState );
			}

			ServerCache.cacheGameData.userLockStageStates = new_states.ToArray();
		}
	}
	#endregion
}
