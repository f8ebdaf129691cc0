/*
 * Decides at battle start whether the equipped soul skill is in force and which player units
 * receive its parameters. Init collects the battle's player units, plus the helper when it has a
 * weapon. It then tests the skill's team condition against that list once, by counting distinct
 * attack elements or no-element units. SetSoulSkillParam is called per unit afterwards: if the
 * condition passed and either of the skill's two targets matches the unit's element, soul type,
 * arcana or job, the skill info is handed to that unit's SoulSkillParam.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SoulSkillManager
{
    private GameClass.SoulSkillInfo m_soul_skill_info;
    /// <summary>
    /// True only after Init has received a non-null skill; otherwise it stays false.
    /// </summary>
    private bool m_is_set_skill;
    /// <summary>
    /// Holds the result of the single condition check in Init. It is false until then, and whenever
    /// the skill is null.
    /// </summary>
    private bool m_is_enable_skill;

    /// <summary>
    /// Units the team conditions are counted over; filled only by Init.
    /// </summary>
    private List<GameClass.BattlePlayerUnit> m_player_unit_list = new List<GameClass.BattlePlayerUnit>();


    public GameClass.SoulSkillInfo soulSkillInfo
    {
        get { return m_soul_skill_info; }
    }

    public bool isSetSkill
    {
        get { return m_is_set_skill; }
    }

    private bool isEnableSkill
    {
        get { return m_is_enable_skill; }
    }


    /// <summary>
    /// Condition codes run from 0 to 11 in declaration order. CheckEnableSkill turns each count
    /// condition into a comparison with the distinct element count.
    /// </summary>
    public enum eSoulSkillConditions
    {
        NONE,                   // 0: 条件なし
        // チーム内の種類数
        ELEMENT_2_MORE_TEAM,    // 1: 2種類以上
        ELEMENT_3_MORE_TEAM,    // 2: 3種類以上
        ELEMENT_4_MORE_TEAM,    // 3: 4種類以上
        ELEMENT_5_MORE_TEAM,    // 4: 5種類以上
        ELEMENT_6_MORE_TEAM,    // 5: 6種類以上
        ELEMENT_5_LESS_TEAM,    // 6: 5種類以下
        ELEMENT_4_LESS_TEAM,    // 7: 4種類以下
        ELEMENT_3_LESS_TEAM,    // 8: 3種類以下
        ELEMENT_2_LESS_TEAM,    // 9: 2種類以下
        ELEMENT_1_ONLY_TEAM,    // 10: 1種類のみ
        NONE_ELEMENT_TEAM,      // 11: 無属性4人以上
    }

    /// <summary>
    /// Targets are grouped by hundreds: each explicit value starts a group and the members after it
    /// count up by one, so ELEMENT_DARK is 15, ART is 105, WORLD is 221 and SHOOTER is 304. In the
    /// soul type and arcana groups, a target's offset from its group base is the unit field value
    /// it matches. For example, THEORY 101 matches ability_type 1 and DEATH 213 matches arcana_type
    /// 13.
    /// </summary>
    public enum eSoulSkillTarget
    {
        NONE,                   // 0: なし
        ALL_PLAYER,             // 1: 味方全員

        ELEMENT_NONE = 10,      // 10:無属性対象
        ELEMENT_FIRE,           // 11:火属性対象
        ELEMENT_WATER,          // 12:水属性対象
        ELEMENT_WOOD,           // 13:木属性対象
        ELEMENT_LIGHT,          // 14:光属性対象
        ELEMENT_DARK,           // 15:闇属性対象

        FEELINGS = 100,         // 100:ソウルタイプ【感情】対象
        THEORY,                 // 101:ソウルタイプ【理論】対象
        NATURE,                 // 102:ソウルタイプ【本能】対象
        EXPERIENCE,             // 103:ソウルタイプ【経験】対象
        PHYSICAL,               // 104:ソウルタイプ【肉体】対象
        ART,                    // 105:ソウルタイプ【芸術】対象

        FOOL = 200,             // 200:魂名 愚者対象
        MAGICIAN,               // 201:魂名 魔術師対象
        HIGH_PRIESTESS,         // 202:魂名 女教皇対象
        EMPRESS,                // 203:魂名 女帝対象
        EMPEROR,                // 204:魂名 皇帝対象
        HIEROPHANT,             // 205:魂名 法王対象
        LOVERS,                 // 206:魂名 恋人対象
        CHARIOT,                // 207:魂名 戦車対象
        STRENGTH,               // 208:魂名 力対象
        HERMIT,                 // 209:魂名 隠者対象
        WHEEL_OF_FORTUNE,       // 210:魂名 運命対象
        JUSTICE,                // 211:魂名 正義対象
        HANGED_MAN,             // 212:魂名 吊るされた男対象
        DEATH,                  // 213:魂名 死神対象
        TEMPERANCE,             // 214:魂名 節制対象
        DEVIL,                  // 215:魂名 悪魔対象
        TOWER,                  // 216:魂名 塔対象
        STAR,                   // 217:魂名 星対象
        MOON,                   // 218:魂名 月対象
        SUN,                    // 219:魂名 太陽対象
        JUDGEMENT,              // 220:魂名 審判対象
        WORLD,                  // 221:魂名 世界対象

        ARIAL = 300,            // 300:職【オールラウンダー】対象
        ATTACKER,               // 301:職【アタッカー】対象
        DEFENDER,               // 302:職【タンク】対象
        CASTER,                 // 303:職【キャスター】対象
        SHOOTER,                // 304:職【シューター】対象
    }


    /// <summary>
    /// Parameter kinds a skill slot can alter. SoulSkillParam reads HP_VALUE, HP_RCOVERY,
    /// DAMAGE_GIVEN and the DAMAGE_RECEIVED kinds.
    /// </summary>
    public enum eSoulSkillTargetParam
    {
        NONE,                   // 0: なし
        HP_VALUE,               // 1: HP
        HP_RCOVERY,             // 2: HP回復量
        DAMAGE_GIVEN,           // 3: 与ダメージ
        DAMAGE_RECEIVED,        // 4: 被ダメージ
        DAMAGE_RECEIVED_BEAST,  // 5:ダメージ軽減(獣族)
        DAMAGE_RECEIVED_PLANT,  // 6: ダメージ軽減(植物族)
        DAMAGE_RECEIVED_DEMI,   // 7: ダメージ軽減(小魔族)
        DAMAGE_RECEIVED_DEVIL,  // 8: ダメージ軽減(大魔族)
        DAMAGE_RECEIVED_GOLEM,  // 9: ダメージ軽減(物質族)
        DAMAGE_RECEIVED_DRAGON, // 10: ダメージ軽減(龍族)
        DAMAGE_RECEIVED_AQUA,   // 11: ダメージ軽減(水棲族)
        DAMAGE_RECEIVED_SERPENT,// 12: ダメージ軽減(爬虫族)
        DAMAGE_RECEIVED_INSECT, // 13: ダメージ軽減(昆虫族)
        DAMAGE_RECEIVED_BIGDRAGON,// 14: ダメージ軽減(神龍族)

        MAX,                    // 15: MAX
    }

    public enum eSoulSkillType
    {
        ACTIVE,                 // 0: アクティブ
        PASSIVE,                // 1: パッシブ
    }

    /// <summary>
    /// How CheckDeckElement compares its count with the threshold. MORE and LESS both include
    /// equality.
    /// </summary>
    private enum eMatchType
    {
        SAME,                   // 0: 同じ数
        MORE,                   // 1: それ以上
        LESS,                   // 2: それ以下
    }


    public SoulSkillManager()
    {

    }

    /// <summary>
    /// Units are appended to whatever the list already holds. A null skill leaves isSetSkill and
    /// the enable flag false and the list untouched.
    /// </summary>
    public void Init(GameClass.SoulSkillInfo _soul_skill_info)
    {
        m_soul_skill_info = _soul_skill_info;

        if (m_soul_skill_info == null)
        {
            return;
        }

        // プレイヤーのユニット
        foreach (GameClass.BattlePlayerUnit data in BattleManager.battleData.playerUnits)
        {
            // The list is built only here, so the condition is judged once, on the starting team.
            m_player_unit_list.Add(data);
        }

        // The helper joins only when it is present and its weapon_id is nonzero; in that case it
        // affects both kinds of element count.
        if (BattleManager.battleData.helperUnit != null && BattleManager.battleData.helperUnit.weapon_id != 0)
        {
            m_player_unit_list.Add(BattleManager.battleData.helperUnit);
        }


        // 魂スキル使用条件チェック
        m_is_enable_skill = CheckEnableSkill(_soul_skill_info);

        // This is set even when the condition failed: isSetSkill means a skill is equipped, not
        // that it is in force.
        m_is_set_skill = true;
    }

    /// <summary>
    /// Called per player unit after Init. It does nothing unless the team condition passed, so a
    /// skill whose condition failed never reaches any unit.
    /// </summary>
    public void SetSoulSkillParam(TelvaTixBase _player_unit, GameClass.BattlePlayerUnit _player_data)
    {
        if (!isEnableSkill)
        {
            return;
        }

        if (CheckApplySkillParam(_player_data))
        {
            _player_unit.soulSkillParam.SetParam(m_soul_skill_info);
        }
    }

    /// <summary>
    /// A unit qualifies if either target slot matches. A NONE slot never matches, so a skill with
    /// target1 ALL_PLAYER applies to every unit whatever target2 holds.
    /// </summary>
    private bool CheckApplySkillParam(GameClass.BattlePlayerUnit _player_data)
    {
        // 魂スキルのパラメータ対象のプレイヤーユニットかどうか
        if (CheckSkillTarget(m_soul_skill_info.target1, _player_data) || CheckSkillTarget(m_soul_skill_info.target2, _player_data))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks one target slot against one unit's battle data.
    /// </summary>
    private bool CheckSkillTarget(eSoulSkillTarget _skill_target, GameClass.BattlePlayerUnit _player_data)
    {
        bool rslt = false;

        // NONE, and any target value not listed here, leaves the result false.
        switch (_skill_target)
        {
        case eSoulSkillTarget.NONE: rslt = false; break;
        case eSoulSkillTarget.ALL_PLAYER: rslt = true; break;
        // Element targets compare the unit's attack element; ELEMENT_NONE matches units whose
        // atk_element_type is NONE.
        case eSoulSkillTarget.ELEMENT_NONE: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.NONE; break;
        case eSoulSkillTarget.ELEMENT_FIRE: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.FIRE; break;
        case eSoulSkillTarget.ELEMENT_WATER: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.WATER; break;
        case eSoulSkillTarget.ELEMENT_WOOD: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.WOOD; break;
        case eSoulSkillTarget.ELEMENT_LIGHT: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.LIGHT; break;
        case eSoulSkillTarget.ELEMENT_DARK: rslt = _player_data.atk_element_type == UnitBase.eUnitElementType.DARK; break;
        // Soul type codes 100 to 105 match ability_type 0 to 5.
        case eSoulSkillTarget.FEELINGS: rslt = _player_data.ability_type == 0; break;
        case eSoulSkillTarget.THEORY: rslt = _player_data.ability_type == 1; break;
        case eSoulSkillTarget.NATURE: rslt = _player_data.ability_type == 2; break;
        case eSoulSkillTarget.EXPERIENCE: rslt = _player_data.ability_type == 3; break;
        case eSoulSkillTarget.PHYSICAL: rslt = _player_data.ability_type == 4; break;
        case eSoulSkillTarget.ART: rslt = _player_data.ability_type == 5; break;
        // Arcana codes 200 to 221 match arcana_type 0 to 21.
        case eSoulSkillTarget.FOOL: rslt = _player_data.arcana_type == 0; break;
        case eSoulSkillTarget.MAGICIAN: rslt = _player_data.arcana_type == 1; break;
        case eSoulSkillTarget.HIGH_PRIESTESS: rslt = _player_data.arcana_type == 2; break;
        case eSoulSkillTarget.EMPRESS: rslt = _player_data.arcana_type == 3; break;
        case eSoulSkillTarget.EMPEROR: rslt = _player_data.arcana_type == 4; break;
        case eSoulSkillTarget.HIEROPHANT: rslt = _player_data.arcana_type == 5; break;
        case eSoulSkillTarget.LOVERS: rslt = _player_data.arcana_type == 6; break;
        case eSoulSkillTarget.CHARIOT: rslt = _player_data.arcana_type == 7; break;
        case eSoulSkillTarget.STRENGTH: rslt = _player_data.arcana_type == 8; break;
        case eSoulSkillTarget.HERMIT: rslt = _player_data.arcana_type == 9; break;
        case eSoulSkillTarget.WHEEL_OF_FORTUNE: rslt = _player_data.arcana_type == 10; break;
        case eSoulSkillTarget.JUSTICE: rslt = _player_data.arcana_type == 11; break;
        case eSoulSkillTarget.HANGED_MAN: rslt = _player_data.arcana_type == 12; break;
        case eSoulSkillTarget.DEATH: rslt = _player_data.arcana_type == 13; break;
        case eSoulSkillTarget.TEMPERANCE: rslt = _player_data.arcana_type == 14; break;
        case eSoulSkillTarget.DEVIL: rslt = _player_data.arcana_type == 15; break;
        case eSoulSkillTarget.TOWER: rslt = _player_data.arcana_type == 16; break;
        case eSoulSkillTarget.STAR: rslt = _player_data.arcana_type == 17; break;
        case eSoulSkillTarget.MOON: rslt = _player_data.arcana_type == 18; break;
        case eSoulSkillTarget.SUN: rslt = _player_data.arcana_type == 19; break;
        case eSoulSkillTarget.JUDGEMENT: rslt = _player_data.arcana_type == 20; break;
        case eSoulSkillTarget.WORLD: rslt = _player_data.arcana_type == 21; break;
        // Job targets compare against the weapon job enum rather than a number.
        case eSoulSkillTarget.ARIAL: rslt = _player_data.job_type == GameClass.WeaponParams.eJobType.ARIAL; break;
        case eSoulSkillTarget.ATTACKER: rslt = _player_data.job_type == GameClass.WeaponParams.eJobType.ATTACKER; break;
        case eSoulSkillTarget.DEFENDER: rslt = _player_data.job_type == GameClass.WeaponParams.eJobType.DEFENDER; break;
        case eSoulSkillTarget.CASTER: rslt = _player_data.job_type == GameClass.WeaponParams.eJobType.CASTER; break;
        case eSoulSkillTarget.SHOOTER: rslt = _player_data.job_type == GameClass.WeaponParams.eJobType.SHOOTER; break;
        }

        return rslt;
    }

    private bool CheckEnableSkill(GameClass.SoulSkillInfo _soul_skill_info)
    {
        if (_soul_skill_info == null)
        {
            return false;
        }

        // A skill with no condition is enabled without counting any units.
        if (_soul_skill_info.conditions == eSoulSkillConditions.NONE)
        {
            return true;
        }

        bool rslt = false;
        // Example: units with FIRE, FIRE, WATER and NONE elements give 3, since NONE counts as an
        // element here. ELEMENT_3_MORE_TEAM then passes and ELEMENT_2_LESS_TEAM fails.
        int element_count = GetPlayerElementCount();

        // A condition value with no case here leaves the result false.
        switch (_soul_skill_info.conditions)
        {
        case eSoulSkillConditions.ELEMENT_1_ONLY_TEAM: rslt = element_count == 1; break;
        case eSoulSkillConditions.ELEMENT_2_MORE_TEAM: rslt = element_count >= 2; break;
        case eSoulSkillConditions.ELEMENT_3_MORE_TEAM: rslt = element_count >= 3; break;
        case eSoulSkillConditions.ELEMENT_4_MORE_TEAM: rslt = element_count >= 4; break;
        case eSoulSkillConditions.ELEMENT_5_MORE_TEAM: rslt = element_count >= 5; break;
        case eSoulSkillConditions.ELEMENT_6_MORE_TEAM: rslt = element_count >= 6; break;
        case eSoulSkillConditions.ELEMENT_5_LESS_TEAM: rslt = element_count <= 5; break;
        case eSoulSkillConditions.ELEMENT_4_LESS_TEAM: rslt = element_count <= 4; break;
        case eSoulSkillConditions.ELEMENT_3_LESS_TEAM: rslt = element_count <= 3; break;
        case eSoulSkillConditions.ELEMENT_2_LESS_TEAM: rslt = element_count <= 2; break;
        // Requires at least four no-element units, the helper counted among them.
        case eSoulSkillConditions.NONE_ELEMENT_TEAM: rslt = CheckDeckElement(UnitBase.eUnitElementType.NONE, 4, eMatchType.MORE); break;
        }

        return rslt;
    }

    // 今入っているプレイヤーの属性数
    private int GetPlayerElementCount()
    {
        // Distinct attack elements are kept in a list. An empty team returns 0, which passes every
        // LESS condition but no MORE or ONLY condition.
        List<UnitBase.eUnitElementType> check_element = new List<UnitBase.eUnitElementType>();

        foreach (GameClass.BattlePlayerUnit data in m_player_unit_list)
        {
            if (check_element.Contains(data.atk_element_type))
            {
                continue;
            }

            check_element.Add(data.atk_element_type);
        }

        return check_element.Count;
    }

    /// <summary>
    /// Counts units whose attack element equals _element and compares that count with _count
    /// according to _match_type. For NONE_ELEMENT_TEAM, four or five NONE units pass and three
    /// fail.
    /// </summary>
    private bool CheckDeckElement(UnitBase.eUnitElementType _element, int _count, eMatchType _match_type)
    {
        int count = 0;

        foreach (GameClass.BattlePlayerUnit data in m_player_unit_list)
        {
            if (data.atk_element_type != _element)
            {
                continue;
            }

            count++;
        }

        bool rslt = false;

        switch (_match_type)
        {
        case eMatchType.SAME: rslt = count == _count; break;
        case eMatchType.MORE: rslt = count >= _count; break;
        case eMatchType.LESS: rslt = count <= _count; break;
        }

        return rslt;
    }
}
