/*
 * Shows a single capsule text page after a two-second pause, using a state machine that Run
 * advances each frame after the text. Init and the interval's entry both turn the mask on; when
 * the page finishes, the mask is turned off, endFlag is set and an end event is tracked.
 */
using UnityEngine;

public class UITutorialCapsule : UITutorialController
{
    // チュートリアルテキストのキー
    private const string TUTORIAL_TEXT_KEY = "Capsule";

    // ステートマシン
    private StateMachine<eState> m_state_machine;
    /// <summary>
    /// INTERVAL_01 = 0, CAPSULE_DESC = 1 and FINISH = 2 are the values GetCurrentPage and
    /// GetLastPage report.
    /// </summary>
    private enum eState
    {
        INTERVAL_01,
        CAPSULE_DESC,

        FINISH,
    }

    // 時間制御
    private float m_wait_time;

    /// <summary>
    /// ステートマシン
    /// </summary>
    private StateMachine<eState> stm
    {
        get
        {
            if ( null == m_state_machine )
            {
                // Built lazily on first access, starting in INTERVAL_01; FINISH is registered
                // without handlers.
                m_state_machine = new StateMachine<eState>( eState.INTERVAL_01 );

                m_state_machine.Add( eState.INTERVAL_01, StmUpdateInterval01, null, null, StmEnterInterval01 );
                m_state_machine.Add( eState.CAPSULE_DESC, StmUpdateCapsuleDesc, null,null, StmEnterCapsuleDesc );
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
            "カプセルチュートリアル開始",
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
    /// インターバル１：開始
    /// </summary>
    private void StmEnterInterval01()
    {
        // At about 60 frames per second the 2.0 s interval lasts roughly 120 frames before the
        // text appears.
        m_wait_time = 2.0f;

        tutorialMask.SetActive( true );
    }

    /// <summary>
    /// インターバル１：更新
    /// </summary>
    private void StmUpdateInterval01()
    {
        m_wait_time -= Time.deltaTime;
        if ( 0 >= m_wait_time )
        {
            stm.ChangeState( eState.CAPSULE_DESC );
        }
    }

    /// <summary>
    /// カプセル説明: 開始
    /// </summary>
    private void StmEnterCapsuleDesc()
    {
        // テキスト設定
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y );
    }

    /// <summary>
    /// カプセル説明：更新
    /// </summary>
    private void StmUpdateCapsuleDesc()
    {
        // 終了したら次に進める
        if ( true == tutorialSerif.isFinish )
        {
            // The state moves to FINISH in the same frame that the mask is hidden and endFlag is
            // set.
            stm.ChangeState( eState.FINISH );

            tutorialMask.SetActive( false );
            endFlag = true;

            TapJoyHelper.TrackEvent(
               "PartialTutorial",
               UITutorialManager.currentTutorialFlag.ToString(),
               "カプセルチュートリアル終了",
               string.Empty );
        }
    }
}
