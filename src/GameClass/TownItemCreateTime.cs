using System;

namespace GameClass
{
	/// <summary>
	/// 建物毎の基本生産時間
	/// </summary>
	[Serializable]
	public class TownItemCreateTime
	{
		public int	building_id;
		public int	create_time;	// 秒
	}
}
