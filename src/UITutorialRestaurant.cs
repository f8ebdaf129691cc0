/*
 * Runs a short restaurant tutorial in the town scene as a state machine that Run steps after the
 * serif. Entering the start state locks town camera movement and touch, clears
 * controllerDestroyFlag and waits one second with the mask shown. Two serif blocks, ids 10 and 20,
 * then play in turn. When the second block ends, town input is unlocked, the attention highlight
 * is cleared and controllerDestroyFlag is set again before FINISH. A missing SceneRoot takes the
 * same unlock path at once.
 */
using UnityEngine;

/// <summary>
/// 食堂チュートリアル.
/// </summary>
public class UITutorialRestaurant : UITutorialController
{
    private const string TUTORIAL_TEXT_KEY = "Restaurant";

    private enum eState
    {
        START_WAIT = 0,

        START_SERIF,

        FOUCS_TARGET,
        TARGET_DESC,

        FINISH,
    }

    private StateMachine<eState> m_state_machine    = null;
    private GameObject           m_scene_root       = null;
    /// <summary>
    /// Seconds left before the first serif; set to 1.0 when START_WAIT is entered.
    /// </summary>
    private float                m_wait_time        = 0.0f;
    
    //=========================================================================
    //! ステートマシン
    //=========================================================================
    private StateMachine<eState> stm
    {
        get
        {
            if (m_state_machine == null)
            {
                m_state_machine = new StateMachine<eState>(eState.START_WAIT);
                m_state_machine.Add(eState.START_WAIT, StmUpdateStartWait, null, null, StmEnterStartWait);
                m_state_machine.Add(eState.START_SERIF, StmUpdateStartSerif, null, null, StmEnterStartSerif);

                m_state_machine.Add(eState.FOUCS_TARGET, StmUpdateFoucsTarget, null, null, StmEnterFoucsTarget);
                m_state_machine.Add(eState.TARGET_DESC, StmUpdateTargetDesc, null, null, StmEnterTargetDesc);

                m_state_machine.Add(eState.FINISH, null);
            }
            return m_state_machine;
        }
    }

    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);

        tutorialMask.SetActive(true);
    }   

    /// <summary>
    /// The serif is run first, so the isFinish checks in the state callbacks read its state after
    /// this frame's update.
    /// </summary>
    public override void Run()
    {
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    /// <summary>
    /// The page is the state's enum value, from START_WAIT 0 up to FINISH 4, which is why the last
    /// page is 4.
    /// </summary>
    public override int GetCurrentPage()
    {
        return (int)stm.stateCur;
    }

    public override int GetLastPage()
    {
        return 4;
    }

    private void StmEnterStartWait()
    {
        UITutorialManager.controllerDestroyFlag = false;

        TownUtility.canMoveCameraForTutorial = false;
        TownUtility.canTouchForTutorial = false;

        // endFlag is raised at once, but Run here does not read it, so the states keep advancing;
        // controllerDestroyFlag stays false until the flow ends.
        endFlag = true;

        m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        // With no SceneRoot, town input is unlocked, the controller is released and the flow ends.
        if (m_scene_root == null)
        {
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        m_wait_time = 1.0f;
    }

    private void StmUpdateStartWait()
    {
        // The check comes before the decrement. With 1.0 s and 0.016 s frames, the value first
        // reaches zero or below after 63 decrements, so the change happens on about the 64th
        // update.
        if(m_wait_time <= 0.0f)
        {
            tutorialMask.SetActive(false);
            m_state_machine.ChangeState(eState.START_SERIF);
        }

        m_wait_time -= Time.deltaTime;
    }

    private void StmEnterStartSerif()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0.0f, true);
    }

    private void StmUpdateStartSerif()
    {
        // When the first block ends, the flow moves to TARGET_DESC for the second block, id 20.
        if(tutorialSerif.isFinish == true)
        {
            m_state_machine.ChangeState(eState.TARGET_DESC);
        }
    }

    private void StmEnterFoucsTarget()
    {
        FoucsTarget();
    }

    private void StmUpdateFoucsTarget()
    {
        // 強制進行.
        m_state_machine.ChangeState(eState.TARGET_DESC);
    }

    private void StmEnterTargetDesc()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0.0f, false);
    }

    private void StmUpdateTargetDesc()
    {
        // Input is unlocked and the controller released only after the last serif, the same steps
        // taken when SceneRoot is missing.
        if(tutorialSerif.isFinish == true)
        {
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial = true;
            tutorialAttention.Clear();
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
        }
    }

    private void FoucsTarget()
    {
        Transform target = m_scene_root.transform.FindChild("TownField/Area/MBg004_01D/MBuild011_G01_01D");
        if (target == null)
        {
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        Vector2 pos = new Vector2(target.position.x, target.position.y + 0.5f);
        Vector3 attention_size = target.GetComponent<BoxCollider>().size;
        //カメラから見たターゲットの位置を画面座標系で表す
        Vector3 targetScreenPos = TownCamera.WorldToScreenPoint(pos);
        //画面上のターゲット位置をチュートリアルカメラ基準の位置に変換
        Vector3 pos2 = tutorialCamera.ScreenToWorldPoint(targetScreenPos);
        tutorialAttention.SetUpByWorldPos(pos2, new Vector2(attention_size.x * 0.9f, attention_size.y * 0.8f), false, false, false);
    }       
}
