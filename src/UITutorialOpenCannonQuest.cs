/*
 * Guides the player through a branch quest on the world map in three states: pan the map camera to
 * the target stage icon while text plays, show a second text with a fixed highlight box, then pan
 * to the next stage icon and finish. Each Run steps the serif text and then the current state's
 * update. The camera and both icons are fields of the base class.
 */
using UnityEngine;

public class UITutorialOpenCannonQuest : UITutorialQuestBase {
	const string TUTORIAL_TEXT_KEY = "OpenCannonQuest";

	private enum eState : int {
		CANNON_STAGE_FOCUS = 0,
		CANNON_QUEST_DESC,
		NEXT_STAGE_FOCUS,
		FINISH,
	}

	private StateMachine<eState>	m_state_machine = null;
	private StateMachine<eState>	stm
	{
		get
		{
			if( m_state_machine == null ){
				m_state_machine = new StateMachine<eState>(eState.CANNON_STAGE_FOCUS);
                m_state_machine.Add(eState.CANNON_STAGE_FOCUS, StmUpdateStageFocus, null, null, StmEnterStageFocus, null);
                m_state_machine.Add(eState.CANNON_QUEST_DESC, StmUpdateCannonQuestDesc, null, null, StmEnterCannonQuestDesc, null);
                m_state_machine.Add(eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null);
                m_state_machine.Add(eState.FINISH);
			}
			return m_state_machine;
		}
	}

    public override void Run()
    {
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

    public override int GetCurrentPage()
    {
		return (int) stm.stateCur;
    }

	public override int GetLastPage()
    {
		return (int)eState.FINISH;
	}

	void StmEnterStageFocus() {
        TapJoyHelper.TrackEvent("PartialTutorial",UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルディバイ開始", string.Empty);

		tutorialMask.SetActive( true);
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y);

        m_world_map_camera.StartMoveAuto(m_target_stage_icon.transform.localPosition);
	}

	void StmUpdateStageFocus() {
		// Both the camera pan and the text must be done before moving on.
		if( (m_world_map_camera.IsMoveAuto() == false) && tutorialSerif.isFinish) {
			tutorialSerif.targetTransform.SetActive(true);
			stm.ChangeState (eState.CANNON_QUEST_DESC);
		}
	}

	void StmEnterCannonQuestDesc()
    {
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y);
		// Fixed position and size, not taken from any object.
		tutorialAttention.SetUp(new Vector2(0f, 60f), new Vector2(360.0f, 250.0f), false, false, false);
    }

	void StmUpdateCannonQuestDesc() {
		if(tutorialSerif.isFinish) {
			tutorialAttention.Clear();
			stm.ChangeState(eState.NEXT_STAGE_FOCUS);
		}
	}
	void StmEnterNextStageFocus() {
        m_world_map_camera.StartMoveAuto(m_next_stage_icon.transform.localPosition);
	}

	void StmUpdateNextStageFocus() {
        if(m_world_map_camera.IsMoveAuto() == false) {
			// The mask comes down and endFlag is set only once the final pan has stopped.
			stm.ChangeState (eState.FINISH);
			tutorialMask.SetActive( false);
			endFlag = true;
            TapJoyHelper.TrackEvent("PartialTutorial",UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルディバイ終了", string.Empty);
        }
    }
}
