/*
 * Handles an animation event that moves the parent of the StageObjectHitEvent found under this
 * object's parent by the target's local offset, then resets the target to zero.
 */
using UnityEngine;

public class StageObjectHitAnimationEventReposition : GMonoBehaviour
{
	private StageObjectHitEvent	m_hit_event	= null;

	[SerializeField] private Transform	m_target	= null;

	//================================================================================
	// MonoBehaviourMethods

	private void Start()
	{
		m_hit_event	= transformex.transform.parent.GetComponentInChildren<StageObjectHitEvent>();
	}

	//================================================================================
	// Event

	public void Event_Reposition()
	{
		if( m_target == null )
		{
			return;
		}

		// Start must have run first, because it finds m_hit_event.
		m_hit_event.AnimEvt_Reposition(m_target.localPosition);

		m_target.localPosition	=	Vector3.zero;
	}
}
