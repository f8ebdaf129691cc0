/*
 * Builds a before-and-after comparison screen for evolving a weapon. Draw takes the selected
 * weapon and loads a battle unit model, option icons and skill messages for it. When an after slot
 * is assigned, it does the same for the weapon's evolutionWeapon. It then calls DrawParam, which
 * fills the stat labels, special motion and passive ability for both sides. A UIChangeController
 * built in Draw groups the eight panel transforms under three display types, and ChangeInfo
 * forwards to that controller, so Draw must run before ChangeInfo. The UIBattleUnit instances and
 * the shared UIOptionIcons hold loaded resources, and Dispose releases them.
 */
using UnityEngine;
using Weapon = GameClass.WeaponParams;
using OptionInfo = GameClass.OptionInfo;

public class HeroEvolutionUnitInfo : MonoBehaviour
{
    [SerializeField] private Transform m_before_battle_unit_obj = null;
    [SerializeField] private Transform m_after_battle_unit_obj = null;

    [SerializeField] private Transform m_before_param_obj = null;
    [SerializeField] private Transform m_after_param_obj = null;

    [SerializeField] private Transform m_before_special_motion_obj = null;
    [SerializeField] private Transform m_after_special_motion_obj = null;

    [SerializeField] private Transform m_before_leader_skill_obj = null;
    [SerializeField] private Transform m_after_leader_skill_obj = null;

    [SerializeField] private Transform[] m_before_option_transforms = null;
    [SerializeField] private Transform[] m_after_option_transforms = null;

    /// <summary>
    /// One icon loader serves both sides: Draw loads the before and after option icons through it
    /// in turn, and the single UnLoadIcon in Dispose releases what it holds.
    /// </summary>
    private readonly UIOptionIcons m_option_icons = new UIOptionIcons();

    private UIChangeController m_change_info = null;
    private UIBattleUnit m_before_battle_unit = null;
    private UIBattleUnit m_after_battle_unit = null;

    private Weapon m_select_weapon = null;

    public void Draw(Weapon _select_weapon)
    {
        m_select_weapon = _select_weapon;
        // Each Draw creates a new controller, so the previous grouping is dropped. Both halves of
        // every before/after pair are registered under the same display type, which lets
        // ChangeInfo switch the matching panels together.
        m_change_info = new UIChangeController();
        m_change_info.Set(UIChangeController.eDisplayType.PARAMETER, m_before_battle_unit_obj);
        m_change_info.Set(UIChangeController.eDisplayType.PARAMETER, m_after_battle_unit_obj);
        m_change_info.Set(UIChangeController.eDisplayType.PARAMETER, m_before_param_obj);
        m_change_info.Set(UIChangeController.eDisplayType.PARAMETER, m_after_param_obj);
        m_change_info.Set(UIChangeController.eDisplayType.SPECIAL_MOTION, m_before_special_motion_obj);
        m_change_info.Set(UIChangeController.eDisplayType.SPECIAL_MOTION, m_after_special_motion_obj);
        m_change_info.Set(UIChangeController.eDisplayType.LEADER_SKILL, m_before_leader_skill_obj);
        m_change_info.Set(UIChangeController.eDisplayType.LEADER_SKILL, m_after_leader_skill_obj);

        var weapon = m_select_weapon;
        // 現在.
        m_before_battle_unit = new UIBattleUnit(m_before_battle_unit_obj, weapon);
        m_before_battle_unit.Load();
        // The current unit gets rarity 0 and empty element and weapon icon names, while the
        // evolved unit below gets its real total rarity.
        m_before_battle_unit.SetRarity(0);
        m_before_battle_unit.SetElementIcon(string.Empty);
        m_before_battle_unit.SetWeaponIcon(string.Empty);
        // Option infos are looked up from the server cache by the weapon's option list, loaded,
        // and then drawn into the before option slots.
        OptionInfo[] optionInfos = UIOptionIcons.GetOptionInfosFromServerCache(_select_weapon.options);
        m_option_icons.LoadIcon(optionInfos);
        m_option_icons.DrawIcons(optionInfos, m_before_option_transforms, _select_weapon.options);
        // Passing true includes inactive children, so slots hidden by an earlier Draw are found
        // again. A slot whose index is inside the weapon's option count shows the matching option
        // info and is activated, and the rest are hidden. For example, with 4 slots and 2 options,
        // slots 2 and 3 are turned off.
        var skillMessages = m_before_leader_skill_obj.GetComponentsInChildren<SkillMessage>(true);
        for (int i = 0; i < skillMessages.Length; i++)
        {
            if (i >= weapon.options.Length)
            {
                skillMessages[i].gameObject.SetActive(false);
                continue;
            }
            skillMessages[i].SetMessage(optionInfos[i]);
            skillMessages[i].gameObject.SetActive(true);
        }

        // This uses Unity's bool test on Transform, so the whole evolved-side setup runs only when
        // the after unit slot is assigned.
        if (m_after_battle_unit_obj)
        {
            // 進化後.
            Weapon evolutionWeapon = m_select_weapon.evolutionWeapon;
            // The current weapon's red star settings are written onto evolutionWeapon before the
            // evolved unit is built, so its rarity display carries the same red stars.
            evolutionWeapon.red_star = weapon.red_star;
            evolutionWeapon.red_star_use_flag = weapon.red_star_use_flag;
            m_after_battle_unit = new UIBattleUnit(m_after_battle_unit_obj, evolutionWeapon);
            m_after_battle_unit.Load();
            m_after_battle_unit.SetRarity(evolutionWeapon.totalRarity, weapon.red_star);
            m_after_battle_unit.SetElementIcon(string.Empty);
            m_after_battle_unit.SetWeaponIcon(string.Empty);
            OptionInfo[] evolutionOptionInfos = UIOptionIcons.GetOptionInfosFromServerCache(
                evolutionWeapon.options);
            m_option_icons.LoadIcon(evolutionOptionInfos);
            m_option_icons.DrawIcons(evolutionOptionInfos, m_after_option_transforms, evolutionWeapon.options);
            // This is the same show-or-hide pass as above, bounded by the evolved weapon's option
            // count.
            skillMessages = m_after_leader_skill_obj.GetComponentsInChildren<SkillMessage>(true);
            for (int i = 0; i < skillMessages.Length; i++)
            {
                if (i >= evolutionWeapon.options.Length)
                {
                    skillMessages[i].gameObject.SetActive(false);
                    continue;
                }
                skillMessages[i].SetMessage(evolutionOptionInfos[i]);
                skillMessages[i].gameObject.SetActive(true);
            }
        }
        // The stat panels are drawn last, after both units and both option lists are set up.
        DrawParam();
    }

    /// <summary>
    /// The units are still null when Draw never ran, and the after unit also stays null when Draw
    /// skipped the evolved side.
    /// </summary>
    public void Dispose()
    {
        if (m_before_battle_unit != null)
        {
            m_before_battle_unit.Unload();
        }
        if (m_after_battle_unit != null)
        {
            m_after_battle_unit.Unload();
        }
        if (m_option_icons != null)
        {
            m_option_icons.UnLoadIcon();
        }
    }

    /// <summary>
    /// This relies on the controller created by Draw.
    /// </summary>
    public void ChangeInfo()
    {
        m_change_info.ChangeInfo();
    }

    private void DrawParam()
    {
        // One simulator serves both panels. It is read for the current HP, ATK and DEF first and
        // only then moved up a level, so the order of these blocks matters.
        UIParameterSimulator simulator = new UIParameterSimulator(m_select_weapon, null, false);

        // 現在.
        UIParameterInfoWeapon parameterInfo = new UIParameterInfoWeapon(m_before_param_obj, m_select_weapon);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, simulator.weaponHp);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, simulator.weaponAtk);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, simulator.weaponDef);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, m_select_weapon.anima_cost);
        parameterInfo.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW);
        parameterInfo.SetCostLib();
        parameterInfo.SetActiveAirAttackIcon();

        // 進化後.
        UIParameterInfoWeapon parameterInfo_after = new UIParameterInfoWeapon(m_after_param_obj, m_select_weapon);
        // The after panel is built from the selected weapon, not evolutionWeapon, and shows stats
        // simulated one level higher. For example, a level 10 weapon's after panel shows level 11,
        // with the simulator's HP, ATK and DEF at 11.
        simulator.SetWeaponLevel(m_select_weapon.level + 1);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, m_select_weapon.level + 1);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, simulator.weaponHp);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, simulator.weaponAtk);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, simulator.weaponDef);
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, m_select_weapon.anima_cost);
        // The after panel is passed the remaining cost liberation count, while the current panel
        // gets no value for this label and calls SetCostLib instead.
        parameterInfo_after.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW,
            m_select_weapon.remainCostLiberationCount);
        parameterInfo_after.SetActiveAirAttackIcon();

        // 必殺技.
        UISpecialMotion uiSpecialMotion = new UISpecialMotion(m_before_special_motion_obj);
        uiSpecialMotion.SetSkill(m_select_weapon);

        // 進化後.
        if (m_after_special_motion_obj)
        {
            UISpecialMotion specialMotion_after = new UISpecialMotion(m_after_special_motion_obj);
            specialMotion_after.SetSkill(m_select_weapon.evolutionWeapon);
        }

        // パッシブスキル.
        UIPassiveAbility passiveAbility = new UIPassiveAbility(m_before_leader_skill_obj, m_select_weapon);
        passiveAbility.DrawSkill();

        // 進化後.
        if (m_after_leader_skill_obj)
        {
            UIPassiveAbility passiveAbility_after = new UIPassiveAbility(
                m_after_leader_skill_obj, m_select_weapon.evolutionWeapon);
            passiveAbility_after.DrawSkill();
        }
    }
}
