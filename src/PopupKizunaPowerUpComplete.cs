/*
 * Shows the result of a kizuna skill level-up for the weapon in selectWeaponData: the levels
 * before and after, the skill icon, name and description, the unit view, and a sound effect. The
 * popup's own Animator plays an "Open" state, and the public Animator* methods switch the unit
 * between its move, idle and win clips. Update polls every frame and starts the unit's win clip
 * once Open has finished. OnClickSkip jumps Open to its end. m_shot_voice makes sure a skip plays
 * the GROW_ENHANCE voice only if the idle step has not already played it.
 */
using UnityEngine;
using System;
using GameClass;

public class PopupKizunaPowerUpComplete : PopupController
{

	// 参照オブジェクト
	[SerializeField] private UISprite m_kizuna_skill_icon;
	[SerializeField] private UILabel m_skill_rise_point;
	[SerializeField] private UILabel m_before_level;
	[SerializeField] private UILabel m_after_level;
	[SerializeField] private UILabel m_kizuna_skill_name;
	[SerializeField] private UILabel m_kizuna_skill_text;
	[SerializeField] private Transform m_battle_unit_obj;

	// 旋律装備ユニットビュー
	private UIBattleUnit m_battle_unit;

	// アニメーター
	private Animator m_animator;

	// ボイス再生を行ったかどうか
	private bool m_shot_voice;

	// ロード時の処理
	protected override void Load()
	{
		base.Load();

		// アニメーター取得
		m_animator = gameObject.GetComponent<Animator>();

		// 武器情報
		WeaponParams weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;

		// ステータスの描画
		m_skill_rise_point.text = 1.ToString();
		// The rise is fixed at 1, so the before level is the current level minus one, e.g. a
		// current level of 5 shows "4" and "5".
		m_before_level.text = (weapon.kizuna_skill_level-1).ToString();
		m_after_level.text = weapon.kizuna_skill_level.ToString();

		// スキルデータの取得
		if (weapon.kizuna_skill_id != 0)
		{
			// The skill is looked up by id in the cached skill_ability_datas. With an id of 0 this
			// block is skipped, and the icon, name and description keep their prefab contents.
			SkillAbilityInfo skillAbilityData = Array.Find(ServerCache.cacheGameData.skill_ability_datas, x => x.id == weapon.kizuna_skill_id);
			// 絆スキルアイコン
			UIKizunaSkill kizunaSkill = new UIKizunaSkill(m_kizuna_skill_icon.parent.transform);
			kizunaSkill.SetIconSprite(m_kizuna_skill_icon);
			kizunaSkill.SetSkillIcon(weapon);
			// 絆スキル名
			m_kizuna_skill_name.text = skillAbilityData.name;
			// 絆スキル説明
			m_kizuna_skill_text.text = skillAbilityData.desc;
		}

		// 旋律装備ユニット
		m_battle_unit = new UIBattleUnit(m_battle_unit_obj, weapon);
		// The unit is loaded and shown at once, unlike the selection popup, which waits a frame.
		m_battle_unit.Load(true);
		m_battle_unit.SetView(true);

		// SE再生
		SoundUtil.PlaySE(SoundInfo.eSeId.POWER_UP_WEAPON_LEVEL);

		// ボイス再生を行っていない状態に
		m_shot_voice = false;

	}

	// 完了
	public void OnClickDone()
	{
		// Voices are stopped after Close, which cuts off a GROW_ENHANCE voice that is still
		// playing.
		SoundUtil.PlaySE_PositiveButton();
		Close();

		// ボイスを止める
		SoundUtil.StopAllVoice();
	}

	// 戻るボタン
	public override bool OnPushBackButton()
	{
		if (IsOpened() == false)
		{
			return false;
		}
		OnClickDone();
		return true;
	}

	/** ユニットの進軍アニメーション */
	public void AnimatorUnitMove()
	{
		m_battle_unit.animator.Play("Btl_Move");
	}

	/** ユニットの待機アニメーション */
	public void AnimatorUnitIdle()
	{
		// Sets m_shot_voice so that a later skip does not play the same voice a second time.
		m_battle_unit.PlayVoice(VoiceSoundController.VoiceId.GROW_ENHANCE);
		m_shot_voice = true;
		m_battle_unit.animator.Play("Btl_Idle");
	}

	/** ユニットの勝利アニメーション */
	public void AnimatorUnitWin()
	{
		m_battle_unit.animator.Play("Btl_Win");
	}

	/** アニメーションのスキップ(画面タップ) */
	public void OnClickSkip()
	{
		// Without an Animator on this object, skipping does nothing at all. Otherwise every tap
		// plays the unit's win clip, and only an unfinished Open state is forced to its end.
		if (m_animator == null)
		{
			return;
		}

		// アニメーションステートの取得
		AnimatorStateInfo currentState = m_animator.GetCurrentAnimatorStateInfo(0);

		// アニメーションの終了
		AnimatorUnitWin();

		// 演出が開始しているかどうか
		if (currentState.IsName("Open") == true && currentState.normalizedTime < 1)
		{
			// 演出を終了する
			m_animator.Play("Open", 0, 1);

			// ボイスを再生していないかどうか
			if (m_shot_voice == false)
			{
				// Reached only when Open was cut short before the idle step set m_shot_voice.
				m_battle_unit.PlayVoice(VoiceSoundController.VoiceId.GROW_ENHANCE);
				m_shot_voice = true;
			}
		}
	}

	/** アニメーションが終了したときに勝利アニメーションを再生する */
	private void WinAnimationCheck()
	{
		if (m_animator == null)
		{
			return;
		}

		// アニメーションステートの取得
		AnimatorStateInfo currentState = m_animator.GetCurrentAnimatorStateInfo(0);

		// Waits until the Open state's normalizedTime passes 1, e.g. 0.98 keeps waiting and 1.02
		// proceeds.
		if (currentState.IsName("Open") == false || currentState.normalizedTime <= 1)
		{
			return;
		}

		// Starts Btl_Win only when the unit is not already in it, so the per-frame check does not
		// restart the clip.
		if (m_battle_unit.animator.GetCurrentAnimatorStateInfo(0).IsName("Btl_Win") == false)
		{
			AnimatorUnitWin();
		}
	}

	// 更新処理
	public override void Update()
	{
		// WinAnimationCheck runs every frame after the base update.
		base.Update();

		// アニメーションがすべて終了したかどうか
		WinAnimationCheck();
	}
}
