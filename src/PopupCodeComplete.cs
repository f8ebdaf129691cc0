/*
 * Shows one received item: SetData casts its argument to ItemData, builds the item's icon and
 * writes its name, and the OK button plays a sound and closes.
 */
using UnityEngine;

public class PopupCodeComplete : PopupController
{
	[SerializeField] private Transform	m_icon_parent;
	[SerializeField] private UILabel	m_item_name;

	public override void SetData( object _item_data )
	{
		base.SetData( _item_data );
		GameClass.ItemInfo.ItemData item_data = (GameClass.ItemInfo.ItemData)_item_data;
		CreateIcon( item_data );
		m_item_name.text = item_data.name;
	}

	private void CreateIcon( GameClass.ItemInfo.ItemData _item_data )
	{
		// The icon is moved to the Popup2D layer before SetData fills it in.
		IconItem icon = IconItem.Create( m_icon_parent, "IconItem" );
		OKUtility.SetLayerRecursive( icon.gameObject, "Popup2D" );
		icon.SetData( _item_data );
	}

	public void OnPressOK()
	{
		SoundUtil.PlaySE_PositiveButton();
		Close();
	}
}
