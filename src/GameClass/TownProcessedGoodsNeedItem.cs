using System;

namespace GameClass
{
	/// <summary>
	/// 加工品を作るのに必要なアイテム
	/// </summary>
	[Serializable]
	public class TownProcessedGoodsNeedItem
	{
		public int	item_id;
		public int	item_num;			// 必要数
		public int	funditem_cost;		// 1個足りない毎の資金アイテム数
	}
}
