/*
 * Runs the weekday branch tutorial on the world map as five states: text, a pan to the target
 * stage icon, text with a highlight box, a pan to the next stage icon, and finish. Run advances
 * the text first and then the state machine. Handlers switch state once the text reports isFinish
 * or the camera's auto-move stops. All states share the base class's mask, text, box, camera,
 * icons and endFlag.
 */
using UnityEngine;

// ==============================================
//      UITutorialOpenWeekQuest /* 曜日枝道 */
// ==============================================

/// <summary>
/// UITutorialOpenWeekQuest
/// 曜日枝道のチュートリアル管理.
/// </summary>
public class UITutorialOpenWeekQuest : UITutorialQuestBase
{
	// -----------------------------------------------
	// ■ Private variable.
	
	/// <summary> テキストキー </summary>
	private const string TUTORIAL_TEXT_KEY = "WeeklyQuestDesc";

	/// <summary> 使用するステートマシン. </summary>
	StateMachine<eState> m_state_machine = null;
	
	/// <summary>
	/// ステート.
	/// </summary>
	enum eState
	{
		WEEK_QUEST_DESC1,					// 曜日枝道の枝道チュートリアル説明１.
		WEEK_STAGE_FOCUS,					// 曜日枝道フォーカス.
		WEEK_QUEST_DESC2,					// 曜日枝道説明.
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
			// The machine is built on first access and shared by Run and GetCurrentPage, starting
			// at WEEK_QUEST_DESC1.
			if( m_state_machine == null ){
				m_state_machine = new StateMachine<eState>( eState.WEEK_QUEST_DESC1 );

				m_state_machine.Add( eState.WEEK_QUEST_DESC1, StmUpdateWeekQuestDesc1, null, null, StmEnterWeekQuestDesc1, null );
				m_state_machine.Add( eState.WEEK_STAGE_FOCUS, StmUpdateStageFocus, null, null, StmEnterStageFocus, null );
				m_state_machine.Add( eState.WEEK_QUEST_DESC2, StmUpdateWeekQuestDesc2, null, null, StmEnterWeekQuestDesc2, null );
				m_state_machine.Add( eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null );
				// FINISH has no handlers, so it is the final resting state.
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
		// Returns the enum ordinal, from 0 for WEEK_QUEST_DESC1 to 4 for FINISH.
		return ( int )this.stm.stateCur;
	}
	
	/// <summary>
	/// 最大ページ数を返す.
	/// </summary>
	public override int GetLastPage()
	{
		// Matches FINISH's ordinal and must change if states are added.
		return 4;
	}
	

	// -----------------------------------------------
	// ■ State.

	/// <summary>
	/// チュートリアル説明１の開始処理.
	/// </summary> 
	void StmEnterWeekQuestDesc1()
	{
		tutorialMask.SetActive( true );
		// Text id 10 comes first, and id 20 follows in the second description state.
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false );
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアル曜日開始", "");
	}

	/// <summary>
	/// チュートリアル説明１の更新処理.
	/// </summary> 
	void StmUpdateWeekQuestDesc1()
	{
		if( tutorialSerif.isFinish == true ){
			// The target transform is shown after the first text ends, just before the pan.
			tutorialSerif.targetTransform.SetActive( true );

			this.stm.ChangeState( eState.WEEK_STAGE_FOCUS );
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
			// The second description begins only when the pan has stopped.
			this.stm.ChangeState( eState.WEEK_QUEST_DESC2 );
		}
	}

	/// <summary>
	/// チュートリアル説明２の開始処理.
	/// </summary> 
	void StmEnterWeekQuestDesc2()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, false );
		// The box is centred at (0, 60) with size 360 by 250.
		tutorialAttention.SetUp( new Vector2( 0.0f, 60.0f ), new Vector2( 360.0f, 250.0f ) );
	}
	
	/// <summary>
	/// チュートリアル説明２の更新処理.
	/// </summary> 
	void StmUpdateWeekQuestDesc2()
	{
		if( tutorialSerif.isFinish == true ){
			// Removes the box before the camera pans to the next stage.
			tutorialAttention.Clear();

			this.stm.ChangeState( eState.NEXT_STAGE_FOCUS );
		}
	}
	
	/// <summary>
	/// 次ステージ方向へカメラを移動する開始処理.
	/// </summary> 
	void StmEnterNextStageFocus()
	{
		// ステージのフォーカス.
		m_world_map_camera.StartMoveAuto( m_next_stage_icon.transform.localPosition );
	}
	
	/// <summary>
	/// 次ステージ方向へカメラを移動する更新処理.
	/// </summary> 
	void StmUpdateNextStageFocus()
	{
		// 画角が目的地に到着したら.
		if( m_world_map_camera.IsMoveAuto() == false ){
			this.stm.ChangeState( eState.FINISH );

			// チュートリアル枠終了.
			tutorialMask.SetActive( false );
			// endFlag is set in the same call as hiding the mask and sending the end event that
			// pairs with the start event.
			endFlag = true;
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアル曜日終了", "");
		}
	}
}
