using System;
using System.Collections.Generic;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// ワールドマップのステージ. clear_flag holds one state a difficulty ( indexed by
	/// Quest.eBattleDifficultyMode ); a state set for COMMON holds in every difficulty. Besides the server's
	/// values each difficulty keeps client data: the label, and whether its quests were fetched.
	/// </summary>
	[Serializable]
	public class Stage
	{
		public enum eCategory
		{
			NONE = 0,
			NORMAL,
			EVENT,
			BOSS_EVENT,
			QUEST_COUNTER,
			DAY,
			COIN,
			CANNON,
			LOCK,
			EVOLUSTION,
			DEBUG,
		}

		/// <summary>
		/// 解放状態 ( LOCK: まだ遊べない / NEW: 遊べるが未クリア / CLEAR / COMPLETE: 全クエストクリア )
		/// </summary>
		public enum eClearFlags
		{
			LOCK = 0,
			NEW,
			CLEAR,
			COMPLETE,
		}

		/// <summary>
		/// 難易度ごとのクライアントデータ
		/// </summary>
		private class CliantData
		{
			public int world_id;
			public string label = string.Empty;
			public bool is_requested_quest;
		}

		private const int DIFFICULTY_NUM = 3;

		public int id;
		public string name = string.Empty;
		public int world_id;
		public int chapter_id;
		public eCategory category;
		public int destination_id;
		public int event_time_id;
		public int event_group_id;
		public int day_play_max;
		public int need_item_id;
		public int item_complement_value;
		/// <summary>
		/// このステージのクリアで開くステージ
		/// </summary>
		public int[] release_stage_ids = new int[ 0 ];
		public eClearFlags[] clear_flag = new eClearFlags[ DIFFICULTY_NUM ];
		/// <summary>
		/// 1 where this stage is the last one of the current version for that difficulty
		/// </summary>
		public int[] end_point_flag = new int[ DIFFICULTY_NUM ];

		[NonSerialized]
		private CliantData[] m_cliant_datas;
		[NonSerialized]
		private bool m_is_requested_quest_datas;

		/// <summary>
		/// このステージのクリアで開くステージ ( 手元に無いものは除く )
		/// </summary>
		public Stage[] release_stages
		{
			get
			{
				if( release_stage_ids == null )
				{
					return null;
				}
				return release_stage_ids.Select( _id => WorldMapQuestInfo.FindStage( _id ) ).Where( _stage => _stage != null ).ToArray();
			}
		}

		/// <summary>
		/// 前のステージ ( クリアでこのステージを開くステージ )、無ければ null
		/// </summary>
		public Stage[] prev_stages
		{
			get
			{
				Stage[] stages = ( ServerCache.cacheGameData != null && ServerCache.cacheGameData.worldMapQuestInfo != null ) ? ServerCache.cacheGameData.worldMapQuestInfo.stages : null;
				if( stages == null )
				{
					return null;
				}
				Stage[] prev = stages.Where( _stage => _stage.release_stage_ids != null && _stage.release_stage_ids.Contains( id ) ).ToArray();
				return ( prev.Length > 0 ) ? prev : null;
			}
		}

		private CliantData GetCliantData( Quest.eBattleDifficultyMode _difficulty )
		{
			if( m_cliant_datas == null )
			{
				m_cliant_datas = new CliantData[ DIFFICULTY_NUM ];
			}
			int index = (int)_difficulty;
			if( m_cliant_datas[ index ] == null )
			{
				m_cliant_datas[ index ] = new CliantData();
				m_cliant_datas[ index ].world_id = world_id;
			}
			return m_cliant_datas[ index ];
		}

		/// <summary>
		/// 難易度の解放状態: a state of the difficulty itself, or, while that is LOCK, the COMMON one.
		/// </summary>
		public eClearFlags GetClearFlag( Quest.eBattleDifficultyMode _difficulty, bool _include_common = true )
		{
			eClearFlags flag = FlagAt( _difficulty );
			if( flag == eClearFlags.LOCK && _include_common && _difficulty != Quest.eBattleDifficultyMode.COMMON )
			{
				flag = FlagAt( Quest.eBattleDifficultyMode.COMMON );
			}
			return flag;
		}

		private eClearFlags FlagAt( Quest.eBattleDifficultyMode _difficulty )
		{
			int index = (int)_difficulty;
			return ( clear_flag != null && 0 <= index && index < clear_flag.Length ) ? clear_flag[ index ] : eClearFlags.LOCK;
		}

		/// <summary>
		/// プレイできるか
		/// </summary>
		/// <param name="_is_cleared_only">true: only a stage cleared at least once counts</param>
		/// <param name="_check_prev_stages">true: every previous stage must be cleared at this difficulty too</param>
		/// <param name="_include_common">true: a state given for COMMON counts in this difficulty</param>
		public bool IsPlayable( Quest.eBattleDifficultyMode _difficulty, bool _is_cleared_only = false, bool _check_prev_stages = true, bool _include_common = true )
		{
			eClearFlags flag = GetClearFlag( _difficulty, _include_common );
			if( flag == eClearFlags.LOCK || ( _is_cleared_only && flag < eClearFlags.CLEAR ) )
			{
				return false;
			}
			if( _check_prev_stages )
			{
				Stage[] prev = prev_stages;
				if( prev != null && prev.Any( _stage => !_stage.IsCleared( _difficulty ) ) )
				{
					return false;
				}
			}
			return true;
		}

		public bool IsCleared( Quest.eBattleDifficultyMode _difficulty )
		{
			return GetClearFlag( _difficulty ) >= eClearFlags.CLEAR;
		}

		public bool IsComplete( Quest.eBattleDifficultyMode _difficulty )
		{
			return GetClearFlag( _difficulty ) == eClearFlags.COMPLETE;
		}

		public bool IsNew( Quest.eBattleDifficultyMode _difficulty )
		{
			return GetClearFlag( _difficulty ) == eClearFlags.NEW;
		}

		/// <summary>
		/// A NORMAL stage past the current version's end stage is not released yet ( it shows as prepared );
		/// with no end stage every stage is released.
		/// </summary>
		public bool IsReleasableOnCurrentVersion( Quest.eBattleDifficultyMode _difficulty )
		{
			if( category != eCategory.NORMAL )
			{
				return true;
			}
			int end_stage_id = WorldMapQuestInfo.GetEndStageId( world_id, _difficulty );
			return end_stage_id <= 0 || id <= end_stage_id;
		}

		/// <summary>
		/// このステージのクエスト ( 優先度順 )
		/// </summary>
		public Quest[] GetMyStageQuests( Quest.eBattleDifficultyMode _difficulty )
		{
			return GetMyStageQuests( _difficulty, false, false ).ToArray();
		}

		/// <summary>
		/// このステージのクエスト ( 優先度順 )
		/// </summary>
		/// <param name="_include_common">true: quests of the COMMON difficulty come too</param>
		/// <param name="_playable_only">true: only quests that can be played</param>
		public List<Quest> GetMyStageQuests( Quest.eBattleDifficultyMode _difficulty, bool _include_common, bool _playable_only )
		{
			Quest[] quests = ( ServerCache.cacheGameData != null && ServerCache.cacheGameData.worldMapQuestInfo != null ) ? ServerCache.cacheGameData.worldMapQuestInfo.quests : null;
			if( quests == null )
			{
				return new List<Quest>();
			}
			return quests.Where( _quest => _quest.stage_id == id
					&& ( _quest.battle_difficulty_mode == _difficulty || ( _include_common && _quest.battle_difficulty_mode == Quest.eBattleDifficultyMode.COMMON ) )
					&& ( !_playable_only || _quest.isPlayable ) )
				.OrderBy( _quest => _quest.priority ).ThenBy( _quest => _quest.quest_ui_id ).ToList();
		}

		/// <summary>
		/// クエスト情報をサーバーから取る必要があるか ( まだ取っていない )
		/// </summary>
		public bool IsNeedQuestGetConnection( Quest.eBattleDifficultyMode _difficulty )
		{
			return !GetCliantData( _difficulty ).is_requested_quest;
		}

		/// <summary>
		/// どれかの難易度でクエスト情報を取ったか
		/// </summary>
		public bool IsRequestedGetQuestDatas()
		{
			if( m_is_requested_quest_datas )
			{
				return true;
			}
			for( int i = 0; i < DIFFICULTY_NUM; i++ )
			{
				if( GetCliantData( (Quest.eBattleDifficultyMode)i ).is_requested_quest )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ステージ指定でクエスト情報を取った
		/// </summary>
		public void OnRequestedGetQuestDatas()
		{
			m_is_requested_quest_datas = true;
		}

		/// <summary>
		/// キャッシュから読んだときのクライアントデータ: quests already held for the difficulty count as fetched.
		/// </summary>
		public void CreateCliantData( int _world_id, Quest.eBattleDifficultyMode _difficulty, string _label )
		{
			CliantData data = GetCliantData( _difficulty );
			data.world_id = _world_id;
			data.label = _label ?? string.Empty;
			data.is_requested_quest = GetMyStageQuests( _difficulty, false, false ).Count > 0;
		}

		/// <summary>
		/// ステージ情報を取り直したとき: the world and label of every difficulty
		/// </summary>
		public void UpdateCliantDataByStageConnection( int _world_id, string _label )
		{
			world_id = _world_id;
			for( int i = 0; i < DIFFICULTY_NUM; i++ )
			{
				CliantData data = GetCliantData( (Quest.eBattleDifficultyMode)i );
				data.world_id = _world_id;
				data.label = _label ?? string.Empty;
			}
		}

		/// <summary>
		/// クエスト情報を取ったとき: the difficulty counts as fetched once the stage has quests for it.
		/// </summary>
		public void UpdateCliantDataByQuestConnection( Quest.eBattleDifficultyMode _difficulty )
		{
			if( GetMyStageQuests( _difficulty, false, false ).Count > 0 )
			{
				GetCliantData( _difficulty ).is_requested_quest = true;
			}
		}

		/// <summary>
		/// クエストカウンターのクエストを取ったとき ( COMMON difficulty )
		/// </summary>
		public void UpdateCliantDataByQuestCounterConnection( Quest[] _quests )
		{
			GetCliantData( Quest.eBattleDifficultyMode.COMMON ).is_requested_quest = _quests != null;
		}
	}
}
