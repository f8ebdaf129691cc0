/*
 * Shows one notice, chosen by the ID passed to SetData, in a detail item inside a scrolling table.
 * Load takes the notice from the server cache or starts a request. Whichever finishes last, the
 * first open completion or the request, calls ApplyNoticeInfo, so the content appears in either
 * order. A failed request offers a retry that restarts the request, or closes the popup.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// お知らせ
/// </summary>
public class PopupEventInformation : PopupController
{

	// ========================================
	// メンバ変数

	int m_infomation_id;                        //	お知らせID

	private GameClass.NoticeInfo m_notice_info = null;

	[SerializeField]
	private GameInformationDetailItem m_original = null;

	[SerializeField]
	private	UITable	m_table = null;

	[SerializeField]
	private UIScrollView m_scroll_view = null;

	// ========================================
	// オーバーライド

	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		// お知らせ(お知らせID取得)情報設定
		m_infomation_id = (int)_arg;
	}

	protected override void Load()
	{
		// キャッシュ済みのお知らせ情報
		m_notice_info = ServerCache.cacheNotice.Find(x => x.information_id == m_infomation_id);

		// キャッシュが無かったら取得
		if(m_notice_info == null) {

			// お知らせ情報を取得する
			StartCoroutine(this.ReqGetInfomationData());
		}

		base.Load ();
	}


	public override void OnPopupOpenDone()
	{
		// 初回Doneの場合
		if (state != eState.OPEN_DONE)
		{
			if (m_notice_info != null)
			{
				ApplyNoticeInfo();
			}
		}

		base.OnPopupOpenDone();
	}

	private void ApplyNoticeInfo()
	{
		m_original.SetData((GameClass.AbstractNoticeInfo.AbstractNotice)m_notice_info);
		m_original.gameObject.SetActive(true);

		StartCoroutine(this.RepositionCoroutine());
	}
    
	// ========================================
	// プライベート
	
	/// <summary>
	/// お知らせ情報取得
	/// </summary>
	/// <returns>The infomation data.</returns>
	private IEnumerator ReqGetInfomationData()
	{
        // お知らせ情報API取得
        ServerManager.GetNotice.instance.Request(m_infomation_id);
		
		// Polls once per frame until the request reports that it has finished.
		while (!ServerManager.GetNotice.instance.IsFinished())
		{
			yield return null;
		}
		
		// お知らせ情報取得成功
        if (ServerManager.GetNotice.instance.isSuccess)
		{
            m_notice_info = ServerManager.GetNotice.instance.GetResult();

			// NULLチェック
			if(m_notice_info != null) {
				// キャッシュに登録
				ServerCache.AddNoticeInfo(m_notice_info);

				// 既に開き終わっていれば反映
				if (state == eState.OPEN_DONE)
				{
					ApplyNoticeInfo();
				}
			}
		}
		
		// お知らせ情報取得失敗
		else
		{
			//	エラー
			ServerErrorManager.Setup(
				ServerManager.GetNotice.instance.GetErrorData(),
				ServerErrorManager.eButtonType.YES_RETRY,
					() => {	StartCoroutine(this.ReqGetInfomationData()); },
					() => { Close(); }
			);		
		}
	}


    /// <summary>
    /// リポジション
    /// </summary>
    /// <returns>The information list.</returns>
    private IEnumerator RepositionCoroutine() {

        // スクロール系の再調整
		m_table.Reposition();
		// The table first lays out its children, then the scroll view resets to fit the new
		// content.
		m_scroll_view.ResetPosition();

        // 次フレームまで待ち
        yield return null;

        // After waiting one frame for the layout to settle, waits until the item's own reposition
        // routine ends.
        yield return m_original.Reposition();
	}
	
}
