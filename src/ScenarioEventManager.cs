using System.Collections.Generic;

/// <summary>
/// Holds the scenarios that are to play at a scene change. Set queues a scenario for its timing;
/// Play, called at each scene change, takes the first queued scenario whose timing matches the
/// change and makes it the active one, and the scene manager then goes to the Scenario scene,
/// which plays it and goes on to its next scene. The skip and end flags tell what happened to the
/// last scenario until ResetEndFlag.
/// </summary>
public class ScenarioEventManager
{
	// シナリオファイルの置き場所
	private const string SCENARIO_PATH = "Scenario/";

	private List<GameClass.ScenarioEvent> m_events = new List<GameClass.ScenarioEvent>();
	private GameClass.ScenarioEvent m_active_scenario = null;
	private bool m_is_skip = false;
	private bool m_is_end = false;

	/// <summary>
	/// Queues a scenario. One without a file is ignored.
	/// </summary>
	public void Set( GameClass.ScenarioEvent _event )
	{
		if( _event == null || string.IsNullOrEmpty( _event.file_path ) ) return;
		m_events.Add( _event );
	}

	/// <summary>
	/// Called at the change from _current_scene to _next_scene. True when a queued scenario starts
	/// now: it becomes the active scenario and leaves the queue.
	/// </summary>
	public bool Play( string _current_scene, string _next_scene )
	{
		GameClass.ScenarioEvent scenario = m_events.Find( e => IsTiming( e.timing, _current_scene, _next_scene ) );
		if( scenario == null ) return false;
		m_events.Remove( scenario );
		m_active_scenario = scenario;
		m_is_skip = false;
		m_is_end = false;
		return true;
	}

	// タイミングがシーン遷移に合うか
	private static bool IsTiming( GameClass.ScenarioEvent.eTiming _timing, string _current_scene, string _next_scene )
	{
		switch( _timing )
		{
		case GameClass.ScenarioEvent.eTiming.BATTLE_BEGIN:			return _next_scene == "Battle";
		case GameClass.ScenarioEvent.eTiming.BATTLE_END:			return _current_scene == "Battle";
		case GameClass.ScenarioEvent.eTiming.GO_WORLDMAP:			return _next_scene == "WorldMap";
		case GameClass.ScenarioEvent.eTiming.GO_HERO_EDIT:			return _next_scene == "ClassPowerUp";
		case GameClass.ScenarioEvent.eTiming.GO_REMINISCENCE_BEGIN:	return _next_scene == "Flashback";
		case GameClass.ScenarioEvent.eTiming.GO_REMINISCENCE_END:	return _current_scene == "Flashback";
		}
		return false;
	}

	public GameClass.ScenarioEvent GetActiveScenario()
	{
		return m_active_scenario;
	}

	public void ClearActiveScenario()
	{
		m_active_scenario = null;
	}

	/// <summary>
	/// The file of the active scenario, or null when none is active.
	/// </summary>
	public string GetScenarioPath()
	{
		return m_active_scenario != null ? SCENARIO_PATH + m_active_scenario.file_path : null;
	}

	/// <summary>
	/// Forgets every queued and active scenario.
	/// </summary>
	public void Clear()
	{
		m_events.Clear();
		m_active_scenario = null;
		m_is_skip = false;
		m_is_end = false;
	}

	// シナリオがスキップされた
	public void SkipOn()
	{
		m_is_skip = true;
	}

	public bool IsSkip()
	{
		return m_is_skip;
	}

	// シナリオが最後まで進んだ
	public void EndOn()
	{
		m_is_end = true;
	}

	public bool IsEnd()
	{
		return m_is_end;
	}

	public void ResetEndFlag()
	{
		m_is_skip = false;
		m_is_end = false;
	}
}
