/*
 * Drives a battle tutorial as a state machine. It waits for the battle to run and for
 * m_cannon.isUnitSorie to be false, then pauses the scenario and steps through five text pages,
 * framing the unit button, its cost label and the job button along the way. TargetUnit must first
 * hand over the button, label and cannon that the wait state and the focus helpers read. Each
 * frame Run advances the text and then the current state's update, which moves on once the text
 * reports isFinish. The scenario pause and disabled UI input set on leaving WAIT are lifted when
 * the last page ends, and the tutorial then waits for the scene to leave "Battle" before setting
 * endFlag.
 */
using UnityEngine;

public class UITutorialBattleDesc2 : UITutorialController
{
    // チュートリアルテキストのキー
    private const string TUTORIAL_TEXT_KEY = "Battle2";

    // バトルマネージャー
    private BattleManager m_battle_manager;

    // ステートマシン
    private StateMachine<eState> m_state_machine;
    /// <summary>
    /// The integer value of each state is the page number that GetCurrentPage reports, from WAIT =
    /// 0 up to FINISH = 7, which GetLastPage returns.
    /// </summary>
    private enum eState
    {
        WAIT,
        FOCUS_UNIT,
        FOCUS_COST,
        BATTLE_DESC,
        FOCUS_ARTS,
        LAST_SERIF,
        END_WAIT,

        FINISH,
    }

    // ユニットボタン
    private BattleUnitButton m_unit_button;
    /// <summary>
    /// Collider size of the unit button, captured in TargetUnit and scaled by 1.5 for the highlight
    /// frame.
    /// </summary>
    private Vector2          m_button_size;
    // コストのトランスフォーム
    private Transform m_cost_pos;
    /// <summary>
    /// Square built from the cost label's font size, scaled by 4 for the highlight frame.
    /// </summary>
    private Vector2   m_cost_size;
    // キャノン
    private Cannon m_cannon;

    /// <summary>
    /// バトルマネージャーを取得
    /// </summary>
    private BattleManager battleManager
    {
        get
        {
            // Looked up once through the object tagged "SceneRoot" and cached, so later reads
            // reuse the same component.
            if( null == m_battle_manager )
            {
                m_battle_manager = GameObject.FindWithTag( "SceneRoot" ).GetComponent<BattleManager>();
            }
            return m_battle_manager;
        }
    }

    /// <summary>
    /// ステートマシン
    /// </summary>
    private StateMachine<eState> stm
    {
        get
        {
            if ( null == m_state_machine )
            {
                // Built lazily on first access with WAIT as the starting state; each Add pairs a
                // state with its per-frame update handler and, as the last argument, the handler
                // that prepares it on entry.
                m_state_machine = new StateMachine<eState>( eState.WAIT );

                m_state_machine.Add( eState.WAIT, StmUpdateWait, null,null, StmEnterWait );
                m_state_machine.Add( eState.FOCUS_UNIT, StmUpdateFocusUnit, null,null, StmEnterFocusUnit );
                m_state_machine.Add( eState.FOCUS_COST, StmUpdateFocusCost, null,null, StmEnterFocusCost );
                m_state_machine.Add( eState.BATTLE_DESC, StmUpdateBattleDesc, null,null, StmEnterBattleDesc );
                m_state_machine.Add( eState.FOCUS_ARTS, StmUpdateFocusArts, null,null, StmEnterFocusArts );
                m_state_machine.Add( eState.LAST_SERIF, StmUpdateLastSerif, null,null, StmEnterLastSerif );
                m_state_machine.Add( eState.END_WAIT, StmUpdateEndWait, null, null, StmEnterEndWait );
            }
            return m_state_machine;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public override void Init( int _quest_id )
    {
        base.Init( _quest_id );
    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void Run()
    {
        // The text is advanced before the state update, which reads tutorialSerif.isFinish to
        // decide whether to move to the next page.
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    /// <summary>
    /// 現在のページ番号を取得
    /// </summary>
    public override int GetCurrentPage()
    {
        // For example, while FOCUS_COST is current this returns 2.
        return (int)stm.stateCur;
    }

    /// <summary>
    /// 最終ページ番号を取得
    /// </summary>
    public override int GetLastPage()
    {
        return (int)eState.FINISH;
    }



    /// <summary>
    /// ウェイト：開始
    /// </summary>
    private void StmEnterWait()
    {
        TapJoyHelper.TrackEvent(
            "PartialTutorial",
            UITutorialManager.currentTutorialFlag.ToString(),
            "バトル部分チュートリアル開始",
            string.Empty );
    }

    /// <summary>
    /// ウェイト：更新
    /// </summary>
    private void StmUpdateWait()
    {
        // Leaving the battle scene at any point during the wait ends the tutorial outright.
        if( SceneManager.Search().sceneRoot.name != "Battle" )
        {
            uiTutorialManager.End();
            return;
        }

        // While the battle is paused, the skill area is enabled or ship aiming is paused, the mask
        // is hidden and nothing else is checked this frame; it is shown again on the first frame
        // none of these hold.
        if( battleManager.isPaused ||
            battleManager.battleUI.skillEnableArea ||
            battleManager.pauseShipAiming )
        {
            tutorialMask.SetActive( false );
            return;
        }
        tutorialMask.SetActive( true );

        // End is requested here and the remaining checks are skipped this frame.
        if( m_cannon.lifeHp <= 0 )
        {
            // m_cannon is read here, so TargetUnit must already have supplied it before the battle
            // UI stops blocking this path.
            uiTutorialManager.End();
            return;
        }

        if( null == battleManager )
        {
            uiTutorialManager.End();
        }

        // まだ始まっていないなら抜ける
        if( false == battleManager.isBattle )
        {
            return;
        }

        // UNITが出撃するまでは待機させる
        if( true == m_cannon.isUnitSorie )
        {
            return;
        }

        // バトルを一旦ストップさせる
        battleManager.pauseScenario = true;
        // UI input stays off from here until StmUpdateLastSerif restores it together with
        // pauseScenario.
        battleManager.isPushableUI = false;

        tutorialMask.SetActive( true );
        TapJoyHelper.TrackEvent(
            "PartialTutorial",
            UITutorialManager.currentTutorialFlag.ToString(),
            "説明開始",
            string.Empty );

        stm.ChangeState( eState.FOCUS_UNIT );
    }

    /// <summary>
    /// フォーカス表示：開始
    /// </summary>
    private void StmEnterFocusUnit()
    {
        if( SceneManager.Search().sceneRoot.name != "Battle" )
        {
            uiTutorialManager.End();
            return;
        }
        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y );

        // FocusUnit reads m_unit_button, so TargetUnit must have been called before this state is
        // entered.
        FocusUnit();
        // The mask kept on during the wait is turned off once the highlight frame is placed.
        tutorialMask.SetActive( false );
    }

    /// <summary>
    /// フォーカス表示：更新
    /// </summary>
    private void StmUpdateFocusUnit()
    {
        // As in WAIT, leaving the battle scene here ends the tutorial instead of advancing the
        // page.
        if( SceneManager.Search().sceneRoot.name != "Battle" )
        {
            uiTutorialManager.End();
            return;
        }

        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            stm.ChangeState( eState.FOCUS_COST );
        }
    }

    /// <summary>
    /// フォーカス表示：開始
    /// </summary>
    private void StmEnterFocusCost()
    {
        // 注目を外す
        battleManager.battleUI.tutorialAttention.Clear();

        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y );

        // The unit frame was cleared above, so only the cost frame is shown on this page.
        FocusCost();
    }

    /// <summary>
    /// フォーカス表示：更新
    /// </summary>
    private void StmUpdateFocusCost()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            stm.ChangeState( eState.BATTLE_DESC );
        }
    }

    /// <summary>
    /// バトル説明：開始
    /// </summary>
    private void StmEnterBattleDesc()
    {
        // 待機中に表示していた枠を外す
        battleManager.battleUI.tutorialAttention.Clear();

        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y );

        TapJoyHelper.TrackEvent(
            "PartialTutorial",
            UITutorialManager.currentTutorialFlag.ToString(),
            "ユニットの説明終了",
            string.Empty );
    }

    /// <summary>
    /// バトル説明：更新
    /// </summary>
    private void StmUpdateBattleDesc()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            stm.ChangeState( eState.FOCUS_ARTS );
        }
    }

    /// <summary>
    /// フォーカス表示：開始
    /// </summary>
    private void StmEnterFocusArts()
    {
        // The job button frame is placed before the page-40 text is set up and stays until
        // StmEnterLastSerif clears it.
        FocusJobButton();

        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y );
    }

    /// <summary>
    /// フォーカス表示：更新
    /// </summary>
    private void StmUpdateFocusArts()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            stm.ChangeState( eState.LAST_SERIF );
        }
    }

    /// <summary>
    /// 終了セリフ：開始
    /// </summary>
    private void StmEnterLastSerif()
    {
        // 注目を外す
        battleManager.battleUI.tutorialAttention.Clear();

        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y );
    }

    /// <summary>
    /// 終了セリフ：更新
    /// </summary>
    private void StmUpdateLastSerif()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            // The scenario and UI input are released in the same frame the last page finishes, so
            // the battle resumes while the state machine sits in END_WAIT.
            stm.ChangeState( eState.END_WAIT );

            battleManager.pauseScenario = false;
            battleManager.isPushableUI = true;
        }
    }

    /// <summary>
    /// 終了待機：開始
    /// </summary>
    private void StmEnterEndWait()
    {
    }

    /// <summary>
    /// 終了待機：更新
    /// </summary>
    private void StmUpdateEndWait()
    {
        // END_WAIT has no timeout: it stays here until the scene name stops being "Battle", and
        // only then sets endFlag and reports the end event.
        if( SceneRoot.GetSceneName() != "Battle" )
        {
            stm.ChangeState( eState.FINISH );
            endFlag = true;

            TapJoyHelper.TrackEvent(
                "PartialTutorial",
                UITutorialManager.currentTutorialFlag.ToString(),
                "バトル部分チュートリアル終了",
                string.Empty );
        }
    }


    /// <summary>
    /// ユニットボタンにフォーカス
    /// </summary>
    private void FocusUnit()
    {
        // The button's world position is converted into the battle UI's local space before being
        // handed to SetUp; for example, a 100 x 80 collider yields a 150 x 120 frame.
        Vector3 d = battleManager.battleUI.transform.InverseTransformPoint( m_unit_button.transform.position );
        battleManager.battleUI.tutorialAttention.SetUp( d, m_button_size * 1.5f );
    }

    /// <summary>
    /// コストにフォーカス
    /// </summary>
    private void FocusCost()
    {
        Vector3 d = battleManager.battleUI.transform.InverseTransformPoint( m_cost_pos.position );
        // A font size of 20 gives an 80 x 80 frame around the label.
        battleManager.battleUI.tutorialAttention.SetUp( d, m_cost_size * 4.0f );
    }

    /// <summary>
    /// ジョブボタンにフォーカス
    /// </summary>
    private void FocusJobButton()
    {
        JobEnergyPool job_pool         = battleManager.GetComponentInChildren<JobEnergyPool>();
        // The button is found by a fixed child path under the JobEnergyPool among the battle
        // manager's children; its "Sprite" child supplies the collider size, while the parent
        // supplies the position.
        Transform     job_button_parent = job_pool.transform.FindChild( "Transform/Anima/Background/Button" );
        Transform     job_button       = job_button_parent.FindChild( "Sprite" );
        Vector2       job_button_size  = job_button.GetComponent<BoxCollider>().size;
        Vector3       pos              = battleManager.battleUI.transform.InverseTransformPoint( job_button_parent.position );

        // With a 100 x 100 collider the frame is 130 x 130.
        battleManager.battleUI.tutorialAttention.SetUp( pos, job_button_size * 1.3f);
    }

    /// <summary>
    /// ターゲット設定
    /// </summary>
    public void TargetUnit( BattleUnitButton _unit, UILabel _cost, Cannon _cannon )
    {
        // Only the first call is kept; later calls return without replacing the stored button,
        // label or cannon.
        if( null != m_unit_button )
        {
            return;
        }
        m_unit_button = _unit;
        // Sizes are captured once here, so later changes to the collider or font size do not
        // resize the frames.
        m_button_size = _unit.GetComponent<BoxCollider>().size;
        m_cost_pos    = _cost.transform;
        m_cost_size   = new Vector2( _cost.fontSize, _cost.fontSize );
        m_cannon      = _cannon;
    }

    
}
