using System;

namespace GameClass
{
	/// <summary>
	/// 建物のレベル毎のパラメータ
	/// One row per building and level: level is the speed/receipt level, level_sub the production-count level.
	/// </summary>
	[Serializable]
	public class TownBuildingLevelParam
	{
		public int		building_id;
		public int		level;						// 速度・入庫のレベル
		public int		level_sub;					// 生産数のレベル
		public int		grade;						// 施設の段階(I, II, III)
		public float	speed;						// 生産速度の倍率
		public int		capacity;					// 入庫数
		public int		production_max;				// 生産数
		public int		display_count;				// 表示する生産数
		public int		need_exp;					// levelに上げるのに必要なアイテム数
		public int		sub_need_exp;				// level_subに上げるのに必要なアイテム数
		public int		release_town_level;			// levelが解放される港レベル
		public int		sub_release_town_level;		// level_subが解放される港レベル
	}
}
