using UnityEngine;

/// <summary>
/// Background of the gacha top with the mascot and the login bonus board. The mascot shows the
/// login bonus when one waits, then the board of rewards opens.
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
}
