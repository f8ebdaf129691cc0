/*
 * Keeps an effect positioned above a unit's collider 4 every frame. The effect's GameObject is
 * destroyed when its lifetime runs out, or, unless ignoreParent is set, when the parent is gone.
 * With the default lifetime of 9999 seconds, the parent check is what normally ends it.
 */
using UnityEngine;

public class LifeTimeKiller : GMonoBehaviour
{
	private UnitBase	m_parent;
	private float		m_life_time = 9999.0f;
	private bool		ignoreParent = false;
	
	private void Update()
	{
		m_life_time -= Time.deltaTime;

		
		if(m_life_time < 0.0f || 
		   ( ! ignoreParent && m_parent == null ) ||
		   ( ! ignoreParent && m_parent.gameObject == null ))
		{
			Destroy(gameObject);
			Destroy(this);
			return;
		}
		if(ignoreParent){
			return;
		}
		
		// The height is the top of collider 4 plus 0.8 of the span from its centre to its top. For
		// example, centre y 10 and top y 30 give 46.
		Vector3 local = transformex.transform.InverseTransformVector(m_parent.checkedColliders[4].bounds.center);	// 腰
		
		Vector3 max = transformex.transform.InverseTransformVector(m_parent.checkedColliders[4].bounds.max);	// 腰から頭までのＹ
		transformex.localPosition = new Vector3(
			local.x,
			max.y + (max.y - local.y) * 0.8f,
			OKUtility.BATTLE_EFFECT_Z);
	}
	
	public void	SetLifeTime( float _life_time, bool ignore = false )
	{
		m_life_time = _life_time;
		ignoreParent = ignore;
	}
	
	public void SetParent( UnitBase _unit )
	{
		m_parent = _unit;
	}
}
