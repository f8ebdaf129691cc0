/*
 * Plays the result screen after the selected cannon ship is reinforced, comparing its previous and
 * new levels. Load lowers the BGM to a fifth of its volume and remembers the old value. It also
 * builds two cannon models from the same cached ship and reads both levels. IsFinishLoad draws the
 * parameter panels once the popup is not closing. The PlayAnimation methods drive the two models,
 * SetBGMVolumeDefault restores the saved volume, and OnClickSkip jumps the Open animation to its
 * midpoint.
 */
using UnityEngine;

using Quest = GameClass.Quest;
using CannonShipLevel = GameClass.CannonShipLevel;

class PopupReinforceCannonComplete : PopupController
{
	[SerializeField]
	private Transform   m_before_param;
	[SerializeField]
	private Transform	m_after_param;

	[SerializeField]
	private Transform   m_before_cannon_attach;
	[SerializeField]
	private Transform	m_after_cannon_attach;


	private CannonShipLevel m_prev_cannon_level;
	private CannonShipLevel m_next_cannon_level;

    private CannonShip m_prev_cannon;
    private CannonShip m_next_cannon;

	private float m_bgm_volume = 1.0f;

	protected override void Load()
	{
		m_bgm_volume = GlobalObject.Instance.soundManager.GetBgmVolume();
		// For example, a saved volume of 0.8 is lowered to 0.16 until SetBGMVolumeDefault sets 0.8
		// again.
		GlobalObject.Instance.soundManager.SetBgmVolume(m_bgm_volume * 0.2f);

		var cannonList = ServerCache.cacheGameData.userCannonList;
		var userCannon = cannonList.selectCannonShip;

		//変更前後の大砲パラメータの取得
		m_prev_cannon_level = userCannon.prevCannonShipLevel;
		m_next_cannon_level = userCannon.cannonShipLevel;

		// Without a previous level, the before side shows the current level, so both panels match.
		if (m_prev_cannon_level == null) {
			m_prev_cannon_level = m_next_cannon_level;
		}

		m_prev_cannon = new CannonShip(m_before_cannon_attach, userCannon.cannonShip);
		// Both models use the same ship and the same figure; they differ only in attach point and
		// in the animations later played on each.
		m_next_cannon = new CannonShip(m_after_cannon_attach, userCannon.cannonShip);

		m_prev_cannon.SetFigure(userCannon);
		m_next_cannon.SetFigure(userCannon);

		base.Load();
	}

	//ロード待ち
	protected override bool IsFinishLoad()
	{
		if (IsClosingPopup()) {
			return false;
		}

		// The panels are drawn here on the first check made while the popup is not closing, and
		// that check then reports the load as finished.
		DrawParam();
		return true;
	}

	public void OnPressOK()
	{
		SoundUtil.PlaySE_PositiveButton();
        Close(false);
    }

	private void DrawParam()
	{
		// 改造前タレット用
		UIParameterInfoCannon param_before = new UIParameterInfoCannon(m_before_param);
		// The before panel gets no comparison level, while the after panel is compared against the
		// previous level.
		param_before.SetParam(m_prev_cannon_level, null);

		if (m_next_cannon_level != null) {
			// 改造後タレット用
			UIParameterInfoCannon param_after = new UIParameterInfoCannon(m_after_param);
			param_after.SetParam(m_next_cannon_level, m_prev_cannon_level);
		}
	}

	/// <summary>
	/// 改造前タレットのアニメーション
	/// </summary>
	/// <param name="_anim_type"></param>
	public void PlayAnimationBeforeCannon(CannonShip.eAnimationType _anim_type)
	{
		m_prev_cannon.PlayAnimation(_anim_type);
	}

	/// <summary>
	/// 改造後タレットのアニメーション
	/// </summary>
	/// <param name="_anim_type"></param>
	public void PlayAnimationAfterCannon(CannonShip.eAnimationType _anim_type)
	{
		m_next_cannon.PlayAnimation(_anim_type);
	}

	public void PlaySE(SoundInfo.eSeId id)
	{
		SoundUtil.PlaySE(id);
	}

	public void SetBGMVolumeDefault()
	{
		GlobalObject.Instance.soundManager.SetBgmVolume(m_bgm_volume);
	}

	public void OnClickSkip()
	{
		var animator = GetComponent<Animator>();
		var currentState = animator.GetCurrentAnimatorStateInfo(0);

		// The skip works only during the first half of Open. For example, at normalizedTime 0.3
		// the remodeling sound is stopped and playback jumps to 0.5, while at 0.6 the tap does
		// nothing.
		if (currentState.IsName("Open") && currentState.normalizedTime < 0.5f)
		{
			SoundUtil.StopSE(SoundInfo.eSeId.POWER_UP_CANNON_REMODELING, 1.6f);
			animator.Play("Open", 0, 0.5f);
		}
	}

}
