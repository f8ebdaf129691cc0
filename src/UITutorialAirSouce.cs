/*
 * Runs a step-by-step walkthrough over the quest selection popup that explains enemy level, the
 * stamina display and battle challenge missions. A lazily built state machine starts with a
 * half-second wait and then shows seven text pages, entries 10 to 70 under TUTORIAL_TEXT_KEY. Each
 * Enter method moves the highlight onto one UI element and sets up a page, and each Update method
 * moves on once that page's text has finished. GetObjects runs at START_SERIF and caches the scene
 * root, the quest popup and its first BattleQuest, which most of the focus methods read. The
 * popup's panel is disabled at the start and enabled again on the last page, where endFlag is set
 * and the mask is hidden.
 */
using UnityEngine;
using GameClass;

public class UITutorialAirSouce : UITutorialController
{
	private const string TUTORIAL_TEXT_KEY = "AirSouce";
	/// <summary>
	/// Low text position used by the first five pages. The last two pages use the inherited
	/// TUTORIAL_SERIF_POS_Y instead.
	/// </summary>
	readonly float TUTORIAL_SERIF_UNDER_POS_Y = -255.0f;

	/// <summary>
	/// The declaration order sets the page numbers, because GetCurrentPage returns the current
	/// state cast to int. START_WAIT is page 0 and FINISH, page 8, is reported as the last page.
	/// </summary>
	enum eState
	{
		START_WAIT,
		START_SERIF,
		ENEMY_LEVEL_DESC,
		AIR_SOUCE_DESC,
		WORLDMAP_AIR_SOUCE,
		BATTLE_CHALLENGE_DESC1,
		BATTLE_CHALLENGE_DESC2,
		LAST_SERIF,
		FINISH
	}

	private StateMachine<eState> m_state_machine;

	private float m_wait_time;

	private GameObject m_scene_root = null;

	BattleQuest m_battle_quest = null;
	PopupSelectQuest m_select_quest = null;

	/// <summary>
	/// The machine is built on first access and starts in START_WAIT. FINISH has no handlers, so
	/// once reached nothing more runs.
	/// </summary>
	StateMachine<eState> stm
	{
		get
		{
			if( m_state_machine == null )
			{
				m_state_machine = new StateMachine<eState>( eState.START_WAIT );  //初期状態を指定
				m_state_machine.Add( eState.START_WAIT, StmUpdateStartWait,	null, null, StmEnterStartWait, null );
				m_state_machine.Add( eState.START_SERIF, StmUpdateStartSerif,	null, null, StmEnterStartSerif, null );
				m_state_machine.Add( eState.ENEMY_LEVEL_DESC, StmUpdateEnemyLevelDesc,	null, null, StmEnterEnemyLevelDesc, null );
				m_state_machine.Add( eState.AIR_SOUCE_DESC, StmUpdateAirSouceDesc,	null, null, StmEnterAirSouceDesc, null );
				m_state_machine.Add( eState.WORLDMAP_AIR_SOUCE, StmUpdateWorldmapAirSouce,	null, null, StmEnterWorldmapAirSouce, null );
				m_state_machine.Add( eState.BATTLE_CHALLENGE_DESC1, StmUpdateBattleChallengeDesc1,	null, null, StmEnterBattleChallengeDesc1, null );
				m_state_machine.Add( eState.BATTLE_CHALLENGE_DESC2, StmUpdateBattleChallengeDesc2,	null, null, StmEnterBattleChallengeDesc2, null );
				m_state_machine.Add( eState.LAST_SERIF, StmUpdateLastSerif,	null, null, StmEnterLastSerif, null );
				m_state_machine.Add( eState.FINISH, null,	null, null, null, null );

			}
			return m_state_machine;
		}
	}

	/// <summary>
	/// Shows the input-blocking mask for the whole walkthrough and sends the start tracking event.
	/// </summary>
	public override void Init( int _quest_id )
	{
		base.Init( _quest_id );

		tutorialMask.SetActive( true );

		//Tapjoy
		TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "エアソースチュートリアル開始", string.Empty);
	}

	/// <summary>
	/// Called each frame. The text is advanced before the state update reads its isFinish flag.
	/// </summary>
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
		return (int)eState.FINISH;
	}

	
	void StmEnterStartWait()
	{
		// Half-second delay before the first page. At 60 fps this is about 30 frames of deltaTime.
		m_wait_time = 0.5f;
	}


	void StmUpdateStartWait()
	{
		m_wait_time -= Time.deltaTime;
		if( m_wait_time <= 0.0f )
		{
			m_state_machine.ChangeState( eState.START_SERIF );
		}
	}


	void StmEnterStartSerif()
	{
		// Must come first, because ResetQuestPos and ChangePopupMask both dereference the popup
		// reference it fills in.
		GetObjects();
		ResetQuestPos();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_UNDER_POS_Y, 0.0f, true );
        // Disables the popup's UIPanel for the duration of the walkthrough. StmUpdateLastSerif
        // re-enables it.
        ChangePopupMask(false);
	}

	void StmUpdateStartSerif()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.ENEMY_LEVEL_DESC );
		}
	}


	void StmEnterEnemyLevelDesc()
	{
		FoucsEnemyLevel();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_UNDER_POS_Y, 0.0f, true );
	}


	void StmUpdateEnemyLevelDesc()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.AIR_SOUCE_DESC );
		}
	}

	void StmEnterAirSouceDesc()
	{
		FoucsQuestAirSouce();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_UNDER_POS_Y, 0.0f, true );
	}


	void StmUpdateAirSouceDesc()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.WORLDMAP_AIR_SOUCE );
		}
	}


	void StmEnterWorldmapAirSouce()
	{
		FoucsWorldmapAirSouce();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_UNDER_POS_Y, 0.0f, true );
	}


	void StmUpdateWorldmapAirSouce()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.BATTLE_CHALLENGE_DESC1 );
		}
	}

	
	void StmEnterBattleChallengeDesc1()
	{
		FoucsIconBattleChallenge();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_UNDER_POS_Y, 0.0f, true );
	}


	void StmUpdateBattleChallengeDesc1()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.BATTLE_CHALLENGE_DESC2 );
		}
	}

		
	void StmEnterBattleChallengeDesc2()
	{
		FoucsQuestBattleChallenge();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y, 0.0f, true );
	}


	void StmUpdateBattleChallengeDesc2()
	{
		if( tutorialSerif.isFinish == true )
		{
			m_state_machine.ChangeState( eState.LAST_SERIF );
		}
	}


	void StmEnterLastSerif()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 70, TUTORIAL_SERIF_POS_Y, 0.0f, true );
	}


	void StmUpdateLastSerif()
	{
		// On the last page, the popup panel is restored, endFlag is set and the mask is hidden
		// before moving to FINISH.
		if( tutorialSerif.isFinish == true )
		{
            ChangePopupMask(true);
            endFlag = true;
			tutorialMask.SetActive( false );
			m_state_machine.ChangeState( eState.FINISH );

			//Tapjoy
			TapJoyHelper.TrackEvent( "PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "エアソースチュートリアル終了", string.Empty);
		}
	}


	/// <summary>
	/// The focus methods share one pattern. They find a child of the quest UI and take its position
	/// under the UI camera. That position is converted to screen space and then to world space of
	/// the tutorial camera, so the highlight lines up even though two cameras render the scene. A
	/// missing child sets endFlag and leaves the highlight unchanged.
	/// </summary>
	void FoucsEnemyLevel()
	{
		Transform find = m_battle_quest.transform.FindChild("QuestDifficulty/Frame");
		if( find == null )
		{
			endFlag = true;
			return;
		}

		Camera cameraUi = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		// Uses the parent of Frame as the centre of the highlight.
		Vector3 pos = cameraUi.WorldToScreenPoint( find.parent.position );
		Vector3 uiPos = tutorialCamera.ScreenToWorldPoint( pos );

		Vector3 localSize = find.GetComponent<UISprite>().localSize;
		// The width is the frame sprite's width scaled by 1.4 and the height is fixed at 75. For
		// example, a 300-wide frame gives a 420 by 75 highlight.
		tutorialAttention.SetUpByWorldPos( new Vector2( uiPos.x, uiPos.y ), new Vector2( localSize.x * 1.4f, 75.0f ), false, true, true );
	}


	void FoucsQuestAirSouce()
	{
		Transform find = m_battle_quest.transform.FindChild("Stamina/Frame");
		if( find == null )
		{
			endFlag = true;
			return;
		}

		Camera cameraUi = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 pos = cameraUi.WorldToScreenPoint( find.parent.position );
		Vector3 uiPos = tutorialCamera.ScreenToWorldPoint( pos );

		Vector3 localSize = find.GetComponent<UISprite>().localSize;
		tutorialAttention.SetUpByWorldPos( new Vector2( uiPos.x, uiPos.y ), new Vector2( localSize.x * 1.5f, 75.0f ), false, true, true );
	}

	/// <summary>
	/// Targets the stamina element of the object tagged UserStatus and converts through the common
	/// UI camera instead of Camera(10)UI. The highlight is shifted 0.15 world units left and has a
	/// fixed size of 225 by 75.
	/// </summary>
	void FoucsWorldmapAirSouce()
	{
		GameObject userStatus = GameObject.FindGameObjectWithTag("UserStatus");

		Transform find = userStatus.transform.FindChild("Stamina");
		if( find == null )
		{
			endFlag = true;
			return;
		}

		Camera cameraUi = GameObject.FindGameObjectWithTag("SceneManager").transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
		Vector3 pos = cameraUi.WorldToScreenPoint( find.transform.position );
		Vector3 uiPos = tutorialCamera.ScreenToWorldPoint( pos );
		tutorialAttention.SetUpByWorldPos( new Vector2( uiPos.x - 0.15f, uiPos.y ), new Vector2( 225.0f, 75.0f), false, true, true );
	}
	
	void FoucsIconBattleChallenge()
	{
		// Centres on BackFrame itself rather than its parent, unlike the other quest focus
		// methods.
		Transform find = m_battle_quest.transform.FindChild("Mission/BackFrame");
		if( find == null )
		{
			endFlag = true;
			return;
		}

		Camera cameraUi = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();
		Vector3 pos = cameraUi.WorldToScreenPoint( find.transform.position );
		Vector3 uiPos = tutorialCamera.ScreenToWorldPoint( pos );

		Vector3 localSize = find.GetComponent<UISprite>().localSize;
		tutorialAttention.SetUpByWorldPos( new Vector2( uiPos.x, uiPos.y ), new Vector2( localSize.x * 1.5f, 75.0f ), false, true, true );
	}

	/// <summary>
	/// Targets the mission background in the stage detail of the popup. Both axes of the sprite
	/// size are scaled by 1.4, the centre is moved down 0.35, and the last SetUpByWorldPos flag is
	/// false here, unlike the other focus methods.
	/// </summary>
	void FoucsQuestBattleChallenge()
	{
		Transform find = m_select_quest.transform.FindChild("TransformObject/StageDetail/Mission/Background");
		Camera cameraUi = SceneManager.Search().sceneRoot.transform.FindChild("Camera(10)UI").GetComponent<Camera>();

		Vector3 pos = cameraUi.WorldToScreenPoint( find.parent.position );
		Vector3 uiPos = tutorialCamera.ScreenToWorldPoint( pos );
		Vector3 localSize = find.GetComponent<UISprite>().localSize;
		tutorialAttention.SetUpByWorldPos( new Vector2( uiPos.x, uiPos.y - 0.35f ), localSize * 1.4f, false, true, false );	
	}

	void ChangePopupMask( bool _active )
	{
		m_select_quest.GetComponent<UIPanel>().enabled = _active;
	}

	/// <summary>
	/// Looks up three objects in a chain: the SceneRoot-tagged object, the PopupSelectQuest under
	/// it, and the first BattleQuest under that. If any of them is missing, it sets endFlag and
	/// requests FINISH.
	/// </summary>
	void GetObjects()
	{
		m_scene_root = GameObject.FindGameObjectWithTag( "SceneRoot" );
		if( m_scene_root == null )
		{
			endFlag = true;
			m_state_machine.ChangeState( eState.FINISH );
			return;
		}

		m_select_quest = m_scene_root.GetComponentInChildren<PopupSelectQuest>();
		if( m_select_quest == null )
		{
			endFlag = true;
			m_state_machine.ChangeState( eState.FINISH );
			return;
		}

		m_battle_quest = m_select_quest.GetComponentInChildren<BattleQuest>();
		if( m_battle_quest == null )
		{
			endFlag = true;
			m_state_machine.ChangeState( eState.FINISH );
			return;
		}
	}

	/// <summary>
	/// Puts the quest list back at local position (0, -30, 0) and clears its panel clip offset.
	/// This puts the list at that fixed scroll position before its entries are highlighted.
	/// </summary>
	void ResetQuestPos()
	{
		Transform find = m_select_quest.transform.FindChild("TransformObject/QuestList");
		find.transform.localPosition = new Vector3( 0, -30, 0 );
		find.GetComponent<UIPanel>().clipOffset = Vector2.zero;
	}
}
