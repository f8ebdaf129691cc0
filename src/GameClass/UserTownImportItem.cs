/*
 * One trading-house offer as the server sends it: the item for sale, the item and count paid, and
 * how many were bought.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 商館の交易品
	/// </summary>
	[Serializable]
	public class UserTownImportItem
	{
		public int		order_num;
		public int		item_id;				// 買えるアイテム
		public string	import_item_name;
		public int		need_item_id;			// 支払うアイテム
		public int		need_item_count;
		public int		buy_count;				// 買った数
	}
}
