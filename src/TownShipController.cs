/*
 * Sequences a ship's animations through three phases. StartMove plays Sailing in Start; Update
 * plays Return when Sailing ends, then Loop_Sailing when Return ends, reaching End, which
 * isPhaseEnd reports. ChangeState(Back) skips straight to Return, and EraseCargo or HaveCargo swap
 * the idle loop without touching the phase.
 */
using UnityEngine;

public class TownShipController : MonoBehaviour
{
	public enum ePhase
	{
		Start,  // 開始
		Back,   // 帰還中
		End,
	}

	private const string ANIM_STAY_NO_CARGO = "Loop_Return";
	private const string ANIM_STAY_HAVE_CARGO = "Loop_Sailing";	// 「船」


	private const string ANIM_DEPARTURE = "Sailing";	// 「帆」
	private const string ANIM_BACK = "Return";	// 帰還
	
	Animator m_animator;

	string m_request_anim_state = string.Empty;

	/// <summary>
	/// Starts in End, so Update does nothing until StartMove or ChangeState is called.
	/// </summary>
	ePhase m_phase = ePhase.End;

	public bool isPhaseEnd { get { return (m_phase == ePhase.End); } }

	public void ChangeState(ePhase _state)
	{
		m_phase = _state;

		switch (m_phase)
		{
		case ePhase.Back:
			PlayAnim(ANIM_BACK);
			break;
		}
	}

	void Awake() 
	{
		m_animator = gameObject.GetComponentInChildren<Animator>();
	}

	void Update()
	{
		if (m_phase != ePhase.End)
		{
			switch (m_phase)
			{
			case ePhase.Start:
				if (IsEndAnim() == true)
				{
					PlayAnim(ANIM_BACK);
					m_phase = ePhase.Back;
				}
				break;

			case ePhase.Back:
				if (IsEndAnim())
				{
					PlayAnim(ANIM_STAY_HAVE_CARGO);
					 m_phase = ePhase.End;
				}
				break;

			}
		}

	}

	// アニメーション
	private void PlayAnim(string stateName)
	{
		if (m_animator != null)
		{
			m_animator.Play(stateName);
			// The requested name is stored only when an animator exists, so IsEndAnim can compare
			// against it.
			m_request_anim_state = stateName;
		}
	}

	public void StartMove()
	{
		PlayAnim(ANIM_DEPARTURE);
		m_phase = ePhase.Start;
	}

	public void EraseCargo()
	{
		PlayAnim(ANIM_STAY_NO_CARGO);	// 荷物なし待機アニメーション
	}

	public void HaveCargo()
	{
		PlayAnim(ANIM_STAY_HAVE_CARGO);
	}

	public bool IsEndAnim()
	{
		// True once the requested state has played through; false while the animator is still in
		// another state, such as before Play takes effect. With no animator it returns true, so
		// the phases advance on consecutive frames.
		if (m_animator != null)
		{
			AnimatorStateInfo anim_state_info = m_animator.GetCurrentAnimatorStateInfo(0);
			if (anim_state_info.IsName(m_request_anim_state))
			{
				return (anim_state_info.normalizedTime >= 1f);
			}
			return false;
		}
		return true;
	}
}
