/*
 * Collects the material items chosen for a reinforcement, one entry per owned item id with a use
 * count, next to exp, level-up and coin figures held in public fields this class never computes.
 */
using UnityEngine;
using System.Collections.Generic;


public class ReinforceData{
	/// <summary>
	/// Rarity at or above this value counts as rare in isRareItem and rareItemIds.
	/// </summary>
	const int HIGH_RARITY = 3;

	public List<GameClass.UseItemData> m_use_item_list = new List<GameClass.UseItemData>();
	public int m_get_exp = 0;
	public int m_level_up_count = 0;
	public int m_need_coin = 0;
	
	//素材が保持されているか
	public bool isSettingItem{
		get{
			return 0 < this.totalUseItemCount;
		}
	}

	//レアな素材が保持されているか
	public bool isRareItem{
		get{
			// Skips entries whose use_num was overwritten to zero, like useItems.
			return this.m_use_item_list.Exists(item => 0 < item.use_num && HIGH_RARITY <= item.rarity );
		}
	}
	
	//使用素材追加と上書き
	public void AddUseItem(GameClass.ItemInfo.ItemData _item_data, int _use_count){
		// Matching is by user_item_id, and a repeat call replaces the count rather than adding to
		// it: setting 2 then 3 for the same item leaves use_num 3; setting 0 keeps the entry but
		// it then contributes nothing to the totals.
		GameClass.UseItemData find_use_item = this.m_use_item_list.Find(data => data.user_item_id == _item_data.id);

		//新規使用ならリストに追加
		if(find_use_item == null){
			GameClass.UseItemData use_item_data = new GameClass.UseItemData();
			use_item_data.user_item_id = _item_data.id;
			use_item_data.item_id = _item_data.item_id;
			use_item_data.rarity = _item_data.rarity;
			use_item_data.use_num = _use_count;
			this.m_use_item_list.Add(use_item_data);
		}else{
			//使用素材の上書き
			find_use_item.use_num = _use_count;
		}
	}

	//所持している使用素材の合計数
	public int totalUseItemCount{
		get{
			int count = 0;
			foreach(GameClass.UseItemData data in this.m_use_item_list){
				count += data.use_num;
			}
			return count;
		}
	}

	//使用素材の配列(使用数0のものは含めない)
	public GameClass.UseItemData[] useItems{
		get{
			List<GameClass.UseItemData> list = new List<GameClass.UseItemData>();
			foreach(GameClass.UseItemData data in this.m_use_item_list){
				// Entries set back to zero stay in the list, so they are filtered out here.
				if(0 < data.use_num){
					list.Add(data);
				}
			}
			return list.ToArray();
		}
	}
	
	//レアな素材の所持しているID
	public uint[] rareItemIds{
		get{
			List<uint> list = new List<uint>();
			foreach(GameClass.UseItemData data in this.m_use_item_list){
				// Skips entries with use_num zero, as isRareItem does.
				if(0 < data.use_num && HIGH_RARITY <= data.rarity){
					list.Add(data.user_item_id);
				}
			}
			return list.ToArray();
		}
	}

}
