/*
 * Plays the introduction for quests that were added while a town popup was open. Init checks
 * whether any entry in TownUtility.addTownQuest has a user unit action with the same quest_id; if
 * none does, it goes straight to END. Otherwise, after any running tutorial ends, it fades, blocks
 * touch, replaces the NPC unit for each added quest and moves the camera to the first one. It then
 * fades back, unblocks touch and opens the serif popup with the first added quest's information
 * talk. When that popup ends, the added-quest list is cleared. Callers poll
 * addTownQuestActionFlag.
 */
using UnityEngine;

/// <summary>
/// PopupTownScene終了時に追加されたクエストの演出を発動する
/// </summary>
public class AddTownQuestAction : GMonoBehaviour {

	#region State
    private enum eState {
        STANDBY = 0,
        TUTORIAL_WAIT,
        FADEOUT,
        SETUP_QUEST,
        MOVE_CAMERA,
        FADEIN,
        FADEIN_WAIT,
        SETUP_TALK_ORDER_QUEST,
        TALK_ORDER_QUEST,
        END
    }

	private StateMachine<eState> _sm;
	/// <summary>
	/// The machine is built on first access, from Update or Init. It starts in STANDBY, which does
	/// nothing until Init changes state.
	/// </summary>
	private StateMachine<eState> stateMachine {
		get {
			if (_sm == null) {
				_sm = new StateMachine<eState>(eState.STANDBY);
				_sm.Add(eState.STANDBY, StmStandByUpdate);
                _sm.Add(eState.TUTORIAL_WAIT, StmTutorialWaitUpdate);
				_sm.Add(eState.FADEOUT, StmFadeoutUpdate, null, null, StmFadeoutEnter, null);
                _sm.Add(eState.SETUP_QUEST, SetupQuestUpdate, null, null, SetupQuestEnter, null);
                _sm.Add(eState.MOVE_CAMERA, StmMoveCameraUpdate, null, null, StmMoveCameraEnter, null);
				_sm.Add(eState.FADEIN, StmFadeinUpdate, null, null, StmFadeinEnter, null);
                _sm.Add(eState.SETUP_TALK_ORDER_QUEST, StmSetupTalkOrderQuestUpdate);
				_sm.Add(eState.TALK_ORDER_QUEST, StmTalkOrderQuestUpdate);
				_sm.Add(eState.END, StmEndUpdate);
			}
			return _sm;
		}
	}
	#endregion

    #region public method
    public bool addTownQuestActionFlag {
        get {
            // Also true straight after Init when no added quest has a matching unit action.
            return stateMachine.stateCur == eState.END;
        }
    }
    #endregion

    #region private field
    private GameObject m_open_menu_instance;
    #endregion

    void Update() {
        stateMachine.ExecUpdate();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init() {
        bool isQuest = false;
        // Find is used only to stop at the first match; its return value is discarded and only
        // isQuest is kept.
        TownUtility.addTownQuest.Find(addQuest => {
            GameClass.UserTownUnitAction action = GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.Find(unit_action => unit_action.quest_id == addQuest.quest_id);
            if (action != null) {
               isQuest = true;
               return true;
            }
            return false;
        });
        if (isQuest) {
            // During a tutorial the sequence is held in TUTORIAL_WAIT, which moves to FADEOUT once
            // the tutorial stops.
            if (UITutorialManager.IsPlaying()) {
                stateMachine.ChangeState(eState.TUTORIAL_WAIT);
            } else {
                stateMachine.ChangeState(eState.FADEOUT);
            }
		} else {
			stateMachine.ChangeState(eState.END);
		}
	}

	void StmStandByUpdate() {
	}

    void StmTutorialWaitUpdate() {
        if (UITutorialManager.IsPlaying()) {
            return;
        }
        stateMachine.ChangeState(eState.FADEOUT);
    }

    void StmFadeoutEnter() {
        TownManager.instance.FadeIn();
        // This touch block under the key "quest" is popped in StmFadeinUpdate once the fade back
        // completes.
        TownUtility.PushCantTouchStack("quest");
    }
    void StmFadeoutUpdate() {
        if (!TownManager.instance.IsFadeWait()) {
			stateMachine.ChangeState(eState.SETUP_QUEST);
		}
    }

	void SetupQuestEnter() {
        TownUtility.addTownQuest.ForEach(atq =>
        {
            // A unit is replaced for every entry in the list, including entries that had no
            // matching unit action in Init.
            TownUnitManager.instance.ReplaceUnit(atq.npc_id);
        });
    }

	void SetupQuestUpdate() {
        if (TownUnitManager.instance.IsLoading()) {
            return;
        }
        stateMachine.ChangeState(eState.MOVE_CAMERA);
	}

	void StmMoveCameraEnter() {
        // Index 0 selects the first added quest's unit, and only its x coordinate is used for the
        // camera.
        var pos = TownUnitManager.instance.GetAddQuestUnitPos(0);
        TownCamera.instance.SetCameraPos(pos.x);
    }

	void StmMoveCameraUpdate() {
        if (!TownUtility.isMoveCamera) {
			stateMachine.ChangeState(eState.FADEIN);
		}
    }

	void StmFadeinEnter() {
		TownManager.instance.FadeOut();
    }

	void StmFadeinUpdate() {
        if (!TownManager.instance.IsFadeWait()) {
            stateMachine.ChangeState(eState.SETUP_TALK_ORDER_QUEST);
            // Touch is unblocked only after the fade has finished, so taps during the camera move
            // and both fades are ignored.
            TownUtility.PopCantTouchStack("quest");
        }
    }

	private void StmSetupTalkOrderQuestUpdate() {
		// The popup is opened before the quest data is checked.
		m_open_menu_instance = PopupTownSerif.Instance.OpenAndGetInstance();
        PopupTownSerif menu = m_open_menu_instance.GetComponent<PopupTownSerif>();

        GameClass.UserTownQuest data = TownUtility.GetAddUserTownQuestData(0);
        // With no data, or no unit for its NPC, the sequence ends without clearing
        // TownUtility.addTownQuest.
        if (data == null) {
            stateMachine.ChangeState(eState.END);
            return;
        }
        TownUnitBase unit = TownUnitManager.instance.GetTownUnit(data.npc_id);
        if (unit != null) {
            menu.SetupInformationTalk(data, unit);
            stateMachine.ChangeState(eState.TALK_ORDER_QUEST);
        } else {
            stateMachine.ChangeState(eState.END);
        }
    }

	private void StmTalkOrderQuestUpdate() {
		PopupTownSerif sub_menu = m_open_menu_instance.GetComponent<PopupTownSerif>();
		if (sub_menu.isEnd) {
            // The added-quest list is cleared only here, after the popup reports it has ended.
            TownUtility.addTownQuest.Clear();
            stateMachine.ChangeState(eState.END);
        }
    }

	void StmEndUpdate() {
    }
}
