/*
 * Designation popup that edits only the element filter for cannon weapons. It loads and saves
 * narrow_cannon_weapon in the cached user config, and offers no weapon-type toggles.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupDesignationCannonHero : PopupDesignationHero {
	protected override void OnAwake() {
		m_narrow_param = ServerCache.cacheGameData.userConfig.narrow_cannon_weapon;

		m_buttons	= new Dictionary<UnitItemReduction.eWeaponElement, Transform>(){
			{UnitItemReduction.eWeaponElement.ELEM_NON,		m_obj_element_none		},
			{UnitItemReduction.eWeaponElement.ELEM_FIRE,	m_obj_element_fire		},
			{UnitItemReduction.eWeaponElement.ELEM_WATER,	m_obj_element_Water		},
			{UnitItemReduction.eWeaponElement.ELEM_WOOD,	m_obj_element_wood		},
			{UnitItemReduction.eWeaponElement.ELEM_LIGHT,	m_obj_element_light		},
			{UnitItemReduction.eWeaponElement.ELEM_DARK,	m_obj_element_dark		},
		};
		Draw();
	}
	
	public override void OnPressDoneButton() {
		SoundUtil.PlaySE_PositiveButton();
		// Writes the edited mask to the cannon setting, then runs the yg callback if it is set,
		// then closes.
		ServerCache.cacheGameData.userConfig.narrow_cannon_weapon = m_narrow_param;
		if(yg != null) { yg.Execute(); }
		Close(false);
	}
}
