/*
 * Shared static state machine for the world map flow. Initialize stores the world map, creates the
 * machine and an empty transition list, and registers the first state. SetNextState then steps
 * through m_state_transitions in order. Subclasses implement Enter and Update, and reach the map
 * through the protected worldMap property. Initialize must run before any static member except
 * UpdateState is used.
 */
using System.Collections;
using System.Collections.Generic;

public abstract partial class WorldMapState
{
	public enum eState
	{
		GET_STAGE_DATA,
		GET_TOWN_DATA,
		WAIT_COROUTINE,
		UPDATE_CHECK,
		TUTORIAL_DEBRIS_CHECK,
		SCENARIO_COMP_REWARD,
		CANNON_DOCK_LEVEL_UP,
		INFORMATION,
		INFORMATION_BATCH,
		PRESENT_THROUGH_CHECK,
		FOLLOW_PRESENT,
		AREA_OPEN_EFFECT,
		POPUP,
		OPEN_QUEST,
		BASIC_TUTORIAL,
		PARTS_TUTORIAL,
		STANDBY,
		UPDATE_CONNECTION,
		TUTORIAL_SCENARIO_CLEAR
	}

	private static StateMachine<eState> m_state_machine;

	/// <summary>
	/// The ordered list of states that SetNextState walks. m_state_index is the position of the
	/// last state moved to.
	/// </summary>
	private static List<eState> m_state_transitions;

	private static int m_state_index;

	protected static WorldMap worldMap
	{
		get;
		private set;
	}

	public static eState stateCur
	{
		get
		{
			return m_state_machine.stateCur;
		}
	}

	public static void Initialize<StateClass>(WorldMap _world_map, eState _first_state) where StateClass : WorldMapState, new()
	{
		worldMap = _world_map;
		m_state_machine = new StateMachine<eState>(_first_state);
		m_state_transitions = new List<eState>();
		m_state_index = 0;
		AddState<StateClass>(_first_state);
		// WAIT_COROUTINE is registered directly on the machine rather than through AddState with a
		// state class.
		m_state_machine.Add(eState.WAIT_COROUTINE);
	}

	public static void SetNextState()
	{
		// If a state appears more than once, the last matching entry wins. If the current state is
		// absent, the previous index is reused. Example: with transitions [A, B, C] and current
		// state B, the index becomes 1, then 2, and the machine moves to C. Stepping past the last
		// entry throws ArgumentOutOfRangeException.
		int count = m_state_transitions.Count;
		for (int i = 0; i < count; i++)
		{
			if (m_state_transitions[i] == m_state_machine.stateCur)
			{
				m_state_index = i;
			}
		}
		m_state_index++;
		m_state_machine.ChangeStateImmediate(m_state_transitions[m_state_index]);
	}

	public static void StartCoroutine(IEnumerator enumrator)
	{
		worldMap.StartCoroutine(enumrator);
	}

	public static void UpdateState()
	{
		// Only this entry point tolerates a call before Initialize. The other members dereference
		// the machine or worldMap directly.
		if (m_state_machine != null)
		{
			m_state_machine.ExecUpdate();
		}
	}

	public static void ChangeStateImmediate(eState state)
	{
		m_state_machine.ChangeStateImmediate(state);
	}

	public abstract void Enter();

	public abstract void Update();
}
