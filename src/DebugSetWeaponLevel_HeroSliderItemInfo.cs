/*
 * Drives a single debug slider for a unit's level. It sets the slider from a unit or to its
 * minimum, and passes slider changes to the shared parameter simulator and its redraw, in the same
 * way as the weapon slider panel.
 */
using UnityEngine;

public class DebugSetWeaponLevel_HeroSliderItemInfo : MonoBehaviour
{
	[SerializeField]
	private DebugSetWeaponLevel_SliderItem	m_slider_hero_level;

	private bool m_is_active = true;
	public bool activeSelf
	{
		get { return this.m_is_active; }
	}
	public DebugSetWeaponLevel_SliderItem	sliderHeroLevel
	{
		get { return this.m_slider_hero_level; }
	}
	
	/// <summary>
	/// The range is fixed at 1 to 40 for every unit. A level outside it leaves the slider position
	/// unchanged.
	/// </summary>
	public void		SetUnitData(GameClass.UserUnit _unit)
	{
		if(m_slider_hero_level != null)
		{
			m_slider_hero_level.SetValue(_unit.level, 1, 40);
		}
	}
	public void		SetAllUnit()
	{
		if(m_slider_hero_level != null)
		{
			m_slider_hero_level.SetValue(1, 1, 40);
		}
	}
	public void		SetActive(bool _flag)
	{
		this.m_is_active = _flag;

		if(m_slider_hero_level != null)
		{
			m_slider_hero_level.gameObject.SetActive(m_is_active);
		}
	}
	
	public void		OnChangeClassLevel()
	{
		if(DebugSetWeaponLevel_ClassInfo.instance.paramSimu != null)
		{
			DebugSetWeaponLevel_ClassInfo.instance.paramSimu.SetUnitLevel(m_slider_hero_level.current);
			DebugSetWeaponLevel_ClassInfo.instance.DrawPramSimu();
		}
	}
}
