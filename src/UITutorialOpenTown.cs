/*
 * Runs the town branch tutorial on the world map as four states. The first state starts the text
 * and the pan to the target stage icon together. Later states show a text with a highlight box,
 * pan to the next stage icon, and finish. Run advances the text before the state machine each
 * call. The first state's handler moves on only when both the text and the camera move have ended.
 */
using UnityEngine;

// ==============================================
//      UITutorialOpenTown /* 箱庭枝道 */
// ==============================================

/// <summary>
/// UITutorialOpenTown
/// 箱庭枝道のチュートリアル管理.
/// </summary>
public class UITutorialOpenTown : UITutorialQuestBase
{
	// -----------------------------------------------
	// ■ Private variable.
	
	/// <summary> テキストキー </summary>
	private const string TUTORIAL_TEXT_KEY = "OpenTown";

	/// <summary> 使用するステートマシン. </summary>
	StateMachine<eState> m_state_machine = null;
	
	/// <summary>
	/// ステート.
	/// </summary>
	enum eState
	{
		TOWN_STAGE_FOCUS,					// 箱庭枝道フォーカス.
		TOWN_DESC,							// 箱庭枝道説明.
		NEXT_STAGE_FOCUS,					// 次の枝道フォーカス.
		FINISH,								// 終了.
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
			// TOWN_STAGE_FOCUS.
			if( m_state_machine == null ){
				// ステートマシン初期化.
				m_state_machine = new StateMachine<eState>( eState.TOWN_STAGE_FOCUS );	

				m_state_machine.Add( eState.TOWN_STAGE_FOCUS, StmUpdateTownStageFocus, null,null, StmEnterTownStageFocus, null );
				m_state_machine.Add( eState.TOWN_DESC, StmUpdateTownDesc, null, null, StmEnterTownDesc, null );
				m_state_machine.Add( eState.NEXT_STAGE_FOCUS, StmUpdateNextStageFocus, null, null, StmEnterNextStageFocus, null );
				// FINISH has no handlers, so the machine remains there.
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


	// -----------------------------------------------
	// ■ State.

	/// <summary>
	/// チュートリアル説明１の開始処理.
	/// </summary> 
	void StmEnterTownStageFocus()
	{
		tutorialMask.SetActive( true );
		// The text and the pan start in the same entry, so they run at the same time instead of
		// one after the other.
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y, 0, false );

		// ステージのフォーカス.
		m_world_map_camera.StartMoveAuto( m_target_stage_icon.transform.localPosition );
		TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアル箱庭開始", "");
	}

	/// <summary>
	/// チュートリアル説明１の更新処理.
	/// </summary> 
	void StmUpdateTownStageFocus()
	{
		// 画角が目的地かつテキストが終了したら、テキスト移動させて次へ.
		if( m_world_map_camera.IsMoveAuto() == false && tutorialSerif.isFinish == true ){
			tutorialSerif.targetTransform.SetActive( true );

			// The transition happens on whichever call first sees both the text and the pan
			// finished, no matter which one finished last.
			this.stm.ChangeState( eState.TOWN_DESC );
		}
	}
	
	/// <summary>
	/// チュートリアル説明２の開始処理.
	/// </summary> 
	void StmEnterTownDesc()
	{
		// The mask is switched on again here, and text id 20 follows id 10 from the first state.
		tutorialMask.SetActive( true );
		tutorialSerif.Setup( TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y, 0, false );

		// 注目箱.
		tutorialAttention.SetUp( new Vector2( 0.0f, 60.0f), new Vector2( 250.0f, 250.0f ) );
	}
	
	/// <summary>
	/// チュートリアル説明２の更新処理.
	/// </summary> 
	void StmUpdateTownDesc()
	{
		if( tutorialSerif.isFinish == true ){
			// Clears the 250 by 250 box before the next-stage pan.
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
			// Ends the tutorial in the same call that hides the mask and sends the end event.
			endFlag = true;
			TapJoyHelper.TrackEvent("PartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "枝道チュートリアル箱庭終了", "");
		}
	}
	
	/// <summary>
	/// 現在のページを返す.
	/// </summary>
	public override int GetCurrentPage()
	{
		// The enum ordinal gives the page, from 0 for TOWN_STAGE_FOCUS to 3 for FINISH.
		return ( int )this.stm.stateCur;
	}
	
	/// <summary>
	/// 最大ページ数を返す.
	/// </summary>
	public override int GetLastPage()
	{
		// Equals FINISH's ordinal of 3, one lower than the flows that have a separate first text
		// state.
		return 3;
	}
}
