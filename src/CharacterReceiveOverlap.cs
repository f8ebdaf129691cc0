/*
 * Builds the result screen shown when the received character overlaps a weapon already held. Ready
 * loads the held weapon's battle unit and info panel, fills the unit level and kizuna panels,
 * writes a coloured description with the added capsule count, and sets up the voice button, popup
 * and tutorial. The level panels first show values from before this receipt. PlayCountUpUnitLevel
 * and PlayCountUpKizunaLevel then step those values up to the final ones at a fixed interval,
 * using fields Ready filled, so Ready must run first. The nested helpers find children by fixed
 * relative paths and skip any child or component that is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterReceiveOverlap : CharacterReceiveResultBase
{
    [SerializeField]
    private UILabel m_discription_label;
    [SerializeField]
    private Color m_discription_base_color;
    [SerializeField]
    private Color m_discription_character_name_color;
    [SerializeField]
    private Transform m_info_obj;
    [SerializeField]
    private Transform m_battle_unit_obj;
    [SerializeField]
    private Transform m_capsule_icon;
    [SerializeField]
    private Transform m_unit_level_obj;
    [SerializeField]
    private Transform m_kizuna_level_obj;
    [SerializeField]
    private UILabel m_has_shiori_value_label;    

    /// <summary>
    /// Seconds waited before each step of both level count-up coroutines; with the default 0.5, a
    /// rise of 4 levels takes 2 seconds.
    /// </summary>
    [SerializeField]
    private float m_level_count_up_speed = 0.5f;
    
    [SerializeField]
    private Transform m_have_not_kizuna_skill_back;
    [SerializeField]
    private Transform m_have_kizuna_skill_back;

    /// <summary>
    /// Held weapon that this receipt overlaps with, taken in Ready from
    /// highRarityWeapon_inHasWeapon of the received weapon data; m_has_unit is that weapon's unit.
    /// </summary>
    private GameClass.WeaponParams m_has_weapon;
    private GameClass.UserUnit m_has_unit;
    private UIBattleUnit m_battle_unit;
    private UnitLevelInfo m_unit_level_info;
    private KizunaLevelInfo m_kizuna_level_info;

    /// <summary>
    /// Must run before the count-up, jewel view and Dispose calls, which all read the fields it
    /// fills.
    /// </summary>
    public override void Ready()
    {
        base.Ready();

        // Transformのonになっている、offになっている場合は強制的にonにする必要がある
        this.gameObject.SetActive(true);
        
        m_receive_character = CharacterReceiveManager.instance.receiveCharacter;

        var has_weapon = m_receive_character.weaponData;
        m_has_weapon = has_weapon.highRarityWeapon_inHasWeapon;
        m_has_unit = m_has_weapon.unitData;

        m_battle_unit = new UIBattleUnit(m_battle_unit_obj, m_has_weapon);
        m_battle_unit.Load();

        m_battle_unit.SetElementIcon(string.Empty);
        m_battle_unit.SetWeaponIcon(string.Empty);

        var info_hero = new UICharacterInfoHero(m_info_obj, m_has_unit, false);

        info_hero.SetLabel(UICharacterInfoBase.eLabelType.NAME, m_has_weapon.fullName);

        info_hero.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_NOW, null);
        info_hero.SetLabel(UICharacterInfoBase.eLabelType.LEVEL_MAX, null);

        m_unit_level_info = new UnitLevelInfo(m_unit_level_obj);
        m_unit_level_info.SetIcon(m_has_unit);
        m_unit_level_info.SetCurrentLevel(m_has_unit.level);
        // The max level is shown as it was before this receipt, with the increase shown
        // separately: with level_max 80 and unit_lv_limit_up_count 10 the label reads 70 with +10,
        // and CountUpAnimationUnit later raises it to 80.
        m_unit_level_info.SetMaxLevel(m_has_unit.level_max - m_receive_character.unit_lv_limit_up_count);
        m_unit_level_info.SetPlusLevel(m_receive_character.unit_lv_limit_up_count);

        // A kizuna skill id above zero shows the kizuna panel and its backing, while otherwise the
        // panel is hidden and the other backing is shown; each of these objects is optional and
        // skipped when not assigned.
        if (m_has_weapon.kizuna_skill_id > 0)
        {
            m_kizuna_level_info = new KizunaLevelInfo(m_kizuna_level_obj);
            m_kizuna_level_info.SetWeaponIcon(m_has_weapon);
            // Uses the same before-and-after split as the unit level: skill level 5 with
            // kizuna_lv_up_count 2 shows 3 with +2.
            m_kizuna_level_info.SetCurrentLevel(m_has_weapon.kizuna_skill_id, m_has_weapon.kizuna_skill_level - m_receive_character.kizuna_lv_up_count);
            m_kizuna_level_info.SetPlusLevel(m_receive_character.kizuna_lv_up_count);
			m_kizuna_level_info.SetSkillIcon(m_has_weapon);
			m_kizuna_level_info.SetSkillMessage(m_has_weapon.kizuna_skill_id);
			if (m_kizuna_level_obj)
			{
				m_kizuna_level_obj.gameObject.SetActive(true);
			}
			if (m_have_kizuna_skill_back)
			{
				m_have_kizuna_skill_back.gameObject.SetActive(true);
			}
			if (m_have_not_kizuna_skill_back)
			{
				m_have_not_kizuna_skill_back.gameObject.SetActive(false);
			}
        }
		else 
		{
			if (m_kizuna_level_obj)
			{
				m_kizuna_level_obj.gameObject.SetActive(false);
			}
			if (m_have_kizuna_skill_back)
			{
				m_have_kizuna_skill_back.gameObject.SetActive(false);
			}
			if (m_have_not_kizuna_skill_back)
			{
				m_have_not_kizuna_skill_back.gameObject.SetActive(true);
			}
		}

        // キャラクター情報の配布表示
        var discription = string.Format(
                            StaticTextLoader.GetCommonTextByKey("GachaOverlapDescription"),
                            "[" + ConvertColorCode(m_discription_character_name_color) + "]" +
                            has_weapon.fullName + "[-]",
                            m_receive_character.add_capsule_count);
        // The name sits inside its own colour tag and the whole text inside the base colour tag,
        // using the label's [RRGGBB]...[-] markup; in the loaded text, {0} gets the coloured name
        // and {1} gets the added capsule count.
        m_discription_label.text = "[" + ConvertColorCode(m_discription_base_color) + "]" + discription + "[-]";

        //ボイス
        UIButton btn_voice = Common.ComponentFindChild<UIButton>(this.gameObject, "Status/VoiceButton");
        // Clearing first keeps a repeated Ready from stacking a second handler on the button.
        btn_voice.onClick.Clear();
        btn_voice.onClick.Add(
            new EventDelegate(
                delegate()
                {
                    GlobalObject.Instance.soundManager.StopAllVoice(0.0f);
                    SoundUtil.PlayUnitVoiceById(m_receive_character.weaponData.unit_id, 19);
                }
            )
        );

        Animator anim = this.GetComponent<Animator>();
        anim.Play("Result_Ui");

        // Plays on entry the same voice id 19 that the voice button replays.
        SoundUtil.PlayUnitVoiceById(m_receive_character.weaponData.unit_id, 19);

        this.ShowGetNewRedWeaponPopup();

        //クリスタルゲットのチュートリアルが終わっていない場合は、ここで表示を出す
        if ((ServerCache.cacheGameData.tutorial).IsOnFlag(Tutorial.eFlags.CAPSULE) == false)
        {
            UITutorialManager.Setup(Tutorial.eFlags.CAPSULE, 0);
        }        
    }

    /// <summary>
    /// Needs m_unit_level_info, so Ready must have run first.
    /// </summary>
    public void PlayCountUpUnitLevel()
    {
        this.StartCoroutine(this.CountUpAnimationUnit());
    }

    /// <summary>
    /// Steps the max level label up one level at a time, from the pre-receipt value to level_max,
    /// waiting m_level_count_up_speed before each step; a zero increase ends at once and leaves the
    /// value Ready wrote.
    /// </summary>
    IEnumerator CountUpAnimationUnit()
    {
        var current_count = m_has_unit.level_max - m_receive_character.unit_lv_limit_up_count;
        var plus_count = m_receive_character.unit_lv_limit_up_count;

        for (int i = 1; i <= plus_count; i++)
        {
            yield return new WaitForSeconds(m_level_count_up_speed);
            m_unit_level_info.SetMaxLevel(current_count + i);
        }
    }

    public void PlayCountUpKizunaLevel()
    {
        this.StartCoroutine(this.CountUpAnimationKizuna());
    }

    /// <summary>
    /// Same stepping for the kizuna level, from skill level minus kizuna_lv_up_count up to the
    /// skill level; m_kizuna_level_info exists only when Ready saw a kizuna skill id above zero.
    /// </summary>
    IEnumerator CountUpAnimationKizuna()
    {
        var current_count = m_has_weapon.kizuna_skill_level - m_receive_character.kizuna_lv_up_count;
        var plus_count = m_receive_character.kizuna_lv_up_count;

        for (int i = 1; i <= plus_count; i++)
        {
            yield return new WaitForSeconds(m_level_count_up_speed);
            m_kizuna_level_info.SetCurrentLevel(m_has_weapon.kizuna_skill_id, current_count + i);
        }
    }
    
    /// <summary>
    /// Shows the jewel count held in ServerCache.cacheUserData.
    /// </summary>
    public void UpdateJewelView()
    {
        m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();
    }
    
    /// <summary>
    /// Switches the BGM to 14, silences voices and unloads the battle unit loaded in Ready, then
    /// runs the base cleanup.
    /// </summary>
    protected override void Dispose()
    {
        GlobalObject.Instance.soundManager.PlayBGM(14, 1.0f, 1.0f);        
        GlobalObject.Instance.soundManager.StopAllVoice(0.0f);

        m_battle_unit.Unload();

        base.Dispose();
    }

    /// <summary>
    /// Turns a Color into an RRGGBB hex string for label markup. Each 0..1 channel is scaled by 255
    /// and cast to a byte, and the hyphens BitConverter puts between bytes are removed, so Color(1,
    /// 0.5, 0) gives 255, 127, 0 and then "FF7F00". Alpha is ignored.
    /// </summary>
    private string ConvertColorCode(Color _color)
    {
        byte[] byteArray = new byte[3];
        byteArray[0] = (byte)(_color.r * 255.0f);
        byteArray[1] = (byte)(_color.g * 255.0f);
        byteArray[2] = (byte)(_color.b * 255.0f);
        return BitConverter.ToString(byteArray).Replace("-", string.Empty);
    }

    public void ShowGetNewRedWeaponPopup()
    {
        //チュートリアル中は表示しない。
        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(this.transform)) == false)
        {
            return;
        }
        //ガチャのサーバー情報が無い場合は、返す
        if (ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance == null)
        {
            return;
        }
        //同じ名前の武器を持っていない場合は、表示しない
        if (ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance.IsNewRedStarHaveSameSeriesWeapon(m_receive_character.weaponData.id) == false)
        {
            return;
        }

        // The title set here is replaced in both branches below.
        var param = new PopupCommonWindow.CommonWindowParam(
            PopupCommonWindow.eButtonType.OK_ONLY,
            "パラメーターアップ！",
            string.Empty);

        // Wraps the unit name and weapon name as 【unit(weapon)】 for use in the popup text.
        string name = "【" + m_receive_character.weaponData.unitData.name + "(" + m_receive_character.weaponData.name + ")】";

        var window_data = StaticTextLoader.GetWindowText("GachaGetNewRed");
        if (window_data != null)
        {
            string contents = string.Empty;

            contents = window_data.contents;
            // The loaded text takes the bracketed name as {0} and the rarity as {1}.
            contents = string.Format(contents, name, System.Convert.ToString(m_receive_character.weaponData.rarity));

            param.comment = contents;
            param.title = window_data.title;
        }
        else
        {
            // Fixed fallback text used when no window text is found, with the rarity written after
            // a star.
            param.comment = name + "★" + System.Convert.ToString(m_receive_character.weaponData.rarity) + " 赤星を獲得しました。\nこれにより" + name + "がクラスアップしました。";
            param.title = "クラスアップ";
        }

        PopupListManager.instance.Open<PopupCommonWindow>(param);
    }

    /// <summary>
    /// Same checks as the base class version, but it opens the hero info for the held weapon's id
    /// instead of the received one.
    /// </summary>
    public void OnPressHeroInfo()
    {
        if (this.isButtonLock) { return; }
        if (PopupListManager.instance.isOpen) { return; }

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupHeroInfo>(m_has_weapon.id);
    }


    /// <summary>
    /// ユニットのレベル情報
    /// </summary>
    class UnitLevelInfo
    {
        /// <summary>
        /// Root that every label and icon is looked up under by relative path; each setter does
        /// nothing when its child or component is missing.
        /// </summary>
        private Transform m_parent;

        public UnitLevelInfo(Transform _parent)
        {
            m_parent = _parent;
        }

        public void SetIcon(GameClass.UserUnit _unit)
        {
            var obj = m_parent.FindChild("Attach/IconHero");
            if (obj)
            {
                var target = obj.GetComponent<IconUnit>();
                if (target)
                {
                    target.SetData(_unit);
                }
            }
        }

        public void SetCurrentLevel(int _level)
        {
            var obj = m_parent.FindChild("Text/Lbl1_Count");
            if (obj)
            {
                var target = obj.GetComponent<UILabel>();
                if (target)
                {
                    target.text = _level.ToString();
                }
            }
        }

        /// <summary>
        /// Also called by CountUpAnimationUnit at each step.
        /// </summary>
        public void SetMaxLevel(int _level)
        {
            var obj = m_parent.FindChild("Text/Lbl1_Max");
            if (obj)
            {
                var target = obj.GetComponent<UILabel>();
                if (target)
                {
                    target.text = _level.ToString();
                }
            }
        }

        public void SetPlusLevel(int _level)
        {
            var obj = m_parent.FindChild("PlusCount/Lbl1_Count");
            if (obj)
            {
                var target = obj.GetComponent<UILabel>();
                if (target)
                {
                    target.text = _level.ToString();
                }
            }
        }
    }


    /// <summary>
    /// 絆のレベル情報
    /// </summary>
    class KizunaLevelInfo
    {
        /// <summary>
        /// Root for the kizuna panel lookups; the same missing-child rule applies as in
        /// UnitLevelInfo.
        /// </summary>
        private Transform m_parent;

        public KizunaLevelInfo(Transform _parent)
        {
            m_parent = _parent;
        }

        public void SetWeaponIcon(GameClass.WeaponParams _weapon)
        {
            var obj = m_parent.FindChild("Attach/IconWeapon");
            if (!obj) { return; }

            var target = obj.GetComponent<IconWeapon>();
            if (!target) { return; }

            target.SetData(_weapon);
        }

		/// <summary>
		/// Looks up the skill data, then sets the sprite's atlas to IconKizunaSkill_ plus
		/// icon_atlas_id in two digits and its sprite name to KizunaIcon_ plus icon_id in five
		/// digits. For example, atlas 3 and icon 42 give IconKizunaSkill_03 and KizunaIcon_00042. A
		/// skill id of zero or less hides the sprite, and a missing atlas leaves the sprite
		/// unchanged.
		/// </summary>
		public void SetSkillIcon(GameClass.WeaponParams _weapon)
		{
			if(_weapon == null) {
				return;
			}
			GameClass.SkillAbilityInfo skillData = ServerCache.GetAbilitySkill(_weapon.kizuna_skill_id);
			
			if (m_parent == null) {
				return;
			}
			
			Transform iconTr = m_parent.FindChild("Icon/Icon");
			if (iconTr == null) {
				return;
			}
			
			UISprite uiSprite = iconTr.GetComponent<UISprite>();
			if (uiSprite == null) {
				return;
			}
			
			if (_weapon.kizuna_skill_id <= 0) {
				uiSprite.gameObject.SetActive(false);
				return;
			}
			uiSprite.gameObject.SetActive(true);
			
			UIAtlas uiAtlas = ResourceABLoadList.GetLoadObject<UIAtlas>(
				"IconSkill/NAtlas/KizunaSkill", 
				"IconKizunaSkill_" + skillData.icon_atlas_id.ToString("D2")
			);
			
			if (uiAtlas == null) {
				return;
			}
			
			uiSprite.atlas = uiAtlas;
			uiSprite.spriteName = "KizunaIcon_" + skillData.icon_id.ToString("D5");
			
		}

        /// <summary>
        /// A skill id of zero or less hides the level label instead of writing it;
        /// CountUpAnimationKizuna calls this at each step.
        /// </summary>
        public void SetCurrentLevel(int _kizuna_skill_id, int _level)
        {
            var obj = m_parent.FindChild("Text/Lbl1_Count");
            if (!obj) { return; }

            if (_kizuna_skill_id <= 0)
            {
                obj.gameObject.SetActive(false);
                return;
            }

            var target = obj.GetComponent<UILabel>();
            if (!target) { return; }

            target.text = _level.ToString();
        }

        public void SetPlusLevel(int _level)
        {
            var obj = m_parent.FindChild("PlusCount/Lbl1_Count");
            if (obj)
            {
                var target = obj.GetComponent<UILabel>();
                if (target)
                {
                    target.text = _level.ToString();
                }
            }
        }

        public void SetSkillMessage(int _skill_id)
        {
            // Uses the first SkillMessage found under the root, counting inactive ones too.
            var skill_message = m_parent.GetComponentsInChildren<SkillMessage>(true)[0];
            if (skill_message != null)
            {
                skill_message.SetMessage(_skill_id, SkillMessage.SkillType.KizunaSkill);
            }
        }
    }


    /// <summary>
    /// Keeps the icon objects under the "Icon" child keyed by object name and shows one of them
    /// chosen by rarity.
    /// </summary>
    class CapsuleIconInfo
    {
        private Dictionary<string, GameObject> m_icon_list = new Dictionary<string, GameObject>();

        public CapsuleIconInfo(Transform _parent)
        {
            var parent = _parent.FindChild("Icon");
            if (!parent) { return; }

            // Child names must be unique, because Dictionary.Add throws on a repeated key; with no
            // "Icon" child the list stays empty.
            for (int i = 0; i < parent.childCount; i++)
            {
                var target = parent.GetChild(i);

                m_icon_list.Add(target.name, target.gameObject);
            }
        }

        /// <summary>
        /// Rarity 3 or more picks "Large" with a red star and "Middle" without one; lower rarity
        /// picks "Small" whatever the red star flag says. For example, rarity 4 without a red star
        /// shows Middle.
        /// </summary>
        public void ViewIcon(int _rarity, bool _red_star)
        {
            string name = string.Empty;
            if (3 <= _rarity)
            {
                if (_red_star)
                {
                    name = "Large";
                }
                else
                {
                    name = "Middle";
                }
            }
            else
            {
                name = "Small";
            }

            // Other icons are hidden only when the chosen one exists; otherwise all icons stay as
            // they were.
            if (m_icon_list.ContainsKey(name))
            {
                Hide();

                m_icon_list[name].SetActive(true);
            }
        }

        public void Hide()
        {
            foreach (var target in m_icon_list.Values)
            {
                target.SetActive(false);
            }
        }
    }
}
