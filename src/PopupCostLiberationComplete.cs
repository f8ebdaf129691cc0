/*
 * Shows the outcome of a cost liberation on a weapon. Load reads the weapon and the chosen stat
 * (HP, attack or defense) from the ClassSpecialPowerUpManager singleton and builds the unit model.
 * It then fills a before panel, with the chosen cost rolled back by one, and an after panel whose
 * labels get colors marking what rose or fell. Last, it plays an opening animation named from the
 * chosen stat and its cost. The chosen stat is consumed here and reset to NONE, so it must be set
 * before the popup opens. The three Animator* methods drive the unit model built in Load.
 */
using UnityEngine;

public class PopupCostLiberationComplete : PopupController
{
    /// <summary>
    /// Scene objects the popup binds to: the unit model root, the before and after parameter
    /// panels, and one pie chart root per cost type.
    /// </summary>
    [SerializeField] private Transform m_battle_unit_obj = null;
    [SerializeField] private Transform m_before_param_obj = null;
    [SerializeField] private Transform m_after_param_obj = null;

    [SerializeField] private Transform m_cost_hp = null;
    [SerializeField] private Transform m_cost_atk = null;
    [SerializeField] private Transform m_cost_def = null;

    /// <summary>
    /// Built in Load; the Animator* methods use its animator, so they only work after Load has run.
    /// </summary>
    private UIBattleUnit m_battle_unit = null;

    protected override void Load()
    {
        var weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;
        // Read once into a local, so the draw calls and the animation name still see the choice
        // after the singleton field is reset to NONE below.
        var type = ClassSpecialPowerUpManager.instance.selectParameterType;

        m_battle_unit = new UIBattleUnit(m_battle_unit_obj, weapon, null, false);
        m_battle_unit.Load(true);

        // DrawBeforeParameter rebuilds the earlier state by subtracting one from the chosen cost,
        // so the weapon passed in is expected to already hold the post-liberation values.
        DrawBeforeParameter(weapon, type);
        DrawAfterParameter(weapon, type);

        // 使い切ったので終了
        ClassSpecialPowerUpManager.instance.selectParameterType = ClassSpecialPowerUpManager.eParameterType.NONE;

        // 開閉用アニメータ
        Animator anim = GetComponent<Animator>();

        // 描画後アニメーション再生
        anim.Play(FindAnimationName(weapon, type));

        base.Load();

        SoundUtil.PlaySE(SoundInfo.eSeId.POWER_UP_WEAPON_LEVEL);
    }

    /// <summary>
    /// Builds the before panel. A parameter simulator is set to the chosen cost minus one, and each
    /// pie chart shows its own cost level with only the chosen one lowered. For example, if ATK
    /// cost was raised to 4 with HP 2 and DEF 3, the charts show 2, 3 and 3, and totals are
    /// simulated at ATK cost level 3. Any other type, including NONE, leaves the simulator and
    /// charts as constructed.
    /// </summary>
    private void DrawBeforeParameter(GameClass.WeaponParams _weapon, ClassSpecialPowerUpManager.eParameterType _type)
    {
        UIParameterSimulator param = new UIParameterSimulator(_weapon, null);
        UnitInfoObjectController.HeroCostPieChart hp_pie_chart = new UnitInfoObjectController.HeroCostPieChart(m_cost_hp);
        UnitInfoObjectController.HeroCostPieChart atk_pie_chart = new UnitInfoObjectController.HeroCostPieChart(m_cost_atk);
        UnitInfoObjectController.HeroCostPieChart def_pie_chart = new UnitInfoObjectController.HeroCostPieChart(m_cost_def);

        // 選択した値を加算
        switch (_type)
        {
            case ClassSpecialPowerUpManager.eParameterType.HP:
                param.SetCostLib(_weapon.cost_hp - 1, GameClass.WeaponCostLiberationTable.CostType.HP);
                hp_pie_chart.SetActive_Level(_weapon.cost_hp - 1);
                atk_pie_chart.SetActive_Level(_weapon.cost_attack);
                def_pie_chart.SetActive_Level(_weapon.cost_defense);
                break;

            case ClassSpecialPowerUpManager.eParameterType.ATTACK:
                param.SetCostLib(_weapon.cost_attack - 1, GameClass.WeaponCostLiberationTable.CostType.ATK);
                hp_pie_chart.SetActive_Level(_weapon.cost_hp);
                atk_pie_chart.SetActive_Level(_weapon.cost_attack - 1);
                def_pie_chart.SetActive_Level(_weapon.cost_defense);
                break;

            case ClassSpecialPowerUpManager.eParameterType.DEFENSE:
                param.SetCostLib(_weapon.cost_defense - 1, GameClass.WeaponCostLiberationTable.CostType.DEF);
                hp_pie_chart.SetActive_Level(_weapon.cost_hp);
                atk_pie_chart.SetActive_Level(_weapon.cost_attack);
                def_pie_chart.SetActive_Level(_weapon.cost_defense - 1);
                break;
        }

        UIParameterInfoWeapon weapon_param = new UIParameterInfoWeapon(m_before_param_obj, _weapon);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, param.totalHp);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, param.totalAtk);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, param.totalDef);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, param.totalAnimaCost);
        // Shows one more remaining liberation than now, matching the state before this liberation
        // was spent; for example, 2 remaining now is shown as 3.
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, _weapon.remainCostLiberationCount + 1);

        weapon_param.SetCostLib();
    }

    /// <summary>
    /// Builds the after panel from colors only. The ether cost and remaining-count labels get the
    /// down color, and the chosen stat's label gets the up color; for attack, the element attack
    /// label does too. All other stat labels get the normal color. A type outside the three cases
    /// leaves the stat labels unset.
    /// </summary>
    private void DrawAfterParameter(GameClass.WeaponParams _weapon, ClassSpecialPowerUpManager.eParameterType _type)
    {
        UIParameterInfoWeapon weapon_param = new UIParameterInfoWeapon(m_after_param_obj, _weapon);

        // アニメ前コストを増加で見せる
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, OKUtility.COLOR_PARAM_DOWN);
        weapon_param.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW, OKUtility.COLOR_PARAM_DOWN);

        // 選択した値を加算
        switch (_type)
        {
            case ClassSpecialPowerUpManager.eParameterType.HP:
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, OKUtility.COLOR_PARAM_UP);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, OKUtility.COLOR_PARAM_NORMAL);
                break;

            case ClassSpecialPowerUpManager.eParameterType.ATTACK:
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, OKUtility.COLOR_PARAM_UP);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, OKUtility.COLOR_PARAM_UP);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, OKUtility.COLOR_PARAM_NORMAL);
                break;

            case ClassSpecialPowerUpManager.eParameterType.DEFENSE:
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, OKUtility.COLOR_PARAM_NORMAL);
                weapon_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, OKUtility.COLOR_PARAM_UP);
                break;
        }
    }
        
    /// <summary>
    /// Builds the animator state name from the chosen stat and its current cost; for example,
    /// ATTACK with cost_attack 4 gives "Start_Atk_4". Any other type returns an empty string, which
    /// Load still passes to Animator.Play.
    /// </summary>
    private string FindAnimationName(GameClass.WeaponParams _weapon, ClassSpecialPowerUpManager.eParameterType _type)
    {
        switch (_type)
        {
            case ClassSpecialPowerUpManager.eParameterType.HP:
                return "Start_Hp_" + _weapon.cost_hp;

            case ClassSpecialPowerUpManager.eParameterType.ATTACK:
                return "Start_Atk_" + _weapon.cost_attack;

            case ClassSpecialPowerUpManager.eParameterType.DEFENSE:
                return "Start_Def_" + _weapon.cost_defense;
        }

        return string.Empty;
    }

    public void OnClickDone()
    {
        SoundUtil.PlaySE_PositiveButton();
        Close();
    }

    /// <summary>
    /// Each of these plays one fixed state on the unit model's animator and needs m_battle_unit
    /// from Load.
    /// </summary>
    public void AnimatorUnitMove()
    {
        m_battle_unit.animator.Play("Btl_Move");
    }

    public void AnimatorUnitIdle()
    {
        m_battle_unit.animator.Play("Btl_Idle");
    }

    public void AnimatorUnitWin()
    {
        m_battle_unit.animator.Play("Btl_Win");
    }
}
