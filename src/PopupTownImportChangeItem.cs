/*
 * Confirms spending jewels to refresh a town import building's item stock and sends that request
 * to the server. Init must supply the ImportItemMenu before a request can succeed. On success the
 * building's badge and character icon and the shop display are updated, and the popup closes.
 * m_server_access stops a second request from starting while one is running.
 */
using System.Collections;
using UnityEngine;

public class PopupTownImportChangeItem : PopupController
{
	// ========================================================
	// インスペクタ参照
	// ========================================================
	// ボタン
	[SerializeField]
	private UIButton m_button_yes;

	[SerializeField]
	private UIButton m_button_no;

	// 所持ふんどし数
	[SerializeField]
	private UILabel m_label_have_funditem_num;

	// 使用ふんどし数
	[SerializeField]
	private UILabel m_label_use_funditem_num;
	// ========================================================
	// メンバ変数
	// ========================================================

	// サーバーアクセス中
	private bool m_server_access = false;

	/// <summary>
	/// On success its building is cast to TownBuildingImportItem, so a building of another type
	/// would throw InvalidCastException.
	/// </summary>
	private ImportItemMenu m_import_item_menu;

    public void Init( ImportItemMenu _import_item_menu)
    {
		m_import_item_menu = _import_item_menu;
       
    }

    // ロード
    protected override void Load()
    {
        base.Load();
    }

    // ロード終わったら
    protected override bool IsFinishLoad()
    {
        base.IsFinishLoad();

		Setting ();

        return true;
    }
	// ====================================================
	// イベント
	// ====================================================
	// キャンセルボタン
	public void TapCancel()
	{
		SoundUtil.PlaySE_NegativeButton ();
		Close ();
	}
    
	// OKボタン
	public void TapOK()
	{
		// The positive sound plays even when the tap is then rejected; the jewel check runs before
		// the in-flight check.
		SoundUtil.PlaySE_PositiveButton ();

		// お金足りてない！
		if( ServerCache.cacheUserData.jewel < GlobalObject.Instance.serverTownUserChache.user_town.exchange_update_item_count)
		{
			// 資金足りないポップアップ表示
			TownManager.instance.OpenNotEnoughPopup();
			// Not enough jewels opens the shortage popup and leaves this one open.
			return ;
		}

		if( m_server_access )
		{
			return ;
		}

		_StartChangeItemConnect();
    }

	// サーバー問い合わせ開始
	private void _StartChangeItemConnect()
	{
		m_server_access = true;
		StartCoroutine( _ChangeTownImportItem() );
	}

	private IEnumerator _ChangeTownImportItem()
	{
		ServerConnectController connect_ctrl = ServerManagerSingleton<ServerManager.ChangeTownImportItem>.instance.Request(GlobalObject.Instance.user_guid);
		// A failure shows a retry dialog; retry starts a fresh coroutine through
		// _StartChangeItemConnect, while OK only clears the busy flag.
		connect_ctrl.errorButtonType	= ServerErrorManager.eButtonType.RETRY;
		connect_ctrl.okFunc				= delegate()
			{
				m_server_access = false;
			};
		connect_ctrl.retryFunc			= delegate()
			{
				_StartChangeItemConnect();
			};
		// The controller is driven by hand, one Update per frame, until it reports an end.
		while( !connect_ctrl.isEnd )
		{
			connect_ctrl.Update();
			if( connect_ctrl.isEndSuccess )
			{
				// 材料変更音
				SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_CHANGE_MATERIAL, false);

				// 船着き場補充したよ
				((TownBuildingImportItem)m_import_item_menu.building).SetBadge();

				//　キャラクター切り替えてよ
				((TownBuildingImportItem)m_import_item_menu.building).ChangeCharaIcon(true);

				// 商品見た目更新
				m_import_item_menu.UpdateMaterialShop();

				Close();
				// On success the controller is released after Close, and m_server_access stays
				// true because the popup is closing.
				ServerConnectControllerUtil.ReleaseSafe( connect_ctrl );
				yield break;
			}

			yield return null;
		}
	}

	// セットアップ
	private void Setting()
	{
		// 所持ふんどし数
		m_label_have_funditem_num.text = ServerCache.cacheUserData.jewel.ToString();

		// Shows the same cached cost that TapOK compares against the jewel count.
		m_label_use_funditem_num.text = GlobalObject.Instance.serverTownUserChache.user_town.exchange_update_item_count.ToString();
	}


}
