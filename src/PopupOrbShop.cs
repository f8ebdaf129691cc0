/*
 * Shop popup for buying orbs (jewels), built on PopupPurchaseBase. Load clears the selection and
 * connects the child GetOrbController so that its label updates call UpdateOrbCount. IsFinishLoad
 * then creates one content per regular shop entry and refreshes the count. A content press is
 * accepted only while the base state is IDEL; it records the selection and starts the base
 * purchase flow. PurchaseComplete opens a completion window, and closing that window starts the
 * orb-gain animation with the amount bought.
 */
using UnityEngine;

/// <summary>
/// ショップ画面
/// </summary>
public class PopupOrbShop : PopupPurchaseBase
{
	[SerializeField]
	private UILabel 		m_now_orb_count;

	/// <summary>ガチャ種類管理用コンポーネント</summary>
	[SerializeField]
	private UIGrid			m_grid;
	/// <summary>ガチャ台座プレハブ</summary>
	[SerializeField]
	private OrbShopContent	m_content_base;

	/// <summary>
	/// Set by each content press and read by PurchaseComplete to get the amount to animate; cleared
	/// in Load.
	/// </summary>
	private OrbShopContent m_select_orb_content;
	private GetOrbController m_get_orb_ctrl;

	/// <summary>
	/// 読み込み処理
	/// </summary>
	protected override void Load()
	{
		base.Load();
		m_select_orb_content = null;

		IconCommon.Load();

		// グラフィック取得
		m_get_orb_ctrl = GetComponentInChildren<GetOrbController>( true );
		// Passing true to GetComponentInChildren also searches inactive children, so the
		// controller is found even while its object is hidden.
		if( m_get_orb_ctrl != null )
		{
			// 挙動フックアップ
			m_get_orb_ctrl.rootActivateOnEnd = true;
			m_get_orb_ctrl.labelUpdateFunc = UpdateOrbCount;
		}
	}

	/// <summary>
	/// 全ての読み込み終わったかどうか
	/// </summary>
	/// <returns>終わったならtrue</returns>
	protected override bool IsFinishLoad()
	{
		// Returns true at once, so content creation, the header refresh request and the count
		// update all happen in this same call.
		CreateOrbContent();
		HeaderMenuController.instance.RequestUpdate( StatusMenu.eUpdateMask.Jewel );
		UpdateOrbCount();
		return true;
	}

	private void UpdateOrbCount()
	{
		if( m_now_orb_count != null )
		{
			// Copies the header's display_jewel rather than reading the cache, so this label shows
			// the same value as the header.
			m_now_orb_count.text = HeaderMenuController.instance.display_jewel.ToString();
		}
	}

	private void CreateOrbContent()
	{
		GameClass.ShopJewel[] shop_jewel = ServerCache.cacheGameData.shopJewels;
		for( int i = 0; i < shop_jewel.Length; ++i )
		{
			// Entries with a non-zero sale_id are skipped; only sale_id 0 entries get a content.
			if( shop_jewel[i].sale_id != 0 )
			{
				continue;
			}

			// Each entry is a clone of the m_content_base template, and the template is hidden
			// only after every clone has been made.
			OrbShopContent content = Instantiate( m_content_base ) as OrbShopContent;

			OKUtility.SetLayerRecursive( content.gameObject, "Popup2D" );
			// ターゲットの子に設定に移動
			content.transform.SetParent( m_grid.transform );
			// SetParent keeps the world position by default, so the local transform is reset to
			// put the clone at the grid origin with unit scale before Reposition lays it out.
			content.transform.localPosition = Vector3.zero;
			content.transform.localRotation = Quaternion.identity;
			content.transform.localScale = Vector3.one;
			
			// デバッグしやすいように名前を好きに設定
			content.name = "OrbContent" + i;
			// 情報を設定
			content.Init( shop_jewel[i] );
		}

		m_content_base.gameObject.SetActive( false );

		// 再配置
		m_grid.Reposition();
	}

	/// <summary>
	/// 押したら
	/// </summary>
	/// <param name="_select_obj"></param>
	public void OnPressContent( GameObject _select_obj )
	{
		// Presses are ignored unless the shop is idle (IDEL), so a second purchase cannot start
		// while one is already in progress.
		if( m_eSatte != e_State.IDEL )
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// The shopData of the pressed content is what the base purchase flow receives.
		m_select_orb_content = _select_obj.GetComponent<OrbShopContent>();
		PurchaseJewelBefore( m_select_orb_content.shopData );
	}

	protected override void PurchaseComplete()
	{
		base.PurchaseComplete();

		// The completion window and the animation hookup are skipped if a PopupCommonWindow is
		// already open.
		if( !PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>() )
		{
			SoundUtil.PlaySE( SoundInfo.eSeId.UI_BUY_BOOKMARK, false );

			PopupCommonWindow p = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam
			(
				PopupCommonWindow.eButtonType.OK_ONLY,
				StaticTextLoader.GetCommonTextByKey( "PurchseCompleteTitle" ),
				StaticTextLoader.GetCommonTextByKey( "PurchseCompleteDesc" )
			) );

			// Anyで問答無用で上がるように
			int addNum = 10;
			if( m_select_orb_content != null )
			{
				// The animated amount is base plus bonus jewels: for example, jewel_num 100 and
				// bonus_jewel_num 20 give 120. With no selection it stays 10.
				addNum = m_select_orb_content.shopData.jewel_num + m_select_orb_content.shopData.bonus_jewel_num;
			}
			// The orb-gain animation starts from this popup's transform only after the completion
			// window closes.
			p.SetCloseEvent( new EventDelegate( () => 
			{
				m_get_orb_ctrl.StartMove( this.transform, Vector2.zero, addNum );
			}) );
		}

		if( yg != null )
		{
			yg.Execute();
		}
	}

	/// <summary>
	/// 特定商取引法ボタン
	/// </summary>
	public void OnPressButton1()
	{
		SoundUtil.PlaySE_PositiveButton();
		// Only one scroll window can be open at a time; pressing again while it is open only plays
		// the sound.
		if( PopupListManager.instance.hasOpenedPopup<PopupCommonScrollWindow>() )
		{
			return;
		}

		PopupCommonScrollWindow p = PopupListManager.instance.Open<PopupCommonScrollWindow>();
		p.Title = StaticTextLoader.GetSystemTextByKey( "TOKU_SHOU_HOU_Title" );
		p.Comment = StaticTextLoader.GetSystemTextByKey( "TOKU_SHOU_HOU_Desc" );
	}

	/// <summary>
	/// 資金決済法ボタン
	/// </summary>
	public void OnPressButton2()
	{
		SoundUtil.PlaySE_PositiveButton();
		if( PopupListManager.instance.hasOpenedPopup<PopupCommonScrollWindow>() )
		{
			return;
		}

		PopupCommonScrollWindow p = PopupListManager.instance.Open<PopupCommonScrollWindow>();
		p.Title = StaticTextLoader.GetSystemTextByKey( "SHIKIN_KESSAI_Title" );
		p.Comment = StaticTextLoader.GetSystemTextByKey( "SHIKIN_KESSAI_Desc" );
	}

	/// <summary>
	/// 戻るボタン
	/// </summary>
	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		// A running orb animation is skipped before the popup closes.
		if( m_get_orb_ctrl != null && m_get_orb_ctrl.isEnd == false )
		{
			m_get_orb_ctrl.Skip();
		}

		Close();
	}
}
