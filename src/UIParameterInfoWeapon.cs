/*
 * Weapon parameter panel on UIParameterInfoBase. Each constructor runs a UIParameterSimulator,
 * either for the weapon or for a friend's leader weapon and unit, and fills the inherited
 * m_label_values so SetLabel can draw them. The stored weapon also drives three cost-liberation
 * pie charts and an air-attack icon. SetCostLib must run first to create the charts; the
 * single-stat preview methods do nothing until it has found all three chart roots.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;


public class UIParameterInfoWeapon : UIParameterInfoBase
{
	private WeaponParams m_weapon;
	private UnitInfoObjectController.HeroCostPieChart m_cost_lib_pie_hp;		// 限界突破ゲージ
	private UnitInfoObjectController.HeroCostPieChart m_cost_lib_pie_atk;		// 限界突破ゲージ
	private UnitInfoObjectController.HeroCostPieChart m_cost_lib_pie_def;		// 限界突破ゲージ
	/// <summary>
	/// With _is_initial, the simulator uses the level-1 weapon rate and the level label shows 1
	/// instead of the weapon's own level.
	/// </summary>
	public UIParameterInfoWeapon(Transform _info, WeaponParams _weapon, bool _is_initial = false)
		: base(_info)
	{
		m_weapon = _weapon;

		UIParameterSimulator sim = new UIParameterSimulator(_weapon, null, _is_initial);
		InitLabelParameter(_weapon, sim, _is_initial);
	}

	public UIParameterInfoWeapon(Transform _info, FriendData _friend_data)
		: base(_info)
	{
		m_weapon = _friend_data.leader_weapon;

		UIParameterSimulator sim = new UIParameterSimulator(_friend_data);
		InitLabelParameter(m_weapon, sim);
	}

	private void InitLabelParameter(WeaponParams _weapon, UIParameterSimulator _param_simu, bool _is_initial = false)
	{
		// Values are stored raw and formatted later by SetLabel. The HP, ATK and DEF entries are
		// integers because the base class parses those types with int.Parse.
		Dictionary<eLabelType, object> label_values = new Dictionary<eLabelType, object>();

		label_values.Add(eLabelType.NAME, _weapon.name);

		label_values.Add(eLabelType.WEAPON_LEVEL_NOW, _is_initial ? 1 : _weapon.level);
		label_values.Add(eLabelType.WEAPON_LEVEL_MAX, _weapon.level_max);

		label_values.Add(eLabelType.HP_NOW, _param_simu.totalHp);				
		label_values.Add(eLabelType.HP_ORIGIN, _param_simu.unitHp);

		label_values.Add(eLabelType.ATK_NOW, _param_simu.totalAtk);
		label_values.Add(eLabelType.ATK_ORIGIN, _param_simu.unitAtk);

		label_values.Add(eLabelType.ATK_ELEM_NOW, _param_simu.weaponAtkElemViewParcent);
		// The elemental origin is a fixed 0. The ether-cost pair and the liberation-count pair
		// each hold the same value in NOW and ORIGIN.
		label_values.Add(eLabelType.ATK_ELEM_ORIGIN, 0);
		label_values.Add(eLabelType.ATK_ELEM_NAME, _weapon.elementName);

		label_values.Add(eLabelType.ARCANA_NAME, _weapon.arcanaName);

		label_values.Add(eLabelType.ABILITY_TYPE_NAME, _weapon.categoryName);

		label_values.Add(eLabelType.DEF_NOW, _param_simu.totalDef);
		label_values.Add(eLabelType.DEF_ORIGIN, _param_simu.unitDef);
		
		label_values.Add(eLabelType.COST_ETHER_NOW, _param_simu.totalAnimaCost);
		label_values.Add(eLabelType.COST_ETHER_ORIGIN, _param_simu.totalAnimaCost);

		label_values.Add(eLabelType.WEAPON_COST_LIB_RELEASE_NOW, _weapon.remainCostLiberationCount);
		label_values.Add(eLabelType.WEAPON_COST_LIB_RELEASE_ORIGIN, _weapon.remainCostLiberationCount);

		label_values.Add(eLabelType.GENDER, ParameterTextLoader.GetParameterText_GenderType(_weapon.gender));

		m_label_values = label_values;
	}

	public void SetCostLib()
	{
		Transform hp_parent = ParseObject<Transform>(PATH_COSTLIB_HP);
		Transform atk_parent = ParseObject<Transform>(PATH_COSTLIB_ATK);
		Transform def_parent = ParseObject<Transform>(PATH_COSTLIB_DEF);
		// Charts are created only when all three roots exist. Otherwise the fields stay null and
		// every SetCostLib_*Up call does nothing.
		if (hp_parent != null && atk_parent != null && def_parent != null)
		{
			m_cost_lib_pie_hp = new UnitInfoObjectController.HeroCostPieChart(hp_parent);
			m_cost_lib_pie_atk = new UnitInfoObjectController.HeroCostPieChart(atk_parent);
			m_cost_lib_pie_def = new UnitInfoObjectController.HeroCostPieChart(def_parent);

			m_cost_lib_pie_hp.SetActive_Level(m_weapon.cost_hp);
			m_cost_lib_pie_atk.SetActive_Level(m_weapon.cost_attack);
			m_cost_lib_pie_def.SetActive_Level(m_weapon.cost_defense);
		}
	}
	public void SetCostLib_HpUp()
	{
		if (m_cost_lib_pie_hp != null && m_cost_lib_pie_atk != null && m_cost_lib_pie_def != null)
		{
			// Previews one more HP liberation by passing cost_hp + 1 to SetActive_ReqestLevel,
			// while the other two charts are redrawn at their current counts. The ATK and DEF
			// variants follow the same pattern.
			m_cost_lib_pie_hp.SetActive_ReqestLevel(m_weapon.cost_hp + 1);
			m_cost_lib_pie_atk.SetActive_Level(m_weapon.cost_attack);
			m_cost_lib_pie_def.SetActive_Level(m_weapon.cost_defense);
		}
	}
	public void SetCostLib_AtkUp()
	{
		if (m_cost_lib_pie_hp != null && m_cost_lib_pie_atk != null && m_cost_lib_pie_def != null)
		{
			m_cost_lib_pie_hp.SetActive_Level(m_weapon.cost_hp);
			m_cost_lib_pie_atk.SetActive_ReqestLevel(m_weapon.cost_attack + 1);
			m_cost_lib_pie_def.SetActive_Level(m_weapon.cost_defense);
		}
	}
	public void SetCostLib_DefUp()
	{
		if (m_cost_lib_pie_hp != null && m_cost_lib_pie_atk != null && m_cost_lib_pie_def != null)
		{
			m_cost_lib_pie_hp.SetActive_Level(m_weapon.cost_hp);
			m_cost_lib_pie_atk.SetActive_Level(m_weapon.cost_attack);
			m_cost_lib_pie_def.SetActive_ReqestLevel(m_weapon.cost_defense + 1);
		}
	}

	// 空中攻撃の有無
	public void SetActiveAirAttackIcon(bool _active)
	{
		GameObject icon_obj = ParseObject<GameObject>(PATH_AIRATTACK + ICON_AIRATTACK);
		if (icon_obj == null)
			return;

		icon_obj.SetActive(_active);
	}
	public void SetActiveAirAttackIcon()
	{
		// Without a weapon, the icon is left as it is.
		if (m_weapon == null)
			return;

		SetActiveAirAttackIcon(m_weapon.CanAttackFly());
	}
}
