/*
 * Drives the title screen through a StateMachine of eState values that Update ticks each frame.
 * Awake and Start disable the start UI, locate the prologue camera and the title root, and fill
 * the version and user-code labels. IDLE waits for the global object, starts BGM and moves to
 * STANDBY, which enables the buttons. A start press runs CHECK, then the terms popup, a
 * resume-battle prompt or the title call, and finally NextScene. The clean-cache button restarts
 * the app after a short delay, and 32 s in STANDBY without touches or popups plays the prologue in
 * sub-phases.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;

public class TitleManager : SceneRootManagerBase
{
    /// <summary>
    /// Seconds between entering PLAY_TITLE_CALL and the random NPC voice.
    /// </summary>
    private const float TITLE_CALL_WAIT = 1.3f;
    private const float CHANGE_PROLOGUE_TIME = 32.0f;   // 操作なし放置でプロローグ再生開始するまでの時間.
    /// <summary>
    /// Animator state names on layer 0 that SkipAnimation checks; the start animation can be jumped
    /// forward to the loop.
    /// </summary>
    private const string ENABLE_SKIP_ANIM_NAME = "TitleAnim_Start";
    private const string ENABLE_SKIP_ANIM_LOOP = "TitleAnim_Loop";

    [SerializeField] UIButton m_game_start_button = null;
    [SerializeField] UILabel m_game_start_label = null;
    [SerializeField] UILabel m_version_label = null;
    [SerializeField] UILabel m_myid_label = null;

    /// <summary>
    /// When false, IDLE moves to STANDBY without starting BGM.
    /// </summary>
    [SerializeField] bool m_play_bgm_on_start = true;

    /// <summary>
    /// The popup that contains this screen, if any. The press handlers pass it to
    /// IsActivePopupORNothingActivePopup so they react only when that popup is active or no popup
    /// is.
    /// </summary>
    PopupController m_parent_popup = null;

    private enum eState
    {
        IDLE = 0,
        STANDBY,
        CHECK,
        CHECK_TERM,
        PRESSED_CLEAN_CACHE,
        CHECK_RESUME_BATTLE,
        PLAY_TITLE_CALL,
        NEXT_SCENE_WAIT,
        ERROR,
        PROLOGUE,
    }

    /// <summary>
    /// Shared countdown: it holds 0.5 s before the cache delete and TITLE_CALL_WAIT before the
    /// voice.
    /// </summary>
    float m_title_timer = 0f;
    SceneRoot m_scene_root = null;

    GameObject ui_button_obj;

    /// <summary>
    /// Set when the terms popup ends without agreement; it routes back to STANDBY and mutes the
    /// confirm sound on the next terms entry.
    /// </summary>
    bool m_retry_terms = false;
    private PopupTerms m_terms_popup;


    private enum eProloguePhase
    {
        FadeIn = 0,     // 暗転開始
        Load,           // プロローグ再生の準備
        FadeOut,        // 暗転終了
        Main,           // プロローグ再生
        End,            // プロローグ終了
    }

    Animator m_animator = null;
    /// <summary>
    /// Stays true until the animator is seen in the start or loop animation; the end of the
    /// prologue sets it again.
    /// </summary>
    bool m_is_anim_skip_enable = true;

    /// <summary>
    /// Seconds spent in STANDBY without touches or popups; reaching CHANGE_PROLOGUE_TIME starts the
    /// prologue.
    /// </summary>
    float m_no_operate_elapse = 0.0f;

    GameObject m_go_title_root = null;
    private eProloguePhase m_prologue_phase = eProloguePhase.Load;
    private PrologueController m_prologue_ctrl = new PrologueController();

    private bool m_loaded = false; // フェード中も含めてのロード完了か
    /// <summary>
    /// Setting true sends OnAnnounceLoaded to this GameObject before the field changes; setting
    /// false only stores the value.
    /// </summary>
    public bool isLoaded { get { return this.m_loaded; } set { if ( value ) this.SendMessage( "OnAnnounceLoaded" ); this.m_loaded = value; } }

    private BlinderPanel bpInstance;

    public BlinderPanel blinderPanel { get {
            // Found by the BlinderPanel tag on first use and cached afterwards.
            if (bpInstance == null)
            {
                bpInstance = GameObject.FindGameObjectWithTag("BlinderPanel").GetComponent<BlinderPanel>();
            }
            return bpInstance;
        }
    }

    void Awake()
    {

        this.m_retry_terms = false;

        // The start button stays disabled until StmEnterStandby enables it.
        m_game_start_button.isEnabled = false;
        m_game_start_label.enabled = false;

        m_parent_popup = PopupListManager.FindParentPopup(this.transform);

        //プロローグ関係
        this.m_prologue_ctrl.Initialize(this.transform.FindChild("Camera(00)Main"));
        this.m_prologue_ctrl.skipType = PrologueController.eSkipType.All;

        m_go_title_root = this.transform.FindChild("Camera(00)Main/2DOpacity").gameObject;

        //タイトルアニメーション
        m_animator = this.GetComponentInChildren<Animator>(true);
        m_scene_root = this.GetComponent<SceneRoot>();
    }

    void Start()
    {
        HeaderMenuController.instance.SetActive(false);

        // The buttons are hidden here and shown again by StmEnterStandby.
        ui_button_obj = this.transform.Find("Camera(00)Main/2DOpacity/Panel(00)Main/Buttons").gameObject;

        ui_button_obj.SetActive(false);

        //バージョン情報を代入
        if (m_version_label != null)
        {
            string version = string.Empty;
            string s_version = Constants.APP_VERSION.ToString();

            // Every character of APP_VERSION except the last gets a dot after it, so 123 becomes
            // 1.2.3.
            for (int i = 0; i < s_version.Length - 1; ++i)
            {
                version += s_version.Substring(i, 1) + ".";
            }
            version += s_version.Substring(s_version.Length - 1, 1);

            m_version_label.text = string.Format(StaticTextLoader.GetCommonTextByKey("VersionText"), version);
        }

        // A user code of 0 leaves the label as authored.
        if (m_myid_label != null && ServerCache.cacheUserData != null && ServerCache.cacheUserData.user_code != 0)
        {
            m_myid_label.text = ServerCache.cacheUserData.user_code.ToString();
        }
    }

    public void Update()
    {
        // All per-frame work goes through the current state's update handler.
        this.stateMachine.ExecUpdate();
    }

    public void OnPressCleanCache()
    {
        // The four press handlers share these guards: they act only in STANDBY and only when this
        // screen's popup is active or no popup is open.
        if (this.stateMachine.stateCur != eState.STANDBY)
        {
            return;
        }

        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        s_window_text.Record record = StaticTextLoader.GetWindowText("Title_DeleteAssets");

        PopupAutoFitCommonWindow.CommonWindowParam common_param = new PopupAutoFitCommonWindow.CommonWindowParam(
            PopupAutoFitCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
        // The parameters are built with OK_ONLY and switched to OK_CANCEL before the window opens.
        common_param.type = PopupAutoFitCommonWindow.eButtonType.OK_CANCEL;
        common_param.title = record.title;
        common_param.comment = record.contents;

        PopupAutoFitCommonWindow popup = PopupListManager.instance.Open<PopupAutoFitCommonWindow>(common_param, null);
        popup.SetOkButtonLabel(record.ok);
        // OK only plays a sound; OnCleanCache is wired to the cancel button.
        popup.SetOkButtonEvent(new EventDelegate(SoundUtil.PlaySE_PositiveButton));
        popup.SetCancelButtonLabel(record.cancel);
        popup.SetCancelButtonEvent(new EventDelegate(this.OnCleanCache));
    }
    void OnCleanCache()
    {
        // PRESSED_CLEAN_CACHE waits out these 0.5 s before deleting anything.
        m_title_timer = 0.5f;
        SoundUtil.PlaySE_PositiveButton();

        this.stateMachine.ChangeState(eState.PRESSED_CLEAN_CACHE);

        m_game_start_button.isEnabled = false;
        m_game_start_label.enabled = false;
        // The UI is hidden, and leaving STANDBY blocks the other press handlers while the delete
        // is pending.
        ui_button_obj.SetActive(false);
    }
    public void OnPressConfig()
    {
        if (this.stateMachine.stateCur != eState.STANDBY)
        {
            return;
        }

        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        PopupOption popup = PopupListManager.instance.Open<PopupOption>();
        popup.SetActiveCloseButton(true);
        popup.SetActiveBackButton(false);
    }

    public void OnPressHelp()
    {
        if (this.stateMachine.stateCur != eState.STANDBY)
        {
            return;
        }

        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        PopupHelp popup = PopupListManager.instance.Open<PopupHelp>();
        popup.SetActiveCloseButton(true);
        popup.SetActiveBackButton(false);
    }
    public void OnPressMoving()
    {
        if (this.stateMachine.stateCur != eState.STANDBY)
        {
            return;
        }

        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupMoveConfirmation>();
    }

    public void OnPressStart()
    {
        if (this.stateMachine.stateCur != eState.STANDBY)
        {
            return;
        }

        if (PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup) == false)
        {
            return;
        }

        SoundUtil.PlaySE(SoundInfo.eSeId.UI_TAP_TITLE, false);

        // StmEnterCheck hides the buttons, and CHECK then waits until the global object reports
        // standby.
        this.stateMachine.ChangeStateImmediate(eState.CHECK);
    }

    public void OnPlayResumeBattle()
    {
        SoundUtil.PlaySE_PositiveButton();

        // もしバトルをやり直す場合は前回の続きを実行
        BattleManager.IsResumeBattle = true;
        // The static flag is set before the scene change so the battle scene continues the saved
        // battle.
        UnityEngine.GameObject.FindGameObjectWithTag ("SceneManager").GetComponent<SceneManager>().ChangeSceneWithAnimation("Battle", BlinderPanel.eBlindType.BLIND);
    }

    public void OnCancelResumeBattle()
    {
        SoundUtil.PlaySE_NegativeButton();

        // Clearing the saved resume flag stops the prompt from coming back on the next start.
        GlobalObject.Instance.user.SaveResumeBattleEnable(false);
        this.stateMachine.ChangeState(eState.PLAY_TITLE_CALL);
    }

    void NextScene()
    {
        GameObject go_scene_manager = GameObject.FindGameObjectWithTag("SceneManager");
        SceneManager scene_manager = go_scene_manager.GetComponent<SceneManager>();

        // The open-popup counter is reset before the title is left.
        GlobalObject.Instance.m_open_popup_count = 0;
        string next_scene = "WorldMap";
        // Until the OPENING tutorial flag is set, that tutorial is prepared and Flashback replaces
        // WorldMap.
        if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.OPENING))
        {
            UITutorialManager.Setup(Tutorial.eFlags.OPENING);
            next_scene = "Flashback";
        }
        scene_manager.ChangeSceneWithAnimation(next_scene, BlinderPanel.eBlindType.BLIND);

        // NEXT_SCENE_WAIT has no work, so the press handlers and the idle timer stop here.
        this.stateMachine.ChangeState(eState.NEXT_SCENE_WAIT);
    }
    private StateMachine<eState> m_fsm_etry = null;
    private StateMachine<eState> stateMachine { get {
            // Built on first access and starting in IDLE; each state that has a StmEnter method
            // passes it as the last argument.
            if (this.m_fsm_etry == null)
            {
                this.m_fsm_etry = new StateMachine<eState>(eState.IDLE);

                this.m_fsm_etry.Add(eState.IDLE, this.StmUpdateIdle);
                this.m_fsm_etry.Add(eState.STANDBY, this.StmUpdateStandby, null, null, this.StmEnterStandby);
                this.m_fsm_etry.Add(eState.CHECK, this.StmUpdateCheck, null, null, this.StmEnterCheck);
                this.m_fsm_etry.Add(eState.CHECK_TERM, this.StmUpdateCheckTerm, null, null, this.StmEnteryCheckTerm);
                this.m_fsm_etry.Add(eState.PRESSED_CLEAN_CACHE, this.StmPressedCleanCache);
                this.m_fsm_etry.Add(eState.CHECK_RESUME_BATTLE, this.StmUpdateCheckResumeBattle, null, null, this.StmEnterCheckResumeBattle);
                this.m_fsm_etry.Add(eState.PLAY_TITLE_CALL, this.StmUpdateTitleCall, null, null, this.StmEnterTitleCall);
                this.m_fsm_etry.Add(eState.NEXT_SCENE_WAIT, this.StmUpdateNextSceneWait);
                this.m_fsm_etry.Add(eState.ERROR, this.StmUpdateError, null, null, this.StmEnterError);
                this.m_fsm_etry.Add(eState.PROLOGUE, this.StmUpdatePrologue, null, null, this.StmEnterPrologue);
            }
            return this.m_fsm_etry;
        }
    }

    void StmUpdateIdle()
    {
        // Proceeds once the global object is on standby, or when it reports a server connection
        // error.
        if ((false == GlobalObject.Instance.isStandby) && (GlobalObject.Instance.State != GlobalObject.eState.ERROR_SERVER_CONNECT))
        {
            return;
        }

        if (m_play_bgm_on_start)
        {
            // BGM開始
            GlobalObject.Instance.soundManager.PlayBGM(1);
        }

        this.isLoaded = true;

        // ステートを切り替える
        this.stateMachine.ChangeState(eState.STANDBY);
    }

    void StmPressedCleanCache()
    {
        // Counts down the 0.5 s set by OnCleanCache using real frame time.
        if (0f < m_title_timer)
        {
            m_title_timer -= Time.deltaTime;
            return;
        }

        // キャッシュをクリーンアップする
        LocalSaveData.CleanCacheFolder(LocalSaveData.CacheDataPath);
        WorldMapCacheDataLoader.ClearCacheData();
        // アセットバンドルもすべて削除
        ABLoader.CleanCache();

        // After the restart is requested the state returns to IDLE, so the title waits for standby
        // again.
        GlobalObject.Instance.AppRestart(false);

        this.stateMachine.ChangeState(eState.IDLE);
    }

    void StmEnterCheckResumeBattle()
    {
        // Opens an OK/Cancel window whose buttons call OnPlayResumeBattle and OnCancelResumeBattle
        // by name; this state does nothing until one of them runs.
        PopupCommonWindow popup = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
        popup.Init(PopupCommonWindow.eButtonType.OK_CANCEL);
        s_window_text.Record sWindowText = StaticTextLoader.GetWindowText("ConfirmPlayResumeBattle");
        popup.SetTitle(sWindowText.title);
        popup.SetComment(sWindowText.contents);
        popup.SetOkButtonLabel(sWindowText.ok);
        popup.SetOkButtonEvent(this, "OnPlayResumeBattle", null);
        popup.SetCancelButtonLabel(sWindowText.cancel);
        popup.SetCancelButtonEvent(this, "OnCancelResumeBattle", null);
    }

    void StmUpdateCheckResumeBattle()
    {
        // do nothing.
    }

    void StmEnterStandby()
    {
        m_game_start_button.isEnabled = true;
        m_game_start_label.enabled = true;
        ui_button_obj.SetActive(true);

        // Every entry to STANDBY restarts the idle timer, including the return from a declined
        // terms popup.
        m_no_operate_elapse = 0f;
    }

    void StmUpdateStandby()
    {
        m_no_operate_elapse += Time.deltaTime;

        // CheckNoOperate returns true when there is activity, so any touch or open popup resets
        // the timer and may skip the start animation.
        if (CheckNoOperate())
        {
            m_no_operate_elapse = 0f;
            if (m_is_anim_skip_enable)
            {
                SkipAnimation();
            }
        }

        // 合間に広告眺めてる人用にプロローグ再生させる
        if (m_no_operate_elapse >= CHANGE_PROLOGUE_TIME)
        {
            // With the 32 s limit, a STANDBY that sees no touch and no popup for 32 s switches to
            // the prologue.
            this.stateMachine.ChangeState(eState.PROLOGUE);
        }
    }

    private bool SkipAnimation()
    {
        if (m_animator != null)
        {
            // Only layer 0 of the animator is checked.
            AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);

            if (info.IsName(ENABLE_SKIP_ANIM_NAME))
            {
                // 「スタート」のアニメーションからループ再生への切り替え.
                m_is_anim_skip_enable = false;
                // The skip runs once, because the flag is cleared before the coroutine starts.
                StartCoroutine(_SkipAnimation());
                return true;

            }
            else if (info.IsName(ENABLE_SKIP_ANIM_LOOP))
            {
                // Reaching the loop on its own also ends skipping, so later touches only reset the
                // timer.
                m_is_anim_skip_enable = false;
            }
        }
        return false;
    }

    IEnumerator _SkipAnimation()
    {
        blinderPanel.FadeIn();
        // The loop animation is swapped in only after the blind has fully covered the screen.
        while (blinderPanel.IsFade())
        {
            yield return null;
        }

        m_animator.Play(ENABLE_SKIP_ANIM_LOOP, 0, 0f);
        // One frame passes after Play so the new animation is applied before the blind lifts.
        yield return null;

        blinderPanel.FadeOut();
    }

    private bool CheckNoOperate()
    {
        if (Input.touchCount > 0)
        {
            return true;
        }

        if (m_scene_root != null && m_scene_root.popupStack != null)
        {
            // A popup on the scene root's stack counts as activity.
            return m_scene_root.popupStack.Count > 0;
        }

        return false;
    }

    void StmEnterCheck()
    {
        m_game_start_button.isEnabled = false;
        m_game_start_label.enabled = false;
        ui_button_obj.SetActive(false);
    }

    void StmUpdateCheck()
    {
        if (GlobalObject.Instance.isStandby == false)
        {
            return;
        }

        // A true result from CheckTermsVersion sends the user through the terms popup first;
        // otherwise a stored resumable battle is offered before the title call.
        if (PopupTerms.CheckTermsVersion())
        {
            this.stateMachine.ChangeState(eState.CHECK_TERM);
        }
        else
        {
            if (this.CheckResumeBattle())
            {
                this.stateMachine.ChangeState(eState.CHECK_RESUME_BATTLE);
            }
            else
            {
                this.stateMachine.ChangeState(eState.PLAY_TITLE_CALL);
            }
        }
    }

    bool CheckResumeBattle()
    {
        var BattleSaveData = GlobalObject.Instance.user.LoadBattleSaveData();
        // Missing save data counts as no battle to resume.
        if( BattleSaveData != null)
        {
            return BattleSaveData.is_battle_enable;
        }
        return false;
    }

    void StmEnteryCheckTerm()
    {
        // On a retry after a declined terms popup, the confirm sound is skipped; the flag is then
        // cleared for the next round.
        if (m_retry_terms == false)
        {
            SoundUtil.PlaySE_PositiveButton();
        }
        m_retry_terms = false;

        m_terms_popup = PopupListManager.instance.Open<PopupTerms>();
        if (m_terms_popup != null)
        {
            // Runs when the popup ends without agreement.
            m_terms_popup.noAgreeEndEvent = new EventDelegate(() =>
            {
                m_retry_terms = true;
            });
        }
    }

    void StmUpdateCheckTerm()
    {
        // Waits until no popup is open, however the terms popup ended.
        if (PopupListManager.instance.isOpen)
        {
            return;
        }

        eState next_state = eState.PLAY_TITLE_CALL;
        if (m_retry_terms)
        {
            next_state = eState.STANDBY;
        }
        else if (this.CheckResumeBattle())
        {
            next_state = eState.CHECK_RESUME_BATTLE;
        }
        // A declined popup returns to STANDBY; otherwise the same resume-battle check as in CHECK
        // follows.
        this.stateMachine.ChangeStateForce(next_state);
        
    }

    void StmEnterTitleCall()
    {
        // タイトルコールなので途中でタップされたらBGM切る
        GlobalObject.Instance.soundManager.StopBGM(1f);
        // Starts the delay before the voice.
        m_title_timer = TITLE_CALL_WAIT;
    }

    void StmUpdateTitleCall()
    {
        if (0f < m_title_timer)
        {
            m_title_timer -= Time.deltaTime;
            // The voice plays only on the frame the timer drops below zero: with 1.3 s and 0.5 s
            // frames, 1.3 → 0.8 → 0.3 → -0.2 plays it. A timer landing on exactly 0 plays nothing.
            if (m_title_timer < 0f)
            {
                // ランダムで鳴らす
                List<s_npc_name.Record> records = StaticTextLoader.s_NpcNameList.records;
                // Picks a random record from the NPC name list; integer Range excludes Count.
                int r_idx = UnityEngine.Random.Range(0, records.Count);

                s_npc_name.Record r = records[r_idx];

                SoundUtil.PlayNpcVoiceById(r.npc_id, 1, true);
            }
            return;
        }

        // 音が鳴ってる間はここに留まる
        if (false == GlobalObject.Instance.soundManager.IsVoicePlaying())
        {
            // After the voice, the state waits until no voice is playing and then leaves the
            // title.
            NextScene();
        }
    }


    void StmUpdateNextSceneWait()
    {
        // do nothing
    }

    void StmUpdateError()
    {
        // do nothing
    }
    void StmEnterError()
    {
    }

    void StmEnterPrologue()
    {
        this.m_prologue_phase = eProloguePhase.FadeIn;

        // The screen goes dark first, and StmUpdatePrologue waits for the fade to finish.
        this.blinderPanel.FadeIn();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;  // スリープ抑制
    }

    void StmUpdatePrologue()
    {
        switch (m_prologue_phase)
        {
            case eProloguePhase.FadeIn:
                {
                    if (!this.blinderPanel.IsFade())
                    {
                        if (m_go_title_root != null)
                        {
                            // The title UI is hidden while the screen is dark.
                            m_go_title_root.SetActive(false);
                        }

                        // A prologue already loaded in an earlier run skips the Load phase.
                        if (this.m_prologue_ctrl.isLoaded)
                        {
                            this.m_prologue_phase = eProloguePhase.FadeOut;
                            this.blinderPanel.FadeOut();
                        }
                        else
                        {
                            this.StartCoroutine(this.m_prologue_ctrl.Load());
                            this.m_prologue_phase = eProloguePhase.Load;
                        }
                    }
                }
                break;
            case eProloguePhase.Load:
                {
                    if (this.m_prologue_ctrl.isLoaded)
                    {
                        // One Update runs after loading, before the reveal fade.
                        this.m_prologue_ctrl.Update();

                        this.m_prologue_phase = eProloguePhase.FadeOut;
                        this.blinderPanel.FadeOut();
                    }
                }
                break;
            case eProloguePhase.FadeOut:
                {
                    if (!this.blinderPanel.IsFade())
                    {
                        // The prologue starts only once the blind has lifted.
                        this.m_prologue_ctrl.Start(true);
                        this.m_prologue_phase = eProloguePhase.Main;
                    }
                }
                break;
            case eProloguePhase.Main:
                {
                    this.m_prologue_ctrl.Update();

                    if (this.m_prologue_ctrl.isEnd)
                    {
                        this.m_prologue_phase = eProloguePhase.End;

                        // ロード開始.
                        if (m_scene_root != null)
                        {
                            // The state then stays PROLOGUE in the End phase, which has no work,
                            // while the scene root's boot loading takes over.
                            m_scene_root.LoadingOnlyBoot();

                            // プロローグの演出遅れてたので切る.
                            SoundUtil.StopAll(1f);
                        }

                        // Re-enables the title animation skip for the next STANDBY.
                        m_is_anim_skip_enable = true;
                    }
                }
                break;
        }

    }

    private void OnSceneChanged()
    {
    }

    public override bool OnPushBackButton()
    {
        // Every branch returns false.
        if (this.stateMachine.stateCur == eState.PROLOGUE)
        {
            // プロローグ中はスキップを要求する
            if (this.m_prologue_ctrl != null)
            {
                // Back during the prologue only asks the controller to skip.
                this.m_prologue_ctrl.RequestSkip();
            }
            return false;
        }
        else if (this.stateMachine.stateCur == eState.STANDBY)
        {
            if (this.m_is_anim_skip_enable)
            {
                // アニメーション中はアニメーション再生を最後にスキップする
                if (SkipAnimation())
                {
                    // A successful skip consumes the press.
                    return false;
                }
            }

            // Zコールの最中はXボタン利用不可
            if (this.blinderPanel.IsFade())
            {
                return false;
            }

            if (PopupListManager.instance.isOpen == false)
            {
                // With no popup open, the press opens the app-exit confirmation.
                OpenAppKillConfirm();
            }
        }
        return false;
    }
}
