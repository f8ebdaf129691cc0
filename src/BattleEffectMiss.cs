/*
 * Randomizes a miss popup's tween targets once in Start. It adds -100..100 to the lateral and
 * vertical ends, mirrors lateral by the direction given to Init, and sets depth 10 to 100 below
 * the negated local y; Init must precede Start for the direction to apply.
 */
using UnityEngine;

public class BattleEffectMiss : GMonoBehaviour {
	const	float		LATERAL_X_ADD_MIN	= -100.0f;
	const	float		LATERAL_X_ADD_MAX	= 100.0f;

	const	float		VERTICAL_ADD_MIN	= -100.0f;
	const	float		VERTICAL_ADD_MAX	= 100.0f;

	const	float		LATERAL_Z_MIN		= 10.0f;
	const	float		LATERAL_Z_MAX		= 100.0f;

	public TweenPosition	m_lateral;
	public TweenPosition	m_vertical;
	public TweenPosition	m_depth;

	private	float	m_direction	= 1.0f;

	public void Init( float _dir )
	{
		m_direction = _dir;
	}

	void Start() {
		float		x0	= Mathf.Lerp( LATERAL_X_ADD_MIN, LATERAL_X_ADD_MAX, Random.Range( 0.0f, 1.0f ) );
		float		y0	= Mathf.Lerp( VERTICAL_ADD_MIN, VERTICAL_ADD_MAX, Random.Range( 0.0f, 1.0f ) );

		m_lateral.to.x	+= x0;
		// The flip follows the offset: to.x 50 plus 20 with direction -1 gives -70.
		m_lateral.to.x	*= m_direction;
		m_vertical.to.y	+= y0;
		float		ypos	= -transform.localPosition.y;
		m_depth.to.y	= Mathf.Lerp( ypos -LATERAL_Z_MIN, ypos - LATERAL_Z_MAX, Random.Range( 0.0f, 1.0f ) );
	}

	public void DestroySelf() {
		Destroy( gameObject );
	}
}
