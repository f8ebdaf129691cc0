/*
 * Runs the condition-unlock branch tutorial on the world map in six states. It shows text, pans to
 * the target stage icon, shows text with a highlight box, then shows a third text while the
 * highlight moves onto the mission button in the UI. It then pans to the next stage icon and
 * finishes. Run advances the text first and then the state machine, whose handlers move on once
 * the text's isFinish is set or the camera's auto-move has stopped. FoucsMission finds the mission
 * button by a fixed scene path and maps its position from the UI camera into the tutorial camera's
 * world. It places the box there.
 */
using UnityEngine;

// ==============================================
//      UITutorialOpenLockQuest /* 条件解放枝道 */
// ==============================================

/// <summary>
/// UITutorialOpenLockQuest
/// 条件解放枝道のチュートリアル管理.
/// </summary>
public class UITutorialOpenLockQuest : UITutorialQuestBase
{
	// -----------------------------------------------
	// ■ Private variable.
	
	/// <summary> テキストキー </summary>
	private const string TUTORIAL_TEXT_KEY = "LockQuestDesc";

	/// <summary> 使用するステートマシン. </summary>
	StateMachine<eState> m_state_machine = null;
	
	/// <summary>
	/// ステート.
	/// </summary>
	enum eState
	{
		LOCK_QUEST_DESC1,					// 条件解放枝道のチュートリアル説明１.
		LOCK_STAGE_FOCUS,					// 条件解放枝道フォーカス.
		LOCK_QUEST_DESC2,					// 条件解放枝道説明１.
		LOCK_QUEST_DESC3,					// 条件解放枝道説明２.
		NEXT_STAGE_FOCUS,					// 次の枝道フォーカス.
		FINISH,								// 終了
	};


	// -----------------------------------------------
	// ■ Private method.

	/// <summary>
	/// ステートマシン取得
	/// </summary>
	StateMachine<eState> stm
	{
		get
		{
			// Created on first access and shared by Run and GetCurrentPage, starting at
			// LOCK_QUEST_DESC1.
			if( m_state_machine == null ){
				// ステートマシン初期化.
				m_state_machine = new StateMachine<eState>( eState.LOCK_QUEST_DESC1 );	

				m_state_machine.Add( eState.LOCK_QUEST_DESC1, StmUpdateLockQuestDesc, null, null, StmEnterLockQuestDesc, null );
				m_state_machine.Add( eState.LOCK_STAGE_FOCUS, StmUpdateStageFocus, null, null, StmEnterStageFocus, null );
				m_state_machine.Add( eState.LOCK_QUEST_DESC2, StmUpdateLockQuestDesc2, null, null, StmEnterLockQuestDesc2, null );
				m_state_machine.Add( eState.LOCK_QUEST_DESC3, StmUpdateLockQuestDesc3, null, null, StmEnterLockQuestDesc3, null );
				m_state_machine.Add( eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null );
				// With no handlers, FINISH is where the machine stays.
				m_state_machine.Add( eState.FINISH, null, null, null, null, null );
			}

			return m_state_machine;
		}
	}


	// -----------------------------------------------
	// ■ Public  method.

	/// <summary>
	/// 更新処理.
	/// </summary>
	public override void Run()
	{
		// テキスト表示.
		tutorialSerif.Run();

		// ステートマシン更新.
		this.stm.ExecUpdate();
	}
	
	/// <summary>
	/// 現在のページを返す.
	/// </summary>
	public override int GetCurrentPage()
	{
		// Ordinals run from 0 for LOCK_QUEST_DESC1 to 5 for FINISH.
		return ( int )this.stm.stateCur;
	}
	
	/// <summary>
	/// 最大ページ数を返す.
	/// </summary>
	public override int GetLastPage()
	{
		// Equals FINISH's ordinal, which is one higher than in the four-step flows because of
		// LOCK_QUEST_DESC3.
		return 5;
	}
	

	// -----------------------------------------------
	// ■ State.

	/// <summary>
	/// チュートリアル説明１の開始処理.
	/// </summary> 
	void StmEnterLockQuestDesc()
	{
		tutorialMask.SetActive( true );
		// Text ids 10, 20 and 30 are used in the three description states, in that order.
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false );
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルロック開始", "");
	}

	/// <summary>
	/// チュートリアル説明１の更新処理.
	/// </summary> 
	void StmUpdateLockQuestDesc()
	{
		if( tutorialSerif.isFinish == true ){
			tutorialSerif.targetTransform.SetActive( true );

			// The target transform is shown after the first text, just before the pan to the stage
			// icon.
			this.stm.ChangeState( eState.LOCK_STAGE_FOCUS );
		}
	}
	
	/// <summary>
	/// クエストステージ方向へカメラを移動する開始処理.
	/// </summary> 
	void StmEnterStageFocus()
	{
		// ステージのフォーカス.
		m_world_map_camera.StartMoveAuto( m_target_stage_icon.transform.localPosition );
	}

	/// <summary>
	/// クエストステージ方向へカメラを移動する更新処理.
	/// </summary> 
	void StmUpdateStageFocus()
	{
		// 画角が目的地に到着したら.
		if( m_world_map_camera.IsMoveAuto() == false ){
			// The second description waits until the auto-move has stopped.
			this.stm.ChangeState( eState.LOCK_QUEST_DESC2 );
		}
	}

	/// <summary>
	/// チュートリアル説明２の開始処理.
	/// </summary> 
	void StmEnterLockQuestDesc2()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, false );
		// The box is centred at (0, 60) and is 360 by 250. It is cleared before the mission
		// highlight is placed.
		tutorialAttention.SetUp( new Vector2( 0.0f, 60.0f ), new Vector2( 360.0f, 250.0f ) );
	}
	
	/// <summary>
	/// チュートリアル説明２の更新処理.
	/// </summary> 
	void StmUpdateLockQuestDesc2()
	{
		if( tutorialSerif.isFinish == true ){
			tutorialAttention.Clear();

			// Goes to the mission description rather than straight to the next-stage pan.
			this.stm.ChangeState( eState.LOCK_QUEST_DESC3 );
		}
	}

	/// <summary>
	/// チュートリアル説明３の開始処理.
	/// </summary> 
	void StmEnterLockQuestDesc3()
	{
		// Places the highlight on the mission button first, so it is in place when the third text
		// appears.
		FoucsMission();
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y, 0, false );
	}
	
	/// <summary>
	/// チュートリアル説明３の更新処理.
	/// </summary> 
	void StmUpdateLockQuestDesc3()
	{
		if( tutorialSerif.isFinish == true ){
			// Removes the box that FoucsMission placed.
			tutorialAttention.Clear();

			this.stm.ChangeState( eState.NEXT_STAGE_FOCUS );
		}
	}
	
	/// <summary>
	/// 次の枝道へフォーカスを当てる開始処理.
	/// </summary> 
	void StmEnterNextStageFocus()
	{
		// ステージのフォーカス.
		m_world_map_camera.StartMoveAuto( m_next_stage_icon.transform.localPosition );
	}
	
	/// <summary>
	/// 次の枝道へフォーカスを当てる更新処理.
	/// </summary> 
	void StmUpdateNextStageFocus()
	{
		// 画角が目的地に到着したら.
		if( m_world_map_camera.IsMoveAuto() == false ){
			this.stm.ChangeState( eState.FINISH );

			// チュートリアル枠終了.
			tutorialMask.SetActive( false );
			endFlag = true;
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルロック終了", "");
		}
	}

	/// <summary>
	/// ミッション方向をフォーカスしてフォーカス
	/// </summary>	
	void FoucsMission()
	{
		// Looks up the mission button by a fixed hierarchy path under the scene root, so renaming
		// or moving those objects breaks this lookup.
		Transform mission_object = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI/Panel(02)UI/ButtonsTopRight/Mission" );
		UIButton mission_button = mission_object.GetComponent<UIButton>();

		// If there is no UIButton, the method sets endFlag and returns without placing a box. The
		// caller still sets up text id 30.
		if( mission_button == null ){
			endFlag = true;
			return;
		}
		
		Transform ui_base = SceneManager.Search().sceneRoot.transform.FindChild( "Camera(10)UI" );
		Camera ui_camera = ui_base.GetComponent<Camera>();

		// The button's world position goes through the UI camera to screen space, then back into
		// world space through the tutorial camera. This places the box where the button appears on
		// screen.
		Vector3 under_button_position_screen = ui_camera.WorldToScreenPoint( mission_button.transform.position );
		Vector3 under_button_position_world = tutorialCamera.ScreenToWorldPoint( under_button_position_screen );

		// The box is the button's collider size scaled by 1.3. For example, a 100 by 40 collider
		// gives a 130 by 52 box.
		Vector3 one_pixel_world_size = mission_button.GetComponent<BoxCollider>().size * 1.3f;

		// Only x and y are passed, so the z values of the position and size are dropped.
		tutorialAttention.SetUpByWorldPos( new Vector2( under_button_position_world.x, under_button_position_world.y ), new Vector2( one_pixel_world_size.x, one_pixel_world_size.y ) );
	}
}
