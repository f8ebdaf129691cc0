/*
 * Walks the player through the coin branch of the world map in five states: the first text page, a
 * camera pan to the target stage icon, a second text page with a highlight box, a pan to the next
 * stage icon, and then finish. Run drives the flow on each call. It advances the text first and
 * then updates the state machine, whose handlers wait for the text's isFinish flag or for the
 * camera's auto-move to stop before calling ChangeState. The mask, text, highlight box, camera,
 * icons and endFlag come from the base class and are shared by all the states.
 */
using UnityEngine;

// ==============================================
//      UITutorialOpenCoinQuest /* コインクエスト */
// ==============================================

/// <summary>
/// UITutorialOpenCoinQuest
/// コインクエストチュートリアル管理.
/// </summary>
public class UITutorialOpenCoinQuest : UITutorialQuestBase
{
	// -----------------------------------------------
	// ■ Private variable.
	
	/// <summary> テキストキー </summary>
	private const string TUTORIAL_TEXT_KEY = "CoinQuestDesc";

	/// <summary> 使用するステートマシン. </summary>
	StateMachine<eState> m_state_machine = null;
	
	/// <summary>
	/// ステート.
	/// </summary>
	enum eState
	{
		COIN_QUEST_DESC1,					// コインクエストの枝道チュートリアル説明１.
		COIN_STAGE_FOCUS,					// コイン枝道フォーカス.
		COIN_STAGE_DESC2,					// コイン枝道説明.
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
			// The machine is built on first access, so Run and GetCurrentPage share one instance
			// that starts at COIN_QUEST_DESC1.
			if( m_state_machine == null ){
				m_state_machine = new StateMachine<eState>( eState.COIN_QUEST_DESC1 );	

				// Each Add pairs a state with its update handler (first callback slot) and its
				// enter handler (fourth callback slot).
				m_state_machine.Add( eState.COIN_QUEST_DESC1, StmUpdateCoinQuestDesc1, null, null, StmEnterCoinQuestDesc1, null );
				m_state_machine.Add( eState.COIN_STAGE_FOCUS, StmUpdateStageFocus, null, null, StmEnterStageFocus, null );
				m_state_machine.Add( eState.COIN_STAGE_DESC2, StmUpdateCoinQuestDesc2, null, null, StmEnterCoinQuestDesc2, null );
				m_state_machine.Add( eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null );
				// FINISH has no handlers, so once it is reached the machine stays there and Run
				// only keeps advancing the text.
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
		// The page is the enum ordinal, from COIN_QUEST_DESC1 = 0 to FINISH = 4.
		return ( int )this.stm.stateCur;
	}
	
	/// <summary>
	/// 最大ページ数を返す.
	/// </summary>
	public override int GetLastPage()
	{
		// Equals the ordinal of FINISH, so the current page reaches the last page only after the
		// final pan ends. Adding a state means changing this value.
		return 4;
	}
	

	// -----------------------------------------------
	// ■ State.

	/// <summary>
	/// チュートリアル説明１の開始処理.
	/// </summary> 
	void StmEnterCoinQuestDesc1()
	{
		tutorialMask.SetActive( true );
		// Shows text id 10 under the key. The second description state uses id 20.
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false );
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルコイン開始", "");
	}
	
	/// <summary>
	/// チュートリアル説明１の更新処理.
	/// </summary> 
	void StmUpdateCoinQuestDesc1()
	{
		// The target transform is shown only once the first text has finished, just before the
		// camera pan starts.
		if( tutorialSerif.isFinish == true ){
			tutorialSerif.targetTransform.SetActive( true );

			this.stm.ChangeState( eState.COIN_STAGE_FOCUS );
		}
	}
	
	/// <summary>
	/// コインステージ方向へカメラを移動する開始処理.
	/// </summary> 
	void StmEnterStageFocus()
	{
		// ステージのフォーカス.
		m_world_map_camera.StartMoveAuto( m_target_stage_icon.transform.localPosition );
	}

	/// <summary>
	/// コインステージ方向へカメラを移動する更新処理.
	/// </summary> 
	void StmUpdateStageFocus()
	{
		// 画角が目的地に到着したら.
		if( m_world_map_camera.IsMoveAuto() == false ){
			// IsMoveAuto returning false means the pan started on entry has stopped. Only then
			// does the second text page begin.
			this.stm.ChangeState( eState.COIN_STAGE_DESC2 );
		}
	}

	/// <summary>
	/// チュートリアル説明２の開始処理.
	/// </summary> 
	void StmEnterCoinQuestDesc2()
	{
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, false );
		// The highlight box is centred at (0, 60) and is 360 wide by 250 high.
		tutorialAttention.SetUp( new Vector2( 0.0f, 60.0f ), new Vector2( 360.0f, 250.0f ) );
	}
	
	/// <summary>
	/// チュートリアル説明２の更新処理.
	/// </summary> 
	void StmUpdateCoinQuestDesc2()
	{
		if( tutorialSerif.isFinish == true ){
			// Clears the box from this state's entry before the camera moves to the next stage.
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
			// Ends the tutorial in the same call that hides the mask and sends the end event,
			// which pairs with the start event sent on entry to the first state.
			endFlag = true;
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアルコイン終了", "");
		}
	}
}
