using System;

namespace GameClass
{
	/// <summary>
	/// 港レベル毎のパラメータ
	/// </summary>
	[Serializable]
	public class TownParam
	{
		public int	level;
		public int	total_exp;				// このレベルになる累計経験値
		public int	exchange_box_count;		// 交易小屋の交換アイテム数
	}
}
