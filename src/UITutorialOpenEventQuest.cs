/*
 * Runs the event-quest branch tutorial on the world map as a five-state sequence: text, a pan to
 * the target stage icon, text with a highlight box, a pan to the next stage icon, and finish. Run
 * advances the text before the state machine, so handlers that check isFinish see this call's
 * progress. m_quest_id picks which text ids are shown. At 300 or below it also enables the start
 * and end tracking events, and above 300 no events are sent. Camera, icons, mask and endFlag are
 * base-class state shared by all the states.
 */
using UnityEngine;

// ==============================================
//      UITutorialOpenEventQuest /* イベントクエスト */
// ==============================================

/// <summary>
/// UITutorialOpenEventQuest
/// イベントクエストチュートリアル管理.
/// </summary>
public class UITutorialOpenEventQuest : UITutorialQuestBase
{
	// -----------------------------------------------
	// ■ Private variable.
	
	/// <summary> テキストキー </summary>
	private const string TUTORIAL_TEXT_KEY = "EventQuestDesc";

	/// <summary> 使用するステートマシン. </summary>
	StateMachine<eState> m_state_machine = null;
	
	/// <summary>
	/// ステート.
	/// </summary>
	enum eState
	{
		EVENT_QUEST_DESC1,					// イベントクエストの枝道チュートリアル説明１.
		EVENT_QUEST_FOCUS,					// イベント枝道フォーカス.
		EVENT_QUEST_DESC2,					// イベント枝道説明.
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
			// Built lazily on first access and shared by Run and GetCurrentPage, starting at
			// EVENT_QUEST_DESC1.
			if( m_state_machine == null ){
				// ステートマシン初期化.
				m_state_machine = new StateMachine<eState>( eState.EVENT_QUEST_DESC1 );	

				m_state_machine.Add( eState.EVENT_QUEST_DESC1, StmUpdateEventQuestDesc1, null, null, StmEnterEventQuestDesc1, null );
				m_state_machine.Add( eState.EVENT_QUEST_FOCUS, StmUpdateStageFocus, null, null, StmEnterStageFocus, null );
				m_state_machine.Add( eState.EVENT_QUEST_DESC2, StmUpdateEventQuestDesc2, null, null, StmEnterEventQuestDesc2, null );
				m_state_machine.Add( eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null );
				// FINISH registers no handlers, so the machine stops advancing there.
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
		// Returns the enum ordinal, from 0 for EVENT_QUEST_DESC1 to 4 for FINISH.
		return ( int )this.stm.stateCur;
	}
	
	/// <summary>
	/// 最大ページ数を返す.
	/// </summary>
	public override int GetLastPage()
	{
		// Matches FINISH's ordinal. It must change if states are added.
		return 4;
	}
	

	// -----------------------------------------------
	// ■ State.

	/// <summary>
	/// チュートリアル説明１の開始処理.
	/// </summary> 
	void StmEnterEventQuestDesc1()
	{
		tutorialMask.SetActive( true );
		// Example: quest id 300 shows ids 10 and then 20 and sends the start event, while 301
		// shows ids 30 and then 40 and sends no event.
		if( m_quest_id <= 300 ){
			tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false );
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルイベント開始", "");
		} else {
			tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y, 0, false );
		}
	}

	/// <summary>
	/// チュートリアル説明１の更新処理.
	/// </summary> 
	void StmUpdateEventQuestDesc1()
	{
		if( tutorialSerif.isFinish == true ){
			// Runs only after the first text has finished, just before the pan state.
			tutorialSerif.targetTransform.SetActive( true );

			this.stm.ChangeState( eState.EVENT_QUEST_FOCUS );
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
			// The second text starts only when the auto-move has stopped.
			this.stm.ChangeState( eState.EVENT_QUEST_DESC2 );
		}
	}

	/// <summary>
	/// チュートリアル説明２の開始処理.
	/// </summary> 
	void StmEnterEventQuestDesc2()
	{
		// The mask is switched on again here as well as in the first state.
		tutorialMask.SetActive( true );
		if( m_quest_id <= 300 ){
			tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, false );
		} else {
			tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y, 0, false );
		}
		// The highlight box is set up the same way whichever quest id branch was taken.
		tutorialAttention.SetUp( new Vector2( 0.0f, 60.0f ), new Vector2( 360.0f, 250.0f ) );
	}
	
	/// <summary>
	/// チュートリアル説明２の更新処理.
	/// </summary> 
	void StmUpdateEventQuestDesc2()
	{
		if( tutorialSerif.isFinish == true ){
			// Clears the box before moving on to the next-stage pan.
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
			endFlag = true;
			// Uses the same 300 threshold as entry, so an end event is sent only when a start
			// event was sent.
			if( m_quest_id <= 300 ){
				TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルイベント終了", "");
			}
		}
	}
}
