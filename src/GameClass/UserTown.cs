using System;

namespace GameClass
{
	/// <summary>
	/// ユーザーの街
	/// </summary>
	[Serializable]
	public class UserTown
	{
		public int		level;							// 港レベル
		public int		exp;							// 港経験値(累計)
		public int		import_buy_count_max;			// 商館の交易品1つを買える最大数
		public int		exchange_update_item_count;		// 交易小屋のボード更新に使うジュエル数
		public string	shop_register_time;				// 次に商館のリストが更新される日時
		public int		shop_register_time_sec;			// 次に商館のリストが更新される日時(Unix時間秒) UpdateSubInfoで求める

		/// <summary>
		/// サーバーの値から付加情報を更新する
		/// </summary>
		public void UpdateSubInfo()
		{
			shop_register_time_sec = (int)OKUtility.GetUnixTimeSec( shop_register_time );
		}
	}
}
