/*
 * Designation popup for ground weapons that loads and saves narrow_ground_weapon. It maps four
 * weapon types, all except arial, plus the six elements to their toggle objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupDesignationGroundHero : PopupDesignationHero {
	protected override void OnAwake() {
		m_narrow_param = ServerCache.cacheGameData.userConfig.narrow_ground_weapon;

		// Draw walks only the keys listed here, so the arial object keeps whatever On/Off state
		// the scene gives it.
		m_buttons = new Dictionary<UnitItemReduction.eWeaponElement, Transform>() {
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

	public override void OnPressDoneButton() {
		SoundUtil.PlaySE_PositiveButton();
		// Only the ground setting is written; narrow_hero is left unchanged.
		ServerCache.cacheGameData.userConfig.narrow_ground_weapon = m_narrow_param;
		if(yg != null) { yg.Execute(); }
		Close(false);
	}
}
