/*
 * Arrow shell that adds a vertical arc on top of the base straight movement. On landing it snaps
 * onto the ground line and becomes an after-image, and each frame it rotates to face its last
 * step.
 */
using UnityEngine;

public class UnitShellEnemyArrow : UnitShellEnemyBase
{
	private const float ADD_GRA = 15f;

	private float m_power;
	private float m_gravity;
	private float m_add_gra;

	protected override void Awake()
	{
		base.Awake();
		InitDefaultFPS();
		m_move_speed = 60f * m_default_fps;
	}

	public override void Run()
	{
		if(this.isPostDestroyRequest) {
			return;
		}
		Vector3 pre_pos = new Vector3( this.transformex.localPosition.x, this.transformex.localPosition.y, this.transformex.localPosition.z );
		base.Run();

		if (m_after_image) {
			return;
		}
		this.transformex.localPositionY += m_power*m_dt;
		m_power -= m_gravity * m_add_gra*m_dt;

		Vector3 diff_vector = this.transformex.localPosition - pre_pos;
		
		if(transformex.localPositionY < OKUtility.BATTLE_FIELD_Y){
			// Back-tracks along the last step to where it crossed the line: a step of dx 30, dy
			// -20 that ends 8 below gives -8 / -20 = 0.4, so x moves back 12.
			transformex.localPositionX -= diff_vector.x * ((transformex.localPositionY - (OKUtility.BATTLE_FIELD_Y + m_base_line)) / diff_vector.y);
			transformex.localPositionY = OKUtility.BATTLE_FIELD_Y + m_base_line;
			
			changeAfterImage();
		}


		this.transformex.localEulerAngles = new Vector3(this.transformex.localEulerAngles.x, this.transformex.localEulerAngles.y, Mathf.Atan2(diff_vector.y, diff_vector.x) * Mathf.Rad2Deg);
	}

	public override void SetRange(float _attack_range)
	{
		base.SetRange(_attack_range);
		InitDefaultFPS();
		m_gravity = OKUtility.GRAVITY_DEFAULT * m_default_fps;
		m_add_gra = UnitShellEnemyArrow.ADD_GRA * m_default_fps;

		// Half the flight time. The upward speed is set to acceleration times this half, so the
		// arc peaks mid-range and returns to launch height after range / speed seconds.
		float t_d = m_attack_range / m_move_speed;
		t_d *= 0.5f;
		m_power = t_d * m_gravity * m_add_gra;
	}

	public override void OnTriggerEnter2D(Collider2D collider)
	{
		base.OnTriggerEnter2D(collider);
	}
}
