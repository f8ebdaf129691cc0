/*
 * Lets the user pick one item sort key from four buttons, starting from the saved sort_item
 * setting. Each button plays a sound, stores its key and redraws, so that only that button's
 * Select child is active. The choice is written back to the user config only when
 * OnPressSortButton runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupSortItem : PopupController
{
	[SerializeField]
	private UIButton m_button_type;

	[SerializeField]
	private UIButton m_button_sale;

	[SerializeField]
	private UIButton m_button_count;

	[SerializeField]
	private UIButton m_button_rarity;

	private const string SELECT_OBJECT_NAME = "Select";

	private UnitItemReduction.eItemParameter m_sort_param = UnitItemReduction.eItemParameter.ITEM_TYPE;

	/// <summary>
	/// Maps each sort key to its button's Select child. Draw indexes this map with m_sort_param, so
	/// a saved sort_item other than these four keys throws KeyNotFoundException.
	/// </summary>
	private Dictionary<UnitItemReduction.eItemParameter, GameObject> m_buttons_select;

	protected override void Awake()
	{
		base.Awake();
		this.m_sort_param = ServerCache.cacheGameData.userConfig.sort_item;
		this.m_buttons_select = new Dictionary<UnitItemReduction.eItemParameter, GameObject>
		{
			{
				UnitItemReduction.eItemParameter.ITEM_TYPE,
				this.m_button_type.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eItemParameter.SALE_PRICE,
				this.m_button_sale.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eItemParameter.COUNT,
				this.m_button_count.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eItemParameter.RARITY,
				this.m_button_rarity.transform.FindChild("Select").gameObject
			}
		};
		this.m_button_type.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eItemParameter.ITEM_TYPE;
			this.Draw();
		}));
		this.m_button_sale.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eItemParameter.SALE_PRICE;
			this.Draw();
		}));
		this.m_button_count.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eItemParameter.COUNT;
			this.Draw();
		}));
		this.m_button_rarity.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eItemParameter.RARITY;
			this.Draw();
		}));
		this.Draw();
	}

	private void Draw()
	{
		foreach (GameObject current in this.m_buttons_select.Values)
		{
			current.SetActive(false);
		}
		// Every marker is hidden first, then the current one is shown, so exactly one is visible.
		this.m_buttons_select[this.m_sort_param].SetActive(true);
	}

	public void OnPressSortButton()
	{
		SoundUtil.PlaySE_PositiveButton();
		// Saved before closing, so that the choice persists once this popup is gone.
		ServerCache.cacheGameData.userConfig.sort_item = this.m_sort_param;
		if (this.yg != null)
		{
			this.yg.Execute();
		}
		this.Close(false, null);
	}
}
