using System;

namespace GameClass
{
	/// <summary>
	/// How often a locked stage was played today; last_update tells when the count was last written.
	/// </summary>
	[Serializable]
	public class userLockStageStates
	{
		public int stage_id;
		public int today_play_count;
		public string last_update = string.Empty;
		/// <summary>
		/// 解放済みのクエスト
		/// </summary>
		public int[] unlock_quest_ids = new int[ 0 ];
	}
}
