/*
 * Shows the low-grade warehouse panel: Init fills the building name, flower and material totals
 * against the building's receipt capacity with two gauges, shows the level-up alert and switches
 * between the level-up and max-level displays, then opens the menu. A state machine built on first
 * use runs from Update once a building is set. The level-up button opens a popup and enters
 * LEVEL_UP, which waits for completion, opens the completion popup, refreshes the max display and
 * closes the menu; LEVEL_UP_COMPLETE returns to standby once that popup closes.
 */
using System;
using UnityEngine;


public class LowGradeWareHouseMenu : BaseTownMenu{
    [SerializeField]
    private UILabel m_building_name = null;
    [SerializeField]
    private UILabel m_production_flower_num = null;
    [SerializeField]
    private UILabel m_production_material_num = null;
    [SerializeField]
    private UILabel m_num_max = null;
    [SerializeField]
    private UISprite m_gauge_flower = null;
    [SerializeField]
    private UISprite m_gauge_material = null;

    [SerializeField]
    private UIButton m_levelup_button = null;
    [SerializeField]
    private GameObject m_go_levelup = null;
    [SerializeField]
    private GameObject m_go_levelmax =null;
    [SerializeField]
    private UILabel m_label_max =null;
    
    [SerializeField]
    private GameObject m_go_levelup_true = null;


    /// <summary>
    /// Built on first access through stateMachin; use the property, not this field.
    /// </summary>
    private StateMachine<eState> m_sm;
    
    

    private enum eState {
        STANDBY,
        LEVEL_UP,
        LEVEL_UP_COMPLETE,
    }

    /// <summary>
    /// Registers the three states on first use, starting in STANDBY.
    /// </summary>
    private StateMachine<eState> stateMachin {
        get {
            if (m_sm == null) {
                m_sm = new StateMachine<eState>(eState.STANDBY);
                m_sm.Add(eState.STANDBY, StmStandBy, null, null, null, null);
                m_sm.Add(eState.LEVEL_UP, StmLevelUp, null, null, null, null);
                m_sm.Add(eState.LEVEL_UP_COMPLETE, StmLevelUpComplete, null, null, null, null);
            }
            return m_sm;
        }
    }

    /// <summary>
    /// Every level check and popup in this menu uses the RECEIPT_NUM level-up type.
    /// </summary>
    private TownUtility.eLevelupType levelupType {
        get { return TownUtility.eLevelupType.RECEIPT_NUM; }
    }
    
    /// <summary>
    /// Init
    /// </summary>
    public void Init() {
        // 建物名取得
        string name = m_building.staticBuilding.name;

        // 生産量
        int num_flower = TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.PRODUCTION_TYPE_FLOWER);
        // The capacity below comes from the building's receipt value with a second argument of 0.
        int num_material = TownUtility.GetTownItemTotalNum(GameClass.eProductionItemType.PRODUCTION_TYPE_MATERIAL);

        // 最大量
        int num_max = TownUtility.GetBuildingReceipt( m_building.staticBuilding.id, 0 );

        // 表示UI用プレハブロード
        LoadCommonUi();
        // 建物名表示
        m_building_name.text = name.ToString();
        // 生産量表示
        m_production_flower_num.text = num_flower.ToString();
        m_production_material_num.text = num_material.ToString();
        // 最大量表示
        m_num_max.text = num_max.ToString();
        // UIゲージ計算
        m_gauge_flower.fillAmount = (float)num_flower / (float)num_max;
        // Gauges are plain ratios, e.g. 30 of 120 gives 0.25; float division means a zero capacity
        // does not throw.
        m_gauge_material.fillAmount = (float)num_material / (float)num_max;
        
        // レベルアップ可能ならもう一個のアラート表示
        if (m_go_levelup_true != null) {
            // The alert appears only when the building can level up under RECEIPT_NUM.
            m_go_levelup_true.SetActive(TownUtility.CheckTownBuildingLevelup(m_building.buildingId, levelupType));
        }
        
        // 現在レベルで表記変更
        CheckLevelMaxBuilding();

        // Open runs after every label is set, so the menu appears filled.
        Open();
    }


    protected override void Update () {
        base.Update();

        if( m_building == null ){
            return;
        }

        // Runs only once a building is assigned.
        stateMachin.ExecUpdate();
    }    

    // Action
    private void StmStandBy() {
    }
    /// <summary>
    /// Waits while the level-up popup is open and not yet complete; another popup type is also
    /// waited on.
    /// </summary>
    private void StmLevelUp() {
        if( !PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
            PopupTownBuildingLevelup popup = m_open_popup_ctrl as PopupTownBuildingLevelup;
            if( popup == null ) {
                return;
            }
            if( popup.townBuildingLevelupState != PopupTownBuildingLevelup.eTownBuildingLevelup.LEVEL_UP_COMPLETE ) {
                return;
            }
            // アップグレードポップアップを閉じる前に、アップグレード完了ポップアップを開いておく
            // そうすることによってサーバーへユーザー統合リクエストでまたつまることになったけど
            // 画面がチラチラするのはカッコ悪いのでこうしておく
            m_open_popup_ctrl = OpenLevelupComplete( levelupType );
            stateMachin.ChangeState( eState.LEVEL_UP_COMPLETE );

            CheckLevelMaxBuilding();

            Close();
        } else {
            // The popup closed without completing the level-up, so the menu returns to standby.
            stateMachin.ChangeState( eState.STANDBY );
        }
    }
    /// <summary>
    /// Returns to standby once the completion popup has closed.
    /// </summary>
    private void StmLevelUpComplete() {
        if( PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
            stateMachin.ChangeState( eState.STANDBY );
        }
    }

    public void OnPressInfoButton() {
        if( isClosing ) {
            return;
        }
        
        SoundUtil.PlaySE_PositiveButton();
        //   建物情報ポップアップを開く
        m_open_popup_ctrl = OpenBuildingInfo();
    }

    public void OnPressLevelUp() {
        if( isClosing ) {
            return;
        }
        
        // Blocked while any popup is open, not only one opened by this menu.
        if( PopupListManager.instance.isOpen ) {
            //すでに開いているのでリターン
            return;
        }

        SoundUtil.PlaySE_PositiveButton();
        m_open_popup_ctrl = OpenLevelup( levelupType );
        stateMachin.ChangeState( eState.LEVEL_UP );
    }

    /// <summary>
    /// 最大レベルだった場合の表記制御
    /// </summary>
    private void CheckLevelMaxBuilding(){
        // 現在販売レベルを取得する
        GameObject levelup_base = m_levelup_button.gameObject;
        // Compares the building's level with the RECEIPT_NUM maximum; only an exact match counts
        // as max.
        int level = TownUtility.GetBuildingLevelMax(m_building.staticBuilding.id, levelupType);
        // 現在の販売レベルと建物レベルを比較する
        if (m_building.userBuilding.level == level) {
            // 建物のレベルが最大値の場合
            levelup_base.gameObject.SetActive(false);
            // このクラスのオブジェクトを操作
            m_go_levelup.SetActive(false);
            // At max the level-up button and group are hidden and the max group shows the
            // capacity; the capacity label is set only in this branch.
            m_go_levelmax.SetActive(true);
            // 最大値の数値を取得してUILabelをいじる
            m_label_max.text = TownUtility.GetBuildingReceipt(m_building.staticBuilding.id, 0).ToString();
        }
        else {
            // 通常時
            levelup_base.gameObject.SetActive(true);
            // このクラスのオブジェクトを操作
            m_go_levelup.SetActive(true);
            m_go_levelmax.SetActive(false);
        }
    }



}
