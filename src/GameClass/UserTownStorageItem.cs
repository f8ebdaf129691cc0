/*
 * Serializable storage entry: one item's id, item type, production kind and held count.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 倉庫のアイテム
	/// </summary>
	[Serializable]
	public class UserTownStorageItem
	{
		public int					item_id;
		public ItemInfo.eItemType	item_type;
		public eProductionItemType	item_production_type;
		public int					item_count;
	}
}
