using System;

namespace GameClass
{
	/// <summary>
	/// ユーザーの建物
	/// </summary>
	[Serializable]
	public class UserTownBuilding
	{
		public int	building_id;
		public int	level;			// 速度・入庫のレベル
		public int	level_sub;		// 生産数のレベル
	}
}
