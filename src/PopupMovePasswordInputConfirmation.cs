/*
 * Confirms the move by showing the exported user's nickname and level, then sends that user's two
 * passwords to the move API. m_eState guards input: taps and back work only in IDLE, REQ is set
 * during the request and CLOSE while closing. Success closes this popup and opens the completion
 * popup. Failure shows an error with retry and returns to IDLE.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// お引越しパスワード確認ポップアップ
/// </summary>
public class PopupMovePasswordInputConfirmation : PopupController
{

	// ========================================
	// 定数

	private enum e_State
	{
		IDLE = 0,			// 閉じれる
		REQ,				// 確定処理中
		CLOSE,				// 閉じるアニメ中
	}


	// ========================================
	// メンバ変数

	private e_State m_eState = e_State.IDLE;					//	内部状態

	[SerializeField]
	private UILabel m_user_name	= null;
	[SerializeField]
	private UILabel m_user_level = null;

	GameClass.User m_export_user = null;	// 　Password発行をしたユーザー情報

	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		// _arg must be a GameClass.User; its export_pass and export_user_pass are later sent with
		// the request.
		m_export_user = (GameClass.User)_arg;

		m_eState = e_State.IDLE;

		m_user_name.text = m_export_user.nickname;
		m_user_level.text = m_export_user.level.ToString();

	}

	//////////////////////////////////////////////////////
	// ローカル限定の戻る操作
	public void OnClickCancel()
	{
		if (m_eState != e_State.IDLE)
			return;

		// 閉じる処理中
		m_eState = e_State.CLOSE;
		SoundUtil.PlaySE_NegativeButton();
		Close();
	}
	public override bool OnPushBackButton()
	{
		if (!IsOpened())
			return false;

		// Returning false during a request or close leaves the back press unhandled.
		if (m_eState != e_State.IDLE)
			return false;

		OnClickCancel();
		return true;
	}
	// ローカル限定の戻る操作
	//////////////////////////////////////////////////////

	/// <summary>
	/// 「引越し実行」押した処理
	/// </summary>
	public void OnClcikMovingExcute() {
		
		if (m_eState != e_State.IDLE)
			return;

		// 確定処理中
		m_eState = e_State.REQ;
		
		// サウンド
		SoundUtil.PlaySE_PositiveButton();

		StartCoroutine(this.ServerMovingExcute());
	}

	/// <summary>
	/// お引越し実行API
	/// </summary>
	/// <returns></returns>
	private IEnumerator ServerMovingExcute() {
		// Set again here because the error retry calls this coroutine directly after the state
		// went back to IDLE.
		m_eState = e_State.REQ;
		ServerManager.ReqMovingExcute.instance.Request( m_export_user.export_pass, m_export_user.export_user_pass);

		while (!ServerManager.ReqMovingExcute.instance.IsFinished()) {
			yield return null;
		}

		// 実行成功
		if (ServerManager.ReqMovingExcute.instance.isSuccess) {
			// ポップアップを閉じる
			Close();
			// お引越し完了ポップアップ表示
			PopupListManager.instance.Open<PopupMoveComplete>();
		}

			// NG
		else {
			//	エラー
			ServerErrorManager.Setup(
				ServerManager.ReqMovingExcute.instance.GetErrorData(),
				ServerErrorManager.eButtonType.YES_RETRY,
				() => {
					StartCoroutine(this.ServerMovingExcute());

			}
			,null
			);

			// Back to IDLE, so execute and cancel respond again after the error.
			m_eState = e_State.IDLE;
		}

		yield return null;
	}
}
