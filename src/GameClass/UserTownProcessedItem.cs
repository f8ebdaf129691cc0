using System;

namespace GameClass
{
	/// <summary>
	/// 生産中の加工品
	/// </summary>
	[Serializable]
	public class UserTownProcessedItem
	{
		public int		building_id;
		public int		item_id;
		public string	sprite_name;
		public string	finish_date;		// 完成日時
		public int		finish_date_sec;	// 完成日時(Unix時間秒) UpdateSubInfoで求める

		/// <summary>
		/// サーバーの値から付加情報を更新する
		/// </summary>
		public void UpdateSubInfo()
		{
			finish_date_sec = (int)OKUtility.GetUnixTimeSec( finish_date );
		}
	}
}
