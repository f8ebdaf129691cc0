/*
 * Guides the first battle. The player reads a world-map message, taps a stage, taps the quest
 * whose quest_ui_id matches m_quest_id, and then taps the battle button. After that the code waits
 * until the battle result succeeds and the WorldMap scene is active again. The states run in enum
 * order. In each tap step, an Init method adds OnTap to the target UIButtons and the Update method
 * polls m_tap_flag. Init clears UITutorialManager.controllerDestroyFlag and StmEnterFinish sets it
 * again, so the flag stays false for the whole walkthrough.
 */
using UnityEngine;
using GameClass;

public class UITutorialBattleDesc1 : UITutorialController
{
	private const string TUTORIAL_TEXT_KEY = "BattleDesc1";

	enum eState
	{
		WORLDMAP_DESC,
		STAGE_TAP,
		QUEST_TAP,
		QUEST_DETAIL_WAIT,
		BATTLE_START_DESC,
		BATTLE_START_TAP,
		WAIT_FINISH_BATTLE,
		FINISH
	}

	private StateMachine<eState>	m_state_machine;

	private float			m_wait_time;

	/// <summary>
	/// Set only by OnTap. It is reset to false at the end of each successful InitTap method, so an
	/// earlier tap does not count for the next step.
	/// </summary>
	private bool			m_tap_flag;

	private GameObject		m_active_popup;


	StateMachine<eState> stm
	{
		get
		{
			if( m_state_machine == null )
			{
				m_state_machine = new StateMachine<eState>( eState.WORLDMAP_DESC );  //初期状態を指定
				m_state_machine.Add( eState.WORLDMAP_DESC, StmUpdateWorldMapDesc, null, null, StmEnterWorldMapDesc, null );
				m_state_machine.Add( eState.STAGE_TAP, StmUpdateStageTap,	null, null, StmEnterStageTap, null );
				m_state_machine.Add( eState.QUEST_TAP, StmUpdateQuestTap,	null, null, StmEnterQuestTap, null );
				m_state_machine.Add( eState.QUEST_DETAIL_WAIT, StmUpdateQuestDetailWait,	null, null, StmEnterQuestDetailWait, null );
				m_state_machine.Add( eState.BATTLE_START_DESC, StmUpdateBattleStartDesc,	null, null, StmEnterBattleStartDesc, null );
				m_state_machine.Add( eState.BATTLE_START_TAP, StmUpdateBattleStartTap,	null, null, StmEnterBattleStartTap, null );
				m_state_machine.Add( eState.WAIT_FINISH_BATTLE, StmUpdateWaitFinishBattle,	null, null, null, null );
				m_state_machine.Add( eState.FINISH, null,	null, null, StmEnterFinish, null );
			}
			return m_state_machine;
		}
	}
	
	public override void Init( int _quest_id )
	{
		base.Init( _quest_id );

		tutorialMask.SetActive( true );
		
		// 描画をリセットしないようにする
		UITutorialManager.controllerDestroyFlag = false;
	}

	public override void Run()
	{
		tutorialSerif.Run();
		stm.ExecUpdate();
	}

	public override int GetCurrentPage()
	{
		return ( int )stm.stateCur;
	}

	public override int GetLastPage()
	{
		return ( int )eState.FINISH;
	}




	/// <summary>
	/// Hides the mask so taps reach the map. Pinch and scrolling are switched off so the map cannot
	/// move away from the centre highlight.
	/// </summary>
	void StmEnterWorldMapDesc()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, 0.0f, 0.0f, false );
		tutorialMask.SetActive( false );

		uiManager.GetComponent<PinchRecognizer>().enabled = false;
		uiManager.transform.GetComponentInChildren<UIScrollView>().enabled = false;

		//Tapjoy
		TapJoyHelper.TrackEvent( "InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "ワールドマップ画面", string.Empty);
	}


	void StmUpdateWorldMapDesc()
	{
		if( tutorialSerif.isFinish == true )
		{
			stm.ChangeStateImmediate( eState.STAGE_TAP );
		}
	}


	void StmEnterStageTap()
	{
		tutorialAttention.SetUp( new Vector2( 0.0f, 0.0f ), new Vector2( 200.0f, 200.0f ), true, false, false );
	}

	/// <summary>
	/// Checks for a PopupSelectQuest under the popup camera, including inactive ones. While the
	/// popup opens, the mask blocks input and the highlight is cleared. The step advances once the
	/// first popup reaches OPEN_DONE.
	/// </summary>
	void StmUpdateStageTap()
	{
		if( SceneRoot.popCamera != null )
		{
			PopupSelectQuest[] popupQuests = SceneRoot.popCamera.GetComponentsInChildren<PopupSelectQuest>(true);
			if( popupQuests.Length > 0 )
			{
				tutorialMask.SetActive( true );
				tutorialAttention.Clear();
				if( popupQuests[0].state == PopupController.eState.OPEN_DONE )
				{
					tutorialMask.SetActive( false );
					stm.ChangeStateImmediate( eState.QUEST_TAP );
				}
			}
		}
	}

	void StmEnterQuestTap()
	{
		InitTapQuest();
		tutorialAttention.SetUp( new Vector2( 196.0f, 148.0f ), new Vector2( 500.0f, 200.0f ), true, false, false );
	}
	

	void StmUpdateQuestTap()
	{
		if( m_tap_flag == true )
		{
			tutorialMask.SetActive( true );
			tutorialAttention.Clear();
			stm.ChangeState( eState.QUEST_DETAIL_WAIT );
		}
	}


	void StmEnterQuestDetailWait()
	{
		// Keeps the mask on for 0.25 seconds after the quest tap, so no input is taken before the
		// battle start text appears.
		tutorialMask.SetActive( true );
		m_wait_time = 0.25f;
	}

	void StmUpdateQuestDetailWait()
	{
		m_wait_time -= Time.deltaTime;
		if( m_wait_time <= 0.0f )
		{
			stm.ChangeState( eState.BATTLE_START_DESC );
		}
	}



	void StmEnterBattleStartDesc()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, 0, 0.0f, false );
		tutorialMask.SetActive( false );
	}


	void StmUpdateBattleStartDesc()
	{
		if( tutorialSerif.isFinish == true )
		{
			stm.ChangeStateImmediate( eState.BATTLE_START_TAP );
		}
	}
	

	void StmEnterBattleStartTap()
	{
		// Hooks the battle button before highlighting its fixed area at (-240, -290), 200 by 90.
		InitTapBattleStart();
		tutorialAttention.SetUp( new Vector2( -240.0f, -290.0f ), new Vector2( 200.0f, 90.0f ), true, false, false );
	}


	void StmUpdateBattleStartTap()
	{
		if( m_tap_flag == true )
		{
			tutorialAttention.Clear();
			stm.ChangeState( eState.WAIT_FINISH_BATTLE );

			//Tapjoy
			TapJoyHelper.TrackEvent( "InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "バトル開始タップ", string.Empty);
		}
	}



	/// <summary>
	/// endFlag is set once the battle result is reported as a success, or it may already be true
	/// from an earlier failed lookup. In either case FINISH waits until the current scene is
	/// WorldMap.
	/// </summary>
	void StmUpdateWaitFinishBattle()
	{
		if( endFlag == false )
		{
			if( BattleResultServerControl.IsSuccess() == true )
			{
				endFlag = true;
			}
		}

		if( endFlag == true )
		{
			if( SceneRoot.GetSceneName() == "WorldMap" )
			{
				stm.ChangeState( eState.FINISH );
			}
		}
	}

	/// <summary>
	/// Restores the destroy flag cleared in Init. If a battle tutorial controller is still active,
	/// the battle tutorial manager is also cleared.
	/// </summary>
	void StmEnterFinish()
	{
		UITutorialManager.controllerDestroyFlag = true;

		if( BattleTutorialManager.activeTutorialController != null )
		{
			// バトル画面の解放
			BattleTutorialManager.m_instance.Clear();
		}
	}

	
	/// <summary>
	/// Adds OnTap only to quest buttons whose data has a quest_ui_id equal to m_quest_id, and skips
	/// entries with null data. The list's scroll view is disabled so the highlighted button stays
	/// in place. Each failed lookup logs a message, sets endFlag and returns before m_tap_flag is
	/// reset.
	/// </summary>
	void InitTapQuest()
	{
		if( SceneRoot.popCamera == null )
		{
			endFlag = true;
			Debug.Log( "ポップアップのカメラがない\n" );
			return;
		}

		PopupSelectQuest[] popupQuest = SceneRoot.popCamera.GetComponentsInChildren<PopupSelectQuest>(true);
		if( popupQuest.Length <= 0 )
		{
			endFlag = true;
			Debug.Log( "PopupSelectQuestがない\n" );
			return;
		}

		Transform tf = popupQuest[0].transform.FindChild("TransformObject/QuestList/Grid");
		if( tf == null )
		{
			endFlag = true;
			Debug.Log( "gridが行方不明\n" );
			return;
		}
	
		BattleQuest[] quest = tf.GetComponentsInChildren<BattleQuest>(true);
		foreach( var buttonQuest in quest )
		{
			if( buttonQuest.questData == null )
			{
				continue;
			}
			
			if( ( ( Quest )( object )buttonQuest.questData ).quest_ui_id != m_quest_id )
			{
				continue;
			}
			
			UIButton uiButton = buttonQuest.gameObject.GetComponent<UIButton>();
			uiButton.onClick.Add( new EventDelegate( () => { OnTap(); } ) );
		}

		UIScrollView scrollView = tf.parent.GetComponent<UIScrollView>();
		scrollView.enabled = false;

		m_tap_flag = false;
	}


	void InitTapBattleStart()
	{
		if( SceneRoot.popCamera == null )
		{
			endFlag = true;
			Debug.Log( "ポップアップのカメラがない\n" );
			return;
		}

		PopupSelectQuest[] popupQuest = SceneRoot.popCamera.GetComponentsInChildren<PopupSelectQuest>(true);
		if( popupQuest.Length <= 0 )
		{
			endFlag = true;
			Debug.Log( "PopupSelectQuestがない\n" );
			return;
		}

		Transform tf = popupQuest[0].transform.FindChild( "TransformObject/StageDetail/Buttons/TutorialBattleButton/Battle" );
		if( tf == null )
		{
			endFlag = true;
			Debug.Log( "tが行方不明\n" );
			return;
		}

		UIButton[] uiButton = tf.GetComponentsInChildren<UIButton>(true);
		foreach( var button in uiButton )
		{
			button.onClick.Add( new EventDelegate( () => { OnTap(); } ) );
		}

		m_tap_flag = false;
	}


	/// <summary>
	/// Lambda target for every button hooked in InitTapQuest and InitTapBattleStart.
	/// </summary>
	void OnTap()
	{
		m_tap_flag = true;
	}




}
