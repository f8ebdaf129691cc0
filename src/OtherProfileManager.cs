/*
 * Player profile screen. It fills labels from ServerCache user and game data, shows the favorite
 * weapon and its unit as icons, and lets the player rename or pick another leader through popups.
 * The selected weapon and the nickname live on the single instance, which
 * OtherProfileServerControl reads through static accessors. Leaving the screen goes through
 * SceneChange. It blocks an empty nickname, skips the server when nothing changed, and otherwise
 * waits for SetProfileInfo to succeed before allowing the scene change.
 */
using System;
using System.Collections;
using UnityEngine;

public class OtherProfileManager : AbstractOtherManager
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; every static accessor goes through it.
    /// </summary>
    static OtherProfileManager _instance;

    [SerializeField]
    UILabel m_player_rank;
    [SerializeField]
    UILabel m_player_name;
    [SerializeField]
    Transform m_player_icon_parent;
    [SerializeField]
    Transform m_player_leader_parent;
    [SerializeField]
    UILabel m_id;
    [SerializeField]
    UILabel m_free_orb;
    [SerializeField]
    UILabel m_purchase_orb;
    [SerializeField]
    UILabel m_day_count;
    [SerializeField]
    UILabel m_ring_num;
    [SerializeField]
    UILabel m_level_num;

    /// <summary>
    /// User weapon id currently chosen as favorite. LoadWait seeds it from the cached favorite, and
    /// SceneChange compares it against that cache to detect a change.
    /// </summary>
    int m_select_favorite_weapon_user_id;

    [SerializeField]
    Transform m_param_obj;

    // 主のLv
    [SerializeField]
    UILabel m_leader_level_label;
    // 武器のLv
    [SerializeField]
    UILabel m_weapon_level_label;

    /// <summary>
    /// Set once a valid new nickname has been applied. Together with the weapon comparison, it
    /// decides whether SceneChange must contact the server.
    /// </summary>
    bool m_nickname_change;

    /// <summary>
    /// Found once in Awake. The buttons act only when this popup is active or no popup is active.
    /// </summary>
    PopupController m_parent_popup;

    static public int selectUserWeaponId
    {
        get
        {
            return _instance.m_select_favorite_weapon_user_id;
        }

        // Writes made without a live instance are dropped.
        set
        {
            if (_instance)
            {
                _instance.m_select_favorite_weapon_user_id = value;
            }
        }
    }

    /// <summary>
    /// Looks up the selected weapon with ServerCache.GetHasWeapon and returns its unit id. Returns
    /// 0 when there is no instance or no matching weapon.
    /// </summary>
    static public int selectUserUnitId
    {
        get
        {
            if (!_instance)
            {
                return 0;
            }
            else
            {
                GameClass.WeaponParams weapon = ServerCache.GetHasWeapon(_instance.m_select_favorite_weapon_user_id);
                return (weapon != null) ? weapon.unitData.id : 0;
            }
        }
    }

    static public string nickname
    {
        get
        {
            return _instance.m_player_name.text;
        }
    }

    void Awake()
    {
        _instance = this;
        m_nickname_change = false;

        m_parent_popup = PopupListManager.FindParentPopup(transform);
    }

    void OnDestroy()
    {
        // IconWeaponのフレームを開放
        IconWeapon.UnloadFrame();

        _instance = null;
        GlobalObject.RequestGC();
    }

    override protected void Load()
    {
        if (!GlobalObject.Instance.isStandby)
        {
            return;
        }

        // IconWeaponのフレームをロード
        IconWeapon.LoadFrame();

        base.Load();
    }

    override protected void LoadWait()
    {
        // 武器選択を初期化
        m_select_favorite_weapon_user_id = ServerCache.cacheUserData.favorite_weapon_id;

        // Labels and icons are filled from the cache before base.LoadWait runs. CreateIcon uses
        // the favorite id seeded just above.
        DrawInfo();
        CreateIcon(m_select_favorite_weapon_user_id);

        base.LoadWait();
    }

    override protected void Update()
    {
        base.Update();

        // Both orb counts are rewritten from the cache every frame, so changes made elsewhere
        // appear without reloading the screen.
        m_free_orb.text = ServerCache.cacheUserData.present_jewel.ToString();
        m_purchase_orb.text = ServerCache.cacheUserData.purchase_jewel.ToString();
    }

    public void OnPressBack()
    {
        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
    }

    public void OnPressChangeName()
    {
        // Ignored while another popup is on top; the leader and purchase history buttons use the
        // same guard.
        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();
        EventDelegate _del = new EventDelegate(() =>
        {
            // The delegate handed to the rename popup compares PopupOtherChangeName.setName with
            // the cached nickname using an ordinal comparison. An identical name does nothing.
            if (String.CompareOrdinal(ServerCache.cacheUserData.nickname, PopupOtherChangeName.setName) == 0)
            {
                return;
            }

            NameValidate.Result result = NameValidate.IsValid(PopupOtherChangeName.setName);
            // A valid name updates the label and the cached nickname at once, but reaches the
            // server only in SceneChange. An invalid one opens a common window set up from the
            // validation result.
            if (result == NameValidate.Result.Valid)
            {
                // 変更処理
                m_player_name.text = PopupOtherChangeName.setName;
                ServerCache.cacheUserData.nickname = m_player_name.text;
                m_nickname_change = true;
            }
            else
            {
                // 失敗
                NameValidate.SetupInvalidName(PopupListManager.instance.Open<PopupCommonWindow>(), result);
            }
        });
        PopupListManager.instance.Open<PopupOtherChangeName>(null, _del);
    }

    public void OnPressChangeLeader()
    {
        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();

        EventDelegate _del = new EventDelegate(() =>
            {
                // Icons are rebuilt from m_select_favorite_weapon_user_id as it stands when the
                // delegate runs, so a selection written through selectUserWeaponId is shown.
                CreateIcon(m_select_favorite_weapon_user_id);
            });
        PopupListManager.instance.Open<PopupOtherChangeLeader>(null, _del);
    }

    public void OnPressPurchaseHistory()
    {
        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupOtherPurchaseHistory>();
    }

    private void DrawInfo()
    {
        GameClass.PaymentHistory _payment_history = null;
        if(ServerCache.cacheGameData.paymentHistories != null && ServerCache.cacheGameData.paymentHistories.Length > 0)
        {
            _payment_history = ServerCache.cacheGameData.paymentHistories[0];
        }
        m_player_rank.text = ServerCache.cacheUserData.level.ToString();
        m_player_name.text = ServerCache.cacheUserData.nickname;
        m_id.text = ServerCache.cacheUserData.user_code.ToString();
        // The first payment history entry, if any, supplies a date shown as year, month without a
        // leading zero, and two-digit day. With no entries the label shows a fixed not-purchased
        // text.
        m_day_count.text = (_payment_history != null) ? System.DateTime.Parse(_payment_history.created_date_time).ToString("yyyy/M/dd") : "未購入";
        m_ring_num.text = ServerCache.cacheUserData.ring.ToString();
    }

    private void CreateIcon(int _user_weapon_id)
    {
        // The leader container is emptied before the lookup. If the id is missing from
        // userWeapons, this container stays empty while the unit icon, header icon and parameters
        // keep their previous content.
        NGUITools.DestroyChildren(m_player_leader_parent);

        GameClass.WeaponParams _leader_weapon_params = Array.Find(ServerCache.cacheGameData.userWeapons, data =>
        {
            return data.id == _user_weapon_id;
        });
        if (_leader_weapon_params == null)
        {
            return;
        }

        IconWeapon _icon = IconWeapon.Create(m_player_leader_parent, "IconWeapon");
        OKUtility.SetLayerRecursive(_icon.gameObject, m_player_leader_parent.gameObject.layer);
        _icon.SetData(_leader_weapon_params, null);
        _icon.buttonCollider = false;

        // The unit icon shows the selected weapon's unitData with the deck and frame markers off
        // and the status frame on. Colliders are disabled on both icons, so they only display.
        NGUITools.DestroyChildren(m_player_icon_parent);

        IconUnit _iconUnit = IconUnit.Create(m_player_icon_parent, "IconUnit");
        OKUtility.SetLayerRecursive(_iconUnit.gameObject, m_player_icon_parent.gameObject.layer);
        _iconUnit.SetData(_leader_weapon_params.unitData);
        _iconUnit.SetActiveSetDeck(false);
        _iconUnit.SetActiveFrame(false);
        _iconUnit.SetActiveStatusFrame(true);
        _iconUnit.buttonCollider = false;

        // マスク削除
        Transform maskTransform = _iconUnit.transform.FindChild("Mask");
        if (maskTransform != null)
        {
            maskTransform.gameObject.SetActive(false);
        }

		// ユニットアイコンを更新
		HeaderMenuController.instance.userStatus.CreateUnitIcon(_leader_weapon_params.unitData.id);

        DrawParam(_leader_weapon_params);
    }

    private void DrawParam(GameClass.WeaponParams _weapon)
    {
        UIParameterInfoWeapon _parm = new UIParameterInfoWeapon(m_param_obj, _weapon, false);

        // 基本パラメータを非表示
        _parm.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, null);
        _parm.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN, null);

        // Each level label is optional and is written only when assigned.
        if(m_level_num != null)
        {
            m_level_num.text = _weapon.level.ToString();
        }
        // 武器Lv
        if (m_weapon_level_label != null)
        {
            m_weapon_level_label.text = _weapon.level.ToString();
        }
        // 主Lv
        if (m_leader_level_label != null)
        {
            m_leader_level_label.text = _weapon.unitData.level.ToString();
        }
    }

    override public IEnumerator SceneChange()
    {
        // An empty nickname keeps the player on this screen: a common window opens and
        // m_scene_change is set to false.
        if (string.IsNullOrEmpty(ServerCache.cacheUserData.nickname))
        {
            PopupCommonWindow pcw = PopupListManager.instance.Open<PopupCommonWindow>();
            pcw.Init(PopupCommonWindow.eButtonType.OK_ONLY);
            pcw.SetTitle(StaticTextLoader.GetCommonTextByKey("UserNameFailue_Title"));
            pcw.SetComment(StaticTextLoader.GetCommonTextByKey("UserNameFailue_Desc"));

            m_scene_change = false;
            yield break;
        }

        // When neither the favorite weapon nor the nickname has changed, the scene may change
        // without a server call.
        if (m_select_favorite_weapon_user_id == ServerCache.cacheUserData.favorite_weapon_id && m_nickname_change == false)
        {
            m_scene_change = true;
            yield break;
        }

        OtherProfileServerControl.SetProfileInfo();
        // Polls each frame until the server control reports success. While an error dialog or a
        // retry is pending, the flag stays false and this loop keeps waiting.
        while (!OtherProfileServerControl.IsSuccess())
        {
            yield return null;
        }

        m_scene_change = true;
    }
}
