/*
 * Confirms spending a bond growth item to raise the selected weapon's bond skill by one level.
 * Load fills the item icon and count, the weapon icon, the current and next level, and the skill's
 * icon, name and text. It enables OK only when at least one item is held. OK closes and sends the
 * level-up request from the close callback; OK, cancel and the back button all go through a
 * one-shot flag.
 */
using UnityEngine;

/// <summary>
/// クラスパワーアップの絆確認ダイアログ.
/// </summary>
public class PopupKizunaPowerUpConfirmation : PopupController
{
    [SerializeField]
    private Transform m_item_icon = null;           // 所持アイテムアイコン.
    [SerializeField]
    private UILabel m_item_count = null;            // 所持アイテム数.

    [SerializeField]
    private Transform m_class_icon = null;          // 勇者アイコン.
    [SerializeField]
    private UILabel m_before_level = null;          // 強化前レベル.
    [SerializeField]
    private UILabel m_after_level = null;           // 強化後レベル.

    [SerializeField]
    private UISprite m_kizuna_skill_icon = null;    // スキルアイコン.
    [SerializeField]
    private UILabel m_kizuna_skill_name = null;     // スキル名.
    [SerializeField]
    private UILabel m_kizuna_skill_text = null;     // スキル説明文.

    [SerializeField]
    private BoxCollider m_ok_button = null;         // OKボタンコライダー.

    /// <summary>
    /// Latched by the first OK or cancel press and never cleared here, so repeated taps during the
    /// close send at most one request.
    /// </summary>
    private bool is_click_flag = false;             // タップフラグ.

    /// <summary>
    /// Load this instance.
    /// </summary>
    protected override void Load()
    {
        base.Load();

        // 武器データ.
        GameClass.WeaponParams weapon_data = ClassSpecialPowerUpManager.instance.selectWeaponData;
        // アイテムデータ.
        GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.KIZUNA_GROWTH);

        // アイテムアイコン.
        IconItem icon = IconItem.Create(m_item_icon, "ItemIcon");
        // データ設定.
        icon.SetData(item_data);
        // ボタン設定.
        icon.SetButtonEvent(new EventDelegate(delegate()
            {
                SoundUtil.PlaySE_PositiveButton();
                // Tap and long press both open the same item info popup.
                PopupListManager.instance.Open<PopupItemInfo>(item_data);
            }));
        // 長押し設定.
        icon.SetLongPress(new EventDelegate(delegate()
            {
                SoundUtil.PlaySE_PositiveButton();
                PopupListManager.instance.Open<PopupItemInfo>(item_data);
            }));

        // 所持アイテム数.
        m_item_count.text = item_data.count.ToString();

        // 武器アイコン.
        IconWeapon weapon_icon = IconWeapon.Create(m_class_icon, "WeaponIcon");
        weapon_icon.SetData(weapon_data);
        // 強化前レベル.
        m_before_level.text = weapon_data.kizuna_skill_level.ToString();
        // 強化後レベル.
        m_after_level.text = (weapon_data.kizuna_skill_level + 1).ToString();

        // 絆スキル.
        if (weapon_data.kizuna_skill_id != 0)
        {
            GameClass.SkillAbilityInfo skill_data = ServerCache.GetAbilitySkill(weapon_data.kizuna_skill_id);
            // アイコン.
            if (weapon_data.kizuna_skill_id > 0)
            {
                string path   = "IconSkill/NAtlas/KizunaSkill";
                string prefix = "IconKizunaSkill_";
                // Atlas id 7 gives IconKizunaSkill_07, and icon id 123 gives sprite
                // KizunaIcon_00123.
                string name   = prefix + skill_data.icon_atlas_id.ToString("D" + 2);
                {
                    UIAtlas atlas = ResourceABLoadList.GetLoadObject<UIAtlas>(path,name);
                    // If the atlas isn't loaded, the sprite keeps its prefab atlas and name.
                    if (atlas)
                    {
                        m_kizuna_skill_icon.atlas  = atlas;
                        m_kizuna_skill_icon.spriteName = "KizunaIcon_" + skill_data.icon_id.ToString("D" + 5);
                    }
                }
            }
            // 名前.
            m_kizuna_skill_name.text = skill_data.name;
            // 説明文.
            m_kizuna_skill_text.text = skill_data.desc;
        }

        // OKボタン設定.
        m_ok_button.enabled = (0 < item_data.count);
        m_ok_button.gameObject.SetActive(false);
        // Toggling the object re-runs OnDisable and OnEnable, so components that read the
        // collider's state refresh; with 0 items OK stays unclickable.
        m_ok_button.gameObject.SetActive(true);
    }

	//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
	/// UI操作.
	//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// OKボタンが押された.
    /// </summary>
    public void OnClickDone()
    {
        if (is_click_flag == false)
        {
            is_click_flag = true;
            // SE再生.
            SoundUtil.PlaySE_PositiveButton();
            // リクエスト.
            Close(false, new EventDelegate(delegate()
                {
                    ClassSpecialPowerUpManager.instance.RequestKizunaLevelUp();
                }));
        }
    }
    /// <summary>
    /// キャンセルボタンが押された.
    /// </summary>
    public void OnClickCancel()
    {
        if (is_click_flag == false)
        {
            is_click_flag = true;
            // SE再生.
            SoundUtil.PlaySE_NegativeButton();
            Close(false);
        }
    }

	//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
	/// 継承.
	//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

	public override bool OnPushBackButton()
	{
		// Before opening finishes, the press is passed on. After the flag latches, the press is
		// still consumed but does nothing.
		if (! IsOpened())       return false;
        OnClickCancel();
		return true;
	}
}
