using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// 実績情報 ( 常時とウィークリー )
	/// </summary>
	[Serializable]
	public class AchievementInfo
	{
		public enum eAchievementType
		{
			ANYTIME = 0,
			WEEKLY,
		}

		/// <summary>
		/// 達成状態 ( 挑戦中 / 達成して報酬未受取 / 報酬受取済み )
		/// </summary>
		public enum eClearFlag
		{
			CHALLENGE = 0,
			CLEAR,
			REWARD_RECEIVED,
		}

		[Serializable]
		public class AchievementData
		{
			public int achievement_id;
			public eAchievementType achievement_type;
			public string title = string.Empty;
			public string description = string.Empty;
			public int level;
			public int priority;
			public int progress_value;
			public int goal_value;
			public eClearFlag clear_flag;
			public int event_time_id;
			public int release_achievement_id;
			public eAssetType reward_type;
			public int reward_id;
			public int reward_value;
		}

		public AchievementData[] achievements;
		public AchievementData[] weekly_achievements;

		/// <summary>
		/// 常時実績を並べて返す
		/// </summary>
		public AchievementData[] GetSortAchievements()
		{
			return Sort( achievements );
		}

		/// <summary>
		/// ウィークリー実績を並べて返す
		/// </summary>
		public AchievementData[] GetSortAchievementWeekly()
		{
			return Sort( weekly_achievements );
		}

		/// <summary>
		/// Rewards waiting to be received come first, then those still in progress, then the received ones;
		/// inside each group by priority, then by id.
		/// </summary>
		private static AchievementData[] Sort( AchievementData[] _datas )
		{
			if( _datas == null )
			{
				return null;
			}
			return _datas.OrderBy( _data => SortGroup( _data.clear_flag ) ).ThenBy( _data => _data.priority ).ThenBy( _data => _data.achievement_id ).ToArray();
		}

		private static int SortGroup( eClearFlag _flag )
		{
			switch( _flag )
			{
			case eClearFlag.CLEAR:		return 0;
			case eClearFlag.CHALLENGE:	return 1;
			default:					return 2;
			}
		}
	}
}
