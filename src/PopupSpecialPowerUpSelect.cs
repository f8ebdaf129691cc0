/*
 * Hub screen for a selected weapon's special power-ups. Load registers the instance in a static
 * field and draws the parameters, bond skill, unit name and weapon icon from
 * ClassSpecialPowerUpManager's selection; Redraw lets other code repaint the open screen. Each
 * button plays a sound, then opens its next popup only if PopupListManager allows a popup over
 * this type. The legend and bond buttons first check the weapon and show a caution window when it
 * doesn't qualify. Update shows the bond skill description only while its icon is held down.
 */
using UnityEngine;

/// <summary>
/// クラスの強化パワーアップ選択画面.
/// </summary>
public class PopupSpecialPowerUpSelect : PopupController {

    /// <summary>
    /// Set on each Load and read by Redraw; once the popup object is destroyed, Unity's overloaded
    /// bool check treats it as absent.
    /// </summary>
    private static PopupSpecialPowerUpSelect m_instance = null;
    [SerializeField]
	private Transform m_parameter_obj = null;		// パラメーター.
	[SerializeField]
	private Transform m_kizuna_skill_obj = null;	// 絆アイコン.
	[SerializeField]
	private UILabel m_unit_name_label = null;		// ユニット名表示.
	[SerializeField]
	private Transform m_icon_attach_obj = null;		// アイコン.
	[SerializeField]
	private UIButton m_kizuna_skill_icon_button = null;	// 絆アイコン,ボタン.
	[SerializeField]
	private GameObject m_message_kizuna_obj = null;		// 絆スキルの説明.
	[SerializeField]
	private UILabel m_message_kizuna_skill_name = null;	// 絆スキルの名前.
	[SerializeField]
	private UILabel m_message_kizuna_skill_desc = null;	// 絆の説明.

	/// <summary>
	/// Load this instance.
	/// </summary>
	protected override void Load()
	{
        // Assigned first, so a Redraw call made while loading already finds this instance.
        m_instance = this;
        base.Load();
        Draw();
    }

    /// <summary>
    /// 描画.
    /// </summary>
    private void Draw ()
    {
        // 選択したクラス武器データ.
        GameClass.WeaponParams weapon_data = ClassSpecialPowerUpManager.instance.selectWeaponData;

        // パラメーター.
        UIParameterInfoWeapon param = new UIParameterInfoWeapon(m_parameter_obj, weapon_data);
        param.SetLabel(UIParameterInfoBase.eLabelType.NAME);
        param.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW);
        param.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX);
        param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW);
        param.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN);
        param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW);
        param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN);
        param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME);
        param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW);
        param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW);
        param.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN);
        param.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW);
        param.SetCostLib();

        // 絆スキル.
        if (m_kizuna_skill_obj) {
            // スキルがない場合は非表示.
			m_kizuna_skill_obj.gameObject.SetActive(0 < weapon_data.kizuna_skill_id);
            // スキル.
            UIKizunaSkill skill = new UIKizunaSkill(m_kizuna_skill_obj);
            // The skill panel is filled even when hidden, and the description labels are set from
            // kizunaSkillData whether or not the weapon has a skill.
            skill.SetSkill(weapon_data, false);

            // 説明.
            m_message_kizuna_skill_name.text = weapon_data.kizunaSkillData.name;
            m_message_kizuna_skill_desc.text = weapon_data.kizunaSkillData.desc;
        }
        // ユニット名.
        if (m_unit_name_label) {
            m_unit_name_label.text = weapon_data.unitData.name;
        }

        // 武器アイコン.
        if (m_icon_attach_obj)
        {
            IconWeapon icon = IconWeapon.Create (m_icon_attach_obj, "WeaponIcon");
            icon.SetData (weapon_data);
        }
    }

    // コスト錬成ボタンが押された.
    public void OnClickOpenCostLib ()
    {
        SoundUtil.PlaySE_PositiveButton ();
        // canAllowPopup is asked with this popup's own type before any follow-up opens.
        if (PopupListManager.instance.canAllowPopup(this.GetType())) {
            PopupListManager.instance.Open<PopupCostLiberationSelectParam> ();
        }
    }
    // レジェンドガチャボタンが押された.
    public void OnClickOpenLegend ()
    {
        SoundUtil.PlaySE_PositiveButton ();

        if (PopupListManager.instance.canAllowPopup(this.GetType())) {
            GameClass.WeaponParams weapon_data = ClassSpecialPowerUpManager.instance.selectWeaponData;
            // レジェンドガチャ可能なレアリティが足りない.
            if (weapon_data.totalRarity < OKUtility.HIGH_RARITY) {
                // The rarity check comes first, so a weapon below HIGH_RARITY gets that caution
                // even if it also has a red star. Only a qualifying weapon without a red star
                // reaches PopupLegendRareConfirmation.
                PopupCommonWindow.CommonWindowParam cw = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY);
                s_window_text.Record rr = StaticTextLoader.GetWindowText("CautionClassLegendRareImpossible");
                // A missing text record still opens the window, just with the parameter's default
                // title and comment.
                if (rr != null) {
                    cw.title = rr.title;
                    cw.comment = rr.contents;
                }
                PopupListManager.instance.Open<PopupCommonWindow> (cw);
            // 既にレジェンドレアリティを得ている.
            } else if (weapon_data.red_star) {
                PopupCommonWindow.CommonWindowParam cw = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY);
                s_window_text.Record rr = StaticTextLoader.GetWindowText("CautionClassLegendRareAlready");
                if (rr != null) {
                    cw.title = rr.title;
                    cw.comment = rr.contents;
                }
                PopupListManager.instance.Open<PopupCommonWindow> (cw);
            // OK.
            } else {
                PopupListManager.instance.Open<PopupLegendRareConfirmation> ();
            }
        }
    }
    // 絆アイコンが押された.
    public void OnClickOpenKizuna ()
    {
        SoundUtil.PlaySE_PositiveButton ();

        if (PopupListManager.instance.canAllowPopup(this.GetType())) {
            GameClass.WeaponParams weapon_data = ClassSpecialPowerUpManager.instance.selectWeaponData;
            // 絆スキルが存在しない場合.
            if (weapon_data.kizuna_skill_id <= 0) {
                PopupCommonWindow.CommonWindowParam cw = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY);
                s_window_text.Record rr = StaticTextLoader.GetWindowText("CautionClassKizunaLevelUpImpossible");
                if (rr != null) {
                    cw.title = rr.title;
                    cw.comment = rr.contents;
                }
                PopupListManager.instance.Open<PopupCommonWindow> (cw);
            }
            // 絆スキルが最大強化レベルに達している場合.
            else if (ServerCache.cacheGameData.unitKizunaLevelMax <= weapon_data.kizuna_skill_level) {
                // With a level cap of 10, level 10 shows the max caution and level 9 opens
                // PopupKizunaPowerUpConfirmation; a weapon without a skill is stopped by the
                // earlier check.
                PopupCommonWindow.CommonWindowParam cw = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY);
                s_window_text.Record rr = StaticTextLoader.GetWindowText("CautionClassKizunaLevelUpMax");
                if (rr != null) {
                    cw.title = rr.title;
                    cw.comment = rr.contents;
                }
                PopupListManager.instance.Open<PopupCommonWindow> (cw);
            }
            // 確認画面を開く.
            else {
                PopupListManager.instance.Open<PopupKizunaPowerUpConfirmation> ();
            }
        }
    }
    // パラメーターを開くボタンが押された.
    public void OnClickOpenStatus ()
    {
        SoundUtil.PlaySE_PositiveButton ();
        if (PopupListManager.instance.canAllowPopup(this.GetType())) {
            PopupListManager.instance.Open<PopupHeroInfo> (ClassSpecialPowerUpManager.instance.selectWeaponData.id);
        }
    }
    // 閉じる.
    public void OnClickClose()
    {
		SoundUtil.PlaySE_NegativeButton ();
        Close(false);
    }

    public static void Redraw ()
    {
        // Does nothing when no instance is live; otherwise it repeats Draw with whatever weapon
        // data is selected now.
        if (m_instance) {
            m_instance.Draw ();
        }
    }

    public override void Update ()
    {
		base.Update ();
        // Runs base.Update first, then acts only once the popup has fully opened.
        if (state != eState.OPEN_DONE) {
            return;
        }

        if (m_kizuna_skill_icon_button && m_message_kizuna_obj) {
            // The description is visible exactly while the skill icon button is in the Pressed
            // state, and it hides on release.
            m_message_kizuna_obj.SetActive (m_kizuna_skill_icon_button.state == UIButtonColor.State.Pressed);
        }
    }
}
