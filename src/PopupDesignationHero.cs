/*
 * Filter popup that edits a bit mask of weapon types and elements kept in m_narrow_param. OnAwake
 * copies the saved mask from the cached user config and maps each flag to a scene object; Draw
 * then shows each object's On or Off child by testing its flag. Each button flips, sets or clears
 * bits and redraws. Only the done button or the back key writes the mask back to the config and
 * runs the yg callback; the close button drops the edits. Subclasses override OnAwake and
 * OnPressDoneButton to use another saved setting and a smaller set of toggles.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupDesignationHero : PopupController {
	/// <summary>
	/// Names of the children looked up under each mapped toggle object; Draw expects both children
	/// to be present.
	/// </summary>
	const string			SELECT_ON_OBJECT_NAME		= "On";
	const string			SELECT_OFF_OBJECT_NAME		= "Off";

	// 武器タイプ
	[SerializeField] protected Transform			m_obj_weapon_type_arial		= null;
	[SerializeField] protected Transform			m_obj_weapon_type_attacker	= null;
	[SerializeField] protected Transform			m_obj_weapon_type_defender	= null;
	[SerializeField] protected Transform			m_obj_weapon_type_caster	= null;
	[SerializeField] protected Transform			m_obj_weapon_type_shooter	= null;

	// 属性
	[SerializeField] protected Transform			m_obj_element_none			= null;
	[SerializeField] protected Transform			m_obj_element_fire			= null;
	[SerializeField] protected Transform			m_obj_element_Water			= null;
	[SerializeField] protected Transform			m_obj_element_wood			= null;
	[SerializeField] protected Transform			m_obj_element_light			= null;
	[SerializeField] protected Transform			m_obj_element_dark			= null;

	/// <summary>
	/// Flag-to-object map that Draw walks; each subclass builds its own, so only the flags listed
	/// there are drawn.
	/// </summary>
	protected Dictionary<UnitItemReduction.eWeaponElement, Transform>	m_buttons		= null;
	/// <summary>
	/// Working copy of the mask; ALL holds only until OnAwake overwrites it with the saved value.
	/// </summary>
	protected UnitItemReduction.eWeaponElement							m_narrow_param	= UnitItemReduction.eWeaponElement.ALL;

	protected override void Awake() {
		base.Awake();
		// OnAwake runs from Awake, so the map is built and the first draw is done before any
		// button press.
		OnAwake();
	}
	protected virtual void OnAwake() {
		m_narrow_param = ServerCache.cacheGameData.userConfig.narrow_hero;

		m_buttons		= new Dictionary<UnitItemReduction.eWeaponElement, Transform>(){
			{UnitItemReduction.eWeaponElement.WEAPON_ARIAL,	m_obj_weapon_type_arial	},
			{UnitItemReduction.eWeaponElement.WEAPON_ATTACKER,	m_obj_weapon_type_attacker	},
			{UnitItemReduction.eWeaponElement.WEAPON_DEFENDER,	m_obj_weapon_type_defender	},
			{UnitItemReduction.eWeaponElement.WEAPON_CASTER,	m_obj_weapon_type_caster	},
			{UnitItemReduction.eWeaponElement.WEAPON_SHOOTER,	m_obj_weapon_type_shooter	},
			{UnitItemReduction.eWeaponElement.ELEM_NON,			m_obj_element_none			},
			{UnitItemReduction.eWeaponElement.ELEM_FIRE,		m_obj_element_fire			},
			{UnitItemReduction.eWeaponElement.ELEM_WATER,		m_obj_element_Water			},
			{UnitItemReduction.eWeaponElement.ELEM_WOOD,		m_obj_element_wood			},
			{UnitItemReduction.eWeaponElement.ELEM_LIGHT,		m_obj_element_light			},
			{UnitItemReduction.eWeaponElement.ELEM_DARK,		m_obj_element_dark			},
		};
		Draw();
	}
	protected void Draw() {
		foreach(var kvp in m_buttons) {
			var key = kvp.Key;
			var obj = kvp.Value;
			// A key counts as selected when any of its bits is set in the mask. For example, mask
			// FIRE|WATER and key FIRE give a nonzero result, so On is shown.
			var selected = ((int)m_narrow_param & (int)key) > 0;
			// Unassigned scene objects are skipped.
			if(obj) {
				obj.FindChild(SELECT_ON_OBJECT_NAME).gameObject.SetActive(selected);
				obj.FindChild(SELECT_OFF_OBJECT_NAME).gameObject.SetActive(!selected);
			}
		}
	}
	
	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false);
	}

	public void OnPressWeaponArial() {
		SoundUtil.PlaySE_PositiveButton();
		// XOR flips only this bit, so a second press restores the previous mask.
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.WEAPON_ARIAL;
		Draw();
	}
	public void OnPressWeaponAttacker() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.WEAPON_ATTACKER;
		Draw();
	}
	public void OnPressWeaponDefender() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.WEAPON_DEFENDER;
		Draw();
	}
	public void OnPressWeaponCaster() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.WEAPON_CASTER;
		Draw();
	}
	public void OnPressWeaponShooter() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.WEAPON_SHOOTER;
		Draw();
	}
	public void OnPressWeaponAllOn() {
		SoundUtil.PlaySE_PositiveButton();
		// OR sets every bit in ALL_WEAPON and leaves the element bits as they were.
		m_narrow_param = m_narrow_param | UnitItemReduction.eWeaponElement.ALL_WEAPON;
		Draw();
	}
	public void OnPressWeaponAllOff() {
		SoundUtil.PlaySE_PositiveButton();
		// AND with the complement clears only the ALL_WEAPON bits.
		m_narrow_param = m_narrow_param & ~UnitItemReduction.eWeaponElement.ALL_WEAPON;
		Draw();
	}
	public void OnPressElementNone() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_NON;
		Draw();
	}
	public void OnPressElementFire() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_FIRE;
		Draw();
	}
	public void OnPressElementWater() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_WATER;
		Draw();
	}
	public void OnPressElementWood() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_WOOD;
		Draw();
	}
	public void OnPressElementLight() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_LIGHT;
		Draw();
	}
	public void OnPressElementDark() {
		SoundUtil.PlaySE_PositiveButton();
		m_narrow_param = m_narrow_param ^ UnitItemReduction.eWeaponElement.ELEM_DARK;
		Draw();
	}
	public void OnPressElementAllOn() {
		SoundUtil.PlaySE_PositiveButton();
		// Sets every ALL_ELEM bit and keeps the weapon bits.
		m_narrow_param = m_narrow_param | UnitItemReduction.eWeaponElement.ALL_ELEM;
		Draw();
	}
	public void OnPressElementAllOff() {
		SoundUtil.PlaySE_PositiveButton();
		// Clears only the ALL_ELEM bits.
		m_narrow_param = m_narrow_param & ~UnitItemReduction.eWeaponElement.ALL_ELEM;
		Draw();
	}

	public virtual void OnPressDoneButton() {
		SoundUtil.PlaySE_PositiveButton();
		// The mask reaches the cached config only here; closing through OnPressClose keeps the
		// earlier setting.
		ServerCache.cacheGameData.userConfig.narrow_hero = m_narrow_param;
		if(yg != null) { yg.Execute(); }
		Close(false);
	}

	/// <summary>
	/// 戻るボタンは決定扱い
	/// </summary>
	public override bool OnPushBackButton()
	{
		if( !IsOpened() ) { return false; }
		// The back key saves, just like the done button.
		OnPressDoneButton();
		return true;
	}
}
