/*
 * Collects candidate targets for one unit, each a unit paired with one of its colliders, and picks
 * the one whose collider bounds center lies closest to that unit. Init must run before Add, since
 * it creates the list and records the self unit; Clear empties it for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTarget
{
	private class TargetData
	{
		private UnitBase m_unit;
		private Collider2D m_collider;

		public TargetData(UnitBase _unit, Collider2D _collider)
		{
			m_unit = _unit;
			m_collider = _collider;
		}

		public UnitBase unit{ get{ return m_unit; } }
		public Collider2D collider{ get{ return m_collider; } }
	}

	private List<TargetData> m_list;
	private UnitBase m_self_unit;


	public BattleTarget(){}

	public void Init( UnitBase _self_unit )
	{
		m_list = new List<TargetData>();
		m_self_unit = _self_unit;

	}

	public void Add( UnitBase _unit, Collider2D _collider )
	{
		m_list.Add( new TargetData( _unit, _collider ) );
	}

	public void Clear()
	{
		m_list.Clear();
	}

	public Collider2D GetNearestCollision()
	{
		TargetData nearest_data = GetNearestTargetData();
		if( nearest_data == null ){ return null;}

		return nearest_data.collider;
	}

	public UnitBase GetNearestUnit()
	{
		TargetData nearest_data = GetNearestTargetData();
		if( nearest_data == null ){ return null;}

		return nearest_data.unit;
	}

	public bool IsEmpty()
	{
		return ( m_list.Count <= 0 );
	}

	private TargetData GetNearestTargetData()
	{

		TargetData nearest_target = null;
		float lastDist = 0.0f;
		foreach( var target in m_list  )
		{
			// Only a strictly smaller distance replaces the current pick, so ties keep the earlier
			// entry; an empty list gives null.
			float dist = System.Math.Abs(
				Vector2.Distance (
					m_self_unit.transformex.position,
					(target.collider.bounds.center)
				)
			);
			if( nearest_target == null || lastDist > dist )
			{
				lastDist = dist;
				nearest_target = target;
			}
		}
		return nearest_target;
	}
}
