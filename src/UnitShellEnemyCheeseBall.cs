/*
 * Arcing shell with the smallest extra gravity of the arcing shells, no ground check and no
 * rotation; it ends through the base lifetime, distance limits or a hit.
 */
using UnityEngine;

public class UnitShellEnemyCheeseBall : UnitShellEnemyBase
{
	private const float addGra		= 9f;
    private float m_power;
    private float m_gravity;
    private float m_add_gra;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Run()
	{
		if(this.isPostDestroyRequest) {
			return;
		}
		
		base.Run();
		
		this.transformex.localPositionY += m_power*m_dt;
		m_power -= m_gravity * m_add_gra*m_dt;
	}

	public override void SetRange(float _attack_range)
	{
		base.SetRange(_attack_range);
		InitDefaultFPS();
		m_gravity = OKUtility.GRAVITY_DEFAULT * m_default_fps;
		m_add_gra = UnitShellEnemyCheeseBall.addGra * m_default_fps;

		// Awake keeps the default speed of 900, so a range of 900 gives a half-time of 0.5
		// seconds.
		float t_d = m_attack_range/ m_move_speed;
		t_d *= 0.5f;
		m_power = m_gravity * t_d * m_add_gra;
	}

	public override void OnTriggerEnter2D(Collider2D collider)
	{
		base.OnTriggerEnter2D(collider);
	}
}
