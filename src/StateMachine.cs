/*
 * A generic state machine keyed by enum values. Add registers optional enter, update,
 * fixed-update, late-update and exit callbacks for each state. ChangeState only records the
 * requested next state; the switch happens on the next ExecUpdate, which runs the old Exit, then
 * the new Enter and Update in the same call. Optional transition lists limit which states
 * ChangeState accepts from the current one. The constructor requests the initial state, so every
 * state must be added before the first ExecUpdate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
//------------------------------------------------------------------------------
//- StateMachine ---------------------------------------------------------------
public sealed class StateMachine<T>: IStateMachine where T: struct, IConvertible
{
	/// <summary>
	/// Marks "no state". It is converted to T in the constructor even when the enum has no member
	/// with this value.
	/// </summary>
	public const int NONE = -1;

	private int m_state_curr = StateMachine<T>.NONE;
    private int m_state_prev = StateMachine<T>.NONE;
    private int m_state_next = StateMachine<T>.NONE;

    private T m_cached_state_curr;
    private T m_cached_state_next;

	public bool m_debug = false;
	public string m_debug_color = "white";

    private float m_deltaTime = 0;
	/// <summary>
	/// Set when a new next state is requested, and cleared when ExecUpdate switches.
	/// </summary>
	private bool m_changed = false;
	private Dictionary<int, StateMachineContext> m_dictionary;
    /// <summary>
    /// States with an entry here accept only the listed targets. States without an entry accept any
    /// target.
    /// </summary>
    private Dictionary<int, List<T>> m_transitions;
    private StateMachineContext m_context;

	public StateMachine( T _state )
	{
		m_deltaTime = 0;
		m_state_curr = StateMachine<T>.NONE;
        m_cached_state_curr = (T)Enum.ToObject(typeof(T), m_state_curr);

		m_state_prev = StateMachine<T>.NONE;

		m_state_next = StateMachine<T>.NONE;
		m_cached_state_next = (T)Enum.ToObject(typeof(T), m_state_next);

		m_dictionary = new Dictionary<int, StateMachineContext> ();
        m_transitions = new Dictionary<int, List<T>>();
        ChangeState(_state);
	}

    public T stateCur { get { return m_cached_state_curr; } }
    public T stateNext { get { return m_cached_state_next; } }
    public T statePrev { get { return (T)Enum.ToObject(typeof(T), m_state_prev); } }

    public void ExecUpdate()
	{
		// A switch happens whenever the requested state differs from the current one.
		if (m_state_curr != m_state_next)
		{
			m_deltaTime = 0;
			if (m_context != null) { m_context.Exit(); }

			m_state_prev = m_state_curr;
			m_state_curr = m_state_next;
            m_cached_state_curr = (T)Enum.ToObject(typeof(T), m_state_curr);
		    // The dictionary indexer throws if the new state was never added.
		    m_context = m_dictionary[m_state_curr];
			m_changed = false;

			if (m_context != null) 
			{
				m_context.Enter();
				m_context.Update();
				m_deltaTime += Time.deltaTime;
			}
		}
		else
		{
			if(m_context != null)
			{
				m_context.Update();
				m_deltaTime += Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// FixedUpdate and LateUpdate only forward to the current context. They never perform a pending
	/// switch.
	/// </summary>
	public void ExecFixedUpdate()
	{
		if(m_context == null) { return; }

		m_context.FixedUpdate();
	}

	public void ExecLateUpdate()
	{
		if(m_context == null) { return; }
		
		m_context.LateUpdate();
	} 	

	public void Add(T _state, StateMachineContext.StateMethod _update = null, StateMachineContext.StateMethod _fixedUpdate = null, StateMachineContext.StateMethod _lateUpate = null, StateMachineContext.StateMethod _enter = null, StateMachineContext.StateMethod _exit = null)
	{
		// Dictionary.Add throws if the same state is added twice.
		m_dictionary.Add(Convert.ToInt32(_state), new StateMachineContext (_enter, _update, _fixedUpdate, _lateUpate, _exit));
	}

    public void AddTransition(T _state)
	{
		int value = Convert.ToInt32(_state);
        // With an empty list, every unvalidated change away from this state is rejected.
        // Dictionary.Add throws if the state already has an entry.
        m_transitions.Add(value, new List<T>());
	}

	public void AddTransition(T _state, T _allowedState)
    {
    	int key_val = Convert.ToInt32(_state);

		if( !m_transitions.ContainsKey( key_val ) ) {
			m_transitions.Add( key_val, new List<T>() );
		}
		
		m_transitions[ key_val ].Add( _allowedState );	
	}

	public T ChangeState(T _state, bool validated = false)
	{
		if (typeof(T).IsEnum)
		{
	    	int value = Convert.ToInt32(_state);

		    // validated = true skips the transition check. A rejected request returns the current
		    // state instead of the requested one, so a caller can tell it was refused.
		    if (!validated && m_transitions.ContainsKey(m_state_curr) && !m_transitions[m_state_curr].Contains(_state))
		    {
		      Debug.Log(string.Format("State rejected {0}({1})", _state, value));
		      return m_cached_state_curr;
		    }

            // Asking again for the state that is already pending changes nothing.
            if (m_state_next != value)
		    {
				m_state_next = value;
                m_cached_state_next = (T)Enum.ToObject(typeof(T), m_state_next);
				m_changed = true;
		    }

		    if (m_debug)
		    {
		     	Debug.Log(string.Format("<color={0}><b>{1} > {2}</b></color>", m_debug_color, m_cached_state_curr, _state));
		    }
	    }

	    // Returns the requested state even when it was already current or pending.
	    return _state;
	}

	public T ChangeStateForce(T _state, bool validated = false)
	{
		if (typeof(T).IsEnum)
		{
	    	int value = Convert.ToInt32(_state);

            // If the target is already pending, current is set back to previous so the next
            // ExecUpdate sees a difference. It then runs the current context's Exit and the
            // target's Enter again. The transition check in ChangeState then uses the previous
            // state's list.
            if (m_state_next == value)
            {
                m_state_curr = m_state_prev;
            }	
		}

		return ChangeState(_state, validated);
    }

	/// <summary>
	/// Runs one ExecUpdate right away, so an accepted switch, with its Exit, Enter and Update,
	/// finishes inside this call.
	/// </summary>
	public T ChangeStateImmediate(T _state)
    {
        T ret = ChangeState(_state);
        ExecUpdate();

        return ret;
    }
}

/// <summary>
/// Holds the five optional callbacks of one state. Each method calls its callback only when one was
/// given.
/// </summary>
public sealed class StateMachineContext
{
    public delegate void StateMethod();
    private StateMethod enter, update, fixedUpdate, lateUpdate, exit;

    public StateMachineContext( StateMethod _enter, StateMethod _update, StateMethod _fixedUpdate, StateMethod _lateUpdate, StateMethod _exit )
	{
		this.enter = _enter;
		this.update = _update;
		this.fixedUpdate = _fixedUpdate;
		this.lateUpdate = _lateUpdate;
		this.exit = _exit;
	}
    // ENTER ----------------------------------------------------------------------
    public void Enter() { if (this.enter != null) { this.enter(); } }
    
    // UPDATE ----------------------------------------------------------------------
    public void Update() { if (this.update != null) { this.update(); } }
    
    // FIXED UPDATE ----------------------------------------------------------------
    public void FixedUpdate() { if (this.fixedUpdate != null) { this.fixedUpdate(); } }

    // LATE UPDATE -----------------------------------------------------------------
    public void LateUpdate() { if (this.lateUpdate != null) { this.lateUpdate(); } }

    // EXIT ------------------------------------------------------------------------
    public void Exit() { if (this.exit != null) { this.exit(); } }
}
