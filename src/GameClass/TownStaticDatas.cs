using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 街のスタティックデータ
	/// The town's master tables, as town/town_parameters sends them; kept in GlobalObject.serverTownStaticChache.
	/// </summary>
	[Serializable]
	public class TownStaticDatas
	{
		public List<TownArea>				town_areas;						// エリア
		public List<TownAreaGrade>			town_area_grades;				// エリアの格上げ
		public List<TownBuilding>			town_buildings;					// 建物
		public List<TownBuildingLevelParam>	town_buildings_level_params;	// 建物のレベル毎のパラメータ
		public List<TownCreateMaterial>		town_create_materials;			// 生産物
		public List<TownProcessedItem>		town_processed_items;			// 加工品
		public List<TownParam>				town_params;					// 港レベル毎のパラメータ
		public List<TownUnitMedal>			town_unit_medals;				// ユニットメダル
		public int							town_time_crunch_seconds;		// 資金アイテム1個で短縮できる秒数
	}
}
