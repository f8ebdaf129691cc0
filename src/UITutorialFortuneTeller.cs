/*
 * Runs a short tutorial step as a state machine that Run advances once per frame, along with the
 * dialogue box. Entering the first state locks town camera movement and touch. If no object tagged
 * SceneRoot exists, it then finishes at once; otherwise it waits about one second and shows the
 * explanation text. When that text ends, input is unlocked and the manager's destroy flag is
 * raised. No transition in this class leads into START_SERIF or FOUCS_TARGET.
 */
using UnityEngine;

/*
 * 占い師チュートリアルクラス
 */
public class UITutorialFortuneTeller : UITutorialController
{

    /// <summary>
    /// Built lazily on first access, with START_WAIT as the initial state; FINISH is registered
    /// with no update or enter handler.
    /// </summary>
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
                m_state_machine.Add(eState.FINISH);

            }

            return m_state_machine;
        }
    }

    private enum eState
    {
        START_WAIT,     // 開始待ち
        START_SERIF,    // 開始時のデスク
        FOUCS_TARGET,   // ターゲット強調
        TARGET_DESC,    // ターゲット説明
        FINISH,         // 終了

    }

	private const string TUTORIAL_TEXT_KEY = "FortuneTeller";

    private StateMachine<eState> m_state_machine = null;
    private GameObject m_scene_root = null;

    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);
        tutorialMask.SetActive(true);
    }

    private float m_wait_time;

    public override void Run()
    {
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    public override int GetCurrentPage()
    {
        return (int)stm.stateCur;
    }

    public override int GetLastPage()
    {
        // Equals the integer value of eState.FINISH (4), which GetCurrentPage returns once the
        // tutorial ends.
        return 4;
    }

    private void StmEnterStartWait()
    {
        // Locks camera movement and touch while the tutorial runs; both exit paths below, the
        // missing-root branch and the end of TARGET_DESC, unlock them again.
        UITutorialManager.controllerDestroyFlag = false;
        TownUtility.canMoveCameraForTutorial = false;
        TownUtility.canTouchForTutorial = false;

        // デフォルトで終了フラグをtrueにしておく
        endFlag = true;

        // シーンルート
        m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
        // Without a scene root the tutorial cannot go on, so it undoes the locks, hides the mask,
        // raises the destroy flag and jumps straight to FINISH.
        if (m_scene_root == null)
        {
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial = true;
            tutorialMask.SetActive(false);
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        m_wait_time = 1.0f;
    }

    private void StmUpdateStartWait()
    {

        // The check runs before the decrement, so starting from 1.0 s at 60 fps the transition
        // happens on the frame after the timer crosses zero, roughly 61 frames in.
        if (m_wait_time <= 0)
        {
            tutorialMask.SetActive(false);
            // Skips START_SERIF and goes straight to the description text.
            m_state_machine.ChangeState(eState.TARGET_DESC);
        }

        m_wait_time -= UnityEngine.Time.deltaTime;
    }

    // start serif -------------------------

    private void StmEnterStartSerif()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, true);
    }

    private void StmUpdateStartSerif()
    {
        if (tutorialSerif.isFinish == true)
        {
            m_state_machine.ChangeState(eState.TARGET_DESC);
        }
    }

    private void StmEnterFoucsTarget()
    {
    }

    private void StmUpdateFoucsTarget()
    {

        m_state_machine.ChangeState(eState.TARGET_DESC);

    }

    private void StmEnterTargetDesc()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false);
    }

    private void StmUpdateTargetDesc()
    {
        // Once the text has been read through, input is unlocked, the attention highlight is
        // cleared and controllerDestroyFlag, which was cleared on entry, is raised again.
        if (tutorialSerif.isFinish == true)
        {
            TownUtility.canMoveCameraForTutorial = true;
            TownUtility.canTouchForTutorial = true;

            tutorialAttention.Clear();
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
        }
    }
}
