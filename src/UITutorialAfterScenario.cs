/*
 * Tutorial step that waits for the scenario scene to play and for the player to return to the
 * world map. When Init runs outside the Scenario scene, it queues a scenario event with
 * GO_WORLDMAP timing and next scene WorldMap. Run animates the dialogue text and advances the
 * state machine. SET_SCENARIO waits for the scene name "Scenario", then PLAY_SCENARIO waits for
 * "WorldMap". At that point it sets endFlag and moves to FINISH, which has no update handler.
 */
using UnityEngine;

public class UITutorialAfterScenario : UITutorialController
{
	private enum eState
	{
		SET_SCENARIO = 0,
		PLAY_SCENARIO,
		FINISH
	}

	/// <summary>
	/// The machine is built on first use of stm, by Run or GetCurrentPage, and it starts in
	/// SET_SCENARIO.
	/// </summary>
	StateMachine<eState> m_state_machine;
	private StateMachine<eState> stm
	{
		get
		{
			if (m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>(eState.SET_SCENARIO);
				m_state_machine.Add(eState.SET_SCENARIO, StmUpdateSetScenario, _enter: StmEnterSetScenario);
				m_state_machine.Add(eState.PLAY_SCENARIO, StmUpdatePlayScenario, _enter: StmEnterPlayScenario);
				m_state_machine.Add(eState.FINISH);
			}
			return m_state_machine;
		}
	}

	private float m_wait_time = 0.0f;

	public override void Init (int _quest_id)
	{
		//基底クラスのを読んでから。
		base.Init(_quest_id);

		//暗幕有効
		tutorialMask.SetActive(true);

		// force load scenario if player back to worldmap without do nothing.
		if ( SceneRoot.GetSceneName () != "Scenario" )
		{
			GameClass.ScenarioEvent scenarioEvent = new GameClass.ScenarioEvent ();
			scenarioEvent.next_scene = "WorldMap";
			scenarioEvent.timing = GameClass.ScenarioEvent.eTiming.GO_WORLDMAP;
			scenarioEvent.file_path = "World0001Normal/Tutorial_03";
			GlobalObject.Instance.scenarioEventManager.Set ( scenarioEvent );
		}

		//心情ポップ、吹き出しの初期化を強制する
		tutorialAttention.Clear();
		tutorialSerif.Clear();
		// The mask that Init turned on earlier is off again by the time Init returns.
		tutorialMask.SetActive(false);
	}

	public override void Run () 
	{
		//テキストについてのアニメーション
		tutorialSerif.Run();

		//ステートマシン実行
		stm.ExecUpdate();
	}
	
	public override int GetCurrentPage()
	{
		// The page number is the state's ordinal value: 0, 1 or 2. GetLastPage returns 2, the
		// value for FINISH.
		return (int)stm.stateCur;
	}
	
	public override int GetLastPage()
	{
		return (int)eState.FINISH;
	}

	///////////////////
	/// ステートマシン
	///////////////////
	/// <summary>
	/// ステート「SET_SCENARIO」初期化
	/// </summary>
	private void StmEnterSetScenario()
	{
	}

	/// <summary>
	/// ステート「SET_SCENARIO」実行
	/// シナリオセット。
	/// シナリオ完了確認。
	/// </summary>
	private void StmUpdateSetScenario()
	{
		//シナリオ進行。
		if ( SceneRoot.GetSceneName () == "Scenario" )
		{
			//tap jay
			TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "Tutorial_03開始", string.Empty);

			stm.ChangeState(eState.PLAY_SCENARIO);
		}
	}

	/// <summary>
	/// ステート「PLAY_SCENARIO」初期化
	/// </summary>
	private void StmEnterPlayScenario()
	{
	}

	/// <summary>
	/// ステート「PLAY_SCENARIO」実行
	/// </summary>
	private void StmUpdatePlayScenario()
	{
		if ( SceneRoot.GetSceneName () == "WorldMap" )
		{
			// endFlag is set before the move to FINISH. That state has no update, so nothing more
			// runs afterwards.
			endFlag = true;

			//終了
			stm.ChangeState(eState.FINISH);

			//tap jay
			TapJoyHelper.TrackEvent("InitialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "シナリオ終了", string.Empty);
		}
	}
}
