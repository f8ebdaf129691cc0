/*
 * Collects a user password typed twice, sets it on the server and, on success, requests a move
 * password, shows it in PopupMovePasswordPublish and closes. Each edit of either field strips
 * unwanted characters, switches the mismatch warning, and enables the export button only when
 * IsErrorInputText finds no problem. m_eState stays REQ from the tap until the chained requests
 * finish or fail. Failures show a retry dialog and return the state to IDLE.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

/// <summary>
/// お引越しパスワード発行を行うためのユーザーパスワード入力ポップアップ
/// </summary>
public class PopupMoveUserPasswordInput : PopupController
{

	// ========================================
	// 定義

	private enum eState
	{
		IDLE,
		REQ,					// API確定リクエスト中
		CLOSE,					// お引越し情報入力ポップアップを閉じ中
	}

	// ========================================
	// メンバ変数

	[SerializeField]
	private UIButton m_btn_export = null;
	[SerializeField]
	private UIInput m_input_label = null;
	[SerializeField]
	private UIInput m_input_confirm_label = null;


	[SerializeField]
	private GameObject m_default_warning_label = null;

	[SerializeField]
	private GameObject m_mismatch_warning_label = null;

	private eState	m_eState = eState.IDLE;								// 内部状態

	/// <summary>
	/// Both inputs are capped at the maximum through characterLimit, and IsErrorInputText accepts
	/// lengths from 8 to 16 inclusive.
	/// </summary>
	private readonly int EXPORT_PASS_LENGTH_MIN = 8;
	private readonly int EXPORT_PASS_LENGTH_MAX = 16;
	

	// ========================================
	// オーバーライド
	protected override void Load()
	{
		base.Load();

		m_input_label.onChange.Add(new EventDelegate(this.OnInputChangeValue));
		m_input_confirm_label.onChange.Add(new EventDelegate(this.OnInputChangeValue));
		// Runs the check once so the warnings match the empty fields when the popup opens.
		OnInputChangeValue();

		// The button starts disabled whatever the initial check set.
		m_btn_export.isEnabled = false;

		m_input_label.characterLimit = EXPORT_PASS_LENGTH_MAX;
		m_input_confirm_label.characterLimit = EXPORT_PASS_LENGTH_MAX;
	}

	/// <summary>
	/// テキスト入力誤り示す文言の表示
	/// </summary>
	void OnInputChangeValue()
	{

		// 入力文字から記号・絵文字・空白を除外
		m_input_label.value = System.Text.RegularExpressions.Regex.Replace(m_input_label.value, "[\\u2580-\\u2E7F\\u20E3\\uD800-\\uDFFF\\uFE00-\\uFE0F\\s]", string.Empty);
		m_input_confirm_label.value = System.Text.RegularExpressions.Regex.Replace(m_input_confirm_label.value, "[\\u2580-\\u2E7F\\u20E3\\uD800-\\uDFFF\\uFE00-\\uFE0F\\s]", string.Empty);

		//	入力が一致しない場合の警告文切り替え
		if (m_input_label.value.Length > 0 &&
		    m_input_confirm_label.value.Length > 0 &&
		    m_input_label.value != m_input_confirm_label.value)
		{
			m_default_warning_label.SetActive(false);
			m_mismatch_warning_label.SetActive(true);
		}
		else
		{
			m_default_warning_label.SetActive(true);
			m_mismatch_warning_label.SetActive(false);
		}

		// For example, "abcd1234" in both fields passes, while "abc123" in both is too short and
		// keeps the button disabled.
		if (IsErrorInputText())
		{
			m_btn_export.isEnabled = false;
			return;
		}

		m_btn_export.isEnabled = true;
	}


	/// <summary>
	/// 「ユーザーパス入力」書いた処理
	/// </summary>
	public void OnClickMovingPassInput()
	{
		if (m_eState != eState.IDLE)
			return;

		// サウンド
		SoundUtil.PlaySE_PositiveButton();

		// 確認パス入力はちゃんと入力しているか
		if (this.IsErrorInputText())
		{
			// Invalid input returns before the state changes, so the user can correct it and tap
			// again.
			return;
		}

		m_eState = eState.REQ;
		StartCoroutine(this.ServerMovingUserPass());
	}

	private IEnumerator ServerMovingUserPass()
	{
		// ユーザーパスワード設定API
		ServerManager.ReqSetUserPass.instance.Request(m_input_label.value);

		while (!ServerManager.ReqSetUserPass.instance.IsFinished())
		{
			yield return null;
		}

		// 設定成功
		if (ServerManager.ReqSetUserPass.instance.isSuccess)
		{
			// Applies the response before the move password request starts.
			ServerManager.ReqSetUserPass.instance.Reflection();

			// お引越しパスワード発行
			StartCoroutine(this.ServerMovingPassIssue());
		}

		// 設定失敗
		else
		{
			//	エラー
			ServerErrorManager.Setup(
				ServerManager.ReqSetUserPass.instance.GetErrorData(),
				ServerErrorManager.eButtonType.YES_RETRY,
				() => {
					StartCoroutine(this.ServerMovingUserPass());

				}
				, null
			);

			m_eState = eState.IDLE;
		}

		yield return null;
	}

	/// <summary>
	/// お引越しパス発行
	/// </summary>
	/// <returns></returns>
	private IEnumerator ServerMovingPassIssue()
	{
		// お引越し用パスワード取得API
		ServerManager.ReqIssueMovingPassword.instance.Request();

		while (!ServerManager.ReqIssueMovingPassword.instance.IsFinished())
		{
			yield return null;
		}

		// 取得成功
		if (ServerManager.ReqIssueMovingPassword.instance.isSuccess)
		{
			//	レスポンスデータを反映する
			ServerManager.ReqIssueMovingPassword.instance.Reflection();
			// After a successful issue, the local battle save file is deleted before the password
			// popup opens.
			GlobalObject.Instance.user.DeleteBattleSaveFile ();

			// お引越しパスワード表示ポップアップ表示
			PopupListManager.instance.Open<PopupMovePasswordPublish>();
			// The publish popup is opened before this one closes.
			Close();
		}
			
			// 取得失敗
		else
		{
			//	エラー
			ServerErrorManager.Setup(
				ServerManager.ReqIssueMovingPassword.instance.GetErrorData(),
				ServerErrorManager.eButtonType.YES_RETRY,
				() => {
					StartCoroutine(this.ServerMovingPassIssue());
					
				}
				, null
			);

			// Back to IDLE so the form accepts taps again after the error.
			m_eState = eState.IDLE;
		}
		
		yield return null;
	}


	/// <summary>
	/// 「戻る」押した処理
	/// </summary>
	public void OnClickClose()
	
	{
		
		if (m_eState != eState.IDLE)
			return;
		
		// 閉じる処理中
		m_eState = eState.CLOSE;
		
		// サウンド
		SoundUtil.PlaySE_NegativeButton();
		
		// ポップアップの終了
		Close();
	}
	
	//////////////////////////////////////////////////////
	// ローカル限定の戻る操作
	public override bool OnPushBackButton()
	{
		if (!IsOpened())
			return false;
		
		// Back presses during a request or close are left unhandled by returning false.
		if (m_eState != eState.IDLE)
			return false;
		
		OnClickClose();
		return true;
	}

	/// <summary>
	/// 入力エラーチェック
	/// </summary>
	/// <returns>true:入力エラー</returns>
	bool IsErrorInputText()
	{
		// 入力が空
		if (string.IsNullOrEmpty(m_input_label.value) ||
		    string.IsNullOrEmpty(m_input_confirm_label.value))
		{
			return true;
		}

		// 入力した文字の長さが8文字以上16文字以下ではない
		if (m_input_label.value.Length < EXPORT_PASS_LENGTH_MIN ||
		    m_input_label.value.Length > EXPORT_PASS_LENGTH_MAX ||
		    m_input_confirm_label.value.Length < EXPORT_PASS_LENGTH_MIN ||
		    m_input_confirm_label.value.Length > EXPORT_PASS_LENGTH_MAX) {
						return true;
		}

		// 入力２項目が不一致
		if (m_input_label.value != m_input_confirm_label.value)
		{
			return true;
		}
		return false;
	}
	// ローカル限定の戻る操作
	//////////////////////////////////////////////////////
}
