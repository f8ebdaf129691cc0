/*
 * Lists the user's soul skill items as copies of a template placed under a grid, lets the player
 * sort them by rarity, and picks or removes the soul item for the next battle. Start creates one
 * SelectSoulItem per owned item, sorts them ascending, and shows the "none" object instead of the
 * list when there are none. Picking an item runs SelectSoulItem.OnClickDone, which stores the item
 * id and then runs the delegate set here, which closes the popup. OnClickRemoveSoul stores 0
 * instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PopupSelectSoul : PopupController
{
	[SerializeField]
	private UIButton m_sort_rank_asc_button;

	[SerializeField]
	private UIButton m_sort_rank_desc_button;

	[SerializeField]
	private UIGrid m_grid;

	[SerializeField]
	private SelectSoulItem m_original;

	[SerializeField]
	private GameObject m_list_object;

	[SerializeField]
	private GameObject m_none_text_object;

	/// <summary>
	/// ソルスキルのアイコン
	/// </summary>
	private List<SelectSoulItem> m_soul_icon_list = new List<SelectSoulItem>();

	private enum eSortType
	{
		RANK_ASC,
		RANK_DESC
	}

	private void Start()
	{
		// The template stays hidden; each copy is activated on its own once it is set up.
		m_original.gameObject.SetActive(false);
		foreach (GameClass.ItemInfo.ItemData item in ServerCache.cacheGameData.itemInfo.GetUserItems(GameClass.ItemInfo.eItemType.SOUL_SKILL))
		{
				SelectSoulItem soul_item = Instantiate(m_original);
				soul_item.transform.SetParent(m_grid.transform);
				soul_item.transform.position = Vector3.zero;
				soul_item.transform.localScale = Vector3.one;
				soul_item.SetData(item);
				soul_item.SetEvent(new EventDelegate(delegate()
				{
					SoundUtil.PlaySE_PositiveButton();
					if (yg != null)
					{
						yg.Execute();
					}
					Close(false, null);
				}));
				soul_item.gameObject.SetActive(true);
				m_soul_icon_list.Add(soul_item);
		}
		Sort(eSortType.RANK_ASC);

		// With zero items, the list is hidden and the "none" object is shown.
		bool item_flag = 0 < m_soul_icon_list.Count;
		m_list_object.SetActive(item_flag);
		m_none_text_object.SetActive(!item_flag);
	}

	/// <summary>
	/// ソート
	/// </summary>
	private void Sort(eSortType _sort_type)
	{
		switch (_sort_type)
		{
			case eSortType.RANK_ASC:
				// Items of equal rarity are ordered by item_id, lowest first.
				foreach (SelectSoulItem item in m_soul_icon_list.OrderBy(a => a.itemData.rarity).ThenBy(a => a.itemData.item_id))
				{
					// Moving each item to the last sibling position in sorted order leaves the
					// grid children in that order. For example, rarities 3, 1, 2 end up as 1, 2,
					// 3, and Reposition then lays them out.
					item.transform.SetSiblingIndex(m_grid.transform.childCount - 1);
				}
				break;
			case eSortType.RANK_DESC:
				foreach (SelectSoulItem item in m_soul_icon_list.OrderByDescending(a => a.itemData.rarity).ThenByDescending(a => a.itemData.item_id))
				{
					item.transform.SetSiblingIndex(m_grid.transform.childCount - 1);
				}
				break;
		}

		m_grid.Reposition();
	}

	public void OnClickSortRankAsc()
	{
		SoundUtil.PlaySE_PositiveButton();
		// Only the button for the active sort direction is shown.
		m_sort_rank_asc_button.gameObject.SetActive(true);
		m_sort_rank_desc_button.gameObject.SetActive(false);
		Sort(eSortType.RANK_ASC);
	}

	public void OnClickSortRankDesc()
	{
		SoundUtil.PlaySE_PositiveButton();
		m_sort_rank_asc_button.gameObject.SetActive(false);
		m_sort_rank_desc_button.gameObject.SetActive(true);
		Sort(eSortType.RANK_DESC);
	}

	public void OnClickRemoveSoul()
	{
		SoundUtil.PlaySE_PositiveButton();
		ServerCache.battleDataParams.soul_item_id = 0;
		Close(false, null);
	}

	public void OnClickClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false, null);
	}
}
