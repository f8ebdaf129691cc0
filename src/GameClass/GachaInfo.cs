/*
 * Serializable gacha state: an active flag, event time ids and pickup weapons, plus each running
 * gacha's master id, featured weapons, dates and notice.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ガチャ情報 ( 通常 / イベント )
	/// </summary>
	[Serializable]
	public class GachaInfo
	{
		/// <summary>
		/// 開催中のガチャ 1つ
		/// </summary>
		[Serializable]
		public class Gacha
		{
			public int gacha_master_id;
			public int feature_type;
			public int[] feature_weapon_ids;
			public string start_date = string.Empty;
			public string end_date = string.Empty;
			public NoticeInfo notice;
		}

		public bool active;
		public int[] event_time_ids;
		public int[] pickup_weapon_ids;
		public Gacha[] gacha_notices;
	}
}
