using System;

namespace GameClass
{
	/// <summary>
	/// エリアの格上げのスタティックデータ
	/// </summary>
	[Serializable]
	public class TownAreaGrade
	{
		public int	area_id;
		public int	release_town_level;		// 格上げが解放される港レベル
	}
}
