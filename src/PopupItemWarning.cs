/*
 * Shows one item icon copied from the IconItem passed to SetData, with agree and cancel buttons.
 * SetData lifts the scroll view's panel above this popup's panel, rebuilds the icon under
 * m_item_attach and adds a long press that opens the item detail popup. Both buttons act only
 * while this popup is the active one, or none is, and its opening has finished.
 */
using UnityEngine;

public class PopupItemWarning : PopupController {
	//=====================================================
	// Public data types
	//=====================================================

	//=====================================================
	// Public function
	//=====================================================

	/// <summary>
	/// 呼ばれる.
	/// </summary>
	public override void SetData( object _arg )
	{
		base.SetData( _arg );

		if(m_scroll_view)
		{
			UIPanel panel = this.GetComponent<UIPanel>();
			UIPanel scroll_view_panel = this.m_scroll_view.GetComponent<UIPanel>();
			// The depth is raised only when the scroll view carries its own panel, keeping its
			// contents drawn above this popup.
			if(scroll_view_panel != null)
				scroll_view_panel.depth = panel.depth + 1;
		}


		// The argument must be an IconItem; only its itemData is used for the new icon.
		IconItem icon_item = (IconItem)_arg;
		// Existing children are destroyed first, so calling SetData again still leaves a single
		// icon.
		NGUITools.DestroyChildren( m_item_attach.transform );
		IconItem tempIconItem = IconItem.Create( m_item_attach.transform , "ItemIcon" );

		// 情報設定.
		tempIconItem.SetData( icon_item.itemData );

		// 詳細用に長押し設定.
		tempIconItem.SetLongPress( new EventDelegate( () =>
		        {
			SoundUtil.PlaySE_PositiveButton();
			PopupItemInfo temp_template = (PopupItemInfo)PopupListManager.instance.Open<PopupItemInfo>( icon_item.itemData );
			temp_template.SetView( PopupItemInfo.eViewType.DETAIL );
			} ) );

		// レイヤー設定.
		OKUtility.SetLayerRecursive( tempIconItem.gameObject , this.m_item_attach.layer );
	}
	
	/// <summary>
	/// 決定ボタンが押された時.
	/// </summary>
	public void OnPressAgree()
	{
		// Agree plays the sound and runs yg's Execute when yg is set, but does not close the popup
		// itself.
		if( PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) == true &&
		   this.state == eState.OPEN_DONE )
		{
			SoundUtil.PlaySE_PositiveButton();

			if( this.yg != null )
			{
				this.yg.Execute();
			}
		}
	}

	/// <summary>
	/// キャンセルボタンが押された時.
	/// </summary>
	public void OnPressNo()
	{
		// Presses are ignored before opening finishes or while another popup is in front, so a tap
		// in that window does not close this one.
		if( PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) == true &&
		   this.state == eState.OPEN_DONE )
		{
			SoundUtil.PlaySE_NegativeButton();
			this.Close( false );
		}
	}
	
	
	//=====================================================
	// Private data types
	//=====================================================

	// 背景の最大横幅.
	private const int BACK_GROUND_WIDTH_MAX = 500;
	
	// 背景の横幅.
	private const int BACK_GROUND_WIDTH = 100;
	
	// 背景の横幅.
	private const int BACK_GROUND_WIDTH_OFFSET = 50;

	// スクロールビューと判定する最大数.
	private const int ITEM_SCROLL_MAX = 5;
	
	//=====================================================
	// Private function
	//=====================================================
	
	//=====================================================
	// Serialize variable
	//=====================================================

	[SerializeField]
	private GameObject m_item_attach;

	[SerializeField]
	private UISprite m_back_ground;

	[SerializeField]
	private UIScrollView m_scroll_view;

	//=====================================================
	// private variable
	//=====================================================


};
