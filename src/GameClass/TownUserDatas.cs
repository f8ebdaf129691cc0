using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 街のユーザーデータ
	/// The player's town, as town/town_user sends it inside TownDatas; kept in GlobalObject.serverTownUserChache.
	/// </summary>
	[Serializable]
	public class TownUserDatas
	{
		public UserTown							user_town;						// 街
		public List<UserTownArea>				user_town_areas;				// エリア
		public List<UserTownBuilding>			user_town_buildings;			// 建物
		public List<UserTownCreateMaterial>		user_town_create_materials;		// 生産中の素材
		public List<UserTownProcessedItem>		user_town_proc_items;			// 生産中の加工品
		public List<UserTownStorageItem>		user_town_storage_items;		// 倉庫のアイテム
		public List<UserTownExchangeItem>		user_town_exchange_items;		// 交易小屋の交換アイテム
		public List<UserTownImportItem>			user_town_import_items;			// 商館の交易品
		public List<UserTownQuest>				user_town_quests;				// 街クエスト
		public List<UserTownUnitAction>			user_town_unit_actions;			// ユニットの行動
		public List<UserTownUnit>				user_town_units;				// 思い出の館のユニット
		public List<UserTownObject>				user_town_medal_objects;		// メダルオブジェクト
		public List<UserUnitMedal>				user_unit_medal_datas;			// 取得済みメダル
		public TownItemCreateTime[]				town_item_create_time;			// 建物毎の基本生産時間
		public int								user_town_resident_count;		// 住人数
		public int								float_holy_stone_num;			// 浮いている聖石の数

		/// <summary>
		/// サーバーの値から付加情報を更新する
		/// Works out the derived values (seconds from the server's date texts) of everything it holds.
		/// </summary>
		public void UpdateSubInfo()
		{
			if( user_town != null ) user_town.UpdateSubInfo();

			if( user_town_create_materials != null )
			{
				for( int i = 0, n = user_town_create_materials.Count; i < n; i++ )
				{
					user_town_create_materials[i].UpdateSubInfo();
				}
			}

			if( user_town_proc_items != null )
			{
				for( int i = 0, n = user_town_proc_items.Count; i < n; i++ )
				{
					user_town_proc_items[i].UpdateSubInfo();
				}
			}
		}
	}
}
