/*
 * Drives one speech balloon, on the left or right, through idle, opening and closing states. It
 * shows a speaker's name, icon and text. SetTalkInfo and Close request state changes, and Run
 * advances the state machine once per frame. The close state waits for the close animation to
 * finish. It then either reopens for a queued speaker, using m_is_need_open, or returns to idle
 * and clears m_talk_info. Init must run before any other call, because it looks up the animator
 * and child widgets.
 */
using UnityEngine;



/// <summary>
/// バトルチーク
/// </summary>
public class BattleTalk : MonoBehaviour
{
	public enum eType
	{
		RIGHT,
		LEFT
	}

	enum eState
	{
		IDLE,
		OPEN,
		CLOSE
	}


	private StateMachine<eState> m_fsm_etry;
	private GameClass.BattleTalkInfo m_talk_info;
	private Animator m_animator;
	private UISprite m_sprite;
	private UILabel m_name_label;
	private UILabel m_text_label;
	private string m_open_anim_name;
	private string m_close_anim_name;
	/// <summary>
	/// Set when a close must be followed by an open, either because a new speaker replaced the open
	/// one or because the same speaker talked again while closing.
	/// </summary>
	private bool m_is_need_open;

	private readonly string ANIME_OPEN_RIGHT = "Open_Right";
	private readonly string ANIME_OPEN_LEFT = "Open_Left";
	private readonly string ANIME_CLOSE_RIGHT = "Close_Right";
	private readonly string ANIME_CLOSE_LEFT = "Close_Left";

	/// <summary>
	/// Built lazily, so the first access from any public method creates the machine in IDLE with
	/// enter callbacks for OPEN and CLOSE.
	/// </summary>
	private StateMachine<eState> stateMachine
	{
		get
		{
			if( m_fsm_etry == null )
			{
				m_fsm_etry = new StateMachine<eState>( eState.IDLE );
				m_fsm_etry.Add( eState.IDLE, StmUpdateIdle );
				m_fsm_etry.Add( eState.OPEN, StmUpdateOpen, null, null, StmEnterOpen );
				m_fsm_etry.Add( eState.CLOSE, StmUpdateClose, null, null, StmEnterClose );
			}

			return m_fsm_etry;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init( eType _type )
	{
		m_is_need_open = false;
		m_animator = GetComponent<Animator>();
		// These child paths must exist under this object, or FindChild returns null and
		// GetComponent throws.
		m_sprite = transform.FindChild( "Pivot/Attach/Icon/Sprite" ).GetComponent<UISprite>();
		m_name_label = transform.FindChild( "Pivot/Lbl1_Name" ).GetComponent<UILabel>();
		m_text_label = transform.FindChild( "Pivot/Lbl1_Text" ).GetComponent<UILabel>();

		m_open_anim_name = ( _type == eType.RIGHT ? ANIME_OPEN_RIGHT : ANIME_OPEN_LEFT );
		m_close_anim_name = ( _type == eType.RIGHT ? ANIME_CLOSE_RIGHT : ANIME_CLOSE_LEFT );
	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		stateMachine.ExecUpdate();
	}

	/// <summary>
	/// バトルチーク情報設定
	/// </summary>
	public void SetTalkInfo( GameClass.BattleTalkInfo _info )
	{
		// While open, the same speaker only swaps name, icon and text without replaying the open animation; a
		// new speaker needs a close and reopen.
		if( IsSameCharacter( _info ) )
		{ // 表示中のキャラと変わらない場合テキストのみ表示
			m_talk_info = _info;
			// The same speaker arriving during a close is queued to reopen once the close
			// animation ends, instead of staying closed.
			if( stateMachine.stateCur == eState.CLOSE ) m_is_need_open = true;
			SetCharacter( m_talk_info );
			// Both placeholder forms end up replaced with the player's nickname, because SetText
			// performs the second replacement.
			SetText( m_talk_info.text.Replace( "【ななしごんべ】", ServerCache.cacheUserData.nickname ) );
		}
		else
		{ // 表示中のキャラと変わる場合
			m_talk_info = _info;
			// Outside OPEN, whether idle or already closing, the balloon goes straight to OPEN
			// with the new info.
			if( stateMachine.stateCur == eState.OPEN )
			{ // 表示中は表示中のキャラを一度閉じる
				m_is_need_open = true;
				stateMachine.ChangeState( eState.CLOSE );
			}
			else
			{
				stateMachine.ChangeState( eState.OPEN );
			}
		}
	}

	/// <summary>
	/// バトルチークを閉じる
	/// </summary>
	public void Close()
	{
		if( stateMachine.stateCur == eState.OPEN )
		{
			stateMachine.ChangeState( eState.CLOSE );
		}
	}

	/// <summary>
	/// トーク中かどうかを返す
	/// </summary>
	public bool IsTalking()
	{
		// The pending state also counts, so a change requested this frame but not yet applied
		// still reports as talking.
		return stateMachine.stateCur != eState.IDLE || stateMachine.stateNext != eState.IDLE;
	}

	public bool IsTalkOpen()
	{
		return stateMachine.stateCur == eState.OPEN;
	}

	public bool IsTalkClose()
	{
		return stateMachine.stateCur == eState.CLOSE;
	}

	/// <summary>
	/// キャラクター設定
	/// </summary>
	private void SetCharacter( GameClass.BattleTalkInfo _info )
	{
		m_name_label.text = _info.unit_name;

		string path = _info.ICON_AB_PATH;
		string name = _info.ICON_AB_NAME;

		// If the icon atlas is not loaded, the previous icon stays while the name label still
		// updates.
		UIAtlas atlas = ResourceABLoadList.GetLoadObject<UIAtlas>( path, name );
		if( atlas != null )
		{
			m_sprite.spriteName = name;
			m_sprite.atlas = atlas;
		}
	}

	/// <summary>
	/// 同じキャラクターかどうか
	/// </summary>
	private bool IsSameCharacter( GameClass.BattleTalkInfo _info )
	{
		// A null m_talk_info, which happens before the first talk and after a close completes,
		// always counts as a different speaker.
		if( m_talk_info == null ) return false;

		else return m_talk_info.unit_id == _info.unit_id && m_talk_info.unit_type == _info.unit_type;
	}

	/// <summary>
	/// テキスト設定
	/// </summary>
	private void SetText( string _text )
	{
		m_text_label.text = _text.Replace( "[username]", ServerCache.cacheUserData.nickname );
	}



	/// <summary>
	/// 待機中
	/// </summary>
	private void StmUpdateIdle()
	{
		// do nothing
	}

	/// <summary>
	/// 開く
	/// </summary>
	private void StmEnterOpen()
	{
		// テキスト
		SetText( m_talk_info.text.Replace( "【ななしごんべ】", ServerCache.cacheUserData.nickname ) );
		// キャラクター
		SetCharacter( m_talk_info );

		// アニメ再生
		m_animator.Play( m_open_anim_name );

		// 開くSE
		SoundUtil.PlaySE( SoundInfo.eSeId.BATTLE_SCENARIO );
	}
	/// <summary>
	/// 開き中
	/// </summary>
	private void StmUpdateOpen()
	{
		// do nothing
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	private void StmEnterClose()
	{
		// アニメ再生
		m_animator.Play( m_close_anim_name );
	}
	/// <summary>
	/// 閉じる中
	/// </summary>
	private void StmUpdateClose()
	{
		// アニメーション再生中
		if( m_animator.GetCurrentAnimatorStateInfo( 0 ).IsName( m_close_anim_name ) )
		{
			// アニメーションが終了したら
			if( m_animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1f )
			{
				if( m_is_need_open )
				{ // 表示中のが残ってたらそれを開く
					m_is_need_open = false;
					stateMachine.ChangeState( eState.OPEN );
				}
				else
				{ // なければアイドリング
					// Clearing the info makes the next SetTalkInfo take the new-speaker path,
					// which opens the balloon with its animation.
					m_talk_info = null;
					stateMachine.ChangeState( eState.IDLE );
				}
			}
		}
	}
}
