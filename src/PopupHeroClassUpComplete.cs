/*
 * Shows the result screen after a weapon class up. Load takes the selected weapon, preferring the
 * one held by ClassPowerUpManager, builds a hidden battle unit, attaches a voice controller and
 * plays a sound effect. Once IsFinishLoad is reached while the popup is not closing, DrawParam
 * fills the before panel with stats simulated one level lower and the after panel with the current
 * level. While the popup animator is in its "Open" state, Update waits for that state to end and
 * then switches the unit to its win pose and joyful face; the skip button jumps Open to its end.
 * The done and back buttons close the popup and ask the manager to reopen the class-up popup.
 */
using GameClass;
using UnityEngine;

public class PopupHeroClassUpComplete : PopupController
{
	/// <summary> ユニット表示の親 </summary>
	[SerializeField]
	Transform m_battle_unit_obj;

	/// <summary> 変化前のパラメータ </summary>
	[SerializeField]
	Transform m_before_param_obj;

	/// <summary> 変化後のパラメーター </summary>
	[SerializeField]
	Transform m_after_param_obj;

	UIBattleUnit m_battle_unit;

	UIParameterInfoWeapon m_param_before;
	UIParameterInfoWeapon m_param_after;

	WeaponParams m_select_weapon;

	VoiceSoundController m_voice_sound_controller;
	bool m_played_voice = false;

    /// <summary>
    ///  データセット
    /// </summary>
    /// <param name="_arg"></param>
    public override void SetData(object _arg)
    {
        base.SetData(_arg);
        // The cast throws if the argument is not a WeaponParams; Load may still replace this value
        // with the manager's selection.
        m_select_weapon = (WeaponParams)_arg;
    }

	/// <summary>
	/// 武器強化本体をロードさせます。
	/// </summary>
	protected override void Load()
	{
		if(ClassPowerUpManager.instance != null)
		{
			// When the manager exists, its selected weapon overrides whatever SetData stored.
			m_select_weapon = ClassPowerUpManager.instance.selectWeaponData;
		}
		IconItem.LoadFrame();

		m_battle_unit = new UIBattleUnit (m_battle_unit_obj, m_select_weapon);
		m_battle_unit.SetActive (false);
		m_battle_unit.Load (true);

		base.Load();

		m_voice_sound_controller = gameObject.AddComponent<VoiceSoundController>();
		// The voice path pads unit_id to four digits, so unit_id 12 gives
		// "Sounds/VOICE/Unit/0012".
		if(m_voice_sound_controller != null) m_voice_sound_controller.Init(m_select_weapon.weapon_id, "Sounds/VOICE/Unit/" + m_select_weapon.unit_id.ToString("D4"));
		SoundUtil.PlaySE(SoundInfo.eSeId.POWER_UP_WEAPON_LEVEL);
	}
	
	/// <summary>
	/// 武器強化本体のロードをチェック
	/// </summary>
	protected override bool IsFinishLoad()
	{
		// Parameters are drawn only when the popup is not closing, because DrawParam runs here
		// just before reporting the load as finished.
		if( IsClosingPopup() == true )
		{
			return false;
		}
		DrawParam();
		return true;
	}

	public void OnPressDone()
	{
		SoundUtil.PlaySE_PositiveButton();
		Close( false, new EventDelegate(() => {
			if(ClassPowerUpManager.instance != null) ClassPowerUpManager.instance.OpenClassUpPopup();
        }));
	}
	
	/// <summary>
	/// 戻るボタンを制御します。
	/// </summary>
	/// <returns></returns>
	public override bool OnPushBackButton()
	{
		if( IsOpened() == false )
		{
			return false;
		}
		OnPressDone();
		return true;
	}

	/// <summary>
	/// パラメータ表示
	/// </summary>
	void DrawParam ()
	{
		// True when the new level is a multiple of the liberation denominator; with a denominator
		// of 5, level 10 gives true and level 11 gives false.
		bool is_costlib = ((m_select_weapon.level) % OKUtility.COST_LIBERATION_DENOMINATOR == 0);
		UIParameterSimulator help = new UIParameterSimulator(m_select_weapon, null, false);
		
		// The same simulator is reused for both panels, so every before label must be read before
		// the level is moved forward again.
		help.SetWeaponLevel (m_select_weapon.level - 1);
		m_param_before = new UIParameterInfoWeapon (m_before_param_obj, m_select_weapon, false);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, m_select_weapon.level - 1);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX, null);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.HP_NOW, help.weaponHp_costLib);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_NOW, help.weaponAtk_costLib);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.DEF_NOW, help.weaponDef_costLib);
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.COST_ETHER_NOW, help.totalAnimaCost);
		// At a liberation level the before panel shows one fewer remaining release than the weapon
		// now has; otherwise both values match.
		m_param_before.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, is_costlib ? m_select_weapon.remainCostLiberationCount - 1 : m_select_weapon.remainCostLiberationCount);
		m_param_before.SetCostLib ();

		help.SetWeaponLevel (m_select_weapon.level);
		m_param_after = new UIParameterInfoWeapon (m_after_param_obj, m_select_weapon, false);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, null);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX, null);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.HP_NOW, help.weaponHp_costLib);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.ATK_NOW, help.weaponAtk_costLib);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.DEF_NOW, help.weaponDef_costLib);
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.COST_ETHER_NOW, help.totalAnimaCost);
		// The after panel gets a colour for this label rather than a count, and that colour is
		// highlighted only when a liberation level was reached.
		m_param_after.SetLabel (UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, is_costlib ? OKUtility.COLOR_PARAM_UP : OKUtility.COLOR_PARAM_NORMAL);

	}

	/// <summary>
	/// ユニットをアニメーションさせる
	/// </summary>
	public void AnimatorUnitMove ()
	{
		// Each animation call restarts its state from normalized time 0 on layer 0.
		m_battle_unit.animator.Play ("Btl_Move", 0, 0f);
	}

	public void AnimatorUnitIdle ()
	{
		m_battle_unit.animator.Play ("Btl_Idle", 0, 0f);
	}

	public void AnimatorUnitWin ()
	{
		m_battle_unit.animator.Play ("Btl_Win", 0, 0f);
		// The win pose is always paired with the joyful face.
		FaceChangeDelight();
	}

	public void PlayClassUpVoice()
	{
		// The flag makes the voice play at most once, whether skip or the animation triggers it
		// first.
		if(m_played_voice) return;

		if(m_voice_sound_controller != null) m_voice_sound_controller.PlayVoice(VoiceSoundController.VoiceId.GROW_LEVEL_UP, true);
		m_played_voice = true;
	}

	/// <summary>
	/// 演出が終わったかどうか
	/// </summary>
	public bool IsFinishClassUpEffect ()
	{
		// Finished means the popup animator is not in Open, or Open's normalizedTime has reached
		// 1.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Open")){
			if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 演出スキップボタン
	/// </summary>
	public void OnClickSkipButton ()
	{
		if (IsFinishClassUpEffect())
			return;

		// Jumping to normalized time 1 makes IsFinishClassUpEffect return true, so the next Update
		// switches the unit to its win pose.
		animator.Play ("Open", 0, 1f);
		PlayClassUpVoice();
	}

	void UpdateForOpenAnimation ()
	{
		if (!IsFinishClassUpEffect())
			return;
		
		// Checking the current state keeps Btl_Win from restarting at time 0 on every frame.
		if (!m_battle_unit.animator.GetCurrentAnimatorStateInfo(0).IsName("Btl_Win")) {
			m_battle_unit.animator.Play ("Btl_Win", 0, 0f);
			FaceChangeDelight();
		}
	}

	public override void Update()
	{
		base.Update();

		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Open")){
			UpdateForOpenAnimation ();
		}
	}

	private void FaceChangeDelight()
	{
		// Includes inactive children; under every transform named "Head", only direct children
		// named FaceJoy are shown and those named Face are hidden.
		Transform[] trans = GetComponentsInChildren<Transform>(true);
		foreach( Transform t in trans )
		{
			if (t.name != "Head") continue;

			foreach (Transform child in t)
			{
				if (child.name == "FaceJoy")
				{
					child.gameObject.SetActive (true);
				}
				if (child.name == "Face")
				{
					child.gameObject.SetActive (false);
				}
			}

		}
	}
}
