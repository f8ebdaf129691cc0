/*
 * Accumulates battle drops: merged items, unmerged treasures and a gold total. GetResumeData and
 * SetResumeData carry only the item list and the gold between sessions; the item and treasure
 * counters are not included in ResumeData.
 */
using System.Collections.Generic;

using GameClass;

public class BattleDropItemData {
    public class ResumeData {
		public List<DropItemInfo>			m_drop_item_list;
		public int							m_gold_total;
        public ResumeData()
        {
        }

        public ResumeData( BattleDropItemData _battle_drop_item_data )
        {
			// Assigns the live list reference, so later AddItem calls on the source also change
			// this snapshot's list.
			m_drop_item_list	= _battle_drop_item_data.dropItemList;
			m_gold_total		= _battle_drop_item_data.goldTotal;;
        }
    }

	private int					m_gold_total		= 0;
	private int					m_drop_treasure_num	= 0;
	private int					m_drop_item_num		= 0;

	private List<DropItemInfo>	m_drop_item_list	= new List<DropItemInfo>();

	public List<DropItemInfo>	dropItemList		{ get { return m_drop_item_list; } }
	public int					goldTotal			{ get { return m_gold_total; } }

	public void SetResumeData( ResumeData _resume_data ) {
		m_drop_item_list	= _resume_data.m_drop_item_list;
		m_gold_total		= _resume_data.m_gold_total;
	}

	/// <summary>
	/// Merges by item_id: with id 5 held at count 2, adding id 5 with count 3 leaves one entry with
	/// count 5; a new id stores the passed object itself, so later merges modify it.
	/// </summary>
	public void AddItem( DropItemInfo _drop_item_info ) {
		DropItemInfo		info	= m_drop_item_list.Find( (DropItemInfo data) => {
			return data.item_id == _drop_item_info.item_id;
		});
		if( info == null ) {
			m_drop_item_list.Add( _drop_item_info );
		}
		else {
			info.get_count += _drop_item_info.get_count;
		}
		m_drop_item_num += _drop_item_info.get_count;
	}

	/// <summary>
	/// Treasures are appended without the id check, so two treasures with the same id stay as
	/// separate entries.
	/// </summary>
	public void AddTreasure( DropItemInfo _drop_item_info ) {
		m_drop_item_list.Add( _drop_item_info );
		m_drop_treasure_num++;
	}

	public void AddGold( int _value ) {
		m_gold_total += _value;
	}

	public ResumeData GetResumeData() {
		ResumeData		resume_data	= new ResumeData( this );
		return resume_data;
	}
}
