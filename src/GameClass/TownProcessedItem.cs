/*
 * One processed item's master row: the building that makes it, its time and release level, and the
 * items it needs.
 */
using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 加工品のスタティックデータ
	/// </summary>
	[Serializable]
	public class TownProcessedItem
	{
		public int									building_id;			// 作る建物
		public int									item_id;
		public string								item_name;
		public int									create_time;			// 生産時間(秒)
		public int									release_town_level;		// 作れるようになる港レベル
		public List<TownProcessedGoodsNeedItem>		need_items;				// 必要なアイテム
	}
}
