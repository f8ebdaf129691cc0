/*
 * Fills the hero info panel for a user unit. The constructor looks up the parameter-rate rows for
 * the current and next level and computes how much experience is still needed. It then stores
 * defaults for the name, level, max level and remaining experience, which the base SetLabel calls
 * use. SetHeroExpGauge fills the level gauge from the same two rows. In initial mode the unit is
 * shown as level 1 of 10.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class UICharacterInfoHero : UICharacterInfoBase
{
	// --------------------------------------
	// member
	// --------------------------------------
    private UserUnit m_unit;
	private CharacterParamRateTable.ParamRate m_next_param_rate;
	private CharacterParamRateTable.ParamRate m_current_param_rate;
	private bool m_is_initial = false;

    private readonly int DEFAULT_LEVEL = 1;
    private readonly int DEFAULT_LEVEL_MAX = 10;

	// --------------------------------------
	// methods
	// public
	// --------------------------------------
	// constructor
    public UICharacterInfoHero(Transform _info, UserUnit _unit, bool _is_initial = false) : base(_info)
    {
        m_unit = _unit;
        int remain_exp = 0;
		m_is_initial = _is_initial;

		if (_is_initial) {
			// Initial mode ignores the unit's level and uses the rows for levels 1 and 2.
			m_next_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(2);
			m_current_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(1);
			remain_exp = m_next_param_rate != null ? m_next_param_rate.need_total_exp : 0;
		} else {
			m_next_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(m_unit.level + 1);
			m_current_param_rate = ServerCache.cacheGameData.unitParamRateTabel.FindParamRate(m_unit.level);
			// Remaining experience is the next level's total requirement minus the unit's
			// experience: 500 needed with 320 held gives 180. It is 0 at max level or when there
			// is no next row.
			remain_exp = m_next_param_rate != null ? m_next_param_rate.need_total_exp - m_unit.exp : 0;
			remain_exp = (m_unit.level == m_unit.level_max) ? 0 : remain_exp;
		}

		m_label_values = new Dictionary<eLabelType, object>() {
            { eLabelType.NAME,             m_unit.name },
			{ eLabelType.LEVEL_NOW,        (m_unit.level == 0 || _is_initial) ? DEFAULT_LEVEL :  m_unit.level },
            { eLabelType.LEVEL_MAX,        (m_unit.level_max == 0 || _is_initial) ? DEFAULT_LEVEL_MAX : m_unit.level_max },
            { eLabelType.LEVEL_REMAIN_EXP, remain_exp },
        };
    }

    // exp gauge set
    public void SetHeroExpGauge()
    {
		float gauge_rate = 1;
		bool isMax = (m_is_initial) ? false : m_unit.level == m_unit.level_max;
		if (!isMax && m_next_param_rate != null && m_current_param_rate != null)
		{
			// The rate is progress within the current level. For example, a current row of 300, a
			// next row of 500 and experience 320 give 20 / 200 = 0.1.
			int max_to_current_remain = m_next_param_rate.need_total_exp - m_current_param_rate.need_total_exp;
			int current_exp = m_unit.exp - m_current_param_rate.need_total_exp;
			gauge_rate = (float)current_exp / (float)max_to_current_remain;
		}
		// At max level the gauge stays full at 1, but a missing next-level row overrides this to
		// empty.
		if (m_next_param_rate == null)
		{
			gauge_rate = 0;
		}
		SetExpGauge(PATH_LEVEL + "/Gauge/ForeGround", gauge_rate);
    }
}
