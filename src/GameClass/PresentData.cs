/*
 * Serializable present in the present box: its content type, id and amount, its dates and its
 * received state. For item presents, itemData looks the item up in the cached game data.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// プレゼント 1件
	/// </summary>
	[Serializable]
	public class PresentData
	{
		public int id;
		public string title = string.Empty;
		public string reason = string.Empty;
		public eAssetType content_type;
		public int content_id;
		public int content_value;
		public string create_date = string.Empty;
		public string expire_date;
		public bool received;
		public bool is_reparation;

		/// <summary>
		/// アイテムのプレゼントならそのアイテム
		/// </summary>
		public ItemInfo.ItemData itemData
		{
			get
			{
				// Gives null for a non-item present or when the cache or its item info is not
				// loaded.
				if( content_type != eAssetType.ITEM || ServerCache.cacheGameData == null || ServerCache.cacheGameData.itemInfo == null )
				{
					return null;
				}
				return ServerCache.cacheGameData.itemInfo.Find( content_id );
			}
		}
	}
}
