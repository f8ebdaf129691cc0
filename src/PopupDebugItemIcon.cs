/*
 * Debug item browser with two views in one popup. Load creates one button per item type except
 * BATTLE_MONEY_VOLUME, and binds each button through an EventDelegate to OnSelectItemType with its
 * type as the argument. Choosing a type hides the type grid and fills the icon grid with the
 * user's cached items of that type. A long press on an icon opens the item info popup in detail
 * view, and the back button restores the type grid.
 */
using UnityEngine;

public class PopupDebugItemIcon : PopupController
{
	#region Member variables
	#region enum declaration

	#endregion
	#region enum member variables

	#endregion
	#region Coroutine parameters

	#endregion
	#region Component parameters
	[SerializeField]
	private GameObject m_type_button;
	[SerializeField]
	private UIGrid m_type_grid;
	[SerializeField]
	private GameObject m_icon_parent;
	[SerializeField]
	private UIScrollView m_icon_scrollview;
	[SerializeField]
	private UIGrid m_icon_grid;

	#endregion
	#region Component and Source(prefab etc) variables

	#endregion
	#endregion // Member variables

	//=======================================================
	// [PopupController] mono functions
	//=======================================================

	protected override void Load ()
	{
		base.Load();
	
		foreach(GameClass.ItemInfo.eItemType itemType in System.Enum.GetValues(typeof(GameClass.ItemInfo.eItemType)))
		{
			if(itemType == GameClass.ItemInfo.eItemType.BATTLE_MONEY_VOLUME)
				continue;

			var button = Common.GoCreate(m_type_grid.gameObject, m_type_button);
			// NGUI resolves the handler by method name, so renaming OnSelectItemType breaks the
			// buttons; parameters[0] supplies its single argument.
			var delegate_event = new EventDelegate(this, "OnSelectItemType");
			delegate_event.parameters[0].value = itemType;
			button.GetComponent<UIButton>().onClick.Add(delegate_event);
			
			Common.GoSetActive(button, true);
			Common.GoSetLabelText(Common.GoFindChild(button, "label"),
			                      ParameterTextLoader.GetParameterText_ItemType(itemType));
			
		}

		m_type_grid.Reposition();
	}

	//=======================================================
	//  Private Function
	//=======================================================

	//=======================================================
	//  Handler Function
	//=======================================================
	public void OnSelectItemType(GameClass.ItemInfo.eItemType _item_type)
	{
		Common.GoSetActive(m_type_grid.gameObject, false);
		Common.GoSetActive(m_icon_parent, true);
		
		// Previous icons are removed first so that switching types does not pile icons up; a type
		// with no items leaves the grid empty.
		Common.GoKillChild(m_icon_grid.gameObject);

		var itemDatas = System.Array.FindAll(ServerCache.cacheGameData.itemInfo.userItems, a=>a.item_type == _item_type);
		foreach(var itemData in itemDatas)
		{
			var icon = IconItem.Create(m_icon_grid.transform, "ItemIcon");
			icon.SetData(itemData);
			icon.SetActive_Rarity(true, 0);
			icon.SetActive_Count(true, itemData.count);

			// The long-press handler is also bound by name, and it receives the icon's own item
			// data.
			var delegateEvent_long_press = new EventDelegate(this, "IconLongPressEvent");
			delegateEvent_long_press.parameters[0].value = icon.itemData;
			icon.SetLongPress(delegateEvent_long_press);

			// Icons are moved onto the grid's layer so they draw with the rest of the panel.
			OKUtility.SetLayerRecursive(icon.gameObject, m_icon_grid.gameObject.layer);
		}

		m_icon_grid.Reposition();
		
		// Called after Reposition so the scroll view resets against the new layout.
		m_icon_scrollview.ResetPosition();
	}

	public void OnClickBackButton()
	{
		Common.GoSetActive(m_type_grid.gameObject, true);
		Common.GoSetActive(m_icon_parent, false);
		Common.GoKillChild(m_icon_grid.gameObject);
	}

	public void IconLongPressEvent(GameClass.ItemInfo.ItemData _item_data)
	{
		var popup = PopupListManager.instance.Open<PopupItemInfo>(_item_data);
		popup.SetView(PopupItemInfo.eViewType.DETAIL);
	}

	//=======================================================
	//  Event Receiver Function
	//=======================================================
}
