/*
 * Shows a weapon after its class-up. Load builds the unit model for ClassPowerUpManager's selected
 * weapon with rarity, element and weapon icons hidden, and fills the kizuna skill message. It
 * shows the kizuna panel only when the weapon's skill id is above zero. Parameter labels are drawn
 * from IsFinishLoad rather than Load. Done and the back button both close the popup and then
 * reopen the class-up popup through the close callback.
 */
using UnityEngine;

/*----------------------------------------------------------------------------*/
//|| クラスアップ用ポップアップ
/*----------------------------------------------------------------------------*/
public class PopupHeroEvolutionComplete : PopupController
{
    // UnitInfoオブジェクト
    [SerializeField] Transform m_unit_name_obj = null;
    [SerializeField] Transform m_battle_unit_obj = null;
    [SerializeField] Transform m_param_obj = null;

    /// <summary>
    /// Kizuna skill panel, shown or hidden in Load according to kizuna_skill_id.
    /// </summary>
    [SerializeField] private GameObject m_kizuna_object = null;

    private UIBattleUnit             m_battle_unit = null;
    private SkillMessage              m_skill_message = null;

    protected override void Load()
    {
        m_battle_unit = new UIBattleUnit(m_battle_unit_obj,
            ClassPowerUpManager.instance.selectWeaponData, null, false);

        m_battle_unit.Load(true);
        m_battle_unit.SetRarity(0); // レアリティ表示OFF
        m_battle_unit.SetElementIcon(string.Empty);
        m_battle_unit.SetWeaponIcon(string.Empty);

        // Takes the first SkillMessage under this popup, inactive ones included. The message is
        // set even when the skill id is zero or below, though the panel below is hidden in that
        // case.
        m_skill_message = GetComponentsInChildren<SkillMessage>(true)[0];
        if (m_skill_message != null)
        {
            m_skill_message.SetMessage(
                ClassPowerUpManager.instance.selectWeaponData.kizuna_skill_id,
                SkillMessage.SkillType.KizunaSkill
            );
        }

        // A skill id of zero or below means the weapon has no kizuna skill, so the panel is
        // hidden.
        if (0 < ClassPowerUpManager.instance.selectWeaponData.kizuna_skill_id)
        {
            UIKizunaSkill ui_skill = new UIKizunaSkill(m_kizuna_object.transform);
            ui_skill.SetSkill(ClassPowerUpManager.instance.selectWeaponData);
            m_kizuna_object.SetActive(true);
        }
        else
        {
            m_kizuna_object.SetActive(false);
        }

        base.Load();
    }

    /// <summary>
    /// Reports loading as finished unless the popup is already closing; the parameter labels are
    /// drawn on each call that returns true.
    /// </summary>
    protected override bool IsFinishLoad()
    {
        if (IsClosingPopup()) return false;
        DrawParam();
        return true;
    }

    private void Dispose()
    {
        m_battle_unit.Unload();
        Close();
    }

    public void OnPressDone()
    {
        SoundUtil.PlaySE_PositiveButton();
        // The class-up popup is opened from the close callback, so it appears only once this popup
        // has closed.
        Close(false, new EventDelegate(() =>
        {
            ClassPowerUpManager.instance.OpenClassUpPopup();
        }));
    }

    /// <summary>
    /// The back key is not handled (returns false) while the popup is not open; otherwise it acts
    /// exactly like Done.
    /// </summary>
    public override bool OnPushBackButton()
    {
        if (!IsOpened()) return false;
        OnPressDone();
        return true;
    }

    //--------------------------------------------
    // 武器のパラメータ描画
    //--------------------------------------------
    private void DrawParam()
    {
        // Reads the selection from the manager again, so it draws whichever weapon is selected at
        // the time of the call.
        GameClass.WeaponParams weapon = ClassPowerUpManager.instance.selectWeaponData;
        
        // 名前
        UIUnitName unit_name = new UIUnitName(m_unit_name_obj);
        unit_name.SetName(weapon);

        UIParameterInfoWeapon param_info = new UIParameterInfoWeapon(m_param_obj, weapon);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_ORIGIN);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW);
        param_info.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_COST_LIB_RELEASE_NOW);
        param_info.SetCostLib();
    }
}
