/*
 * Event trade screen that loads at once on standby. Its lineup step shows only the empty-state
 * object, hides the row template and repositions the grid, then base.LoadWait finishes loading.
 */
using UnityEngine;

public class EventTradeShopManager : AbstractGachaManager
{
	private static EventTradeShopManager 		_instance = null;
	[SerializeField] private GameObject 		m_none_items;
	[SerializeField] private UIGrid				m_grid;
	[SerializeField] private CapsuleShopExchangeItem 	m_item_original;

	private void Awake()
	{
		_instance = this;
	}

	protected override void Load()
	{
		if (!GlobalObject.Instance.isStandby) {
			return;
		}
		DrawLineupItems();
		base.Load();
		base.LoadWait();
	}

	protected override void LoadWait()
	{
	}

	private void DrawLineupItems()
	{
		m_none_items.SetActive(true);
		m_item_original.gameObject.SetActive(false);
		m_grid.Reposition();
	}
}
