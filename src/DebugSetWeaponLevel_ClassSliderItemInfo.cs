/*
 * Binds five debug sliders to a weapon's class level, its three cost values and its kizuna level,
 * and feeds slider changes into the shared parameter simulator. SetWeaponData or SetAllWeapon sets
 * each slider's range and position. The OnChange handlers read a slider's current value, push it
 * into DebugSetWeaponLevel_ClassInfo.instance.paramSimu and then ask that same instance to redraw.
 * Each slider reference is optional in the setup methods, so an unassigned one is simply skipped.
 */
using UnityEngine;

public class DebugSetWeaponLevel_ClassSliderItemInfo : MonoBehaviour
{
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_class_level;
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_cost_hp;
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_cost_atk;
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_cost_def;
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_kizuna_level;

	/// <summary>
	/// Holds the last SetActive flag and starts true; activeSelf reports this field, not the state
	/// of this component's own GameObject.
	/// </summary>
	private bool m_is_active = true;
	public bool activeSelf
	{
		get { return this.m_is_active; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderClassLevel
	{
		get { return this.m_slider_class_level; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderCostHp
	{
		get { return this.m_slider_cost_hp; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderCostAtk
	{
		get { return this.m_slider_cost_atk; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderCostDef
	{
		get { return this.m_slider_cost_def; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderKizunaLevel
	{
		get { return this.m_slider_kizuna_level; }
	}

	/// <summary>
	/// Ranges are fixed here: class level runs from 1 to the weapon's level_max, each cost from 0
	/// to 3, and kizuna level from 1 to 99. The slider setter ignores out-of-range values, so a
	/// level of 45 with level_max 40 leaves the slider where it was, and the label shows whatever
	/// that old position yields under the new maximum.
	/// </summary>
	public void		SetWeaponData(GameClass.WeaponParams _weapon)
	{
		if(m_slider_class_level != null)
		{
			m_slider_class_level.SetValue(_weapon.level, 1, _weapon.level_max);
		}

		if(m_slider_cost_hp != null)
		{
			m_slider_cost_hp.SetValue(_weapon.cost_hp, 0, 3);
		}

		if(m_slider_cost_atk != null)
		{
			m_slider_cost_atk.SetValue(_weapon.cost_attack, 0, 3);
		}

		if(m_slider_cost_def != null)
		{
			m_slider_cost_def.SetValue(_weapon.cost_defense, 0, 3);
		}

		if(m_slider_kizuna_level != null)
		{
			m_slider_kizuna_level.SetValue(_weapon.kizuna_skill_level, 1, 99);
		}
	}
	/// <summary>
	/// Resets every slider to its minimum. Unlike SetWeaponData, the class level range is a fixed 1
	/// to 40 rather than a weapon's own maximum.
	/// </summary>
	public void		SetAllWeapon()
	{
		if(m_slider_class_level != null)
		{
			m_slider_class_level.SetValue(1, 1, 40);
		}
	 
		if(m_slider_cost_hp != null)
		{
			m_slider_cost_hp.SetValue(0, 0, 3);
		}
	 
		if(m_slider_cost_atk != null)
		{
			m_slider_cost_atk.SetValue(0, 0, 3);
		}
	 
		if(m_slider_cost_def != null)
		{
			m_slider_cost_def.SetValue(0, 0, 3);
		}

		if(m_slider_kizuna_level != null)
		{
			m_slider_kizuna_level.SetValue(1, 1, 99);
		}
	}
	/// <summary>
	/// The flag is stored before any slider is toggled, so activeSelf reports the requested state
	/// even when some sliders are unassigned.
	/// </summary>
	public void		SetActive(bool _flag)
	{
		this.m_is_active = _flag;

		if(m_slider_class_level != null)
		{
			m_slider_class_level.gameObject.SetActive(m_is_active);
		}
		
		if(m_slider_cost_hp != null)
		{
			m_slider_cost_hp.gameObject.SetActive(m_is_active);
		}
		
		if(m_slider_cost_atk != null)
		{
			m_slider_cost_atk.gameObject.SetActive(m_is_active);
		}
		
		if(m_slider_cost_def != null)
		{
			m_slider_cost_def.gameObject.SetActive(m_is_active);
		}
		
		if(m_slider_kizuna_level != null)
		{
			m_slider_kizuna_level.gameObject.SetActive(m_is_active);
		}
	}
	
	/// <summary>
	/// Does nothing while the simulator is null. Otherwise the redraw follows the set, so the
	/// display reflects the new level.
	/// </summary>
	public void		OnChangeClassLevel()
	{
		if(DebugSetWeaponLevel_ClassInfo.instance.paramSimu != null)
		{
			DebugSetWeaponLevel_ClassInfo.instance.paramSimu.SetWeaponLevel(m_slider_class_level.current);
			DebugSetWeaponLevel_ClassInfo.instance.DrawPramSimu();
		}
	}
	/// <summary>
	/// The three cost handlers differ only in which slider they read and which CostType they pass
	/// to SetCostLib.
	/// </summary>
	public void		OnChangeCostHp()
	{
		if(DebugSetWeaponLevel_ClassInfo.instance.paramSimu != null)
		{
			DebugSetWeaponLevel_ClassInfo.instance.paramSimu.SetCostLib(m_slider_cost_hp.current, 
			                                                            GameClass.WeaponCostLiberationTable.CostType.HP);
			
			DebugSetWeaponLevel_ClassInfo.instance.DrawPramSimu();
		}
	}
	public void		OnChangeCostAtk()
	{
		if(DebugSetWeaponLevel_ClassInfo.instance.paramSimu != null)
		{
			DebugSetWeaponLevel_ClassInfo.instance.paramSimu.SetCostLib(m_slider_cost_atk.current, 
			                                                            GameClass.WeaponCostLiberationTable.CostType.ATK);
			DebugSetWeaponLevel_ClassInfo.instance.DrawPramSimu();
		}
	}
	public void		OnChangeCostDef()
	{
		if(DebugSetWeaponLevel_ClassInfo.instance.paramSimu != null)
		{
			DebugSetWeaponLevel_ClassInfo.instance.paramSimu.SetCostLib(m_slider_cost_def.current, 
			                                                            GameClass.WeaponCostLiberationTable.CostType.DEF);
			DebugSetWeaponLevel_ClassInfo.instance.DrawPramSimu();
		}
	}
}
