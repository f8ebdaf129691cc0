using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Town facility menu for producing items. It runs a state machine, ticked from Update, that moves
/// between a waiting state and one state for each popup flow: production confirmation,
/// decoration-part confirmation, level-up, facility info and quick production. It also keeps two
/// views in step with server data: paged product icons and the row of production slots.
/// </summary>
public class HighGradeMaterialMenu : BaseTownMenu {
    const string PREFAB_POPUP_CONFIRMATION = "Popup/PopupTownProductionConfirmation";		// 製造確認ポップアップ
    const string PREFAB_POPUP_QUICK_PRODUCTION = "Popup/PopupTownQuickProduction";			// 即製造ポップアップ
    const string PREFAB_POPUP_OVER_ITEM = "Popup/PopupTownOverItem";                        // 装飾パーツ超過時

    const string LABEL_BUILDING_NAME = "Header/FacilityInfo/Lbl1_Title";

    /// <summary>
    /// Template product entry. It is hidden, then cloned once for each product, and each clone is
    /// handed to a ProductIcon.
    /// </summary>
    const string COPY_GO_ITEM = "Pop/ItemList/Grid/Item1";
    /// <summary>
    /// Template page grid. It is hidden, then cloned once per page. Each clone carries its own copy
    /// of the Item1 child, which SetupPageIcon hides again.
    /// </summary>
    const string ATTACH_GRID = "Pop/ItemList/Grid";
    const string ATTACH_ITEM_LIST = "Pop/ItemList";

    /// <summary>
    /// Only one of the two backgrounds is shown: this one when there are four products or fewer,
    /// the eight-slot one otherwise.
    /// </summary>
    const string BACKGROUND_4 = "Pop/ItemList/BackGround_4";
    const string BACKGROUND_8 = "Pop/ItemList/BackGround_8";
    const string BUTTON_CLOSE = "Close";
    const string BUTTON_CLOSE4 = "Pop/ItemList/BackGround_4/Close";
    const string BUTTON_CLOSE8 = "Pop/ItemList/BackGround_8/Close";
    const string BUTTON_BUILDING_INFO = "Header/FacilityInfo/InfoButton";     // 施設説明ボタンのパス

    // 製造スピードレベルアップ
    const string GOBJ_PRODUCTION_SPEED = "Footer/ProductionList/ProductionSpeed";
    const string BUTTON_PRODUCTION_SPEED = "Footer/ProductionList/ProductionSpeed/LvUpButton";        // 製造スピードレベルアップボタン
    const string PRODUCTION_SPEED_LEVELUP_TRUE = "Footer/ProductionList/ProductionSpeed/LvUpTrue";    // レベルアップ可能時黄色ハイライト表示

    // 製造アイテム
    const string CREATE_ITEM_LIST = "Footer/ProductionList/ItemList";
    const string GO_LOCK = "Lock";
    const string GO_UNLOCK = "Unlock";
    const string ATTACH_CREATE_ITEM = "Attach";
    const string BUTTON_UNLOCK = "UnlockButton";
    const string GO_ITEM_LEVELUP_TRUE = "Lock/LvUpTrue";

    // 製造時間
    const string GO_PRODUCT_TIME = "Footer/ProductionList/ProductionTime";
    const string LABEL_PRODUCT_TIME = "Lbl1_Time";
    const string BUTTON_SHORT = "Footer/ProductionList/ProductionTime/ShortProduction/ShortButton";
    const string FUNDITEM_COUNT = "Footer/ProductionList/ProductionTime/ShortProduction/OrbCount/Lbl1_Count";

    public enum eState {
        INIT = 0,
        WAIT_OPEN,
        BUILDING_INFO,						    // 施設説明
        CREATE_CONFIRMATION,                    // 製造確認ポップアップ
        REQ_ORDER_CREATE_PRODUCT_ITEM,          // 製品生成要求
        USE_FUNDITEM_CONFIRMATION,              // 飾りパーツ消費確認ポップアップ

        CREATE_PRODUCT_BUILDING_LEVELUP,
        CREATE_PRODUCT_BUILDING_LEVELUP_COMPLETE,
        TIME_CRUNCH,							// 即時製造
        TIME_CRUNCH_COMPLETE,                   // 即時製造完了
        CONNECT_ERROR,							// エラー
    }


    const string COPY_GRID_NAME = "copy_grid";
    /// <summary>
    /// Pages are always cut at eight items, even when the small background is shown; the small
    /// background only appears when everything fits on one page anyway.
    /// </summary>
    const int PAGE_ITEM_NUM = 8;         // ページ内表示アイテム数
    const int SMALL_PAGE_ITEM_NUM = 4;   // 小サイズ背景のページ内表示アイテム数
    const string PATH_KEY = "Pop/ItemList/Key";
    const string KEY_NEXT_BUTTON = "Next";
    const string KEY_PREV_BUTTON = "Back";

    /// <summary>
    /// Set by TapItemIcon before the confirmation popup opens, and read again when the production
    /// request is sent.
    /// </summary>
    int m_select_create_item_id;
    /// <summary>
    /// Sent to the server as "0" or "1": 0 after a plain OK in the production confirmation, 1 after
    /// the decoration-part (over item) confirmation is accepted.
    /// </summary>
    int m_use_funditem_flag;
    GameObject m_go_product_time;
    UILabel m_label_product_time;

    UIButton m_button_production_speed;
    GameObject m_gobj_production_speed;
    GameObject m_go_speedup_levelup_true;

    UIButton m_btn_close;                       // 閉じるボタン
    UIButton m_btn_info;
    UILabel m_label_funditem_count;
    /// <summary>
    /// Remembers which level-up popup was opened, so StmBuildingLevelUp knows whether to rebuild
    /// the production slots (CREATE_NUM) or refresh the speed section.
    /// </summary>
    TownUtility.eLevelupType m_levelup_type = TownUtility.eLevelupType.CREATE_NUM;

    /// <summary>
    /// The first unfinished creating item, picked again every frame by UpdateProductTime and read
    /// by StmTimeCrunch to feed the quick-production popup.
    /// </summary>
    CreatingItemData m_display_item_data;
    /// <summary>
    /// Cleared when the quick-production popup opens and set only by OnTimeCut. When that popup
    /// closes, a set flag sends the state machine to TIME_CRUNCH_COMPLETE instead of WAIT_OPEN.
    /// </summary>
    bool m_time_cut_active = false;

    /// <summary>
    /// The current page, starting at 1. It must match the two-digit suffix that SetupPageIcon puts
    /// in each grid clone's name, because UpdateDispGrid selects the visible grid by name.
    /// </summary>
    int m_page_count = 1;
    int m_page_max = 1;

    List<GameObject> m_go_grid = new List<GameObject>();
    GameObject m_go_back_4;
    GameObject m_go_back_8;

    /// <summary>
    /// Rebuilt from the server cache by SetCreatingItemData each time SetupCreateItemIcon runs.
    /// Order follows the cache, and finished entries stay in the list until the next rebuild.
    /// </summary>
    List<CreatingItemData> m_creating_item_data = new List<CreatingItemData>();
    /// <summary>
    /// Icons placed in the production slots. Each one is named with the hash code of its
    /// CreatingItemData, so GetGoCreateItem can find an item's icon again.
    /// </summary>
    List<GameObject> m_go_create_item = new List<GameObject>();
    List<ProductIcon> m_product_icon_list = new List<ProductIcon>();

    ServerConnectController m_connect_ctrl;
    StateMachine<eState> m_sm;
    /// <summary>
    /// Built on first access and starting in INIT. Every state the menu enters is registered here;
    /// a state added to eState also needs a handler added here.
    /// </summary>
    private StateMachine<eState> stateMachine {
        get {
            if (m_sm == null) {
                m_sm = new StateMachine<eState>(eState.INIT);
                m_sm.Add(eState.INIT, StmInitUpdate);
                m_sm.Add(eState.WAIT_OPEN, StmWaitOpen);
                m_sm.Add(eState.BUILDING_INFO, StmBuildingInfo);
                m_sm.Add(eState.USE_FUNDITEM_CONFIRMATION, StmUseFundItemConfirmation);
                m_sm.Add(eState.CREATE_CONFIRMATION, StmCreateConfirmation);
                // StmReqOrderCreateProductItem is passed in an extra slot next to the per-frame
                // handler StmReqOrderCreateProductItemWait. The wait handler reads m_connect_ctrl,
                // so the request must have been created before it runs.
                m_sm.Add(eState.REQ_ORDER_CREATE_PRODUCT_ITEM, StmReqOrderCreateProductItemWait, null, null, StmReqOrderCreateProductItem);
                m_sm.Add(eState.CREATE_PRODUCT_BUILDING_LEVELUP, StmBuildingLevelUp);
                m_sm.Add(eState.CREATE_PRODUCT_BUILDING_LEVELUP_COMPLETE, StmBuildingLevelUpComplete);
                m_sm.Add(eState.TIME_CRUNCH, StmTimeCrunch);
                m_sm.Add(eState.TIME_CRUNCH_COMPLETE, StmTimeCrunchComplete);
            }
            return m_sm;
        }
    }
    public int selectCreateItemId {
        get { return m_select_create_item_id; }
        set { m_select_create_item_id = value; }
    }
    public List<CreatingItemData> creatingItemData {
        get { return m_creating_item_data; }
    }
    /// <summary>
    /// Nothing runs until m_building is assigned. The state machine ticks before base.Update, and
    /// the per-frame refresh of slots and remaining time stops once the menu reports closed.
    /// </summary>
    protected override void Update() {
        if (m_building == null) {
            return;
        }

        stateMachine.ExecUpdate();
        base.Update();

        if (isClosed) {
            return;
        }

        UpdateCreatingProcessedGoods();
        UpdateProductTime();
    }

    /// <summary>
    /// Product icons own their cloned root objects, so releasing them destroys those clones as
    /// well.
    /// </summary>
    public override void Release() {
        base.Release();
        if (m_product_icon_list.Count > 0) {
            for (int i = 0, iMax = m_product_icon_list.Count; i < iMax; ++i) {
                m_product_icon_list[i].Release();
            }
            m_product_icon_list.Clear();
        }
    }
    /// <summary>
    /// Rebuilds every page from scratch: it destroys the old grid clones and icons, then clones the
    /// grid template once per page. Example: 11 products give 11/8 = 1, plus 1 for the remainder of
    /// 3, so 2 pages. Page 0 takes indexes 0–7 and page 1 takes 8–10. With no products, m_page_max
    /// is 0 and no grid is created.
    /// </summary>
    public void SetupPageIcon() {
        // 削除
        foreach (GameObject go in m_go_grid) {
            Destroy(go);
        }
        m_go_grid.Clear();
        if (m_product_icon_list.Count > 0) {
            for (int i = 0, iMax = m_product_icon_list.Count; i < iMax; ++i) {
                if (m_product_icon_list[i] != null) {
                    m_product_icon_list[i].Release();
                }
            }
            m_product_icon_list.Clear();
        }

        List<GameClass.TownProcessedItem> processed_items = TownUtility.GetProductItems(m_building.staticBuilding.id);

        int item_count = processed_items.Count;
        m_page_max = item_count / PAGE_ITEM_NUM;
        if (item_count % PAGE_ITEM_NUM > 0) {
            m_page_max++;
        }

        bool show_4size_item = (item_count <= SMALL_PAGE_ITEM_NUM);
        if (m_go_back_4 != null) {
            m_go_back_4.SetActive(show_4size_item);
        }
        if (m_go_back_8 != null) {
            m_go_back_8.SetActive(!show_4size_item);
        }

        GameObject go_grid = base.transform.Find(ATTACH_GRID).gameObject;
        GameObject go_item = base.transform.Find(COPY_GO_ITEM).gameObject;

        // The templates are hidden so they never show themselves. Clones made from them start
        // hidden too, until ProductIcon or the page toggle activates them.
        go_grid.SetActive(false);
        go_item.SetActive(false);

        for (int page = 0; page < m_page_max; page++) {

            GameObject grid = GameObject.Instantiate(go_grid) as GameObject;
            grid.transform.parent = base.transform.Find(ATTACH_ITEM_LIST);
            grid.transform.localPosition = go_grid.transform.localPosition;
            grid.transform.localScale = Vector3.one;

            int start_index = page * PAGE_ITEM_NUM;
            int end_index = (page + 1) * PAGE_ITEM_NUM;

            ProductIcon product_icon = null;
            // Walks the whole list for every page and keeps only the indexes inside [start_index,
            // end_index).
            for (int i = 0; i < processed_items.Count; ++i) {
                if (start_index > i || end_index <= i) {
                    continue;
                }
                GameObject go = GameObject.Instantiate(go_item) as GameObject;
                go.transform.parent = grid.transform;
                go.transform.localPosition = go_item.transform.localPosition;
                go.transform.localScale = Vector3.one;

                product_icon = new ProductIcon(go, processed_items[i], this);
                // A product the facility can make is enabled. Its check mark is shown only if the
                // stock of every required material reaches the required count. Example: needs 3 of
                // A and 2 of B, holding 3 and 1, gives no check. Products the facility cannot make
                // are disabled and show the town level they require.
                if (TownUtility.CheckCreateProductionItem(processed_items[i].item_id)) {
                    bool activate = true;
                    foreach (var need_item in processed_items[i].need_items) {
                        if (TownUtility.GetItemNum(need_item.item_id) < need_item.item_num) {
                            activate = false;
                            break;
                        }
                    }
                    product_icon.SetActivateCheck(activate);
                    product_icon.SetEnable();
                } else {
                    product_icon.SetDisable();
                }


                m_product_icon_list.Add(product_icon);
            }

            // The grid clone copied the template's own Item1 child along with it; hiding that copy
            // keeps it out of the layout before UIGrid repositions the real entries.
            Transform t_item = grid.transform.Find("Item1");
            t_item.gameObject.SetActive(false);
            grid.GetComponent<UIGrid>().Reposition();
            // リストの管理
            grid.name = COPY_GRID_NAME + (page + 1).ToString("D2");
            m_go_grid.Add(grid);
            grid.SetActive((page == 0));
        }
        // Only the first grid was activated above, so the current page is reset to match it.
        m_page_count = 1;

        // ページ送りボタンの処理
        if (m_page_max == 1) {
            base.transform.Find(PATH_KEY).gameObject.SetActive(false);
        } else {
            base.transform.Find(PATH_KEY).gameObject.SetActive(true);
            base.transform.Find(PATH_KEY + "/" + KEY_NEXT_BUTTON).gameObject.SetActive(true);
            base.transform.Find(PATH_KEY + "/" + KEY_PREV_BUTTON).gameObject.SetActive(false);
        }

        // Called after the icons are rebuilt so the speed-up section and its highlight follow the
        // facility's current level.
        CheckLevelupBuilding();
    }

    #region ServerAPI
    /// <summary>
    /// Sends the production request with the user guid, the selected item id, the building id and
    /// the decoration-part flag, all as strings. On error the dialog offers retry: retry forces the
    /// same state again so the request is rebuilt, and okFunc gives up, returning to WAIT_OPEN and
    /// re-enabling the buttons that were disabled before the request.
    /// </summary>
    void StmReqOrderCreateProductItem() {
        m_connect_ctrl = ServerManagerSingleton<ServerManager.TownStartProcItem>.instance.Request(
            GlobalObject.Instance.user_guid, selectCreateItemId.ToString(),
            m_building.staticBuilding.id.ToString(), m_use_funditem_flag.ToString());
        m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.RETRY;
        m_connect_ctrl.okFunc = () => {
            stateMachine.ChangeState(eState.WAIT_OPEN);
            SetButtonEnable(true);
        };
        m_connect_ctrl.retryFunc = () => {
            stateMachine.ChangeStateForce(eState.REQ_ORDER_CREATE_PRODUCT_ITEM);
        };
    }

    /// <summary>
    /// Polls the request every frame. Nothing happens while it is busy, and a failed end is left to
    /// the error callbacks. On success, material counts may have changed, so check marks are
    /// recomputed, the slots are rebuilt from the refreshed cache, the loop SE is restarted and the
    /// controller is released.
    /// </summary>
    void StmReqOrderCreateProductItemWait() {
        m_connect_ctrl.Update();
        if (m_connect_ctrl.isBusy) {
            return;
        }
        if (m_connect_ctrl.isEndSuccess) {
            _UpdateCheckMark();
            SetupCreateItemIcon();
            ChangeCreatingItemSeStatus(true);
            SetButtonEnable(true);
            stateMachine.ChangeState(eState.WAIT_OPEN);
            ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
        }
    }
    #endregion

    #region ボタン
    //========================================
    // 製品生成
    //----------------------------------------
    public void TapItemIcon(int _item_id) {
        if (PopupListManager.instance.isOpen) {
            return;
        }
        if (isClosing) {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        var popup = PopupListManager.instance.Open<PopupTownProductionConfirmation>();
        if (popup != null) {
            m_select_create_item_id = _item_id;
            // The popup receives the production speed rate for this building at its current level.
            popup.SetMenu(this, TownUtility.GetCreateSpeedRate(buildingId, m_building.level));
            m_open_popup_ctrl = popup;
        }

        stateMachine.ChangeState(eState.CREATE_CONFIRMATION);
    }

    /// <summary>
    /// Polls the confirmation popup every frame until it reports a result; any other value keeps
    /// waiting. On OK it plays the building's start SE (only the three listed ids have one), clears
    /// the decoration-part flag and sends the request. USE_FUNDITEM swaps to the over-item popup
    /// with the required part count. CANCEL returns to waiting.
    /// </summary>
    void StmCreateConfirmation() {
        PopupTownProductionConfirmation popup = m_open_popup_ctrl as PopupTownProductionConfirmation;
        if (popup == null) {
            stateMachine.ChangeState(eState.WAIT_OPEN);
            SetButtonEnable(true);
            return;
        }

        switch (popup.productionConfirmationState) {
            case PopupTownProductionConfirmation.eProductionConfirmation.OK:
            popup.Close();
                switch (m_building.staticBuilding.id) {
                case 11:
                        SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_START_RESTAURANT);
                    break;
                case 12:
                        SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_START_SPECIALTY);
                    break;
                case 13:
                        SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_START_GIMMICK);
                    break;
            }
            m_use_funditem_flag = 0;
            stateMachine.ChangeState(eState.REQ_ORDER_CREATE_PRODUCT_ITEM);
            SetButtonEnable(false);
                break;
            case PopupTownProductionConfirmation.eProductionConfirmation.USE_FUNDITEM:
                popup.Close();
                var over_item_popup = PopupListManager.instance.Open<PopupTownOverItem>();
                if (over_item_popup != null) {
                    over_item_popup.useFundItemNum = TownUtility.GetNeedFundItemNumToCreateProductionItem(selectCreateItemId);
                    m_open_popup_ctrl = over_item_popup;
                }
                stateMachine.ChangeState(eState.USE_FUNDITEM_CONFIRMATION);
            // Buttons stay disabled through the over-item popup and through a return to the
            // production confirmation. They come back on CANCEL there, or when the request
            // finishes.
            SetButtonEnable(false);
                break;
            case PopupTownProductionConfirmation.eProductionConfirmation.CANCEL:
                popup.Close();
                stateMachine.ChangeState(eState.WAIT_OPEN);
                SetButtonEnable(true);
                break;
        }
    }

    /// <summary>
    /// OK sends the request with the decoration-part flag set to 1. CANCEL reopens the production
    /// confirmation, so the player can choose again.
    /// </summary>
    void StmUseFundItemConfirmation() {
        PopupTownOverItem popup = m_open_popup_ctrl as PopupTownOverItem;
        if (popup == null) {
            stateMachine.ChangeState(eState.WAIT_OPEN);
            SetButtonEnable(true);
            return;
        }

        if (popup.useFundItemConfirmation == PopupTownOverItem.eUseFundItemConfirmation.OK) {
            popup.Close();
            m_use_funditem_flag = 1;
            stateMachine.ChangeState(eState.REQ_ORDER_CREATE_PRODUCT_ITEM);
            SetButtonEnable(false);
        } else if (popup.useFundItemConfirmation == PopupTownOverItem.eUseFundItemConfirmation.CANCEL) {
            popup.Close();
            var production_popup = PopupListManager.instance.Open<PopupTownProductionConfirmation>();
            if (production_popup != null) {
                production_popup.SetMenu(this, TownUtility.GetCreateSpeedRate(buildingId, m_building.level));
                m_open_popup_ctrl = production_popup;
            }
            stateMachine.ChangeState(eState.CREATE_CONFIRMATION);
        }
    }

    //========================================
    // 施設説明
    //----------------------------------------
    void TapInfoBuilding() {
        if (m_open_popup_ctrl != null) {
            return;
        }
        if (isClosing) {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        m_open_popup_ctrl = OpenBuildingInfo();
        stateMachine.ChangeState(eState.BUILDING_INFO);
    }

    void StmBuildingInfo() {
        if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) {
            stateMachine.ChangeState(eState.WAIT_OPEN);
        }
    }
    #endregion

    /// <summary>
    /// The pages and production slots are built before base.Open. The loop SE call does nothing
    /// while the state is still INIT.
    /// </summary>
    public override void Open() {
        SetupPageIcon();
        SetupCreateItemIcon();
        base.Open();
        UpdateDispSpeedUpLevelupTrue();
        ChangeCreatingItemSeStatus(true);
    }

    /// <summary>
    /// Exactly one grid stays active: the one whose name carries the current page number.
    /// </summary>
    void UpdateDispGrid() {
        string id_name = COPY_GRID_NAME + m_page_count.ToString("D2");
        foreach (var obj in m_go_grid) {
            obj.SetActive((obj.name == id_name));
        }
    }

    // ページ送り
    void TapNextPage() {
        if (m_page_count == m_page_max) {
            return;
        }
        m_page_count++;
        base.transform.Find(PATH_KEY + "/" + KEY_PREV_BUTTON).gameObject.SetActive(true);
        if (m_page_count == m_page_max) {
            base.transform.Find(PATH_KEY + "/" + KEY_NEXT_BUTTON).gameObject.SetActive(false);
        }
        UpdateDispGrid();
    }

    // ページ戻し
    void TapPrevPage() {
        if (m_page_count == 1) {
            return;
        }
        m_page_count--;
        base.transform.Find(PATH_KEY + "/" + KEY_PREV_BUTTON).gameObject.SetActive(true);
        if (m_page_count == 1) {
            base.transform.Find(PATH_KEY + "/" + KEY_PREV_BUTTON).gameObject.SetActive(false);
        }
        if (m_page_max > 1) {
            base.transform.Find(PATH_KEY + "/" + KEY_NEXT_BUTTON).gameObject.SetActive(true);
        }
        UpdateDispGrid();
    }

    /// <summary>
    /// Runs once on the first update. It caches UI references, wires the buttons and builds the
    /// initial views. All three close buttons call the same close handler, but m_btn_close keeps
    /// only the last one found, inside the eight-slot background, and SetButtonEnable toggles only
    /// that one.
    /// </summary>
    void StmInitUpdate() {
        // 閉じるボタン
        Transform t = transform;
        m_btn_close = t.Find(BUTTON_CLOSE).gameObject.GetComponent<UIButton>();
        if (m_btn_close != null) {
            EventDelegate.Add(m_btn_close.onClick, new EventDelegate(() => {
                OnCloseHighGradeMaterialMenu();
            }));
        }

        m_btn_close = t.Find(BUTTON_CLOSE4).gameObject.GetComponent<UIButton>();
        if (m_btn_close != null) {
            EventDelegate.Add(m_btn_close.onClick, new EventDelegate(() => {
                OnCloseHighGradeMaterialMenu();
            }));
        }

        m_btn_close = t.Find(BUTTON_CLOSE8).gameObject.GetComponent<UIButton>();
        if (m_btn_close != null) {
            EventDelegate.Add(m_btn_close.onClick, new EventDelegate(() => {
                OnCloseHighGradeMaterialMenu();
            }));
        }

        // 施設説明
        m_btn_info = t.Find(BUTTON_BUILDING_INFO).gameObject.GetComponent<UIButton>();
        if (m_btn_info != null) {
            EventDelegate.Add(m_btn_info.onClick, new EventDelegate(TapInfoBuilding));
        }

        // 製造スピードレベルアップ
        m_gobj_production_speed = t.Find(GOBJ_PRODUCTION_SPEED).gameObject;
        m_button_production_speed = t.Find(BUTTON_PRODUCTION_SPEED).gameObject.GetComponent<UIButton>();
        if (m_button_production_speed != null) {
            EventDelegate.Add(m_button_production_speed.onClick, new EventDelegate(TapLevelupProductionSpeed));
        }

        m_go_speedup_levelup_true = t.Find(PRODUCTION_SPEED_LEVELUP_TRUE).gameObject;
        UpdateDispSpeedUpLevelupTrue();

        // 即製造用時間
        UIButton btn = t.Find(BUTTON_SHORT).GetComponent<UIButton>();
        // Bound by method name as a string, so renaming TapShortCreate, TapNextPage, TapPrevPage
        // or TapUnlock silently breaks the binding.
        EventDelegate.Add(btn.onClick, new EventDelegate(this, "TapShortCreate"));

        // page送り
        btn = t.Find(PATH_KEY + "/" + KEY_NEXT_BUTTON).GetComponent<UIButton>();
        EventDelegate.Add(btn.onClick, new EventDelegate(this, "TapNextPage"));
        btn = t.Find(PATH_KEY + "/" + KEY_PREV_BUTTON).GetComponent<UIButton>();
        EventDelegate.Add(btn.onClick, new EventDelegate(this, "TapPrevPage"));

        // Must be cached before SetupCreateItemIcon, which toggles the production time object.
        m_go_product_time = t.Find(GO_PRODUCT_TIME).gameObject;
        m_label_product_time = m_go_product_time.transform.Find(LABEL_PRODUCT_TIME).GetComponent<UILabel>();

        m_label_funditem_count = t.Find(FUNDITEM_COUNT).GetComponent<UILabel>();

        // 施設名表示
        string name = m_building.staticBuilding.name;
        UILabel label = t.Find(LABEL_BUILDING_NAME).gameObject.GetComponent<UILabel>();
        label.text = name;


        // 背景画像
        m_go_back_4 = t.Find(BACKGROUND_4).gameObject;
        m_go_back_8 = t.Find(BACKGROUND_8).gameObject;

        //アイコン類セットアップ
        LoadCommonUi();
        SetupCreateItemIcon();
        SetupPageIcon();

        stateMachine.ChangeState(eState.WAIT_OPEN);
    }

    void StmWaitOpen() {
    }

    /// <summary>
    /// Waits while the level-up popup is open and not yet complete. On completion it opens the
    /// completion popup and refreshes the part that changed: slots for a slot unlock, the speed
    /// section otherwise. If the popup closes without completing, it just returns to waiting.
    /// </summary>
    void StmBuildingLevelUp() {
        if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) {
                stateMachine.ChangeState(eState.WAIT_OPEN);
        } else {
            PopupTownBuildingLevelup popup = m_open_popup_ctrl as PopupTownBuildingLevelup;
            if (popup != null) {
                if (popup.townBuildingLevelupState != PopupTownBuildingLevelup.eTownBuildingLevelup.LEVEL_UP_COMPLETE) {
                    return;
                }
                m_open_popup_ctrl = OpenLevelupComplete(m_levelup_type);
                stateMachine.ChangeState(eState.CREATE_PRODUCT_BUILDING_LEVELUP_COMPLETE);
                if (m_levelup_type == TownUtility.eLevelupType.CREATE_NUM) {
                    SetupCreateItemIcon();
                } else {
                    CheckLevelupBuilding();
                }
            }
        }
    }

    void StmBuildingLevelUpComplete() {
        if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) {
            stateMachine.ChangeState(eState.WAIT_OPEN);
        }
    }

    #region 製造スピードアップ
    //========================================
    // 製造スピードアップ
    //----------------------------------------
    void TapLevelupProductionSpeed() {
        if (m_open_popup_ctrl != null) {
            return;
        }
        if (isClosing) {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        m_levelup_type = TownUtility.eLevelupType.SPEED;
        m_open_popup_ctrl = OpenLevelup(m_levelup_type);
        stateMachine.ChangeState(eState.CREATE_PRODUCT_BUILDING_LEVELUP);
    }

    /// <summary>
    /// The speed-up section is hidden once the building's level reaches the speed maximum. Example:
    /// maximum 5 and level 5 hides it; level 4 shows it.
    /// </summary>
    void CheckLevelupBuilding() {
        if (m_gobj_production_speed != null) {
            int levelmax = TownUtility.GetBuildingLevelMax(m_building.staticBuilding.id, TownUtility.eLevelupType.SPEED);
            m_gobj_production_speed.SetActive((m_building.userBuilding.level < levelmax));
        }
        UpdateDispSpeedUpLevelupTrue();
    }

    /// <summary>
    /// Turns the yellow highlight on only while a speed level-up is currently possible.
    /// </summary>
    void UpdateDispSpeedUpLevelupTrue() {
        if (m_go_speedup_levelup_true != null) {
            m_go_speedup_levelup_true.SetActive(TownUtility.CheckTownBuildingLevelup(m_building.buildingId, TownUtility.eLevelupType.SPEED));
        }
    }
    #endregion

    #region 製品生成アイテム
    //========================================
    // 製品生成アイテム
    //----------------------------------------
    public void SetupCreateItemIcon() {
        SetCreatingItemData();

        foreach (GameObject go in m_go_create_item) {
            Destroy(go);
        }
        m_go_create_item.Clear();

        int create_town_item_num = TownUtility.GetCreateTownItemNum(m_building.staticBuilding.id, 0);
        GameObject go_icon = null;

        Transform t = base.transform.Find(CREATE_ITEM_LIST);
        Transform t_child;
        Transform t_lock_child = null;
        UIButton btn_local = null;

        m_go_product_time.SetActive(false);

        int creating_item_index = 0;

        foreach (Transform tf in t) {
            int len = tf.name.Length;
            int area_num = int.Parse(tf.name.Substring(4, len - 4));
            if (area_num <= create_town_item_num) {
                // アンロック済み
                if(area_num != 1) {
                    tf.Find(GO_UNLOCK).gameObject.SetActive(true);
                    tf.Find(GO_LOCK).gameObject.SetActive(false);
                }

                // 製造アイテム
                for (int n = creating_item_index; n < m_creating_item_data.Count; n++) {
                    if (m_creating_item_data[n] == null) {
                        continue;
                    }
                    if (m_creating_item_data[n].isFinished) {
                        continue;
                    }
                    go_icon = tf.Find(ATTACH_CREATE_ITEM).gameObject;
                    var item_data = ServerCache.cacheGameData.itemInfo.Find(m_creating_item_data[n].creatingItemId);
                    IconItem icon = IconItem.Create(go_icon.transform, "IconItemTown" + m_creating_item_data[n].creatingItemId.ToString("D2"));
                    icon.SetData(item_data);
                    icon.itemData.count = TownUtility.GetItemNum(item_data.item_id);
                    icon.SetLongPress(new EventDelegate(delegate() {
                        PopupListManager.instance.Open<PopupItemInfo>(icon.itemData).SetView(PopupItemInfo.eViewType.DETAIL);
                    }));
                    // This name is the key GetGoCreateItem parses back with int.Parse, so it must
                    // stay purely numeric.
                    icon.name = m_creating_item_data[n].GetHashCode().ToString();
                    m_go_create_item.Add(icon.gameObject);

                    // 製造時間
                    if (area_num == 1) {
                        Transform tProductTime = base.transform.Find(GO_PRODUCT_TIME);
                        tProductTime.gameObject.SetActive(true);
                    }
                    creating_item_index = n + 1;
                    break;
                }
            } else {
                // ロック
                tf.Find(GO_UNLOCK).gameObject.SetActive(false);
                t_child = tf.Find(GO_LOCK);
                t_child.gameObject.SetActive(true);

                t_child.Find(BUTTON_UNLOCK).gameObject.SetActive(true);

                t_lock_child = tf.Find(GO_ITEM_LEVELUP_TRUE);
                if (t_lock_child != null) {
                    // Highlights the locked slot when another slot can be unlocked by level-up.
                    t_lock_child.gameObject.SetActive(TownUtility.CheckTownBuildingLevelup(m_building.buildingId, TownUtility.eLevelupType.CREATE_NUM));
                }

                btn_local = t_child.Find(BUTTON_UNLOCK).GetComponent<UIButton>();
                EventDelegate.Add(btn_local.onClick, new EventDelegate(this, "TapUnlock"));
                break;
            }
        }
    }

    /// <summary>
    /// Opens the slot-count level-up popup, which StmBuildingLevelUp then tracks.
    /// </summary>
    void TapUnlock() {
        if (PopupListManager.instance.isOpen) {
            return;
        }
        if (isClosing) {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        m_levelup_type = TownUtility.eLevelupType.CREATE_NUM;
        m_open_popup_ctrl = OpenLevelup(m_levelup_type);

        stateMachine.ChangeState(eState.CREATE_PRODUCT_BUILDING_LEVELUP);
    }

    /// <summary>
    /// Locks or unlocks the close button, the info button and every product icon while a production
    /// request or its confirmation is in progress.
    /// </summary>
    void SetButtonEnable(bool _flag) {
        if (m_btn_close != null) {
            m_btn_close.isEnabled = _flag;
        }
        if (m_btn_info != null) {
            m_btn_info.isEnabled = _flag;
        }
        for (int i = 0, iMax = m_product_icon_list.Count; i < iMax; ++i) {
            if (m_product_icon_list[i] != null) {
                m_product_icon_list[i].iconButtonEnable = _flag;
            }
        }
    }
    #endregion

    #region 時間で終了
    //========================================
    // 即時生産
    //----------------------------------------
    public override void OnTimeCut() {
        m_time_cut_active = true;
    }
    
    // 即時生産
    void TapShortCreate() {
        if (m_open_popup_ctrl != null) {
            return;
        }
        if (isClosing) {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        m_time_cut_active = false;

        var popup = PopupListManager.instance.Open<PopupTownQuickProduction>();
        if (popup != null) {
            popup.SetTownBuilding(m_building);
            popup.SetParentMenu(this);
            m_open_popup_ctrl = popup;
        }

        stateMachine.ChangeState(eState.TIME_CRUNCH);
    }

    /// <summary>
    /// While the popup is open, it feeds the popup the remaining time of the first unfinished item,
    /// in seconds, every frame, plus a decoration-part value derived from it. At zero it closes the
    /// popup. Otherwise it waits for isTimeCrunchEnd, then ends the first unfinished item locally.
    /// Both paths go to TIME_CRUNCH_COMPLETE. If the popup closes by itself, m_time_cut_active
    /// picks the next state.
    /// </summary>
    void StmTimeCrunch() {
        if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) {
            //  残り時間で終了ではない場合の閉じる処理
            if (m_time_cut_active) {
                stateMachine.ChangeState(eState.TIME_CRUNCH_COMPLETE);
            } else {
                stateMachine.ChangeState(eState.WAIT_OPEN);
            }
        } else {
            var popup = m_open_popup_ctrl as PopupTownQuickProduction;
            if (popup != null) {
                int needTime = 0;
                if(m_display_item_data != null) {
                    needTime = m_display_item_data.remainTime;
                }
                popup.SetTimeLeft(needTime);
                popup.SetFundItemValue(needTime);


                // 時間切れの場合はポップアップを閉じる
                if (needTime == 0) {
                    popup.Close();
                } else {
                    if (!popup.isTimeCrunchEnd) {
                        return;
                    }
                    foreach (var creating_item in m_creating_item_data) {
                        if (creating_item.isFinished) {
                            continue;
                        }
                        // 時間短縮の値を設定してもらう
                        creating_item.TimeCut();
                        break;
                    }
                }

                stateMachine.ChangeState(eState.TIME_CRUNCH_COMPLETE);
            }
        }
    }

    /// <summary>
    /// Closes the menu without the popup check, then rebuilds the slots and pages so the ended item
    /// disappears.
    /// </summary>
    void StmTimeCrunchComplete() {
        OnCloseHighGradeMaterialMenuForce();
        SetupCreateItemIcon();
        SetupPageIcon();
        stateMachine.ChangeState(eState.WAIT_OPEN);
    }
    #endregion

    #region 作成中プロダクト
    //========================================
    // 作成中プロダクト
    //----------------------------------------
    public class CreatingItemData {
        public CreatingItemData(GameClass.UserTownProcessedItem _item_data) {
            creating_item_id = _item_data.item_id;
            finish_time_sec = _item_data.finish_date_sec;
            sprite_name = _item_data.sprite_name;

            // 作製時間
            GameClass.TownProcessedItem temp = TownUtility.GetProductionItem(creatingItemId);
            if (temp != null) {
                create_time_sec = temp.create_time;
            }
        }

        int creating_item_id;
        string sprite_name; 
        int finish_time_sec;
        int create_time_sec;
        
        public int creatingItemId {
            get { return creating_item_id; }
        }
        public string spriteName {
            get { return sprite_name; }
        }
        /// <summary>
        /// Clamped to [0, create_time_sec]. Example: finish 1000, now 940, create time 300 gives
        /// 60. Finish 2000 with the same values gives 1060, clamped to 300.
        /// </summary>
        public int remainTime {
            get {
                int now_sec = (int)GlobalObject.Instance.GetServerTimeSec();
                return Mathf.Clamp(finish_time_sec - now_sec, 0, create_time_sec);
            }
        }
        /// <summary>
        /// Finished when the finish time is at or before the current server second.
        /// </summary>
        public bool isFinished {
            get {
                int now_sec = (int)GlobalObject.Instance.GetServerTimeSec();
                return (finish_time_sec <= now_sec);
            }
        }
        /// <summary>
        /// Only moves the local finish time to now, which makes isFinished true at once. The server
        /// is not contacted here.
        /// </summary>
        public void TimeCut() {
            int now_sec = (int)GlobalObject.Instance.GetServerTimeSec();
            finish_time_sec = now_sec;
        }
    }
    // サーバーから受け取ったデータを[製造アイテム]、[製造時間]にセットする
    void SetCreatingItemData() {
        m_creating_item_data.Clear();
        List<GameClass.UserTownProcessedItem> user_town_proc_items = GlobalObject.Instance.serverTownUserChache.user_town_proc_items;
        if (user_town_proc_items == null || user_town_proc_items.Count == 0) {
            return;
        }
        int building_id = m_building.staticBuilding.id;
        for (int i = 0, iMax = user_town_proc_items.Count; i < iMax; ++i) {
            GameClass.UserTownProcessedItem processed_item = user_town_proc_items[i];
            if (processed_item == null) {
                continue;
            }
            if (processed_item.building_id == building_id) {
                m_creating_item_data.Add(new CreatingItemData(processed_item));
            }
        }
    }

    /// <summary>
    /// Runs every frame. Each finished item's slot icon is destroyed, and every later unfinished
    /// icon shifts one slot back. Example: A finished, B and C in slots 1–3: A is destroyed, B
    /// moves into slot 1 and C into slot 2. Once an icon is destroyed, its list entry compares
    /// equal to null and is skipped by GetGoCreateItem, so the shift happens only once.
    /// </summary>
    void UpdateCreatingProcessedGoods() {
        bool isFinished = false;
        Transform old_t = null;
        Transform tmp_t = null;
        GameObject go = null;
        for (int i = 0; i < m_creating_item_data.Count; i++) {
            if (m_creating_item_data[i].isFinished) {
                go = GetGoCreateItem(m_creating_item_data[i].GetHashCode());
                if (go != null) {
                    old_t = go.transform.parent;
                    Destroy(go);
                    isFinished = true;
                }
            } else if (isFinished) {
                go = GetGoCreateItem(m_creating_item_data[i].GetHashCode());
                if (go != null) {
                    tmp_t = go.transform.parent;
                    go.transform.parent = old_t;
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;
                    old_t = tmp_t;
                }
            }
        }
    }

    /// <summary>
    /// Shows the remaining time of the first unfinished item. When none is left or the time reaches
    /// zero, it hides the panel and closes the menu, through the guarded close, if it is open. The
    /// labels are still set for 0 in that frame.
    /// </summary>
    void UpdateProductTime() {
        // 製造時間表示オブジェクトを確認
        if (!m_go_product_time.activeSelf) {
            return;
        }

        // 製造中のアイテムがない場合は、製造時間のオブジェクトを非表示にして
        // 画面を閉じる
        m_display_item_data = null;
        foreach (var item in m_creating_item_data) {
            if (item.isFinished) {
                continue;
            }
            m_display_item_data = item;
            break;
        }

        int remainTime = 0;
        if(m_display_item_data != null) {
            remainTime = m_display_item_data.remainTime;
        }
        if (remainTime <= 0) {
            remainTime = 0;
            m_go_product_time.SetActive(false);
            if (isOpened) {
                OnCloseHighGradeMaterialMenu();
            }
        }

        // 必要素材数を時間から計算
        int fundNum = TownUtility.GetTownTimeCrunchFundItem(
            m_building.staticBuilding.id, remainTime
            );
        m_label_funditem_count.text = fundNum.ToString();

        m_label_product_time.text = TownUtility.ConvTimeString(remainTime);
    }

    /// <summary>
    /// Matches the numeric icon names set in SetupCreateItemIcon. Destroyed icons are skipped
    /// because they compare equal to null.
    /// </summary>
    GameObject GetGoCreateItem(int _id) {
        foreach (GameObject go in m_go_create_item) {
            if (go == null) { continue; }
            if (_id == int.Parse(go.name)) {
                return go;
            }
        }
        return null;
    }
    #endregion

    #region 製品アイコン
    //========================================
    // 製品アイコン
    //----------------------------------------
    class ProductIcon {
        enum eState {
            None = 0,
            Enable,
            Disable,
        }
        const string LABEL_HAVE_ITEM_NUM = "Text/Lbl1_Count";

        GameObject m_go_root;
        IconItem m_icon;
        UIButton m_icon_button;
        int m_item_id;
        GameObject m_go_check;
        Transform m_cache_trans;
        HighGradeMaterialMenu m_parent;
        eState m_state;
        public ProductIcon(GameObject _root, GameClass.TownProcessedItem _data, HighGradeMaterialMenu _parent) {
            if (_root == null || _data == null) {
                return;
            }
            m_parent = _parent;
            m_go_root = _root;
            m_cache_trans = m_go_root.transform;
            m_item_id = _data.item_id;

            // Shows how many of this product the player holds.
            UILabel num_label = Common.ComponentFindChild<UILabel>(m_go_root, LABEL_HAVE_ITEM_NUM);
            if (num_label != null) {
                num_label.text = TownUtility.GetItemNum(m_item_id).ToString();
            }

            GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(m_item_id);
            m_icon = IconItem.Create(m_cache_trans.Find(ATTACH_CREATE_ITEM), "IconItemTown" + m_item_id.ToString("D2"));
            if (m_icon != null) {
                m_icon.SetData(item_data);
                m_icon.SetLongPress(new EventDelegate(delegate() {
                    if (PopupListManager.instance.isOpen) {
                        return;
                    }
                    if (m_parent.isClosing) {
                        return;
                    }
                    PopupListManager.instance.Open<PopupItemInfo>(m_icon.itemData).SetView(PopupItemInfo.eViewType.DETAIL);
                    SoundUtil.PlaySE_PositiveButton();
                }));
                OKUtility.SetLayerRecursive(m_icon.gameObject, "Main2D");
                m_icon_button = m_icon.GetComponent<UIButton>();
                if (m_icon_button != null) {
                    // Renames the icon's object to the item id.
                    m_icon_button.name = m_item_id.ToString();
                }
            }

            m_go_check = m_cache_trans.Find("Check").gameObject;
            if (m_go_check != null) {
                m_go_check.SetActive(false);
            }

            m_go_root.SetActive(true);
        }
        public bool iconButtonEnable {
            set {
                if (m_icon_button != null) {
                    m_icon_button.isEnabled = value;
                }
            }
        }
        public int itemId {
            get { return m_item_id; }
        }
        public bool isEnableState {
            get { return m_state == eState.Enable; }
        }
        public bool isDisableState {
            get { return m_state == eState.Disable; }
        }
        /// <summary>
        /// Destroys both the icon and the cloned entry root it sits in.
        /// </summary>
        public void Release() {
            if (m_icon != null) {
                Destroy(m_icon.gameObject);
                m_icon = null;
            }
            if (m_go_root != null) {
                Destroy(m_go_root);
                m_go_root = null;
            }
        }
        /// <summary>
        /// Removes the mask, and a tap opens the production confirmation through the parent.
        /// SetupPageIcon builds fresh icons each time, so this listener is added once per icon.
        /// </summary>
        public void SetEnable() {
            m_state = eState.Enable;
            if (m_icon != null) {
                m_icon.SetActive_Mask(false);
            }
            if (m_icon_button != null) {
                EventDelegate.Add(m_icon_button.onClick, new EventDelegate(TapIcon));
            }
        }
        /// <summary>
        /// Shows the town level required to unlock the product and masks the icon. A tap then only
        /// opens item details, never the production flow.
        /// </summary>
        public void SetDisable() {
            m_state = eState.Disable;
            if (m_icon != null) {
                m_icon.SetActive_TownLevel(true, TownUtility.GetCreateProductionTownLevel(m_item_id));
                m_icon.SetActive_Mask(true);
                if (m_icon_button != null) {
                    EventDelegate.Add(m_icon_button.onClick, new EventDelegate(delegate() {
                        if (PopupListManager.instance.isOpen) {
                            return;
                        }
                        if (m_parent.isClosing) {
                            return;
                        }
                        SoundUtil.PlaySE_PositiveButton();
                        PopupListManager.instance.Open<PopupItemInfo>(m_icon.itemData).SetView(PopupItemInfo.eViewType.DETAIL);
                    }));
                }
            }
        }
        public void SetActivateCheck(bool _activate) {
            if (m_go_check != null) {
                m_go_check.SetActive(_activate);
            }
        }
        void TapIcon() {
            if (m_parent != null) {
                m_parent.TapItemIcon(m_item_id);
            }
        }
    }

    /// <summary>
    /// Recomputes check marks with the same material rule as SetupPageIcon, leaving disabled
    /// products untouched. Icons whose product is no longer listed keep their current mark.
    /// </summary>
    void _UpdateCheckMark() {
        List<GameClass.TownProcessedItem> processed_items = TownUtility.GetProductItems(m_building.staticBuilding.id);
        ProductIcon product_icon;
        for (int i = 0, iMax = m_product_icon_list.Count; i < iMax; ++i) {
            if (m_product_icon_list[i] == null) {
                continue;
            }
            product_icon = m_product_icon_list[i];
            if (product_icon.isDisableState) {
                continue;
            }
            GameClass.TownProcessedItem item = processed_items.Find((GameClass.TownProcessedItem o) => {
                return o.item_id == product_icon.itemId;
            });
            if (item == null) {
                continue;
            }
            bool activate = true;
            foreach (var need_item in item.need_items) {
                if (TownUtility.GetItemNum(need_item.item_id) < need_item.item_num) {
                    activate = false;
                    break;
                }
            }
            product_icon.SetActivateCheck(activate);
        }
    }
    #endregion

    /// <summary>
    /// Refuses to close while any popup is open. The loop SE is stopped before Close.
    /// </summary>
    public void OnCloseHighGradeMaterialMenu() {
        if (PopupListManager.instance.isOpen) {
            return;
        }
        ChangeCreatingItemSeStatus(false);
        Close();
    }

    /// <summary>
    /// Closes even with a popup open, for the quick-production completion path.
    /// </summary>
    public void OnCloseHighGradeMaterialMenuForce() {
        ChangeCreatingItemSeStatus(false);
        Close();
    }

    /// <summary>
    /// Chooses the loop SE from the building id. For an id outside the three listed, all three
    /// loops are stopped. Playing first stops the loop and starts it again, which avoids stacking.
    /// It plays only if creating data exists, and that count includes items already finished.
    /// </summary>
    void ChangeCreatingItemSeStatus(bool toPlay) {
        //Open前はSE再生しない
        if (stateMachine.stateCur == eState.INIT) {
            return;
        }
        SoundInfo.eSeId loopSeId = SoundInfo.eSeId.NONE;
        switch (m_building.staticBuilding.id) {
            case 11:
                loopSeId = SoundInfo.eSeId.TOWN_ACTION_RESTAURANT;
                break;
            case 12:
                loopSeId = SoundInfo.eSeId.TOWN_ACTION_SPECIALTY;
                break;
            case 13:
                loopSeId = SoundInfo.eSeId.TOWN_ACTION_GIMMICK;
                break;
        }
        if (loopSeId == SoundInfo.eSeId.NONE) {
            SoundUtil.StopSE(SoundInfo.eSeId.TOWN_ACTION_RESTAURANT, 0.5f);
            SoundUtil.StopSE(SoundInfo.eSeId.TOWN_ACTION_SPECIALTY, 0.5f);
            SoundUtil.StopSE(SoundInfo.eSeId.TOWN_ACTION_GIMMICK, 0.5f);
            return;
        }
        if (toPlay && m_creating_item_data.Count > 0) {
            SoundUtil.StopSE(loopSeId, 0.5f);
            SoundUtil.PlaySE(loopSeId, true, 0.5f);
        } else {
            SoundUtil.StopSE(loopSeId, 0.5f);
        }
    }
}
