/*
 * Fills one shop entry from a ShopJewel. Init stores the data, builds a jewel icon under the icon
 * parent, then writes the description, name, price and jewel-count labels. The icon gets a
 * long-press handler that opens a simple PopupItemInfo for the icon's item. The handler only acts
 * when this entry's parent popup is the active one, or when no popup is active.
 */
using UnityEngine;
using GameClass;


public class OrbShopContent : MonoBehaviour {

	//  パネル説明文	
	[SerializeField] private UILabel m_desc;
	[SerializeField] private UILabel m_get_orb_count;

	//  パネルタイトル
	[SerializeField] private UILabel m_title;


	//  値段
	[SerializeField] private UILabel m_price;

	//  トランスフォーム
	[SerializeField] private Transform	m_parent_item_icon = null;				//  画像の親

	//  ショップデータ
	private ShopJewel					m_shop_data = null;						//  ショップデータ
	public	ShopJewel					shopData						{ get{ return m_shop_data; } }



	public void				Init				( ShopJewel _shop_data )
	{
		m_shop_data					= _shop_data;
		CreateIcon();
		m_desc.text					= _shop_data.desc;
		m_title.text				= _shop_data.name;
		m_price.text				= _shop_data.price.ToString();

		// When there is a bonus, the count reads as base plus bonus, so 100 and 20 show "100 +
		// 20". Otherwise the single getJewelAll total is shown.
		if( _shop_data.bonus_jewel_num != 0 )
			m_get_orb_count.text		= _shop_data.jewel_num + " + " + _shop_data.bonus_jewel_num;
		else
			m_get_orb_count.text		= _shop_data.getJewelAll.ToString();
	}


	//--------------------------------------------------------------
	// アイコンをアタッチ
	//--------------------------------------------------------------
	private void						CreateIcon					()
	{


		IconItem	icon	= IconBase.Create( m_parent_item_icon, eAssetType.JEWEL ) as IconItem;
		if( icon != null )
		{


			EventDelegate	event_delegate	= new EventDelegate( ()=>{
				if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup( transform ) ) )	return;

				SoundUtil.PlaySE_PositiveButton();

				//	ポップアップを開く
				PopupItemInfo	popup	= PopupListManager.instance.Open<PopupItemInfo>();
				popup.SetData( icon.itemData );
				popup.SetView( PopupItemInfo.eViewType.SIMPLE );
			});

			icon.SetLongPress( event_delegate );


            // レイヤー設定
            OKUtility.SetLayerRecursive(icon.gameObject, "Popup2D");
		}
	}
}
