/*
 * Computes display stats for a weapon and its unit from master tables in ServerCache. The
 * constructors pick a unit rate row and a weapon rate row by level, plus one cost-liberation row
 * per stat. Every property recomputes from these rows on each read, so the Set methods change
 * later results without rebuilding. A total stat is the unit part plus the weapon part after
 * red-star and cost-liberation boosts.
 */
using UnityEngine;
using GameClass;
// パラメータシュミレータ
public class UIParameterSimulator
{
	private WeaponParams m_weapon;
	private UserUnit m_unit;

	private CharacterParamRateTable.ParamRate m_weapon_param_rate;
	private CharacterParamRateTable.ParamRate m_unit_param_rate;

	private WeaponCostLiberationTable.CostLibCount m_cost_lib_hp;
	private WeaponCostLiberationTable.CostLibCount m_cost_lib_atk;
	private WeaponCostLiberationTable.CostLibCount m_cost_lib_def;


	public UIParameterSimulator(WeaponParams _weapon, UserUnit _unit = null, bool _is_initial = false)
	{
		m_weapon = _weapon;
		// Without an explicit unit, the weapon's own unitData supplies the level.
		m_unit = _unit ?? _weapon.unitData;

		if (_is_initial)
		{
			// 初期武器生成用
			m_weapon_param_rate = ServerCache.cacheGameData.weaponParamRateTabel.FindParamRate(1);
		}
		else {
			m_weapon_param_rate = ServerCache.cacheGameData.weaponParamRateTabel.FindParamRate(m_weapon.level);
		}

		// When no unit was passed, ownership decides the level. If no owned unit has the weapon's
		// unit_id, the level-1 rate is used; otherwise the level comes from m_unit, which here is
		// the weapon's unitData, not the found unit u.
		if (_unit == null)
		{
			// unitが渡されなかった場合
			UserUnit u = System.Array.Find(ServerCache.GetHasPlayerUnits(), _user_unit => _user_unit.unit_id == m_weapon.unit_id);
			m_unit_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(u == null ? 1 : m_unit.level);
		}
		else {
			m_unit_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(m_unit.level);
		}

		// 限界突破
		m_cost_lib_hp = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.HP);
		m_cost_lib_atk = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.ATK);
		m_cost_lib_def = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.DEF);
	}

	/// <summary>
	/// Always uses the friend's actual weapon and unit levels; there is no initial-weapon case.
	/// </summary>
	public UIParameterSimulator(FriendData _friend_data)
	{
		m_weapon = _friend_data.leader_weapon;
		m_unit = _friend_data.leader_unit;

		// レベル
		m_weapon_param_rate = ServerCache.cacheGameData.weaponParamRateTabel.FindParamRate(m_weapon.level);
		m_unit_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(m_unit.level);

		// 限界突破
		m_cost_lib_hp = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.HP);
		m_cost_lib_atk = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.ATK);
		m_cost_lib_def = ServerCache.cacheGameData.weaponCostLiberationTable.Get(
			m_weapon, WeaponCostLiberationTable.CostType.DEF);
	}

	public int totalHp
	{
		// Unit part plus weapon part after cost liberation. The ATK and DEF totals follow the same
		// pattern, and totalAllPower adds all three.
		get { return unitHp + weaponHp_costLib; }
	}
	public int totalAtk
	{
		get { return unitAtk + weaponAtk_costLib; }
	}
	public int totalDef
	{
		get { return unitDef + weaponDef_costLib; }
	}

	public int totalBattlePower
	{
		get { return totalAtk; }
	}
	public int totalAllPower
	{
		get { return totalHp + totalAtk + totalDef; }
	}

	/// <summary>キャラHP</summary>
	public int unitHp
	{
		get 
		{
			// Without a unit rate row the unit part is 0. Otherwise it is coefficient / 100 × rate
			// × 1000, rounded up, so a coefficient of 50 at rate 1.5 gives 750.
			return m_unit_param_rate != null ?
				(int)(Mathf.Ceil(ServerCache.cacheGameData.unitBaseCoefHp * 1f / 100f * m_unit_param_rate.param_rate * 1000f))
				: 0; 
		}
	}
	/// <summary>キャラATK</summary>
	public int unitAtk
	{
		get 
		{
			return m_unit_param_rate != null ?
				(int)(Mathf.Ceil(ServerCache.cacheGameData.unitBaseCoefAtk * 1f / 100f * m_unit_param_rate.param_rate * 1000f))
				: 0; 
		}
	}
	/// <summary>キャラDEF</summary>
	public int unitDef
	{
		get
		{
			return m_unit_param_rate != null ?
				(int)(Mathf.Ceil(ServerCache.cacheGameData.unitBaseCoefDef * 1f / 100f * m_unit_param_rate.param_rate * 1000f))
				: 0;
		}
	}

	/// <summary>武器Hp</summary>
	public int weaponHp
	{
		// The result is truncated, not rounded: hp_max 1000 at rate 0.5 gives 500, or 550 with a
		// red-star rate of 10. A missing rate row gives 0.
		get { return m_weapon_param_rate != null ? (int)(m_weapon.hp_max * m_weapon_param_rate.param_rate * (100f + (m_weapon.red_star ? ServerCache.cacheGameData.redStarHpRate : 0f)) / 100f) : 0; }
	}
	/// <summary>武器Atk</summary>
	public int weaponAtk
	{
		get { return m_weapon_param_rate != null ? (int)(m_weapon.atk_max * m_weapon_param_rate.param_rate * (100f + (m_weapon.red_star ? ServerCache.cacheGameData.redStarAtkRate : 0f)) / 100f) : 0; }
	}
	/// <summary>武器Atk属性値</summary>
	public int weaponAtkElem
	{
		// Based on totalAtk, so it already includes the unit's attack. Element type NONE or below
		// gives 0.
		get { return m_weapon.atk_element_type > (int)UnitBase.eUnitElementType.NONE ? (int)(Mathf.Ceil(totalAtk * m_weapon.atk_element_rate)) : 0; }
	}
	/// <summary>武器Atk属性値（割合）</summary>
	public string weaponAtkElemViewParcent
	{
		// A rate of 0.25 becomes "25%". It is produced whatever the element type.
		get { return (int)(Mathf.Round(m_weapon.atk_element_rate * 100f)) + "%"; }
	}
	/// <summary>武器Def</summary>
	public int weaponDef
	{
		get { return m_weapon_param_rate != null ? (int)(m_weapon.def_max * m_weapon_param_rate.param_rate * (100f + (m_weapon.red_star ? ServerCache.cacheGameData.redStarDefRate : 0f)) / 100f) : 0; }
	}

	/// <summary>コストリブ反映時の武器HP</summary>
	public int weaponHp_costLib
	{
		// The liberation bonus is a fraction added to 1, and the product is rounded up; weaponHp
		// 550 with parameter_up 0.5 gives 825.
		get { return (int)Mathf.Ceil(weaponHp * (1f + m_cost_lib_hp.parameter_up)); }
	}
	/// <summary>コストリブ反映時の武器Atk</summary>
	public int weaponAtk_costLib
	{
		get { return (int)Mathf.Ceil(weaponAtk * (1f + m_cost_lib_atk.parameter_up)); }
	}
	/// <summary>コストリブ反映時の武器Atk属性値</summary>
	public int weaponAtkElem_costLib
	{
		// Applies the attack liberation bonus on top of weaponAtkElem, which already includes
		// liberated attack through totalAtk.
		get { return (int)Mathf.Ceil(weaponAtkElem * (1f + m_cost_lib_atk.parameter_up)); }
	}
	/// <summary>コストリブ反映時の武器Def</summary>
	public int weaponDef_costLib
	{
		get { return (int)Mathf.Ceil(weaponDef * (1f + m_cost_lib_def.parameter_up)); }
	}
	
	/// <summary>コストリブ反映時の必要AT</summary>
	public int totalAnimaCost
	{
		get {
			// アニマコスト上昇用レア度
			WeaponCostLiberationTable.Rarity rarity_table = ServerCache.cacheGameData.weaponCostLiberationTable.GetCostLibRarity(m_weapon);
			// アニマコストの上昇割合
			float rate = rarity_table.GetCostUpRate(m_cost_lib_hp.count, m_cost_lib_atk.count, m_cost_lib_def.count);
			// The rarity row turns the three liberation counts into one fractional rate. An
			// anima_cost of 20 with rate 0.5 becomes 30, rounded up.
			return (int)(Mathf.Ceil(m_weapon.anima_cost * (1.0f + rate)));
		}
	}

	/// <summary>
	/// Replaces the unit rate row, so every later property read uses the new level.
	/// </summary>
	public void SetUnitLevel(int _unit_level)
	{
		m_unit_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(_unit_level);
	}

	public void SetWeaponLevel(int _weapon_level)
	{
		m_weapon_param_rate = ServerCache.cacheGameData.weaponParamRateTabel.FindParamRate(_weapon_level);
	}

	public void SetCostLib(int _count, WeaponCostLiberationTable.CostType _type)
	{
		// Only the row for the given stat is replaced, looked up at the given count; any other
		// CostType changes nothing.
		switch (_type)
		{
			case WeaponCostLiberationTable.CostType.HP:
				m_cost_lib_hp = ServerCache.cacheGameData.weaponCostLiberationTable.Get(m_weapon, _type, _count);
				break;
			case WeaponCostLiberationTable.CostType.ATK:
				m_cost_lib_atk = ServerCache.cacheGameData.weaponCostLiberationTable.Get(m_weapon, _type, _count);
				break;
			case WeaponCostLiberationTable.CostType.DEF:
				m_cost_lib_def = ServerCache.cacheGameData.weaponCostLiberationTable.Get(m_weapon, _type, _count);
				break;
		}
	}
}
