/*
 * Plays the Reaction animation from its start, either on a direct Reaction call or on the frame
 * after the public flag is set. AnimEvt_Reposition shifts this object's parent by the offset it is
 * given.
 */
using UnityEngine;

public class StageObjectHitEvent : GMonoBehaviour
{
	[SerializeField] private Animator	m_animator	= null;

	public bool	flag	= false;

	//================================================================================
	private void Update()
	{
		if( flag == true )
		{
			flag	= false;

			Reaction();
		}
	}
	
	//================================================================================

	public void Reaction()
	{
		// Requests are dropped unless the base layer is in the Loop state, so a reaction that is
		// already playing is not restarted.
		if( m_animator.GetCurrentAnimatorStateInfo(0).IsName("Loop") == false )
		{
			return;
		}

		m_animator.Play("Reaction", 0, 0f);
	}

	//================================================================================
	// Event

	public void AnimEvt_Reposition( Vector3 _pos )
	{
		transformex.transform.parent.localPosition	+=	_pos;
	}
}
