using System;

namespace GameClass
{
	/// <summary>
	/// 生産物のスタティックデータ(花、素材)
	/// </summary>
	[Serializable]
	public class TownCreateMaterial
	{
		public int	building_id;			// 生産する建物
		public int	item_id;				// 生産されるアイテム
		public int	create_time;			// 1個の生産時間(秒)
		public int	release_town_level;		// 解放される港レベル
	}
}
