/*
 * Long arrow that flies straight at a fixed speed of 90 per frame. Movement and hit handling come
 * from the base class, and the range check is repeated after base Run.
 */
using UnityEngine;

//==============================================================================
//LongArrow(Penetrate Arrow)
//==============================================================================

public class UnitShellPlayerPenetrateArrow : UnitShellPlayerBase{

	//==============================================================================
	protected override void Awake(){
		base.Awake();
		InitDefaultFPS();
		// Any later SetSpeed call replaces this value.
		m_move_speed = 90.0f * m_default_fps;

	}

	//==============================================================================
	public override void Run(){
		if(isPostDestroyRequest){ return; }

		// Base Run moves the arrow and may already have requested destruction.
		base.Run();

		//残像時
		if(m_after_image){ return; } //残像の場合は以下を実行しない

		//射程の処理
		if(Mathf.Abs(transformex.localPosition.x - m_lpos_start.x) > m_destroy_distance){
			PostDestroyRequest();
		}
	}

	//==============================================================================
	public override void OnTriggerEnter2D(Collider2D collider){
		base.OnTriggerEnter2D(collider);
	}
}
