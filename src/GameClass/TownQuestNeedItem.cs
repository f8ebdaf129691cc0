/*
 * One item a town quest needs delivered, and how many.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 街クエストの納品アイテム
	/// </summary>
	[Serializable]
	public class TownQuestNeedItem
	{
		public int	need_item_id;
		public int	need_item_count;
	}
}
