/*
 * A choice button that runs a small state machine each frame: it waits out its delay, plays its
 * appear animation, then waits until the owner calls Ready before it accepts input. An owner is
 * expected to poll IsOpenAnimationFinished on every button and call Ready on all of them once each
 * reports true. A click plays the selected animation and reports the button id to the parent
 * ScenarioViewer, or to a FlashbackUI above it when there is no parent. UnSelected plays the other
 * closing animation, and either path ends in CLOSE_END, which IsFinish reports.
 */
using UnityEngine;

public class ScenarioSelectButton : MonoBehaviour
{
	private Animator m_select_animator = null;
	/// <summary>
	/// Looks up the Animator on this GameObject on first use and caches it.
	/// </summary>
	private Animator select_animator
	{
		get
		{
			if( m_select_animator == null ){
				m_select_animator = gameObject.GetComponent<Animator>();
			}
			return m_select_animator;
		}
	}

	[SerializeField]
	private e_State m_e_state = e_State.DELAY_WAIT;
	private ScenarioViewer m_parent_viwer;
	private int m_button_id;
	private float m_delayTime;
	private string m_tag;
	private float m_count_time;
	
	private string m_text;

	private string m_Idle_anm_name = "Idle";
	private string m_hover_anm_name = "Hover";

	public void Init (int id, string text, float delay, ScenarioViewer parent, string tag)
	{
		m_tag = tag;
		m_parent_viwer = parent;
		m_button_id = id;
		m_e_state = e_State.DELAY_WAIT;
		m_delayTime = delay;
		m_count_time = 0.0f;
		m_text = text;
		// The "[000000]" … "[-]" tags make the label render black, while m_text keeps the raw text
		// for GetButtonText.
		Common.GoSetLabelText( Common.GoFindChild( gameObject, "Pivot/BackGround/Sprite/Lbl1_Title" ), "[000000]" + text + "[-]" );
	}

	private void Update ()
	{
		switch( m_e_state ){
		case e_State.DELAY_WAIT:
		{
			// The timer is added after the check, so the switch happens one frame after the
			// elapsed time reaches the delay. With a delay of 0 the first frame gives 0/0, which
			// is NaN and fails the test, so the button activates on the second frame.
			float time = m_count_time / m_delayTime;
			if( time >= 1.0f ){
				m_e_state = e_State.ACTIVE;
				m_count_time = 0.0f;
				select_animator.Play( "UserSelectAnimCreate" );
			}
			m_count_time += Time.deltaTime;
		}
			break;

		case e_State.ACTIVE:
		{
			AnimatorStateInfo state_info = select_animator.GetCurrentAnimatorStateInfo( 0 );
			// A normalizedTime of 1 or more means the appear clip has played through once.
			if( state_info.IsName( "UserSelectAnimCreate" ) && state_info.normalizedTime >= 1.0f ){
				m_e_state = e_State.OTHER_ACTIVE_WAIT;
			}
		}
			break;

		case e_State.SELECTED:
		{
			AnimatorStateInfo state_info = select_animator.GetCurrentAnimatorStateInfo( 0 );
			if( state_info.IsName( "UserSelectAnimSelected" ) && state_info.normalizedTime >= 1.0f ){
				m_e_state = e_State.CLOSE_END;
			}
		}
			break;

		case e_State.UNSELECTED:
		{
			AnimatorStateInfo state_info = select_animator.GetCurrentAnimatorStateInfo( 0 );
			if( state_info.IsName( "UserSelectAnimUnSelected" ) && state_info.normalizedTime >= 1.0f ){
				m_e_state = e_State.CLOSE_END;
			}
		}
			break;
		}
	}

	//	全ボタン 表示完了まで待つメソッド
	public void Ready()
	{
		// Sets IDLE from any state, and IDLE is the only state in which clicks, presses and
		// drag-outs do anything.
		m_e_state = e_State.IDLE;
	}

	//	アニメーションが終了したか？
	public bool IsOpenAnimationFinished()
	{
		if (m_e_state == e_State.OTHER_ACTIVE_WAIT)
			return true;

		return false;
	}

	public bool IsFinish ()
	{
		if( m_e_state == e_State.CLOSE_END){
			return true;
		}
		return false;
	}

	public void OnClick()
	{
		// Only an IDLE button reacts, so a second click, or a click before Ready, is ignored.
		if( m_e_state != e_State.IDLE ){
			return;
		}
		SoundUtil.PlaySE_PositiveButton();
		m_count_time = 0.0f;
		m_e_state = e_State.SELECTED;
		if( m_parent_viwer != null ){
			m_parent_viwer.OnClickSelect( m_button_id );
		}
		else {
			FlashbackUI ui = GetComponentInParent<FlashbackUI>();
			if( ui != null ){
				ui.OnClickSelect();
			}
		}
		// The parent is told first, so it can call UnSelected on the other buttons while this one
		// plays its selected clip.
		select_animator.Play( "UserSelectAnimSelected" );
	}

	public int GetButtonId ()
	{
		return m_button_id;
	}

	public string GetTag ()
	{
		return m_tag;
	}

	public string GetButtonText()
	{
		return m_text;
	}

	public void UnSelected ()
	{
		// Applies in any state, even to a button that has not finished appearing.
		m_e_state = e_State.UNSELECTED;
		select_animator.Play( "UserSelectAnimUnSelected" );
	}

	private void OnPress( bool isPress )
	{
		if( m_e_state != e_State.IDLE ){
			return;
		}

		if( isPress ){
			if( select_animator == null ){ return; }
			// Passing a normalized time of 0 restarts the hover clip from its start on every
			// press.
			select_animator.Play(m_hover_anm_name, 0 , 0.0f);
		}else{
			if( select_animator == null ){ return; }
			select_animator.Play(m_Idle_anm_name, 0 , 0.0f);
		}

	}

	private void OnDragOut()
	{
		if( m_e_state != e_State.IDLE ){
			return;
		}
		if( select_animator == null ){ return; }
		select_animator.Play(m_Idle_anm_name, 0 , 0.0f);
		
	}

	enum e_State
	{
		DELAY_WAIT = 0,
		ACTIVE,
		OTHER_ACTIVE_WAIT, //	他のボタンがアニメ終了するの待ち
		IDLE,
		SELECTED,
		UNSELECTED,
		CLOSE_END,
	}
}
