/*
 * Plays tap, hover and idle clips on layer 0 of this GameObject's Animator for click, press,
 * release and drag-out. When the object has no Animator, Awake adds one and gives it a copy of a
 * controller loaded from Resources, so the named states must exist in whichever controller ends up
 * in use.
 */
using UnityEngine;

/// <summary>
/// ボタンのアニメーション制御
/// </summary>
public class ButtonAnimation : GMonoBehaviour
{
	private Animator m_animator;
	[SerializeField] private string m_tap_anm_name = "Tap";

	[SerializeField] private string m_Idle_anm_name = "Idle";
	[SerializeField] private string m_hover_anm_name = "Hover";

	public void OnClick()
	{
		if (!enabled) return;
		if (m_animator == null) return;

		// Tap以外だったら再生する
		if (m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime != 0.0f) {
			if (m_animator.GetCurrentAnimatorStateInfo(0).IsName ("Tap")) {
				return;
			}
		}

		m_animator.Play (m_tap_anm_name,0,0.0f);
	}
	
	public void PlayButtonAnm() {
		OnClick ();
	}

	void Awake(){
		m_animator = gameObject.GetComponent<Animator>();
		if( m_animator==null ) {
			// アニメータを持ってなければアニメータを付ける
			m_animator = gameObject.AddComponent<Animator>();
			// アニメーションは、Uiフォルダにある
			
			m_animator.runtimeAnimatorController = Object.Instantiate(Resources.Load("Ui/CommonUi/Anim/ButtonAnm")) as RuntimeAnimatorController;
		}
	}	
	
	void OnPress(bool isPress) {
		if (isPress) {
			if (m_animator == null) return;
			
			if (m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime != 0.0f) {
				if(m_animator.GetCurrentAnimatorStateInfo(0).IsName ("Hover")) {
					return;
				}
			}


			m_animator.Play (m_hover_anm_name,0,0.0f);
		}
		else {
			if (m_animator == null) return;
			
			// The release returns to Idle once the current animation has reached its end.
			if (m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
				m_animator.Play(m_Idle_anm_name,0,0.0f);
			}
		}
	}
	
	void OnDragOut() {
		if( m_animator!=null && !m_animator.enabled ) {
			return;
		}
		m_animator.Play(m_Idle_anm_name,0,0.0f);
	}
}
