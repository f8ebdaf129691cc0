/*
 * Shows the move password cached for the user. Reissue opens the user-password input popup again,
 * and Done closes. Each button first sets REQ, so only the first tap or back press while IDLE has
 * any effect.
 */
using UnityEngine;
using System.Collections;

public class PopupMovePasswordPublish : PopupController {

	// ========================================
	// 定数

	private enum e_State
	{
		IDLE = 0,			// 閉じれる
		REQ,				// 確定処理中
		}
	
	[SerializeField]
	private UILabel m_passward_label = null;

	// ========================================
	// オーバーライド
	protected override void Load()
	{
		base.Load();

		// Reset to IDLE on each load so the buttons respond when the popup opens again.
		m_eState = e_State.IDLE;

		// 必要なパラメータを表示
		m_passward_label.text = ServerCache.cacheUserData.export_pass;
	}

	// ========================================
	// メンバ変数
	
	private e_State m_eState = e_State.IDLE;				// 内部状態
	
	public void OnClickReissue() {

		if (m_eState != e_State.IDLE)
			return;

		// 確定処理中
		m_eState = e_State.REQ;
		
		SoundUtil.PlaySE_NegativeButton();
		
		PopupListManager.instance.Open<PopupMoveUserPasswordInput>();
		Close();
	}


	public void OnClickDone() {
		
		if (m_eState != e_State.IDLE)
			return;
		
		// 確定処理中
		m_eState = e_State.REQ;
		
		SoundUtil.PlaySE_NegativeButton();
		
		Close();
	}


	public override bool OnPushBackButton()
	{
		if (!IsOpened())
			return false;
		
		if (m_eState != e_State.IDLE)
			return false;

		Close();
		return true;
	}


	private IEnumerator ServerMovingReissue() {

		yield return null;
	}
}
