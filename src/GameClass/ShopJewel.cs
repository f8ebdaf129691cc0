using System;

namespace GameClass
{
	/// <summary>
	/// 販売する栞 ( ジュエル ) の商品
	/// </summary>
	[Serializable]
	public class ShopJewel
	{
		public string product_id = string.Empty;
		public string name = string.Empty;
		public string desc = string.Empty;
		public int price;
		public int jewel_num;
		public int bonus_jewel_num;
		public int sale_id;

		/// <summary>
		/// 購入で得られる合計 ( 通常分 + おまけ分 )
		/// </summary>
		public int getJewelAll
		{
			get { return jewel_num + bonus_jewel_num; }
		}
	}
}
