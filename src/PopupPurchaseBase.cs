/*
 * Base for popups that sell premium jewels. It first checks that the new jewel total stays under a
 * text-configured cap. Any leftover receipt is resent before anything else. Otherwise it asks the
 * server to approve the product, starts the store purchase and sends the store receipt to the
 * server. m_eSatte and the input blocker keep a second purchase from starting until the flow ends,
 * and subclasses react through PurchaseComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using MiniJSON;

public class PopupPurchaseBase : PopupController
{
	protected enum e_State
	{
		IDEL = 0,
		PURCHASE,
		CLOSE,
	}
	/// <summary>
	/// Only IDEL lets PurchaseJewelBefore start; every finishing path shown sets it back to IDEL.
	/// </summary>
	protected e_State m_eSatte;
	GameClass.ShopJewel mShopJewel = null;

	PopupController m_common_window_pop;


	//プレミアム購入販売開始.
	public void PurchaseJewelBefore( GameClass.ShopJewel _shopJewel )
	{
		if( PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>() )
		{
			return;
		}

		if( m_eSatte != e_State.IDEL )
		{
			return;
		}
		m_eSatte = e_State.PURCHASE;

		mShopJewel = _shopJewel;

		//購入可能⁈判定.
		int AddOrb = mShopJewel.jewel_num + mShopJewel.bonus_jewel_num;
		// The cap comes from common text, so int.Parse throws if that text is not a plain integer.
		int HaveLimit = int.Parse( StaticTextLoader.GetCommonTextByKey( "PurchseHaveLimit" ));
		// For example, with a cap of 1000, holding 990 and buying 10 + 5 gives 1005, so the
		// purchase is refused before any store or server call.
		if( ServerCache.cacheUserData.jewel + AddOrb > HaveLimit )
		{
			PopupCommonWindow pop = PopupListManager.instance.Open<PopupCommonWindow>();
			pop.Init( PopupCommonWindow.eButtonType.OK_ONLY );
			pop.SetTitle( StaticTextLoader.GetCommonTextByKey( "PurchaseFailure_Title" ) );
			pop.SetComment( StaticTextLoader.GetCommonTextByKey( "PurchaseOverFlow_Desc" ) );
			m_eSatte = e_State.IDEL;
			return;
		}

		//レシートが残っていたら.
		if( PurchaseData.IsReceiptFile() && PurchaseData.ReadReceiptFile() )
		{
			GlobalObject.Instance.blinderPanel.SetInputStealer( true );
			PurchaseJewel();
			return;
		}

		//IAPが使用不可能だったら.
		if( !IAPHelper.IsReady() )
		{
			PopupCommonWindow pop = PopupListManager.instance.Open<PopupCommonWindow>();
			pop.Init( PopupCommonWindow.eButtonType.OK_ONLY );
			pop.SetTitle( StaticTextLoader.GetCommonTextByKey( "PurchaseFailure_Title" ) );
			pop.SetComment( StaticTextLoader.GetCommonTextByKey( "PurchaseFailureReadyIAP_Desc" ) );
			m_eSatte = e_State.IDEL;
			return;
		}

		GlobalObject.Instance.blinderPanel.SetInputStealer( true );
		StartCoroutine( PurchaseBeforeServerAccess() );
	}

	private IEnumerator PurchaseBeforeServerAccess()
	{
		ServerManager.PurchaseJewelBefore srv_request = ServerManagerSingleton<ServerManager.PurchaseJewelBefore>.instance;
		srv_request.Request( GlobalObject.Instance.user_guid, mShopJewel.product_id );
		while( !srv_request.IsFinished() )
		{
			yield return null;
		}

		if( srv_request.isSuccess )
		{
			IAPPurchase();
		}
		else
		{
			GlobalObject.Instance.blinderPanel.SetInputStealer( false );
			// Retry reruns the whole PurchaseJewelBefore, including the duplicate-popup, cap and
			// receipt checks.
			ServerErrorManager.Setup( srv_request.GetErrorData(), ServerErrorManager.eButtonType.RETRY, RetryPurchaseJewelBefore );
			m_eSatte = e_State.IDEL;
		}
	}

	private void RetryPurchaseJewelBefore()
	{
		PurchaseJewelBefore( mShopJewel );
	}

	//IAPで購入処理.
	private void IAPPurchase()
	{
		//購入に失敗.
		if( !IAPHelper.Purchase( mShopJewel.product_id, PurchaseSuccess, PurchaseCancel, PurchaseFailure ))
		{
			m_common_window_pop = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, StaticTextLoader.GetCommonTextByKey( "PurchaseFailure_Title" ), StaticTextLoader.GetCommonTextByKey( "PurchaseFailureIAP_Desc" ) ) );
			return;
		}
	}

	/// <summary>
	/// Saves the receipt to a file before contacting the server, so a crash before the server call
	/// leaves a receipt that PurchaseJewelBefore resends on the next attempt.
	/// </summary>
	public void PurchaseSuccess( Product product )
	{
		//データを保存しておく（通信前に落ちた場合対策）.
		PurchaseData.PurchaseInfo purchase_info = PurchaseData.MakeReceipt( mShopJewel.product_id, product.receipt, true, product.metadata.isoCurrencyCode, (double)product.metadata.localizedPrice );
		PurchaseData.WriteReceiptFile();

		//Tapjoyに購入情報を送る.
		TapJoyHelper.TrackPurchase( purchase_info.mProductId, purchase_info.mIsoCurrencySymbol, purchase_info.mPriceInLocalCurrency, null );

		//ﾓﾊﾞｲﾙｲﾝｻｲﾄﾞｴｰｼﾞｪﾝﾄに購入情報を送る.
		sendMobileInsightPurchaseInfo( purchase_info, mShopJewel );

		// The short delay gives the receipt file time to finish writing before
		// PurchaseServerAccess reads the receipt back.
		StartCoroutine( WaitWriteRecipetFile( 0.2f ) );
	}

	//ﾌｧｲﾙ書き込み完了を待つ.
	private IEnumerator WaitWriteRecipetFile( float second )
	{
		yield return new WaitForSeconds( second );

		PurchaseJewel();
	}

	public void PurchaseCancel( Product product, PurchaseFailureReason reason )
	{
		m_common_window_pop = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, StaticTextLoader.GetCommonTextByKey( "PurchaseCancel_Title" ), StaticTextLoader.GetCommonTextByKey( "PurchaseCancel_Desc" ) ) );
		GlobalObject.Instance.blinderPanel.SetInputStealer( false );
		m_eSatte = e_State.IDEL;
	}
	public void PurchaseFailure( Product product, PurchaseFailureReason reason )
	{
		m_common_window_pop = PopupListManager.instance.Open<PopupCommonWindow>( new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, StaticTextLoader.GetCommonTextByKey( "PurchaseFailure_Title" ), StaticTextLoader.GetCommonTextByKey( "PurchaseFailure_Desc" ) ) );
		GlobalObject.Instance.blinderPanel.SetInputStealer( false );
		m_eSatte = e_State.IDEL;
	}

	//プレミアム購入販売決定.
	public void PurchaseJewel()
	{
		StartCoroutine( PurchaseServerAccess() );
	}

	/// <summary>
	/// Sends the stored receipt and, on success, deletes the receipt file and applies the result
	/// before calling PurchaseComplete. On failure the receipt is kept, and the retry resends it
	/// through PurchaseJewel. Input is unblocked and the state reset on both paths.
	/// </summary>
	private IEnumerator PurchaseServerAccess()
	{
		PurchaseData.PurchaseInfo purchase_info = PurchaseData.GetReceipt();

		ServerManager.PurchaseJewel srv_request = ServerManagerSingleton<ServerManager.PurchaseJewel>.instance;
		srv_request.Request( GlobalObject.Instance.user_guid, purchase_info.mProductId, purchase_info.mReceipt );
		while( !srv_request.IsFinished() )
		{
			yield return null;
		}
		if( srv_request.isSuccess )
		{
			PurchaseData.DeleteReceiptFile();
			srv_request.Reflection();
			PurchaseComplete();
		}
		else
		{
			ServerErrorManager.Setup( srv_request.GetErrorData(), ServerErrorManager.eButtonType.RETRY, PurchaseJewel );
		}

		GlobalObject.Instance.blinderPanel.SetInputStealer( false );
		m_eSatte = e_State.IDEL;
	}

	/// <summary>
	/// Empty hook for subclasses, run after the server has accepted the receipt.
	/// </summary>
	protected virtual void PurchaseComplete()
	{
	}

	public override bool OnPushBackButton()
    {
        return false;
    }


	/// <summary>
	/// ﾓﾊﾞｲﾙｲﾝｻｲﾄﾞｴｰｼﾞｪﾝﾄに購入情報を送る
	/// </summary>
	/// <param name="purchase_info"></param>
	/// <param name="purchase_jewel"></param>
	private void sendMobileInsightPurchaseInfo( PurchaseData.PurchaseInfo purchase_info, GameClass.ShopJewel purchase_jewel )
	{
		//トランザクションIDを取得する
		string transaction_id = string.Empty;
		// The store receipt is parsed as JSON; if it cannot be parsed or has no TransactionID, an
		// empty transaction id is sent.
		IDictionary receipt_json = (IDictionary)MiniJSON.Json.Deserialize( purchase_info.mReceipt );
		if( receipt_json != null && receipt_json["TransactionID"] != null ){
			transaction_id = receipt_json["TransactionID"].ToString();
		}

		//トランザクションのパラメータ
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add( "JewelNum",			purchase_jewel.jewel_num.ToString() );		//通常数
		parameters.Add( "BonusJewelNum",	purchase_jewel.bonus_jewel_num.ToString() );//おまけ数

		//トランザクションイベントを送信
        MobileInsightHelper.SendPurchaseEvent( purchase_jewel.product_id, transaction_id, purchase_jewel.price, parameters );
	}
}
