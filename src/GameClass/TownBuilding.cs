/*
 * One building's master row: id, type, its area, name, description and the town level that
 * releases it.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 建物のスタティックデータ
	/// </summary>
	[Serializable]
	public class TownBuilding
	{
		public int				id;					// TownUtility.TownBuildingId
		public eBuildingType	type;
		public int				area_id;			// 建っているエリア
		public string			name;
		public string			description;
		public int				release_town_level;		// 建てられる港レベル
	}
}
