using UnityEngine;
using System.Collections;

/// <summary>
/// Background of the gacha top with the mascot and the login bonus board. The mascot shows the
/// login bonus when one waits; the board lets the user pick one of the rewards, which is received
/// from the server (REQ_RECEIVE while the request runs) and shown in the reward popup, after which
/// the gacha top comes back.
/// </summary>
public class GachaScenesBackGroundTop : MonoBehaviour
{
	public enum eState
	{
		IDLE,			// 通常
		LOGIN_BONUS,	// ログインボーナスのお知らせ中
		SELECT,			// 報酬選択ボード表示中
		REQ_RECEIVE,	// 報酬受け取り通信中
	}

	private const string ANIME_LOGIN_BONUS = "LoginBonus";

	[SerializeField] private Animator m_mascot_animator = null;
	[SerializeField] private GameObject m_login_bonus_board = null;

	private eState m_state = eState.IDLE;

	public eState state
	{
		get { return m_state; }
	}

	/// <summary>
	/// マスコットがログインボーナスを知らせる
	/// </summary>
	public void GachaLoginBonusStart()
	{
		m_state = eState.LOGIN_BONUS;
		if( m_mascot_animator != null ) {
			m_mascot_animator.Play( ANIME_LOGIN_BONUS, 0, 0.0f );
		}
	}

	/// <summary>
	/// 報酬選択ボードを開く
	/// </summary>
	public void OpenLoginBonus()
	{
		m_state = eState.SELECT;
		Common.GoSetActive( m_login_bonus_board, true );
	}

	/// <summary>
	/// Board button: receives the reward of the index (a second tap while receiving is ignored).
	/// </summary>
	public void OnSelectReward( int _select_index )
	{
		if( m_state != eState.SELECT ) return;
		StartCoroutine( ReceiveReward( _select_index ) );
	}

	private IEnumerator ReceiveReward( int _select_index )
	{
		m_state = eState.REQ_RECEIVE;
		ServerManager.SelectLoginBonusReward.instance.Request( GlobalObject.Instance.user_guid, _select_index );
		while( !ServerManager.SelectLoginBonusReward.instance.IsFinished() ) {
			yield return null;
		}

		if( !ServerManager.SelectLoginBonusReward.instance.isSuccess ) {
			// The board stays open so the user can pick again after the error.
			m_state = eState.SELECT;
			ServerErrorManager.Setup( ServerManager.SelectLoginBonusReward.instance.GetErrorData(), ServerErrorManager.eButtonType.YES, null, null );
			yield break;
		}

		ServerManager.SelectLoginBonusReward.instance.Reflection();
		Common.GoSetActive( m_login_bonus_board, false );

		PopupCommonRewardRecieve.ReceiveRewardForLoginBonus reward = new PopupCommonRewardRecieve.ReceiveRewardForLoginBonus();
		reward.receiveReward = ServerManager.SelectLoginBonusReward.instance.getLoginBonusPresent();
		PopupCommonRewardRecieve popup = PopupListManager.instance.Open<PopupCommonRewardRecieve>( reward );
		popup.SetCloseEvent( new EventDelegate( OnCloseRewardPopup ) );
	}

	// 報酬ポップアップを閉じたらガチャTOPに戻る
	private void OnCloseRewardPopup()
	{
		m_state = eState.IDLE;
		GachaScenesManager.instance.LoginBonusObjManager( true );
	}
}
