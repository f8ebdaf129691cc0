using System;

namespace GameClass
{
	/// <summary>
	/// エリアのスタティックデータ
	/// </summary>
	[Serializable]
	public class TownArea
	{
		public int		id;
		public string	name;
		public float	position;				// カメラのX座標(エリアの中心)
		public float	width;					// 中心からの幅
		public int		release_town_level;		// 解放される港レベル
	}
}
