/*
 * Runs a short town tutorial that points at one building. After a one-second wait it shows the
 * opening dialogue, then highlights the building and shows a second dialogue. Run moves the
 * dialogue forward and then the state machine, so each state checks the dialogue's state from the
 * same frame. Camera and touch control in the town stay off from the first state until the
 * tutorial ends or stops early, and then they are given back.
 */
using UnityEngine;

//--------------------------------------------
// 特産品制作チュートリアル
//--------------------------------------------
public class UITutorialSpecialtyGoods : UITutorialController
{
    private const string TUTORIAL_TEXT_KEY = "Goods";

    private enum eState
    {
        START_WAIT = 0,
        START_SERIF,
        FOUCS_TARGET,
        TARGET_DESC,
        FINISH,
    }

    private GameObject m_scene_root;
    private float m_wait_time;

    /// <summary>
    /// Built on first use through stm and starts in START_WAIT. The handlers call m_state_machine
    /// directly because they only run after stm has built it.
    /// </summary>
    private StateMachine<eState> m_state_machine;
    private StateMachine<eState> stm
    {
        get
        {
            if( m_state_machine == null )
            {
                m_state_machine = new StateMachine<eState>(eState.START_WAIT);
                m_state_machine.Add(eState.START_WAIT, StmUpdateStartWait, null, null, StmEnterStartWait);
                m_state_machine.Add(eState.START_SERIF, StmUpdateStartSerif, null, null, StmEnterStartSerif);
                m_state_machine.Add(eState.FOUCS_TARGET, StmUpdateFoucsTarget, null, null, StmEnterFoucsTarget);
                m_state_machine.Add(eState.TARGET_DESC, StmUpdateTargetDesc, null, null, StmEnterTargetDesc);
                // FINISH has no handlers, so the machine stays there once it arrives.
                m_state_machine.Add(eState.FINISH, null);
            }
            return m_state_machine;
        }
    }


    //----------------------------------------
    // 開始
    //----------------------------------------
    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);
        // The mask stays on during the one-second start wait and is turned off when that wait
        // ends.
        tutorialMask.SetActive(true);
    }


    //----------------------------------------
    // 毎フレーム処理
    //----------------------------------------
    public override void Run()
    {
        tutorialSerif.Run();
        // The dialogue runs before the state update, so isFinish can be acted on in the same
        // frame.
        stm.ExecUpdate();
    }


    //----------------------------------------
    // 現在のページを取得
    //----------------------------------------
    public override int GetCurrentPage() { return (int)stm.stateCur; }
    /// <summary>
    /// Pages are the eState values 0 to 4, so the current page equals the last page only in FINISH.
    /// </summary>
    public override int GetLastPage() { return (int)eState.FINISH; }



    //================================================================
    // STATE_MACHINE
    //================================================================


    //----------------------------------------
    // 開始待ち
    //----------------------------------------
    private void StmEnterStartWait()
    {
        UITutorialManager.controllerDestroyFlag = false;

        TownUtility.canMoveCameraForTutorial = false;
        TownUtility.canTouchForTutorial      = false;

        endFlag = true;

        // Without a "SceneRoot"-tagged object the tutorial jumps straight to FINISH, giving camera
        // and touch back first.
        m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        if( m_scene_root == null ){
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial      = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        // One second, counted down by StmUpdateStartWait.
        m_wait_time = 1.0f;
    }

    void StmUpdateStartWait()
    {
        // The check comes before the decrement, so the change happens one frame after the time
        // reaches zero. At 60 fps this is about 61 frames.
        if( m_wait_time <= 0.0f )
        {
            tutorialMask.SetActive(false);

            m_state_machine.ChangeState(eState.START_SERIF);
        }

        m_wait_time -= Time.deltaTime;
    }


    //----------------------------------------
    // 開始喋り
    //----------------------------------------
    private void StmEnterStartSerif()
    {
        // Entry 10 of the "Goods" text is the opening dialogue. TARGET_DESC uses entry 20.
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0.0f, true );
    }

    void StmUpdateStartSerif()
    {
        if( tutorialSerif.isFinish )
        {
            // This goes to FOUCS_TARGET, which highlights the building before TARGET_DESC.
            m_state_machine.ChangeState(eState.FOUCS_TARGET);
        }
    }


    //----------------------------------------
    // 見せるターゲットへ
    //----------------------------------------
    private void StmEnterFoucsTarget()
    {
        FoucsTarget();
    }

    void StmUpdateFoucsTarget()
    {
        // Focus lasts a single update. The highlight set in FoucsTarget stays until
        // tutorialAttention.Clear runs in TARGET_DESC.
        m_state_machine.ChangeState(eState.TARGET_DESC);
    }


    //----------------------------------------
    // ターゲットの説明
    //----------------------------------------
    private void StmEnterTargetDesc()
    {
        tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0.0f, false );
    }

    void StmUpdateTargetDesc()
    {
        if( tutorialSerif.isFinish )
        {
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial      = true;
            // Removes the building highlight before control returns to the town.
            tutorialAttention.Clear();

            UITutorialManager.controllerDestroyFlag = true;

            m_state_machine.ChangeState(eState.FINISH);
        }
    }



    //----------------------------------------
    // 演出処理
    //----------------------------------------
    private void FoucsTarget()
    {
        const string SPECIALTY_GOODS_NAME = "TownField/Area/MBg005_01D/MBuild012_G01_01D";

        var obj = m_scene_root.transform.FindChild(SPECIALTY_GOODS_NAME);
        // A missing building causes the same early exit as a missing scene root. Camera and touch
        // are given back before FINISH.
        if( obj == null ){
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial      = true;
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        // The focus point is 0.5 world units above the building's pivot.
        var pos  = new Vector2(obj.position.x, obj.position.y + 0.5f);
        // Casting the collider's Vector3 size drops z and keeps only width and height.
        var size = (Vector2)obj.GetComponent<BoxCollider>().size;

        var p1 = TownCamera.WorldToScreenPoint(pos);
        // The point goes from the town camera to screen space and then into the tutorial camera's
        // world space, so the highlight lines up with the building on screen.
        var p2 = tutorialCamera.ScreenToWorldPoint(p1);

        // The highlight is 90% of the collider's width and 80% of its height. For example, size
        // (2, 3) gives (1.8, 2.4).
        tutorialAttention.SetUpByWorldPos(p2, new Vector2(size.x * 0.9f, size.y * 0.8f), false, false, false);
    }
}
