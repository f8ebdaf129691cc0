using System;

namespace GameClass
{
	/// <summary>
	/// 交易小屋の交換アイテム
	/// Several rows may share one order_num (one paper on the board).
	/// </summary>
	[Serializable]
	public class UserTownExchangeItem
	{
		public int		order_num;					// ボード上の番号
		public int		item_id;					// もらえるアイテム
		public string	item_name;
		public int		item_count;
		public int		need_item_id;				// 渡すアイテム
		public int		need_item_count;
		public int		need_special_item_count;	// 1個足りない毎の資金アイテム数
		public int		add_town_exp;				// 交換でもらえる港経験値
		public int		reserved_state;				// TownUtility.ExchangeState
		public string	exchange_time;				// 交換できる日時

		/// <summary>
		/// 交換できる日時(Unix時間秒)
		/// </summary>
		public int exchangeTimeSec
		{
			get { return (int)OKUtility.GetUnixTimeSec( exchange_time ); }
		}
	}
}
