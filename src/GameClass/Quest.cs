using System;
using System.Reflection;

namespace GameClass
{
	/// <summary>
	/// ワールドマップのクエスト. The server sends the quest; the world, chapter and difficulty it was
	/// fetched for are kept beside it as client data ( CliantData ).
	/// </summary>
	[Serializable]
	public class Quest : QuestBase
	{
		/// <summary>
		/// 難易度 ( the value indexes the per-difficulty arrays, e.g. ServerManager.GetStageData.END_POINT_UPDATE_KEY )
		/// </summary>
		public enum eBattleDifficultyMode
		{
			COMMON = 0,
			NORMAL,
			HARD,
		}

		/// <summary>
		/// クライアントで付けるデータ
		/// </summary>
		[Serializable]
		public class CliantData
		{
			public int world_id;
			public int chapter_id;
			public eBattleDifficultyMode difficulty;

			public CliantData()
			{
			}

			public CliantData( int _world_id, int _chapter_id, eBattleDifficultyMode _difficulty )
			{
				world_id = _world_id;
				chapter_id = _chapter_id;
				difficulty = _difficulty;
			}
		}

		public int quest_ui_id;
		public int stage_id;
		public int event_time_id;
		public string banner_path = string.Empty;
		public int medal_offset;
		public int quest_rank;
		public int play_limit;
		public int priority;
		public int type;
		public int win_play_count;
		public int trial_stamina;

		[NonSerialized]
		private CliantData m_cliant_data = new CliantData();

		public CliantData cliantData
		{
			get { return m_cliant_data; }
		}

		public int world_id
		{
			get { return m_cliant_data.world_id; }
		}

		public int chapter_id
		{
			get { return m_cliant_data.chapter_id; }
		}

		public eBattleDifficultyMode battle_difficulty_mode
		{
			get { return m_cliant_data.difficulty; }
		}

		public void SetCliantData( CliantData _cliant_data )
		{
			m_cliant_data = _cliant_data ?? new CliantData();
		}

		/// <summary>
		/// 開催中のイベントか ( イベントでないクエストは常に true )
		/// </summary>
		public bool isEnableEvent
		{
			get { return event_time_id <= 0 || EventManager.IsEnableEventById( event_time_id ); }
		}

		/// <summary>
		/// クエストもステージもプレイできるか
		/// </summary>
		public bool isPlayableIncludeStage
		{
			get
			{
				Stage stage = WorldMapQuestInfo.FindStage( stage_id );
				return isPlayable && stage != null && stage.IsPlayable( battle_difficulty_mode );
			}
		}

		public override string displayId
		{
			get { return quest_ui_id.ToString( "D8" ); }
		}

		/// <summary>
		/// Takes every value of _src ( the newer data of the same quest ), the client data included.
		/// </summary>
		public void CopyFrom( Quest _src )
		{
			foreach( FieldInfo field in typeof( Quest ).GetFields( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance ) )
			{
				field.SetValue( this, field.GetValue( _src ) );
			}
		}
	}
}
