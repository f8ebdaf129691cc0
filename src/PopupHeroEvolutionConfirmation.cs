/*
 * Confirms a weapon's class-up or evolution. Load makes sure the weapon's quest data is cached,
 * fetching it from the server first when it is missing. Initialize then uses the quest's
 * evolution_flag to pick the evolution or class-up variant, looks up the next level's requirements
 * and decides whether the upgrade can go ahead; IsFinishLoad waits for Initialize to finish.
 * OnPressDone sends the request directly, routes it through the orb compensation popup, or shows
 * an error explaining the block. m_is_request lets only one request start, and OnPopupCloseDone
 * releases the item frame and both unit info panels.
 */
using System;
using System.Linq;
using UnityEngine;

/*----------------------------------------------------------------------------*/
//|| 武器強化用ポップアップ
/*----------------------------------------------------------------------------*/
public class PopupHeroEvolutionConfirmation : PopupController
{
    // UnitInfoオブジェクト
    [SerializeField] Transform m_title_obj = null;        
    [SerializeField] Transform m_require_materials_obj = null;

    [SerializeField] Transform m_unit_name_obj= null;
    /// <summary>
    /// One panel per variant; Initialize shows one of them and keeps it in
    /// m_hero_evolution_unit_info for OnPressChangeParam.
    /// </summary>
    [SerializeField] HeroEvolutionUnitInfo m_evolution_unit_info = null;
    [SerializeField] HeroEvolutionUnitInfo m_not_evolution_unit_info = null;

    [SerializeField] GameObject m_cleared_info_obj = null;

    [SerializeField] BoxCollider m_done_button = null;
    [SerializeField] BoxCollider m_weapon_quest_button = null;
    [SerializeField] UILabel m_weapon_quest_back_label = null;
    [SerializeField] UILabel m_ok_button_label = null;

    // 必須素材オブジェクト
    private UIRequireMaterials m_ui_require_materials = null;
    private HeroEvolutionUnitInfo m_hero_evolution_unit_info = null;

    /// <summary>
    /// Requirements for the next weapon level. It is null when the level table has no entry, and
    /// then the reinforce state stays UNKNOWN.
    /// </summary>
    private GameClass.WeaponLevelTable.Level m_require_material = null;

    private GameClass.WeaponQuestInfo.WeaponQuest m_weapon_quest = null;

    /// <summary>
    /// Result of checking cached items and coins against the requirements; OnPressDone branches on
    /// it.
    /// </summary>
    private GameClass.WeaponLevelTable.eReinforceState m_reinforce_state = GameClass.WeaponLevelTable.eReinforceState.UNKNOWN;

    /// <summary>
    /// Chooses between the simple and the detailed item info view when a material icon is tapped.
    /// </summary>
    bool m_isShowSmallitemInfo = false;
    bool m_isLockQuestButton = false;

    GameClass.WeaponParams m_select_weapon = null;

    /// <summary>
    /// True while a new upgrade request may be sent; cleared when a request starts.
    /// </summary>
    bool m_is_request = false;
    /// <summary>
    /// Set at the end of Initialize and returned by IsFinishLoad, so loading does not finish before
    /// any server fetch completes.
    /// </summary>
    bool m_finished_init = false;

    /// <summary>
    /// The argument must be a WeaponParams; any other type throws on the cast.
    /// </summary>
    public override void SetData(object _arg)
    {
        base.SetData(_arg);
        m_select_weapon = (GameClass.WeaponParams)_arg;
    }


    protected override void Load()
    {
        // Loads the shared item icon frame; Dispose unloads it when the popup closes.
        IconItem.LoadFrame();

        base.Load();
        
        // Quests are matched by the weapon's base_id. When none is cached, the quest is fetched
        // first, with Initialize passed by name as the completion callback.
        if (!ServerCache.cacheGameData.weaponQuestInfo.weaponQuests
            .Select((_weapon_quest) => _weapon_quest.weapon_id)
            .Contains(m_select_weapon.base_id))
        {
            StartCoroutine( ClassPowerUpServerControl.GetWeaponQuest(
              m_select_weapon, new EventDelegate(this, "Initialize")));            
            return;
        }
        Initialize();
    }

    /// <summary>
    /// 必要情報の初期化
    /// </summary>
    private void Initialize(bool _success_trans = true)
    {
        // A failed fetch is retried with the same callback, so Initialize keeps requesting until
        // the server answers successfully.
        if (!_success_trans)
        {
            StartCoroutine( ClassPowerUpServerControl.GetWeaponQuest(
                m_select_weapon, new EventDelegate(this, "Initialize")));            
            return;
        }

        // When the class power-up manager exists, its selection replaces the weapon given through
        // SetData.
        if (null != ClassPowerUpManager.instance)
        {
            m_select_weapon = ClassPowerUpManager.instance.selectWeaponData;
        }

        // 武器クエストデータの取得
        m_weapon_quest = ServerCache.cacheGameData.weaponQuestInfo.FindQuest(m_select_weapon);

        // evolution_flag picks the panel, the quest-button label and the OK label, so evolution
        // and class-up share one popup.
        m_evolution_unit_info.gameObject.SetActive(m_weapon_quest.evolution_flag);
        m_not_evolution_unit_info.gameObject.SetActive(!m_weapon_quest.evolution_flag);

        m_weapon_quest_back_label.text = m_weapon_quest.evolution_flag ?
            StaticTextLoader.GetCommonTextByKey("WeaponQuestLabel_Evolution") :
            StaticTextLoader.GetCommonTextByKey("WeaponQuestLabel_Classup");

        m_ok_button_label.text = m_weapon_quest.evolution_flag ?
            StaticTextLoader.GetCommonTextByKey("EvolutionPopupOk_Evolution") :
            StaticTextLoader.GetCommonTextByKey("EvolutionPopupOk_Classup");

        // 必要素材とか
        m_require_material = ServerCache.cacheGameData.weaponLevelTable.FindLevel(
            m_select_weapon.level + 1);

        if (null != m_require_material)
        {
            m_reinforce_state = m_require_material.IsSufficeCacheData(m_select_weapon);
        }

        if (null != m_weapon_quest)
        {
            m_cleared_info_obj.SetActive(m_weapon_quest.isCleared);
        }

        m_hero_evolution_unit_info = m_weapon_quest.evolution_flag ? m_evolution_unit_info : m_not_evolution_unit_info;
        m_hero_evolution_unit_info.Draw(m_select_weapon);

        Draw();

        // Requests become possible only after everything above is set up, since
        // ServerRequestReinforce reads m_weapon_quest.
        m_is_request = true;

        m_finished_init = true;
    }

    protected override bool IsFinishLoad()
    {
        return m_finished_init;
    }

    /// <summary>
    /// Guarded so the work runs once per opening. The first-clear reward flag is cleared before the
    /// reward popup opens, so that popup appears once; when it closes, the header menu's
    /// StartStackedMove runs.
    /// </summary>
    public override void OnPopupOpenDone()
    {
        if (PopupController.eState.OPEN_DONE == state) return;

        if (ServerCache.firstScenarioCompReward)
        {
            ServerCache.firstScenarioCompReward = false;

            var pbftp = PopupListManager.instance.Open<PopupBattleFirstClearItem>();
            if (null != pbftp)
            {
                pbftp.SetCloseEvent(
                    new EventDelegate(() =>
                    {
                        HeaderMenuController.instance.StartStackedMove();
                    }));

            }

        }

        base.OnPopupOpenDone();
    }

    /// <summary>
    /// Releases what Load and Initialize set up; called from OnPopupCloseDone.
    /// </summary>
    private void Dispose()
    {
        IconItem.UnloadFrame();
        m_evolution_unit_info.Dispose();
        m_not_evolution_unit_info.Dispose();
    }

    public void OnPressChangeParam()
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_PositiveButton();
        m_hero_evolution_unit_info.ChangeInfo();

    }

    /// <summary>
    /// 強化実行
    /// </summary>
    public void OnPressDone()
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_PositiveButton();

        // POSSIBLE sends the request now. COMPENSATE first opens the orb popup, which receives
        // ServerRequestReinforce as its second argument, to cover the missing items. Any other
        // state, UNKNOWN included, shows an error window.
        switch (m_reinforce_state)
        {
            case GameClass.WeaponLevelTable.eReinforceState.POSSIBLE:
                ServerRequestReinforce();
                break;
            case GameClass.WeaponLevelTable.eReinforceState.COMPENSATE:
                var overwindow = PopupListManager.instance.Open<PopupOverItem_Orb>(
                    null, new EventDelegate(ServerRequestReinforce));

                overwindow.Init(m_select_weapon, m_require_material);
                break;
            default:

                PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
                                                 PopupCommonWindow.eButtonType.OK_ONLY);

                param.title = StaticTextLoader.GetCommonTextByKey("EvolutionError_Title");
                param.comment = StaticTextLoader.GetCommonTextByKey("EvolutionError_Titl");

                // Only the first matching reason is shown, checked in this order: items that
                // cannot be compensated, quest not cleared, then too few coins.
                if (CannotCompensateItems(m_select_weapon))
                {
                    param.comment = StaticTextLoader.GetCommonTextByKey("EvolutionError_NotEnoughItems");
                }
                else if (!WeaponQuestCleared(m_select_weapon))
                {
                    param.comment = StaticTextLoader.GetCommonTextByKey("EvolutionError_NotClearedQuest");
                }
                else if (null != m_require_material && m_require_material.FindRequireCoin(m_select_weapon) > ServerCache.cacheUserData.money)
                {
                    param.comment = StaticTextLoader.GetCommonTextByKey("EvolutionError_CoinShortage");
                }

                PopupListManager.instance.Open<PopupCommonWindow>(param);
                break;
        }
    }

    /// <summary>
    /// True only when a required item is short (required count above the held count) and that item
    /// cannot be compensated. For example, needing 5 of an item while holding 3 makes it short, and
    /// it counts only if IsCompensateItem rejects it. Returns false when there is no requirement
    /// entry.
    /// </summary>
    private bool CannotCompensateItems(GameClass.WeaponParams _weapon)
    {
        if (null == m_require_material) return false;

        var variableitems = m_require_material.FindRequireItems(_weapon);

        var shortages = variableitems
                    .Where(item => item.count > ServerCache.cacheGameData.itemInfo.CountItem(item.id))
                    .Select(num => num.id)
                    .ToArray();

        if (null == shortages) return false;

        foreach (var shortage in shortages)
        {
            if (!m_require_material.IsCompensateItem(shortage))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A weapon with no quest counts as cleared; otherwise the quest must be CLEAR or COMPLETE.
    /// </summary>
    private bool WeaponQuestCleared(GameClass.WeaponParams _weapon)
    {
        if (null == ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon))
        {
            return true;
        }

        if (ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon).is_cleared == GameClass.QuestBase.eClearFlags.CLEAR ||
            ServerCache.cacheGameData.weaponQuestInfo.FindQuest(_weapon).is_cleared == GameClass.QuestBase.eClearFlags.COMPLETE)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 強化リクエスト
    /// </summary>
    private void ServerRequestReinforce()
    {
        if (!m_is_request) return; // リクエスト中の場合
    
        // Cleared before the coroutine starts, so further presses are ignored until a failed
        // request sets it back in RequestFinishEvent.
        m_is_request = false;

        // evolution_flag chooses the Evolution or the Reinforce server call; both report back to
        // RequestFinishEvent by name.
        if (m_weapon_quest.evolution_flag)
        {
            StartCoroutine(ClassPowerUpServerControl.Evolution(
                m_select_weapon, new EventDelegate(this, "RequestFinishEvent")));
        }
        else
        {
            StartCoroutine(ClassPowerUpServerControl.Reinforce(
                m_select_weapon, new EventDelegate(this, "RequestFinishEvent")));
        }
    }

    public void OnPressCancel()
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_NegativeButton();
        Close();
    }

    public void OnPressWeaponQuest()
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_PositiveButton();
        // The quest selection popup opens from the close callback, after this popup has closed.
        Close(false, new EventDelegate(() =>
        {
            PopupListManager.instance.Open<PopupSelectQuestEvolution>(m_select_weapon);
        }));
    }

    //--------------------------------------------
    // 描画
    //--------------------------------------------
    private void Draw()
    {
        // 名前
        UIUnitName unit_name = new UIUnitName(m_unit_name_obj);
        unit_name.SetName(m_select_weapon);

        // 所持コイン
        Transform coin_count_obj = m_title_obj.FindChild("CoinCount/Lbl1_Count");
        // The held coin count is shown with thousands separators; for example, 1234567 becomes
        // "1,234,567".
        coin_count_obj.GetComponent<UILabel>().text = ServerCache.cacheUserData.money.ToString("#,0");

        // 必要素材
        m_ui_require_materials = new UIRequireMaterials(m_require_materials_obj);
        // With no requirement entry, the coin and item requirements stay unset.
        if (null != m_require_material)
        {
            m_ui_require_materials.SetRequireCoin(
                m_require_material.FindRequireCoin(m_select_weapon).ToString("#,0"));

            m_ui_require_materials.SetRequireItems(
                m_require_material.FindRequireItems(m_select_weapon));
        }

        foreach (IconItem icon in m_ui_require_materials.iconList)
        {
            // Each icon gets a click callback to OpenPopupItemInfo, bound by name. Its
            // parameters[0] is that method's _item argument, filled with the player's record for
            // the icon's item.
            EventDelegate callback = new EventDelegate(this, "OpenPopupItemInfo");
            GameClass.ItemInfo.ItemData[] userItems = ServerCache.cacheGameData.itemInfo.userItems;
            // With an empty user item list, no icon gets a click handler.
            if (userItems.Length > 0)
            {
                // userItems lists every item the game knows, with count 0 when none is held, so
                // First finds each required item.
                callback.parameters[0].value = userItems.First(x => x.item_id == icon.itemData.item_id);
                icon.transform.GetComponent<UIButton>().onClick.Add(callback);
            }
        }

    }

    //--------------------------------------------
    // 詳細ポップアップ表示
    //--------------------------------------------
    private void OpenPopupItemInfo(GameClass.ItemInfo.ItemData _item)
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_PositiveButton();
        // m_isShowSmallitemInfo, set through SetShowSmallItemInfo, chooses the simple or the
        // detailed view.
        if (m_isShowSmallitemInfo)
        {
            PopupListManager.instance.Open<PopupItemInfo>(_item).SetView(PopupItemInfo.eViewType.SIMPLE);
        }
        else
        {
            PopupListManager.instance.Open<PopupItemInfo>(_item).SetView(PopupItemInfo.eViewType.DETAIL);
        }
        
    }

    #region UIメソッド
    //--------------------------------------------//
    // ステータスボタンが押されたらステータスを開く
    //--------------------------------------------//
    public void OnPressStatus()
    {
        if (CanNotPress()) return;

        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupHeroInfo>(m_select_weapon.id);
    }
    #endregion

    //--------------------------------------------//
    // 押せない状態だったら真を返す                           
    //--------------------------------------------//
    private bool CanNotPress()
    {
        // Blocks input until the popup is open, and also while the popup list manager does not
        // allow this popup type.
        if (!IsOpened()) return true;
        return (!PopupListManager.instance.canAllowPopup(GetType()));
    }
    
    /// <summary>
    /// リクエスト終了通知
    /// </summary>
    public void RequestFinishEvent(bool is_success)
    {
        // On success the popup closes; on failure m_is_request is set back to true, so Done can
        // send the request again.
        if(is_success) 
            Close();
        else
        {
            ServerRequestReinforce();
            m_is_request = true;
        }
    }

    /// <summary>
    /// 詳細ボタンのロック
    /// </summary>
    /// <param name="_isLock"></param>
    public void LockQuestButton(bool _isLock)
    {
        m_isLockQuestButton = _isLock;

        // Unlocking enables the quest button only when a quest exists for the weapon; locking
        // always disables it.
        if (!m_isLockQuestButton)
        {
            m_weapon_quest_button.enabled =
                ServerCache.cacheGameData.weaponQuestInfo.IsExistQuest(m_select_weapon);
        }
        else
        {
            m_weapon_quest_button.enabled = false;
        }
    }
    /// <summary>
    /// 詳細ボタンがロック状態か取得
    /// </summary>
    /// <returns></returns>
    public bool IsLockQuestButton()
    {
        return m_isLockQuestButton;
    }
    /// <summary>
    /// 所持アイテムダイアログで小モードにするか
    /// </summary>
    /// <param name="_isSmall"></param>
    public void SetShowSmallItemInfo(bool _isSmall)
    {
        m_isShowSmallitemInfo = _isSmall;
    }
    /// <summary>
    /// 所持アイテムの詳細表示モードはどっちか
    /// </summary>
    /// <returns></returns>
    public bool IsSetShowSmallItemInfo()
    {
        return m_isShowSmallitemInfo;
    }


    /// <summary>
    /// 閉じ遷移が終了した
    /// </summary>
    public override void OnPopupCloseDone()
    {
        // Returns early if already closed, so Dispose runs once, after base.OnPopupCloseDone.
        if (PopupController.eState.CLOSE_DONE == state) return;
        base.OnPopupCloseDone();

        Dispose();
    }
}
