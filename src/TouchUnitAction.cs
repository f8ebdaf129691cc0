/*
 * Gives an object a short hop when tapped: it rises 60 units in local y, drops back and then waits
 * in STANDBY. Start caches the transform and disables the component, so Update does nothing until
 * OrderTapBuildingAction enables it. Each frame, MoveUp or MoveDown adds or subtracts 10.
 */
using UnityEngine;

public class TouchUnitAction : GMonoBehaviour  
{
	// ===========================================================
	// Constants
	// ===========================================================
	public enum eState 
	{
		STANDBY			= 0,
		
		MOVE_UP,
		MOVE_DOWN,
	}
	
	/// <summary>
	/// Step per frame in both directions; MOVE_UP_PARAM_MAX is the peak offset.
	/// </summary>
	private const float MOVE_UP_PARAM		= 10;		// 移動量
	private const float MOVE_UP_PARAM_MAX	= 60;		// 移動量
	
	// ===========================================================
	// Fields
	// ===========================================================
	[SerializeField]
	private eState 					m_state;
	
	private float 					m_move_param;
	
	private Transform 				m_cache_trans;
	
	private Vector3 				m_base_pos = Vector3.zero;
	
	private Vector3 				m_pos = Vector3.zero;
	
	
	// ===========================================================
	// Getter & Setter
	// ===========================================================
	
	// ===========================================================
	// Methods for/from SuperClass/Interfaces
	// ===========================================================
	private void Start()
	{
		m_cache_trans							= transform;
		m_state									= eState.STANDBY;
		m_move_param							= 0;
		this.enabled							= false;
	}
	
	private void Update()
	{
		switch( m_state)
		{
		case eState.MOVE_UP:
			MoveUp();
			break;
		case eState.MOVE_DOWN:
			MoveDown();
			break;
		default:
			break;
		}
	}
	
	// ===========================================================
	// Methods
	// ===========================================================
	public void OrderTapBuildingAction()
	{
		// Taps during a hop are ignored, so the base position is only recaptured from standby.
		if( m_state != eState.STANDBY)
			return;
			
		this.enabled							= true;
		m_move_param							= 0;
		m_state									= eState.MOVE_UP;
		m_pos = m_base_pos						= m_cache_trans.localPosition;
	}
	
	
	private void MoveUp()
	{
		// The offset runs 10, 20, ... 60; at 60 it is clamped and the state flips, so the rise
		// takes six frames.
		m_move_param							+= MOVE_UP_PARAM;
		
		if( m_move_param >= MOVE_UP_PARAM_MAX)
		{
			m_move_param						= MOVE_UP_PARAM_MAX;
			m_state								= eState.MOVE_DOWN;
		}
		
		m_pos.y									= m_base_pos.y + m_move_param;
		m_cache_trans.localPosition				= m_pos;
	}
	
	private void MoveDown()
	{
		m_move_param							-= MOVE_UP_PARAM;
		
		// Descending from 60 by 10 reaches 0 after six frames and restores the captured y exactly;
		// the component stays enabled, but Update then has nothing to run.
		if( m_move_param <= 0)
		{
			m_move_param						= 0;
			m_state								= eState.STANDBY;
		}
		
		m_pos.y									= m_base_pos.y + m_move_param;
		m_cache_trans.localPosition				= m_pos;
	}
}
