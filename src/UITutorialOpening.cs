/*
 * Follows the opening tutorial by watching which scene is loaded, not by taking input. Init queues
 * two scenario events: one moves into the Flashback scene when the reminiscence begins, and one
 * moves to the WorldMap scene when it ends. Each frame, Run steps a state machine that polls
 * SceneRoot.GetSceneName(). The scenes Scenario, Flashback and Scenario again walk through the
 * states, and WorldMap seen from any waiting state ends the flow by raising endFlag. Entering each
 * story state sends a tracking event.
 */
using UnityEngine;

/// <summary>
/// 初期チュートリアル.
/// </summary>
public class UITutorialOpening : UITutorialController
{
    /// <summary>
    /// WORLDMAP and FINISH have no update callback, so once reached they do no per-frame work.
    /// </summary>
    private enum eState
    {
        WAIT = 0,
        SCENARIO1,
        REMINISCENCE,
        SCENARIO2,
        WORLDMAP,

        FINISH,
    }

    private StateMachine<eState> m_state_machine = null;

    //=========================================================================
    //! ステートマシン
    //=========================================================================
    private StateMachine<eState> stm
    {
        get
        {
            // Built on first access, so every state is registered before the first ExecUpdate; the
            // machine starts in WAIT.
            if (m_state_machine == null)
            {
                m_state_machine = new StateMachine<eState>(eState.WAIT);
                m_state_machine.Add(eState.WAIT, StmUpdateWait);
                m_state_machine.Add(eState.SCENARIO1, StmUpdateScenario1, null, null, StmEnterScenario1);
                m_state_machine.Add(eState.REMINISCENCE, StmUpdateReminiscence, null, null, StmEnterReminiscence);
                m_state_machine.Add(eState.SCENARIO2, StmUpdateScenario2, null, null, StmEnterScenario2);
                m_state_machine.Add(eState.WORLDMAP, null, null, null, StmEnterWorldMap);
                
                m_state_machine.Add(eState.FINISH, null);
            }
            return m_state_machine;
        }
    }

    /// <summary>
    /// Both events go to the shared scenarioEventManager, told apart by timing. The BEGIN event
    /// pairs Tutorial_01 with the Flashback scene and the END event pairs Tutorial_02 with
    /// WorldMap; the state polling below reacts to those scene names.
    /// </summary>
    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);
        GameClass.ScenarioEvent scenario_event = new GameClass.ScenarioEvent();
        scenario_event.next_scene = "Flashback";
        scenario_event.timing = GameClass.ScenarioEvent.eTiming.GO_REMINISCENCE_BEGIN;
        scenario_event.file_path = "World0001Normal/Tutorial_01";
        GlobalObject.Instance.scenarioEventManager.Set(scenario_event);

        GameClass.ScenarioEvent scenario_event_after = new GameClass.ScenarioEvent();
        scenario_event_after.timing = GameClass.ScenarioEvent.eTiming.GO_REMINISCENCE_END;
        scenario_event_after.next_scene = "WorldMap";
        scenario_event_after.file_path = "World0001Normal/Tutorial_02";
        GlobalObject.Instance.scenarioEventManager.Set(scenario_event_after);
    }

    public override void Run()
    {
        // Once endFlag is set the machine is no longer stepped, so nothing runs after the flow
        // reaches its end.
        if (endFlag)
            return;

        stm.ExecUpdate();
    }

    /// <summary>
    /// The opening counts as a single page, so the current page and the last page are both 1.
    /// </summary>
    public override int GetCurrentPage()
    {
        return 1;
    }

    public override int GetLastPage()
    {
        return 1;
    }

    /// <summary>
    /// The mask is hidden once the Scenario scene is reached; reaching WorldMap first skips
    /// straight to the end.
    /// </summary>
    private void StmUpdateWait()
    {
        if( SceneRoot.GetSceneName() == "Scenario" )
        {
            tutorialMask.SetActive(false);
            stm.ChangeState(eState.SCENARIO1);
        }

        if( SceneRoot.GetSceneName() == "WorldMap" )
        {
            stm.ChangeState(eState.WORLDMAP);
        }
    }

    private void StmEnterScenario1()
    {
        TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                    "初期チュートリアル開始", string.Empty);
    }

    /// <summary>
    /// Each waiting state advances on its expected next scene, but it also jumps to WORLDMAP
    /// whenever WorldMap is shown, so a skipped scenario still ends the tutorial.
    /// </summary>
    private void StmUpdateScenario1()
    {
        if( SceneRoot.GetSceneName() == "Flashback" )
        {
            stm.ChangeState(eState.REMINISCENCE);
        }

        if( SceneRoot.GetSceneName() == "WorldMap" )
        {
            stm.ChangeState(eState.WORLDMAP);
        }
    }

    private void StmEnterReminiscence()
    {
        TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                    "回想バトル開始", string.Empty);
    }

    private void StmUpdateReminiscence()
    {
        if( SceneRoot.GetSceneName() == "Scenario" )
        {
            stm.ChangeState(eState.SCENARIO2);
        }

        if( SceneRoot.GetSceneName() == "WorldMap" )
        {
            stm.ChangeState(eState.WORLDMAP);
        }
    }

    private void StmEnterScenario2()
    {
        TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(),
                                    "Tutorial_02開始", string.Empty);
    }

    private void StmUpdateScenario2()
    {
        if( SceneRoot.GetSceneName() == "WorldMap" )
        {
            stm.ChangeState(eState.WORLDMAP);
        }
    }

    /// <summary>
    /// After endFlag is raised here, Run returns early on every later call.
    /// </summary>
    private void StmEnterWorldMap()
    {
        endFlag = true;
        stm.ChangeState(eState.FINISH);
    }
}
