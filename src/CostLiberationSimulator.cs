/*
 * Previews what a weapon's stats, anima cost and coin price would be after one more
 * cost-liberation step on HP, attack or defense. The constructor reads the weapon's rarity table
 * once and keeps, for each stat, the next step's entry (coin price and parameter rise) and the
 * cost-up rate that step would bring. The properties then scale the simulated current stats, or
 * the weapon's anima cost, by those stored factors. Because the entries and rates are read only in
 * the constructor, they do not follow later changes to the weapon.
 */
using UnityEngine;

/// <summary>
/// ウエポンのコストリバレーション解除のシミュレーション
/// </summary>
public class CostLiberationSimulator {

	GameClass.WeaponParams m_weapon;
	UIParameterSimulator m_param_simu;
	/// <summary>
	/// Entry for the level one above the weapon's current cost level for that stat; the hasCoin
	/// properties treat a null entry as not affordable.
	/// </summary>
	GameClass.WeaponCostLiberationTable.CostLibCount		m_next_cost_lib_hp;
	GameClass.WeaponCostLiberationTable.CostLibCount		m_next_cost_lib_atk;
	GameClass.WeaponCostLiberationTable.CostLibCount		m_next_cost_lib_def;
	float	m_up_cost_per_hp;
	float	m_up_cost_per_atk;
	float	m_up_cost_per_def;

	public CostLiberationSimulator( GameClass.WeaponParams _weapon ){
		m_weapon = _weapon;
		m_param_simu = new UIParameterSimulator( _weapon, null, false );

		var rarity = ServerCache.cacheGameData.weaponCostLiberationTable.GetCostLibRarity( _weapon );
		m_next_cost_lib_hp  = rarity.Get( _weapon.cost_hp+1, GameClass.WeaponCostLiberationTable.CostType.HP );
		m_next_cost_lib_atk = rarity.Get( _weapon.cost_attack+1, GameClass.WeaponCostLiberationTable.CostType.ATK );
		m_next_cost_lib_def = rarity.Get( _weapon.cost_defense+1, GameClass.WeaponCostLiberationTable.CostType.DEF );
		// Each rate is looked up with only its own cost level raised by one, so costHp, costAtk
		// and costDef each preview a single step and never a combined one.
		m_up_cost_per_hp  = rarity.GetCostUpRate( _weapon.cost_hp+1, _weapon.cost_attack, _weapon.cost_defense );
		m_up_cost_per_atk = rarity.GetCostUpRate( _weapon.cost_hp, _weapon.cost_attack+1, _weapon.cost_defense );
		m_up_cost_per_def = rarity.GetCostUpRate( _weapon.cost_hp, _weapon.cost_attack, _weapon.cost_defense+1 );

	}

	/// <summary>
	/// HP 変化に必要なコストを所持しているか
	/// </summary>
	public bool hasCoinHp { get{ return m_next_cost_lib_hp != null && m_next_cost_lib_hp.need_coin <= ServerCache.cacheUserData.money; } }
	/// <summary>
	/// Atk 変化に必要なコストを所持しているか
	/// </summary>
	public bool hasCoinAtk	{ get{ return m_next_cost_lib_atk != null && m_next_cost_lib_atk.need_coin <= ServerCache.cacheUserData.money; } }
	/// <summary>
	/// Def 変化に必要なコストを所持しているか
	/// </summary>
	public bool hasCoinDef { get{ return m_next_cost_lib_def != null && m_next_cost_lib_def.need_coin <= ServerCache.cacheUserData.money; } }

	/// <summary>
	/// 体力の変化後の数値
	/// </summary>
	public int paramHp {
		get {
			// Example: weaponHp 1001 with parameter_up 0.5 gives 1501.5, which Ceil rounds up to
			// 1502.
			return (int)( Mathf.Ceil(m_param_simu.weaponHp * (1f+m_next_cost_lib_hp.parameter_up)));
		}
	}
	/// <summary>
	/// 攻撃の変化後の数値
	/// </summary>
	public int paramAtk {
		get {
			return (int)(Mathf.Ceil(m_param_simu.weaponAtk * (1f+m_next_cost_lib_atk.parameter_up)));
		}
	}
	/// <summary>
	/// 属性攻撃の変化後の数値
	/// </summary>
	public int paramAtkElem {
		get {
			// Elemental attack uses the ATK step's rise, the same factor as paramAtk.
			return (int)(Mathf.Ceil(m_param_simu.weaponAtkElem * (1f+m_next_cost_lib_atk.parameter_up)));
		}
	}
	/// <summary>
	/// 防御の変化後の数値
	/// </summary>
	public int paramDef {
		get {
			return (int)(Mathf.Ceil(m_param_simu.weaponDef * (1f+m_next_cost_lib_def.parameter_up)));
		}
	}

	/// <summary>
	/// HP変化後のコスト
	/// </summary>
	public int costHp {
		get {
			// Example: anima_cost 21 with a rate of 0.5 gives 31.5, which Ceil rounds up to 32.
			return (int)(Mathf.Ceil(m_weapon.anima_cost * (1f+m_up_cost_per_hp) ));
		}
	}
	/// <summary>
	/// Atk変化後のコスト
	/// </summary>
	public int costAtk {
		get {
			return (int)(Mathf.Ceil(m_weapon.anima_cost * (1f+m_up_cost_per_atk) ));
		}
	}
	/// <summary>
	/// Def変化後のコスト
	/// </summary>
	public int costDef {
		get {
			return (int)(Mathf.Ceil(m_weapon.anima_cost * (1f+m_up_cost_per_def) ));
		}
	}

	// HP変化に必要なコイン数文字列
	public string reqireCoinHp_NF { get{ return m_next_cost_lib_hp.need_coin.ToString("#,0"); } }
	// Atk変化に必要なコイン数文字列
	public string reqireCoinAtk_NF{ get{ return m_next_cost_lib_atk.need_coin.ToString("#,0"); } }
	// Def変化に必要なコイン数文字列
	public string reqireCoinDef_NF{ get{ return m_next_cost_lib_def.need_coin.ToString("#,0"); } }

	/// <summary>
	/// Raw price without digit grouping, for comparing against the player's money.
	/// </summary>
	public int reqireCoinHp { get{ return m_next_cost_lib_hp.need_coin; } }
	public int reqireCoinAtk{ get{ return m_next_cost_lib_atk.need_coin; } }
	public int reqireCoinDef{ get{ return m_next_cost_lib_def.need_coin; } }
		
}
