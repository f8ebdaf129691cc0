/*
 * Lists the quests of one world map stage and starts a battle for the quest the user picks.
 * SetData takes a RequestData and may swap it for the last stored request. It then builds one list
 * entry for each playable, event-enabled quest, keeps the entries that have limits or lock rules,
 * fills the cleared and total counters and applies any half-stamina event. OpenQuestDetail chooses
 * between the tutorial, lock and battle buttons. OnClickDone checks user level, play limit and
 * stamina, then closes and opens friend or deck selection. Lock stages go through an unlock popup
 * whose completion calls UnLockUpdateQuestView, and the tutorial path asks the server to start the
 * battle from a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using GameClass;
using Stage = GameClass.Stage;

/// <summary>
/// 訓練所クエストポップアップ
/// </summary>
public class PopupSelectQuest : AbstractPopupSelectQuest {
    /// <summary>
    /// Set in Load and cleared in OnPopupCloseDone, but only by the same instance that set it.
    /// </summary>
    private static PopupSelectQuest m_instance;
    /// <summary>
    /// Static, so it outlives the popup; SetData falls back to it for reboot requests and for quest
    /// counter requests that carry no quest list.
    /// </summary>
    private static RequestData m_prev_request_data;

    // 選択オブジェクト
    [SerializeField]
    private GameObject m_battle_button_obj;             // バトルボタン
    [SerializeField]
    private GameObject m_tutorial_button_obj;           // チュートリアルバトルボタン
    [SerializeField]
    private GameObject m_lock_button_obj;               // エリアボタン
    [SerializeField]
    private GameObject[] m_mode_image_obj;              // 難易度モードアイコン
    [SerializeField]
    private GameObject[] m_mode_image_deco_obj;         // 難易度モード飾り
    [SerializeField]
    private GameObject m_back_button; //クエストカウンターに戻るボタン
    [SerializeField]
    private GameObject m_close_button; //閉じるボタン
    [SerializeField]
    private UISprite m_stage_icon; //ステージのアイコン
    [SerializeField]
    private UILabel m_stage_detail_label; //ステージ詳細説明ラベル

    // クエスト
    private List<QuestListBase> m_release_condition_obj = new List<QuestListBase>();  // 解放条件オブジェクトリスト

    // クエスト情報
    private Quest m_select_quest;       // 選択クエスト

    private Stage m_stage;
    /// <summary>
    /// Multiplies the required stamina in OnClickDone; it starts at 1 and SetData divides it by a
    /// positive half-stamina event value, so a value of 2 gives 0.5.
    /// </summary>
    private float m_genki_rate = 1f; //スタミナ消費量係数

    /// <summary>
    /// Daily play state of this lock stage, taken from the cache or created fresh with a play count
    /// of 0.
    /// </summary>
    private userLockStageStates m_lockStageStates; //エリアイベント情報

    /// <summary>
    /// True when the request carried its own quest list; it picks the back or close button and is
    /// passed to CreateQuestList and WorldMapSelectQuest.Change.
    /// </summary>
    private bool m_requested_by_quest_counter = false; //クエストカウンターからのリクエストか

    /// <summary>
    /// Becomes true once any SetData call has stored a request.
    /// </summary>
    public static bool CanReopenWindow() {
        return m_prev_request_data != null;
    }

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static PopupSelectQuest instance {
        get {
            return m_instance;
        }
    }

    /// <summary>
    /// ロード
    /// </summary>
    protected override void Load() {
        // If an earlier instance was never cleared, an error is logged and this instance replaces
        // it.
        if (m_instance != null) {
            Debug.LogError("シングルトンなのに破棄前に再度インスタンス確保された");
            m_instance = null;
        }
        m_instance = this;
        base.Load();
    }

    /// <summary>
    /// The shared instance is cleared only when it is this popup; otherwise an error is logged and
    /// the reference is left as it is.
    /// </summary>
    public override void OnPopupCloseDone() {
        if (m_instance == null) {
            Debug.LogError("OnPopupCloseDoneが二度呼ばれているか、Loadの前に呼ばれました。");
        }
        else if (m_instance != this) {
            Debug.LogError("グローバルインスタンスが自身でないのに破棄しようとしています。生成・破棄タイミングの確認をしてください。");
        }
        else {
            m_instance = null;
        }

        base.OnPopupCloseDone();
    }

    public override void SetData(object _arg ) {
        var request_data = (RequestData)_arg;

        if (request_data == null) {
            Debug.LogError("PopupSelectQuest.RequestDataを使用するように修正してください。現状の型:" + _arg.GetType().ToString());
        }

        // && binds tighter than ||, so the stored request is used when rebootFlag is set, or when
        // a quest counter stage arrives without a quest list.
        if (request_data.rebootFlag || request_data.stageData.category == Stage.eCategory.QUEST_COUNTER && request_data.questsData == null) {
            request_data = m_prev_request_data;
        }
        // Stored even when it came from the fallback, so later reopen and reboot requests see the
        // same data.
        m_prev_request_data = request_data;

        m_stage = request_data.stageData;
        base.SetData(m_stage);

        // Only stages with a daily limit track play counts; the lock state feeds
        // SetLockQuestParent along with today's count.
        if (m_stage.day_play_max > 0) { //１日に挑戦できる回数が決まってるステージ(エリアのみ)はここで挑戦回数のチェック
            m_lockStageStates = Array.Find(ServerCache.cacheGameData.userLockStageStates, uls => uls.stage_id == m_stage.id);
            if (m_lockStageStates == null) { //上記でnullなら新規追加とする(プレイ回数0)
                m_lockStageStates = new userLockStageStates();
            }
            // If the date has changed since last_update, the count is reset to 0 locally before it
            // is shown.
            if (OKUtility.IsChangeDate(m_lockStageStates.last_update, "yyyy-MM-dd")) { //日付更新されてるなら回数を０に戻す
                m_lockStageStates.today_play_count = 0;
            }
            SetLockQuestParent(m_stage, m_lockStageStates.today_play_count);
        }

        // ステージ
        int i = 0;

        // Despite the m_ prefix this is a local list.
        List<Quest> m_quests;
        if (request_data.questsData != null) {
            m_quests = request_data.questsData;
            m_requested_by_quest_counter = true; //クエストカウンターからのリクエストである

        }
        else {
            // Without a supplied list, the stage's own quests for the current difficulty are
            // fetched.
            m_quests = m_stage.GetMyStageQuests(WorldMapManager.difficulty, true, true);
            m_requested_by_quest_counter = false; //クエストカウンターからのリクエストではない
        }

        if (m_requested_by_quest_counter) { //リクエスト判定クエストカウンターからのリクエストなら戻るボタンをだす
            m_back_button.SetActive(true);
            m_close_button.SetActive(false);
        }
        else {
            m_back_button.SetActive(false);
            m_close_button.SetActive(true);
        }

        if (m_quests == null) {
            Debug.LogError("クエストが存在しません。stage id:"+m_stage.id);
            return;
        }

        // A lock stage with no quests clears the world map cache, closes this popup and boots the
        // WorldMap scene again instead of showing an empty list.
        if (m_quests.Count == 0 && m_stage.category == Stage.eCategory.LOCK) {
            Debug.LogError("何らかの理由で訓練所クエストの取得に失敗しています.");
            WorldMapCacheDataLoader.ClearCacheData();
            Close(false, null);
            var scene_root = ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap").GetComponent<SceneRoot>();
            scene_root.Boot();
            return;
        }

        // Runs from the last quest to the first; i counts only the entries actually created, which
        // SetData uses below.
        for ( int a = (m_quests.Count-1); a >= 0; a-- ) {
            Quest quest_data = m_quests[a];

            if (quest_data.isPlayable == false) {
                continue;
            }
            if (quest_data.isEnableEvent == false) {
                continue;
            }
            QuestListBase quest_base = CreateQuestList(quest_data, m_requested_by_quest_counter);

            // 開放条件オブジェクト登録
            if (quest_data.event_time_id != 0 || m_stage.event_time_id != 0 || m_stage.category == Stage.eCategory.LOCK || quest_data.play_limit != 0) {
                m_release_condition_obj.Add(quest_base);
            }
            i++;
        }

        m_label_stage_name.text = m_stage.name;

        // Quests with a negative event_time_id always count; others count only when their event is
        // enabled. For example, ids -1 (disabled), 0 (enabled) and 5 (disabled) give a total of 2.
        int m_api_quest_num = 0;
        foreach ( var q in m_quests ) {
            if (q.event_time_id >= 0) {
                if (q.isEnableEvent == true) {
                    m_api_quest_num ++;
                }
            } else {
                m_api_quest_num ++;
            }
        }

        m_quest_max.text = m_api_quest_num.ToString();

        // A stage already cleared on this difficulty shows the full quest count; otherwise it
        // shows the number of entries created.
        m_quest_now.text = m_stage.IsCleared(WorldMapManager.difficulty) ? m_quests.Count.ToString() : i.ToString();

        // 解放条件チェック
        CheckReleaseCondition();
        // The event description is parsed as an integer divisor: "2" turns a required 30 stamina
        // into 15 in OnClickDone.
        EventTimes spData = EventManager.GetParamChangeEventData(m_stage.event_group_id, EventManager.eCategory.STAMINA_HALF);

        if (spData != null) {
            var nb = int.Parse(spData.description);
            if (nb > 0) {
                m_genki_rate /= nb;
            }
        }
    }
    
    /// <summary>
    /// 小クエスト情報表示
    /// </summary>
    public void OpenQuestDetail(Quest _worldmap_quest) {
        m_select_quest = _worldmap_quest;

        m_battle_button_obj.SetActive(false);
        m_tutorial_button_obj.SetActive(false);
        m_lock_button_obj.SetActive(false);
        // Until friend selection is released only the tutorial button shows; after that, a quest
        // not yet unlocked on a lock stage shows the lock button, and any other quest shows the
        // battle button.
        if (!FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.BATTLE_SELECT_FRIEND)) {
            m_tutorial_button_obj.SetActive(true);
        } else if (m_stage.category == Stage.eCategory.LOCK && !IsUnLockConfirmation(m_select_quest)) {
            m_lock_button_obj.SetActive(true);
        } else {
            m_battle_button_obj.SetActive(true);
        }


        // 難易度マーク変更
        int size = m_mode_image_obj.Length;
        for (var i = 0; i < size; ++i) {
            if (m_mode_image_obj[i] != null) {
                // Only the icon whose index matches the current difficulty is shown, and only for
                // quests whose mode is not COMMON; all the others are hidden.
                if (i == (int)WorldMapManager.difficulty && _worldmap_quest.battle_difficulty_mode != Quest.eBattleDifficultyMode.COMMON) {
                    m_mode_image_obj[i].SetActive(true);
                }
                else {
                    m_mode_image_obj[i].SetActive(false);
                }
            }
        }

        foreach(var g in m_mode_image_deco_obj) {
            g.SetActive(!(_worldmap_quest.battle_difficulty_mode == Quest.eBattleDifficultyMode.COMMON));
        }

        // Event stages show their icon from icon data set 1 and their name in the detail area.
        var stg = WorldMapQuestInfo.FindStage(m_select_quest.stage_id);
        if (stg.category == Stage.eCategory.EVENT) {
            StageIconDatas typeDatas = GlobalObject.Instance.stageIconDataManager.GetData(1);
            StageIconData iconData = typeDatas.GetIconData(stg.id);
            var spriteName = iconData.IconSpriteName;
            if (stg.category == Stage.eCategory.EVENT) {
                if (m_stage_icon != null) {
                    m_stage_icon.transform.parent.gameObject.SetActive(true);
                    m_stage_icon.spriteName = spriteName;
                }

                if (m_stage_detail_label != null) {
                    m_stage_detail_label.text = stg.name;
                }
            }
        }

        DrawQuestDetail(m_select_quest);
    }    

    /// <summary>
    /// For play-limited quests, the remaining count is shown while wins are below the limit,
    /// floored at 0; with limit 3 and 1 win it shows 2, and at 3 wins the clear mask appears. On
    /// lock stages, quests missing from the unlock list get the disable mask.
    /// </summary>
    private void CheckReleaseCondition() {
        foreach (QuestListBase list in m_release_condition_obj) {
            Quest quest_data = (Quest)list.questData;
            BattleQuest list_stage = null;
            if (list is BattleQuest) {
                list_stage = list as BattleQuest;
            }
            if (list_stage == null) {
                continue;
            }

            if (quest_data.play_limit != 0) {
                list_stage.SetActiveChallengeCount(quest_data.play_limit > quest_data.win_play_count, Math.Max(0, quest_data.play_limit - quest_data.win_play_count));
                list_stage.SetActiveClearMask(quest_data.play_limit <= quest_data.win_play_count);
            }

            if (m_stage.category == Stage.eCategory.LOCK) {
                var lockStageState = Array.Find(ServerCache.cacheGameData.userLockStageStates, uls => uls.stage_id == m_stage.id);
                if (lockStageState == null || !lockStageState.unlock_quest_ids.Contains(quest_data.quest_ui_id)) {
                    list_stage.SetActiveDisableMask(true);
                }
                else {
                    list_stage.SetActiveDisableMask(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the cache has no lock state for this stage.
    /// </summary>
    private bool IsUnLockConfirmation(Quest _questData) {
        var lockStageState = Array.Find(ServerCache.cacheGameData.userLockStageStates, uls => uls.stage_id == m_stage.id);
        if (lockStageState == null) return false;
        return lockStageState.unlock_quest_ids.Contains(_questData.quest_ui_id);        
    }

    /// <summary>
    /// クエスト開始ボタンで選択しているクエストで開始する
    /// </summary>
    public void OnClickDone() {
        // Taps are ignored unless this popup is the active one.
        if(!PopupListManager.instance.IsActivePopup(this)) {
            return;
        }

        // ここで決定音
        SoundUtil.PlaySE_PositiveButton();

        // The confirm sound plays even when no quest is selected.
        if (m_select_quest == null) {
            return;
        }

        // Checks run in order: user level, then play limit, then stamina. Each failure opens a
        // dialog and leaves this popup open.
        if (m_select_quest.need_user_level > ServerCache.cacheUserData.level) {
            var temp = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
            var window_text = StaticTextLoader.GetWindowText("NotEnoughUserRank");
            temp.title = window_text.title;
            temp.comment = window_text.contents;
            PopupListManager.instance.Open<PopupCommonWindow>(temp);

            UITutorialManager.Setup(Tutorial.eFlags.GUARD_RANK);
            return;
        }
        
        if (m_select_quest.play_limit != 0 && m_select_quest.play_limit <= m_select_quest.win_play_count) {
            var temp = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
            var window_text = StaticTextLoader.GetWindowText("QuestPlayLimitOver");
            temp.title = window_text.title;
            temp.comment = window_text.contents;
            PopupListManager.instance.Open<PopupCommonWindow>(temp);
            return;
        }

        WorldMapSelectQuest.Change(m_select_quest, true, m_requested_by_quest_counter, true);

        ServerCache.battleDataParams.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
        ServerCache.battleDataParams.quest_ui_id = m_select_quest.quest_ui_id;
        ServerCache.battleDataParams.is_quest_counter = (m_stage.category == Stage.eCategory.QUEST_COUNTER);

        // The cast truncates, so 15 × 0.5 = 7.5 becomes 7; a quest never won that has a positive
        // trial_stamina uses that value instead.
        int genki_point = (int)(ServerCache.battleDataParams.requireGenki * m_genki_rate);
        if (m_select_quest.win_play_count == 0 && m_select_quest.trial_stamina > 0) {
            genki_point = m_select_quest.trial_stamina;
        }

        // With too little stamina the confirmation popup opens over this one; otherwise the next
        // popup opens only after this one has finished closing.
        if (ServerCache.cacheUserData.genki_point < genki_point) {
            PopupListManager.instance.Open<PopupStaminaConfimation>();
        } else if (FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.BATTLE_SELECT_FRIEND)) {
            SetCompleteClosedEvent(new EventDelegate(delegate() {
                PopupListManager.instance.Open<PopupSelectFriend>();
            }));
            Close(false, null);
        } else {
            SetCompleteClosedEvent(new EventDelegate(delegate() {
                PopupListManager.instance.Open<PopupSelectDeck>();
            }));
            Close(false, null);
        }
    }

    public void OnClickOpenUnlockPop() {
        // Unlike OnClickDone, this also works when no popup is active.
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this)) {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();

        var sls = Array.Find(ServerCache.cacheGameData.userLockStageStates, uls => uls.stage_id == m_stage.id);

        // A stage with no stored state skips the daily limit check; one that reached day_play_max
        // shows a warning instead.
        if (sls != null && m_stage.day_play_max <= sls.today_play_count) {
            PopupListManager.instance.Open<PopupLockQuestWarning>();
            return;
        }

        // Holding the stage's required item opens the unlock confirmation, otherwise the orb popup
        // opens; both call UnLockUpdateQuestView when they finish.
        ItemInfo.ItemData itm = System.Array.Find(ServerCache.cacheGameData.itemInfo.userItems, i => i.item_id == m_stage.need_item_id);
        if (itm.count > 0) {
            var popup = PopupListManager.instance.Open<PopupQuestUnLockConfirmation>(null, new EventDelegate(UnLockUpdateQuestView));
            popup.Init(m_stage, m_select_quest);
        } else {
            var popup1 = PopupListManager.instance.Open<PopupQuestUnLockOrb>(null, new EventDelegate(UnLockUpdateQuestView));
            popup1.Init(m_stage, m_select_quest);
        }
    }

    public void OnClickBackToQuestCounter() { //戻るボタン
        if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this)) {
            return;
        }
        Close(false, null);
        SoundUtil.PlaySE_NegativeButton();

        // Opens the quest counter for the first stage in the cache with the QUEST_COUNTER
        // category.
        Stage stage = Array.Find(ServerCache.cacheGameData.worldMapQuestInfo.stages, (stage1) => stage1.category == Stage.eCategory.QUEST_COUNTER);
        PopupListManager.instance.Open<PopupQuestCounter>(stage);
    }

    public void UnLockUpdateQuestView() {
        SoundUtil.PlaySE(SoundInfo.eSeId.UI_RELEASE_LOCK);

        // The lock state is read again from the cache, since the unlock popup may have changed it.
        m_lockStageStates = Array.Find(ServerCache.cacheGameData.userLockStageStates, uls => uls.stage_id == m_stage.id);
        SetLockQuestParent(m_stage, m_lockStageStates.today_play_count);
        
        // Only the entry for the selected quest plays its animation; the detail is then redrawn so
        // the buttons reflect the unlock.
        foreach (QuestListBase list in m_release_condition_obj) {
            Quest quest_data = (Quest)list.questData;
            BattleQuest list_stage = null;
            if (list is BattleQuest) {
                list_stage = list as BattleQuest;
            }
            if (list_stage == null) {
                continue;
            }
            if (quest_data.quest_ui_id != m_select_quest.quest_ui_id) {
                continue;
            }
            list_stage.PlayBattleQuestAnime();
            break;

        }
        OpenQuestDetail(m_select_quest);
    }

    /// <summary>
    /// バトルへ挑む ボタンタップ
    /// </summary>
    public void OnPressTutorialBattle() {

        // ここで決定音を鳴らす
        SoundUtil.PlaySE_PositiveButton();

        // ServerCache にリクエストを積む ///////////////////////////////////////////////
        ServerCache.battleDataParams.quest_type = ServerCache.BattleStartData.eType.WORLDMAP_QUEST;
        // The tutorial path fixes deck 1 and sets no helper, skipping friend and deck selection.
        ServerCache.battleDataParams.quest_ui_id = m_select_quest.quest_ui_id;
        ServerCache.battleDataParams.deck_id = 1;
        ServerCache.battleDataParams.helper_user_id = 0;
        ServerCache.battleDataParams.helper_unit_id = 0;
		
        // 次への関数に飛ばす
        StartCoroutine(ReadyStartTutorialBattle());
    }

    /// <summary>
    /// Polls the server request once per frame. On success it applies the result, resets the open
    /// popup count and switches to the Battle scene. On failure it shows an error dialog whose
    /// retry calls OnPressTutorialBattle, which restarts the whole flow.
    /// </summary>
    private IEnumerator ReadyStartTutorialBattle() {

        // パーティデータの検証
        ServerCache.battleDataParams.Validate();
		
        // サーバにバトル開始をリクエストする
        ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.Request(GlobalObject.Instance.user_guid, ServerCache.battleDataParams);
        while (!ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.IsFinished()) {
            yield return null;
        }
		
        ///////////////////////////////////////////////////////////////////////////////
        // エラー判定
        ///////////////////////////////////////////////////////////////////////////////
        if (ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.isSuccess == true) {
            ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.Reflection();
            GlobalObject.Instance.InitStatusMenu();

            QuestBase quest = ServerCache.battleStartData.questData;
            // Compares exact types, so subclasses of Quest do not update the selected quest here.
            if (quest.GetType() == typeof(Quest)) {
                WorldMapSelectQuest.Change((Quest)quest, true, false, false);
            }

            GameObject sm_obj = GameObject.FindGameObjectWithTag("SceneManager");
            var scene_manager = sm_obj.GetComponent<SceneManager>();
            GlobalObject.Instance.m_open_popup_count = 0;
            scene_manager.ChangeSceneWithAnimation("Battle", BlinderPanel.eBlindType.BLIND);

            yield break;
        }

        // 管理者の戻り値取得
        ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.WorldMapBattleCheckStart>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, OnPressTutorialBattle);
    }

    /// <summary>
    /// ポップアップ閉じる
    /// </summary>
    public void OnClickClose() {
        if(!PopupListManager.instance.IsActivePopup(this)) {
            return;
        }
        Close(false, null);
        SoundUtil.PlaySE_NegativeButton();
    }

    /// <summary>
    /// バックボタンを押した時の処理
    /// </summary>
    /// <returns>The button.</returns>
    public override bool OnPushBackButton() {
        // Back presses are consumed only when this popup is open and active.
        if(!IsOpened()) {
            return false;
        }
        if(!PopupListManager.instance.IsActivePopup(this)) {
            return false;
        }
        OnClickClose();
        return true;
    }

    /// <summary>
    /// Carries the stage to show, an optional quest list from the quest counter, and a flag that
    /// tells SetData to reuse the previous request.
    /// </summary>
    public class RequestData {
        public RequestData(Stage _stageData, List<Quest> _questsData = null, bool _rebootFlag = false) {
            this.stageData = _stageData;
            this.questsData = _questsData;
            this.rebootFlag = _rebootFlag;
        }

        public Stage stageData { get; private set; }
        public List<Quest> questsData { get; private set; }
        public bool rebootFlag { get; private set; }
    }
}
