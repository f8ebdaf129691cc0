/*
 * Shows one weapon entry on a character receive result. It resolves the owned highest-rarity
 * version of the drawn weapon and looks up the lower-rarity copy the player held before. From
 * these it fills the icons, level, rarity stars and element sprites. SetIcon drives the display
 * and runs every draw step in a fixed order; m_before_params must be fetched first because the
 * before icon and the before rarity both read it. Finally it decides whether the rarity-up popup
 * comes from an animation event on the class-up clip or must be requested directly.
 */
using UnityEngine;
using System.Linq;
using static ServerManager;
using GameClass;

public class CharaReceiveResultWeaponIcon : MonoBehaviour {

    [SerializeField] private GameObject m_new_icon_obj = null;
    [SerializeField] private GameObject m_ungained_icon_obj = null;
    [SerializeField] private Transform m_rarity_obj = null;
    [SerializeField] private Transform m_weapon_level_obj = null;
    [SerializeField] private UISprite m_element_type_obj = null;
    [SerializeField] private UISprite m_weapon_type_obj = null;
    [SerializeField] private Transform m_weapon_icon_attach_obj = null;
    [SerializeField] private Transform m_before_weapon_icon_attach_obj = null;
    [SerializeField] private UISprite m_star_sprite = null;

    private GameClass.WeaponParams m_weapon;
    IconWeapon m_icon;

    [SerializeField] private UISprite m_effect_element_sprite = null;

    /// <summary>
    /// Whether CheckAnimationEvent has already run; both Awake and SetIcon can reach the check, and
    /// the clip scan only needs doing once.
    /// </summary>
    private bool m_checked_event = false;
    private bool m_have_animation_event = false;

    GameClass.WeaponParams m_before_params = null;

    void Awake()
    {
        if (!m_checked_event)
        {
            m_have_animation_event = CheckAnimationEvent();
            m_checked_event = true;
        }
    }

    public void SetIcon(GameClass.WeaponParams _weapon)
    {
        // 装備できる武器は最高レアリティで抽選されるため、最高レアリティ武器が所持武器の場合、所持武器を取得する
        m_weapon = _weapon.highRarityWeapon_inHasWeapon;
        m_before_params = this.GetBeforeParams();

        this.AttachWeaponIcon();
        AttachBeforeWeaponIcon();
        this.DrawUngainedIcon();
        this.DrawTypeLevel();
        this.DrawRrity();
        this.SetElementIcon();
        this.SetWeaponIcon();
        SetEffectElementType();
        // Runs after DrawRrity on the same star object, so when a previous copy exists the stars
        // end up showing its rarity rather than the new one.
        DrawBeforeRarity();
        // SetIcon can run before Awake: the list clones an inactive template and activates each
        // clone only after SetIcon, and Unity calls Awake only on activation, so both paths share
        // this guard.
        if (!m_checked_event)
        {
            m_have_animation_event = CheckAnimationEvent();
            m_checked_event = true;
        }
        CheckAndShowClassUpPopup();
    }

    private GameClass.WeaponParams GetBeforeParams()
    {

        // Finds a cached present entry of the same series (base_id) with lower rarity than the
        // resolved weapon, then returns the player's owned weapon with that entry's weapon_id, or
        // null when none is owned.
        ReceivePresent.PresentCacheData weapon_cache = ServerManagerSingleton<ReceivePresent>.instance.PresentCacheDatas.FirstOrDefault(_item => _item.base_id == m_weapon.base_id && _item.rarity < m_weapon.rarity);

        return ServerCache.cacheGameData.userWeapons.FirstOrDefault(_item => _item.weapon_id == weapon_cache.weapon_id);
    }

    public void Dispose() {
        if (m_icon) {
            m_icon.Dispose();
        }
    }

    public void SetNewIcon(bool _flag) {
        if (m_new_icon_obj) {
            m_new_icon_obj.SetActive(_flag);
        }
    }

    private void AttachWeaponIcon() {
        // An id of zero or below means no owned weapon, so no icon is built; DrawUngainedIcon and
        // DrawTypeLevel branch on the same id.
        if (0 < m_weapon.id && m_weapon_icon_attach_obj) {
            m_icon = IconWeapon.Create(m_weapon_icon_attach_obj, "WeaponIcon");
            m_icon.SetData(m_weapon);
            m_icon.SetRedStar(m_weapon.red_star);
            m_icon.SetView(null);

            // 武器アイコンをアタッチ後、アタッチ先のレイヤーを引き継ぐ
            OKUtility.SetLayerRecursive(m_icon.gameObject, m_weapon_icon_attach_obj.gameObject.layer);
        }
    }

    private void AttachBeforeWeaponIcon() {
        if (0 >= m_weapon.id || m_before_weapon_icon_attach_obj == null)
            return;

        if (m_before_params == null)
            return;

        m_icon = IconWeapon.Create(m_before_weapon_icon_attach_obj, "WeaponIcon");
        m_icon.SetData(m_before_params);
        m_icon.SetRedStar(m_before_params.red_star);
        m_icon.SetView(null);

        // 武器アイコンをアタッチ後、アタッチ先のレイヤーを引き継ぐ
        OKUtility.SetLayerRecursive(m_icon.gameObject, m_before_weapon_icon_attach_obj.gameObject.layer);
    }

    private void DrawUngainedIcon() {
        if (m_ungained_icon_obj) {
            // Only an id of exactly zero shows the ungained marker; a negative id hides both this
            // marker and the level display.
            m_ungained_icon_obj.SetActive(0 == m_weapon.id);
        }
    }
    //武器レベル描画
    private void DrawTypeLevel()
    {
        if (m_weapon_level_obj)
        {
            if (0 < m_weapon.id)
            {
                // Expects child objects named Lbl2_Count and Lbl2_Max under the level object.
                UILabel level_label = m_weapon_level_obj.FindChild("Lbl2_Count").GetComponent<UILabel>();
                UILabel max_level_label = m_weapon_level_obj.FindChild("Lbl2_Max").GetComponent<UILabel>();

                level_label.text = m_weapon.level.ToString();
                max_level_label.text = m_weapon.level_max.ToString();

                m_weapon_level_obj.gameObject.SetActive(true);
            }
            else
            {
                m_weapon_level_obj.gameObject.SetActive(false);
            }
        }
    }

    private void DrawRrity()
    {
        if (m_rarity_obj)
        {
            UnitInfoObjectController.RarityStar rarity = new UnitInfoObjectController.RarityStar(m_rarity_obj);
            rarity.SetActive_Rarity(m_weapon.totalRarity, m_weapon.red_star);
        }
    }

    private void DrawBeforeRarity()
    {
        if (m_before_params == null)
            return;

        if (!m_rarity_obj)
            return;

        UnitInfoObjectController.RarityStar rarity = new UnitInfoObjectController.RarityStar(m_rarity_obj);
        rarity.SetActive_Rarity(m_before_params.totalRarity, m_before_params.red_star);
    }

    private void SetElementIcon() {
        if (m_element_type_obj) {
            m_element_type_obj.spriteName = m_weapon.elementSpriteName;
        }
    }

    private void SetWeaponIcon() {
        if (m_weapon_type_obj) {
            m_weapon_type_obj.spriteName = m_weapon.weaponTypeGroupSpriteName;
        }
    }
    /// <summary>
    /// 属性変更
    /// </summary>
    private void SetEffectElementType()
    {
        if (m_effect_element_sprite == null)
        {
            return;
        }
        m_effect_element_sprite.spriteName = GetElementEffectSpriteName(m_weapon.atk_element_type);
    }
    /// <summary>
    /// 属性エフェクトを取得
    /// </summary>
    /// <param name="_element_type_id"></param>
    /// <returns></returns>
    private string GetElementEffectSpriteName(int _element_type_id)
    {
        // Any value that is not a defined eUnitElementType stays NONE, so it maps to
        // Icon_Element_Non_White just like NONE itself; for example FIRE yields
        // Icon_Element_Fire_White.
        UnitBase.eUnitElementType type = UnitBase.eUnitElementType.NONE;
        if( System.Enum.IsDefined( typeof(UnitBase.eUnitElementType), m_weapon.atk_element_type))
        {
            type = (UnitBase.eUnitElementType)_element_type_id;
        }        

        string suffix;
        switch (type)
        {
            case UnitBase.eUnitElementType.NONE:
                suffix = "Non";
                break;
            case UnitBase.eUnitElementType.FIRE:
                suffix = "Fire";
                break;
            case UnitBase.eUnitElementType.WATER:
                suffix = "Water";
                break;
            case UnitBase.eUnitElementType.WOOD:
                suffix = "Wood";
                break;
            case UnitBase.eUnitElementType.LIGHT:
                suffix = "Light";
                break;
            case UnitBase.eUnitElementType.DARK:
                suffix = "Dark";
                break;
            default:
                suffix = "Non";
                break;
        }
        return "Icon_Element_" + suffix + "_White";
    }
    public void ShowRarityUpPopup()
    {
        // Reached either through the ShowRarityUpPopup animation event or from
        // CheckAndShowClassUpPopup; it hands off to the nearest CharacterReceiveResult found from
        // this object upward and does nothing if there is none.
        var results = GetComponentsInParent<CharacterReceiveResult>();
        if(results == null || results.Length <= 0)
        {
            return;
        }
        var result = results[0];
        result.ShowRarityUpPopup();
    }

    private bool CheckAnimationEvent()
    {
        Animator _animator = GetComponent<Animator>();
        RuntimeAnimatorController controller = _animator.runtimeAnimatorController;
            // Scans the controller for the class-up clip; only when that clip carries a
            // ShowRarityUpPopup event does the animation itself open the popup.
            AnimationClip clip = controller.animationClips.FirstOrDefault(_clip => _clip.name == "GachaResult_Icon_ClassUp");
        if (clip == null)
        {
            return false;
        }

        return clip.events.Length > 0 && clip.events.Any(_clip => _clip.functionName == "ShowRarityUpPopup");
    }

    private void CheckAndShowClassUpPopup()
    {
        // The clip's event already handles the popup, so this direct path only covers controllers
        // without that event.
        if (m_have_animation_event)
        {
            return;
        }
        // Otherwise the popup is shown at once when the gacha scene reports a rarity-up for this
        // weapon id.
        if (ServerManagerSingleton<DrawGachaScenes>.instance.IsRarityUpHaveSameSeriesWeapon(m_weapon.id))
        {
            ShowRarityUpPopup();
        }
    }

}
