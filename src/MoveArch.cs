/*
 * Moves an object from one world point to another over a set time, along a straight line with
 * sine-shaped sway on x and y. At the end it marks itself finished, calls an optional callback
 * and, if asked, destroys its GameObject. SetNeedParams, SetArchSize and SetPosition should be
 * called before the first Update, because Move reads their values every frame. Z is never changed.
 */
using UnityEngine;

public class MoveArch : GMonoBehaviour
{
	public delegate void OnFinishMethod();

	private bool m_is_on_finish_destroy;
	private bool m_is_finished = false;
	private float m_elapsed_time;
	private float m_duration;
	private Vector3 m_from_world_pos;
	private Vector3 m_to_world_pos;
	private Vector3 m_next_world_pos;

	private float m_arch_size_x; //!< 山を見立ててXに膨らむ深さ
	private float m_arch_size_y; //!< 山を見立ててYに膨らむ深さ
	private float m_arch_speed_x; //!< 山を見立ててXに膨らむ深さの時間による変化量
	private float m_arch_speed_y; //!< 山を見立ててYに膨らむ深さの時間による変化量
	private float m_arch_value_x; //!< 山を見立ててXに膨らむ深さの時間による積算
	private float m_arch_value_y; //!< 山を見立ててYに膨らむ深さの時間による積算

	private OnFinishMethod finishMethod;

	public bool isOnFinishDestroy
	{
		set { m_is_on_finish_destroy = value; }
	}

	public void SetNeedParams( float _duration, float _pingpong_x_count, float _pingpong_y_count )
	{
		m_duration = _duration;
		// The phase speed is in degrees per second, from the number of full sine cycles spread
		// over the duration. For example, 2 cycles in 1 second gives 720.
		m_arch_speed_x = _pingpong_x_count / m_duration * 360f;
		m_arch_speed_y = _pingpong_y_count / m_duration * 360f;
	}

	public void SetArchSize( float _x, float _y )
	{
		m_arch_size_x = _x;
		m_arch_size_y = _y;
	}

	public void SetPosition( Vector3 _from, Vector3 _to )
	{
		m_from_world_pos = _from;
		m_to_world_pos = _to;
	}

	public void SetOnFinishCallback( OnFinishMethod _finishMethod )
	{
		finishMethod = _finishMethod;
	}

	private void Move()
	{
		m_arch_value_x += m_arch_speed_x * Time.deltaTime;
		// Past 360 the phase resets to 0 rather than subtracting 360, so that frame's overshoot is
		// dropped.
		if ( m_arch_value_x > 360f ) {
			m_arch_value_x = 0f;
		}
		if ( m_arch_value_x < 0f ) {
			m_arch_value_x = 360f;
		}
		m_arch_value_y += m_arch_speed_y * Time.deltaTime;
		if ( m_arch_value_y > 360f ) {
			m_arch_value_y = 0f;
		}
		if ( m_arch_value_y < 0f ) {
			m_arch_value_y = 360f;
		}


			
		//直線補間
		m_next_world_pos = Vector2.Lerp( m_from_world_pos, m_to_world_pos, m_elapsed_time / m_duration );

		//山を見立てて膨らませる
		Vector2 arch_offset = new Vector2( Mathf.Sin( m_arch_value_x * Mathf.Deg2Rad ) * m_arch_size_x,
										Mathf.Sin( m_arch_value_y * Mathf.Deg2Rad ) * m_arch_size_y);

		// The line position comes from Vector2.Lerp, which clamps its factor to 1. The sway is
		// multiplied by the object's world scale: sin 90 degrees with arch size 10 at scale 1 adds
		// 10.
		transformex.position = new Vector3( m_next_world_pos.x + arch_offset.x * transformex.lossyScale.x,
									m_next_world_pos.y + arch_offset.y * transformex.lossyScale.y,
									transformex.position.z
									);
	}


	private void Update()
	{
		if ( m_is_finished ) {
			return;
		}

		m_elapsed_time += Time.deltaTime;

		Move();

		// Move runs before this check, so the last frame sits at the end point plus whatever sway
		// the phase gives. The callback runs before any destroy.
		if ( m_elapsed_time >= m_duration ) {
			m_is_finished = true;
			if ( finishMethod != null) {
				finishMethod();
			}
			if ( m_is_on_finish_destroy ) {
				Destroy( gameObject );
			}
		}

	}
}
