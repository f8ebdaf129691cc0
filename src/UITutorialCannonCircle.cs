/*
 * Runs the magic-circle tutorial as a state machine; Init shows the mask and tracks a start event.
 * It waits until the battle manager's state is BATTLE with the standby UI shown, takes the cannon
 * from the unit manager and pauses the scenario. After one second it shows the first text page,
 * frames the cannon's circle effect and shows the second page. When that page finishes, the frame
 * is cleared, the scenario resumes and endFlag is set. Run advances the text before the current
 * state's update, whose isFinish checks move the pages forward.
 */
using UnityEngine;

public class UITutorialCannonCircle : UITutorialController
{
    // チュートリアルテキストのキー
    private const string TUTORIAL_TEXT_KEY = "CannonCircle";

    // バトルマネージャー
    private BattleManager m_battle_manager;

    // ステートマシン
    private StateMachine<eState> m_state_machine;
    /// <summary>
    /// Page numbers run from BATTLE_START = 0 through FINISH = 5, the value GetLastPage reports.
    /// </summary>
    private enum eState
    {
        BATTLE_START,
        START_WAIT,
        CIRCLE_DESC1,
        FOUCS_CIRCLE,
        CIRCLE_DESC2,

        FINISH,
    }

    // キャノン
    private Cannon m_cannon;

    // 時間制御
    private float m_wait_time;

    /// <summary>
    /// バトルマネージャーを取得
    /// </summary>
    private BattleManager battleManager
    {
        get
        {
            if ( null == m_battle_manager )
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
                // Built lazily with BATTLE_START first; FINISH is registered with no handlers.
                m_state_machine = new StateMachine<eState>( eState.BATTLE_START );

                m_state_machine.Add( eState.BATTLE_START, StmUpdateBattleStart, null, null, StmEnterBattleStart );
                m_state_machine.Add( eState.START_WAIT, StmUpdateStartWait, null, null, StmEnterStartWait );
                m_state_machine.Add( eState.CIRCLE_DESC1, StmUpdateCercleDesc1, null, null, StmEnterCercleDesc1 );
                m_state_machine.Add( eState.FOUCS_CIRCLE, StmUpdateFoucsCercle, null, null, StmEnterFoucsCercle );
                m_state_machine.Add( eState.CIRCLE_DESC2, StmUpdateCercleDesc2, null, null, StmEnterCercleDesc2 );
                m_state_machine.Add( eState.FINISH );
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
        tutorialMask.SetActive( true );
        TapJoyHelper.TrackEvent(
            "PartialTutorial",
            UITutorialManager.currentTutorialFlag.ToString(),
            "魔法陣チュートリアル開始",
            string.Empty );
    }

    /// <summary>
    /// 実行
    /// </summary>
    public override void Run()
    {
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    /// <summary>
    /// 現在のページ番号を取得
    /// </summary>
    public override int GetCurrentPage()
    {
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
    private void StmEnterBattleStart()
    {
    }

    /// <summary>
    /// チュートリアル：開始
    /// </summary>
    private void StmUpdateBattleStart()
    {
        // バトル開始中はここに来る。
        if( BattleManager.eState.BATTLE == battleManager.state &&
            battleManager.battleUI.isStandbyUI == true )
        {
            // The cannon is captured here because StmEnterFoucsCercle looks up the circle effect
            // under it.
            m_cannon = battleManager.unitManager.cannonUnit;

            // The scenario stays paused until the second text page finishes in
            // StmUpdateCercleDesc2.
            battleManager.pauseScenario     = true;

            stm.ChangeState( eState.START_WAIT );
        }
    }

    /// <summary>
    /// 開始待ち：開始
    /// </summary>
    private void StmEnterStartWait()
    {
        m_wait_time = 1.0f;
    }

    /// <summary>
    /// 開始待ち：更新
    /// </summary>
    private void StmUpdateStartWait()
    {
        // At a frame time of about 0.0167 s the 1.0 s wait lasts roughly 60 frames; because the
        // check is <= 0, a long frame can push the value below zero and still advances at once.
        m_wait_time -= Time.deltaTime;
        if ( 0 >= m_wait_time )
        {
            stm.ChangeState( eState.CIRCLE_DESC1 );
        }
    }

    /// <summary>
    /// キャノン説明１：開始
    /// </summary>
    private void StmEnterCercleDesc1()
    {
        // The mask shown since Init is dropped when the first page appears.
        tutorialMask.SetActive( false );

        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y );
    }

    /// <summary>
    /// キャノン説明１：更新
    /// </summary>
    private void StmUpdateCercleDesc1()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            stm.ChangeState( eState.FOUCS_CIRCLE );
        }
    }

    /// <summary>
    /// フォーカス表示：開始
    /// </summary>
    private void StmEnterFoucsCercle()
    {
        // 魔法陣エフェクトを探す
        var font = m_cannon.unitImage.FindChild("Eff_Btl_Cannon_Circle01(Clone)");
        // 魔法陣のワールド座標をスクリーン座標に変換
        Vector3 suord_pos = battleManager.battleCamera.mainCamera.WorldToScreenPoint( font.position );
        // スクリーン座標をUIのワールド座標に変換
        Vector3 attention_pos = battleManager.battleUI.uiCamera.ScreenToWorldPoint( suord_pos );
        
        // The circle's world position is taken through the battle camera to screen coordinates and
        // back through the UI camera, so the frame lines up with the effect on screen; the 400 x
        // 200 size is fixed and not measured from the effect.
        battleManager.battleUI.tutorialAttention.SetUpByWorldPos(attention_pos, new Vector2( 400.0f, 200.0f ), false, true, false );
    }

    /// <summary>
    /// フォーカス表示：更新
    /// </summary>
    private void StmUpdateFoucsCercle()
    {
        // 枠を見せたら次へ
        stm.ChangeState( eState.CIRCLE_DESC2 );
    }

    /// <summary>
    /// キャノン説明２：開始
    /// </summary>
    private void StmEnterCercleDesc2()
    {
        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y );
    }

    /// <summary>
    /// キャノン説明２：更新
    /// </summary>
    private void StmUpdateCercleDesc2()
    {
        // 終了したら次に進める
        if( true == tutorialSerif.isFinish )
        {
            // The frame, the scenario pause and endFlag are all released in the same frame the
            // second page finishes.
            battleManager.battleUI.tutorialAttention.Clear();
            battleManager.pauseScenario = false;
            endFlag   = true;

            stm.ChangeState( eState.FINISH );

            TapJoyHelper.TrackEvent(
                "PartialTutorial",
                UITutorialManager.currentTutorialFlag.ToString(),
                "魔法陣チュートリアル終了",
                string.Empty );
        }
    }

}
