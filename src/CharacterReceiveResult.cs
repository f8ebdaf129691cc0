/*
 * Builds the result screen for a newly received character. Ready turns on the background magic
 * effect and fills the battle unit, info, parameter, kizuna skill, option ability and special
 * motion panels from the received weapon. It also prepares the character illustration, starts the
 * screen animation, shows the illustration and plays the entry voice. When the server reports a
 * rarity-up for the same series weapon, the class-up clip plays and buttons stay locked until the
 * OK button of ShowRarityUpPopup is pressed. Dispose releases what Ready loaded and switches the
 * BGM.
 */
using System;
using System.Linq;
using UnityEngine;

public class CharacterReceiveResult : CharacterReceiveResultBase
{
    [SerializeField]
    private CharaReceiveResultWeaponIconList m_weapon_icon_list;
    [SerializeField]
    private Transform m_info_obj;
    [SerializeField]
    private Transform m_parameter_obj;
    [SerializeField]
    private Transform m_battle_unit_obj;
    [SerializeField]
    private Transform m_leader_skill_obj;
    [SerializeField]
    private UILabel m_has_shiori_value_label;

    private UIBattleUnit m_battle_unit;
    /// <summary>
    /// Option icon loader kept for the screen's lifetime; Dispose unloads the icons that
    /// DrawReceiveCharacter loads.
    /// </summary>
    private readonly UIOptionIcons m_option_icons = new UIOptionIcons();
    [SerializeField]
    private Transform[] m_option_transforms;


    public override void Ready()
    {
        base.Ready();
        // Transformのonになっている、offになっている場合は強制的にonにする必要がある
        this.gameObject.SetActive(true);
        
        m_receive_character = CharacterReceiveManager.instance.receiveCharacter;

        var weapon = m_receive_character.weaponData;

        //エフェクト表示
        CharacterReceiveManager.instance.backGroundEffect.SetActive_MagicEffect(true);

        this.DrawReceiveCharacter(weapon);

        // Init loads the illustration and hides it; Draw, further down, shows it once the screen
        // animation has started.
        CharacterReceiveManager.instance.backGroundEffect.receiveCharacterIllust.Init();

        // 配布武器を表示
        m_weapon_icon_list.Init(weapon);

        // True plays the class-up clip and keeps the buttons locked.
        bool rarity_up = ServerManagerSingleton<ServerManager.ReceivePresent>.instance.IsRarityUpHaveSameSeriesWeapon(m_receive_character.weaponData.id);

        Animator anim = this.GetComponent<Animator>();
        // Plays layer 0 from normalized time 0, so the chosen clip starts from its beginning.
        anim.Play(rarity_up ? "Result_Ui_ClassUp" : "Result_Ui", 0, 0f);

        CharacterReceiveManager.instance.backGroundEffect.receiveCharacterIllust.Draw();

        SoundUtil.PlayUnitVoiceById(m_receive_character.weaponData.unit_id, 14);

        //ボイス
        UIButton btn_voice = Common.ComponentFindChild<UIButton>(this.gameObject, "Parameter/VoiceButton");
        btn_voice.onClick.Clear();
        btn_voice.onClick.Add(
            new EventDelegate(
                delegate()
                {
                    // The voice button does nothing while the lock set at the end of Ready is on.
                    if (this.isButtonLock) { return; }
                    GlobalObject.Instance.soundManager.StopAllVoice(0.0f);
                    SoundUtil.PlayUnitVoiceById(m_receive_character.weaponData.unit_id, 14);
                }
            )
        );

        // Set last, so the lock is on only for a rarity-up; the OK handler of ShowRarityUpPopup
        // clears it.
        this.isButtonLock = rarity_up;
    }

    void DrawReceiveCharacter(GameClass.WeaponParams _weapon)
    {
        m_battle_unit = new UIBattleUnit(m_battle_unit_obj, _weapon);      // “キャラクター自体”のロード
        m_battle_unit.Load();

        m_battle_unit.SetElementIcon(string.Empty);
        m_battle_unit.SetWeaponIcon(string.Empty);

        // キャラクター情報も合わせて創る
        var info_hero = new UICharacterInfoHero(m_info_obj, _weapon.unitData, false);

        info_hero.SetLabel(UICharacterInfoBase.eLabelType.NAME, _weapon.fullName);

        info_hero.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_NOW, null);
        info_hero.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_MAX, null);

        var info_param = new UIParameterInfoWeapon(m_parameter_obj, _weapon, false);

        info_param.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, null);
        info_param.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN, null);

        info_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, null);
        info_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN, null);

        info_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null);
        info_param.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);

        info_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, null);
        info_param.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN, null);

        info_param.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, null);

        // The first SkillMessage under the parameter panel, counting inactive ones, holds the
        // kizuna skill; its parent is shown only for a skill id above zero.
        var skill_message = m_parameter_obj.GetComponentsInChildren<SkillMessage>(true)[0];
        skill_message.SetMessage(_weapon.kizuna_skill_id, SkillMessage.SkillType.KizunaSkill);

        var skill_obj = new UIKizunaSkill(skill_message.transform.parent);
        skill_obj.SetSkillIcon(_weapon.kizuna_skill_id);
        var parent = skill_message.transform.parent;
        if (parent != null)
        {
            parent.gameObject.SetActive(_weapon.kizuna_skill_id > 0);
        }

        var option_infos = UIOptionIcons.GetOptionInfosFromServerCache(_weapon.options);
        
        m_option_icons.LoadIcon(option_infos);
        m_option_icons.DrawIcons(option_infos, m_option_transforms, _weapon.options);
        
        var icon_area = m_parameter_obj.FindChild("IconArea").GetComponent<UIGrid>();
        var skill_messages = icon_area.transform.GetComponentsInChildren<SkillMessage>(true).Where(_item => _item.gameObject.name.Contains("Ability")).ToArray();
        var options = _weapon.options;
        // Slot i shows option i, and slots beyond the option count are hidden; for example, 3
        // ability slots with 2 options leave slot 2 hidden.
        for (var  i = 0;i < skill_messages.Length;i++)
        {
            if (i >= options.Length)
            {
                skill_messages[i].gameObject.SetActive(false);
                continue;
            }
            
            skill_messages[i].SetMessage(option_infos[i]);
            skill_messages[i].gameObject.SetActive(true);
        }
        // Re-lays out the grid after the slots were shown or hidden.
        icon_area.Reposition();

        UISpecialMotion special_motion = new UISpecialMotion(m_leader_skill_obj);
        special_motion.SetSkillName(_weapon);
    }

    /// <summary>
    /// Unloads the battle unit, switches the BGM to 14 and stops voices, then releases the
    /// illustration, the weapon icons and the option icons loaded in Ready.
    /// </summary>
    protected override void Dispose()
    {
        m_battle_unit.Unload();
        GlobalObject.Instance.soundManager.PlayBGM(14, 1.0f, 1.0f);
        GlobalObject.Instance.soundManager.StopAllVoice(0.0f);

        CharacterReceiveManager.instance.backGroundEffect.receiveCharacterIllust.Dispose();
        m_weapon_icon_list.Dispose();

        Resources.UnloadUnusedAssets();
        m_option_icons.UnLoadIcon();

        base.Dispose();
    }

    public void UpdateJewelView()
    {
        m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();
    }

    /// <summary>
    /// Has no body here; only the overlap screen's methods of the same name animate levels.
    /// </summary>
    public void PlayCountUpUnitLevel()
    {
    }

    public void PlayCountUpKizunaLevel()
    {
    }

    /// <summary>
    /// クラスアップのポップアップ
    /// </summary>
    public void ShowRarityUpPopup()
    {
        var param = new PopupCommonWindow.CommonWindowParam(
            PopupCommonWindow.eButtonType.OK_ONLY,
            "クラスアップ",
            string.Empty);

        string name = "【" + m_receive_character.weaponData.unitData.name + "(" + m_receive_character.weaponData.name + ")】";

        s_window_text.Record window_data = null;
        // Red star weapons use the "GachaClassupRed" text and others use "GachaClassup"; both take
        // the bracketed name as {0} and the rarity as {1}.
        window_data = StaticTextLoader.GetWindowText(m_receive_character.weaponData.red_star ? "GachaClassupRed" : "GachaClassup");

        if (window_data != null)
        {
            string contents = string.Empty;

            contents = window_data.contents;
            contents = string.Format(contents, name, System.Convert.ToString(m_receive_character.weaponData.rarity));

            param.comment = contents;

            param.title = window_data.title;
        }
        else
        {
            param.comment = name + "★" + System.Convert.ToString(m_receive_character.weaponData.rarity) + " 赤星を獲得しました。\nこれにより" + name + "がクラスアップしました。";

            param.title = "クラスアップ";
        }

        var popup = PopupListManager.instance.Open<PopupCommonWindow>(param);
        // OK replays "ButtonOpen" from its start and lifts the button lock set in Ready.
        popup.SetOkButtonEvent(
            new EventDelegate(
                delegate ()
                {
                    Animator anim = this.GetComponent<Animator>();
                    anim.Play("ButtonOpen", 0, 0f);

                    isButtonLock = false;
                }
            )
        );
    }
}
