/*
 * Holds the soul skill applied to one unit and turns it into multipliers. Until SetParam is
 * called, every getter returns 1. After that, each getter starts at 1 and multiplies in the rate
 * of each of the skill's three slots whose parameter kind fits the request, so two matching slots
 * compound. HP and HP recovery match by kind alone and damage given matches DAMAGE_GIVEN. Damage
 * received matches plain DAMAGE_RECEIVED, or a species kind found in either of the enemy's two
 * species.
 */
using UnityEngine;

public class SoulSkillParam
{
    /// <summary>
    /// Only SetParam sets this and nothing clears it, so once enabled the unit keeps a skill; a
    /// later SetParam only replaces the info.
    /// </summary>
    private bool m_is_enable;
    /// <summary>
    /// The skill whose three parameter slots and rates the getters read; set only by SetParam.
    /// </summary>
    private GameClass.SoulSkillInfo m_soul_skill_info;


    public SoulSkillParam()
    {
    }

    /// <summary>
    /// Once the flag is set, the getters read this info's slots on every call.
    /// </summary>
    public void SetParam(GameClass.SoulSkillInfo _soul_skill_info)
    {
        m_is_enable = true;
        m_soul_skill_info = _soul_skill_info;
    }

    /// <summary>
    /// Example: slot 1 HP_VALUE at 1.2 and slot 3 HP_VALUE at 1.1 give 1.2 times 1.1, which is
    /// 1.32. Slot 2, holding another kind, is ignored.
    /// </summary>
    public float GetHpCoef()
    {
        float rslt = 1f;

        if (m_is_enable)
        {
            // Each slot is checked on its own, so the order of the slots does not change the
            // product.
            if (m_soul_skill_info.target_param1 == SoulSkillManager.eSoulSkillTargetParam.HP_VALUE)
            {
                rslt *= m_soul_skill_info.target_param_rate1;
            }
            if (m_soul_skill_info.target_param2 == SoulSkillManager.eSoulSkillTargetParam.HP_VALUE)
            {
                rslt *= m_soul_skill_info.target_param_rate2;
            }
            if (m_soul_skill_info.target_param3 == SoulSkillManager.eSoulSkillTargetParam.HP_VALUE)
            {
                rslt *= m_soul_skill_info.target_param_rate3;
            }
        }

        return rslt;
    }

    /// <summary>
    /// Same product as GetHpCoef, taken over the HP_RCOVERY slots.
    /// </summary>
    public float GetHpRecoveryCoef()
    {
        float rslt = 1f;

        if (m_is_enable)
        {
            if (m_soul_skill_info.target_param1 == SoulSkillManager.eSoulSkillTargetParam.HP_RCOVERY)
            {
                rslt *= m_soul_skill_info.target_param_rate1;
            }
            if (m_soul_skill_info.target_param2 == SoulSkillManager.eSoulSkillTargetParam.HP_RCOVERY)
            {
                rslt *= m_soul_skill_info.target_param_rate2;
            }
            if (m_soul_skill_info.target_param3 == SoulSkillManager.eSoulSkillTargetParam.HP_RCOVERY)
            {
                rslt *= m_soul_skill_info.target_param_rate3;
            }
        }

        return rslt;
    }

    /// <summary>
    /// Multiplies in the rate of every DAMAGE_GIVEN slot. A species kind in a slot does not count
    /// here.
    /// </summary>
    public float GetDamageGivenCoef(UnitEnemyBase _target)
    {
        float rslt = 1f;

        if (m_is_enable)
        {
            if (CheckSpeciesForDamageGiven(m_soul_skill_info.target_param1, _target))
            {
                rslt *= m_soul_skill_info.target_param_rate1;
            }
            if (CheckSpeciesForDamageGiven(m_soul_skill_info.target_param2, _target))
            {
                rslt *= m_soul_skill_info.target_param_rate2;
            }
            if (CheckSpeciesForDamageGiven(m_soul_skill_info.target_param3, _target))
            {
                rslt *= m_soul_skill_info.target_param_rate3;
            }
        }

        return rslt;
    }

    /// <summary>
    /// DAMAGE_RECEIVED slots and the slots for the enemy's species count here.
    /// </summary>
    public float GetDamageReceivedCoef(UnitEnemyBase _enemy)
    {
        // Example: take an enemy with species DRAGON and AQUA, slot 1 DAMAGE_RECEIVED at 0.9 and
        // slot 2 DAMAGE_RECEIVED_AQUA at 0.8. These give 0.72, and a third slot
        // DAMAGE_RECEIVED_BEAST adds nothing.
        float rslt = 1f;

        if (m_is_enable)
        {
            if (CheckSpeciesForDamageReceived(m_soul_skill_info.target_param1, _enemy))
            {
                rslt *= m_soul_skill_info.target_param_rate1;
            }
            if (CheckSpeciesForDamageReceived(m_soul_skill_info.target_param2, _enemy))
            {
                rslt *= m_soul_skill_info.target_param_rate2;
            }
            if (CheckSpeciesForDamageReceived(m_soul_skill_info.target_param3, _enemy))
            {
                rslt *= m_soul_skill_info.target_param_rate3;
            }
        }

        return rslt;
    }

    private bool CheckSpeciesForDamageGiven(SoulSkillManager.eSoulSkillTargetParam _target_param, UnitEnemyBase _enemy)
    {
        bool rslt = false;

        if (_target_param == SoulSkillManager.eSoulSkillTargetParam.DAMAGE_GIVEN)
        {
            rslt = true;
        }

        return rslt;
    }

    /// <summary>
    /// HP, recovery, DAMAGE_GIVEN, NONE and MAX slots fall through the switch and give false.
    /// </summary>
    private bool CheckSpeciesForDamageReceived(SoulSkillManager.eSoulSkillTargetParam _target_param, UnitEnemyBase _enemy)
    {
        bool rslt = false;

        switch (_target_param)
        {
        // The plain kind matches any enemy without reading its data.
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED: rslt = true; break;
        // A species kind matches when either of the enemy's two species slots holds it.
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_BEAST: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.BEAST || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.BEAST; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_PLANT: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.PLANT || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.PLANT; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DEMI: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.DEMI || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.DEMI; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DEVIL: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.DEVIL || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.DEVIL; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_GOLEM: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.GOLEM || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.GOLEM; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_DRAGON: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.DRAGON || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.DRAGON; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_AQUA: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.AQUA || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.AQUA; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_SERPENT: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.SERPENT || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.SERPENT; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_INSECT: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.INSECT || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.INSECT; break;
        case SoulSkillManager.eSoulSkillTargetParam.DAMAGE_RECEIVED_BIGDRAGON: rslt = _enemy.m_enemy_data.species_1 == GameClass.BattleEnemyUnit.eSpecies.BIGDRAGON || _enemy.m_enemy_data.species_2 == GameClass.BattleEnemyUnit.eSpecies.BIGDRAGON; break;
        }

        return rslt;
    }
}
