/*
 * Serializable record of one purchase: jewels, bonus jewels, price and creation time.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 購入履歴 1件
	/// </summary>
	[Serializable]
	public class PaymentHistory
	{
		public int id;
		public string name = string.Empty;
		public int jewel_num;
		public int bonus_jewel_num;
		public int price;
		public string created_date_time = string.Empty;
	}
}
