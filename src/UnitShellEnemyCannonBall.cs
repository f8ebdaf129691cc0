/*
 * Cannonball shell that flies a gravity arc like the arrow, but with stronger acceleration, a
 * minimum range and no contact damage. On reaching the ground line it becomes an after-image and
 * spawns an explosion object that carries the attack.
 */
using UnityEngine;

public class UnitShellEnemyCannonBall : UnitShellEnemyBase
{
	private const float addGra		= 18f;
    private float m_power;
    private float m_gravity;
    private float m_add_gra;
	private	string m_parent_path;

	/// <summary>
	/// Replaced by half the parent's attack range in SetRange when a parent is set, and that value
	/// is kept afterwards.
	/// </summary>
	private	float minRange = 1000f;

	protected override void Awake()
	{
		base.Awake();
		InitDefaultFPS();
		m_move_speed = 60f * m_default_fps;
	}

	public override void Run()
	{
		if (isPostDestroyRequest) {
			return;
		}
        Vector3 t_pre_pos = new Vector3( this.transformex.localPosition.x, this.transformex.localPosition.y, this.transformex.localPosition.z );
		base.Run();

		if (m_after_image) {
			return;
		}
		this.transformex.localPositionY += m_power*m_dt;
		m_power -= m_gravity * m_add_gra*m_dt;
        Vector3 diff_vector = this.transformex.localPosition - t_pre_pos;

		if (this.transformex.localPositionY < OKUtility.BATTLE_FIELD_Y + m_base_line) {

        	transformex.localPositionX -= diff_vector.x * ((transformex.localPositionY - (OKUtility.BATTLE_FIELD_Y + m_base_line)) / diff_vector.y);
        	transformex.localPositionY = OKUtility.BATTLE_FIELD_Y + m_base_line;
			
			PlayBombEffect();
		}

		var coefficient = m_move_dir == UnitBase.eMoveDirection.RIGHT ? 180f : -180f;
		// Atan of the step slope converted to degrees, with the sign flipped when the shell is not
		// moving right.
		this.transformex.localEulerAngles = new Vector3(this.transformex.localEulerAngles.x, this.transformex.localEulerAngles.y, Mathf.Atan(diff_vector.y / diff_vector.x) * coefficient / Mathf.PI);
	}

	public override void SetPath(string _path)
	{
		this.m_parent_path = _path;
	}

	public override void SetRange(float _attack_range)
	{
		
		if (m_parent_unit != null) {
			minRange = m_parent_unit.attackRange / 2f;
		}
		
		// Short throws are raised to the minimum: a parent range of 1600 gives 800, so a requested
		// 500 becomes 800.
		if (_attack_range < minRange) {
			_attack_range = minRange;
		}
		
		base.SetRange(_attack_range);
		InitDefaultFPS();
		
		m_gravity = OKUtility.GRAVITY_DEFAULT * m_default_fps;
		m_add_gra = UnitShellEnemyCannonBall.addGra * m_default_fps;

		float t_d = m_attack_range/ m_move_speed;
		t_d *= 0.5f;
		m_power = m_gravity * m_add_gra * t_d;
	}

	/// <summary>
	/// Empty override, so touching a target does nothing; damage comes only from the explosion.
	/// </summary>
	public override void OnTriggerEnter2D(Collider2D collider)
	{
	}

	private void PlayBombEffect()
	{
		changeAfterImage();
		PostDestroyRequest();
		
		// The prefab name is built from the parent's asset bundle path and the name given to
		// SetPath. A null result skips the explosion, but the shell is already marked for
		// destruction.
		var path = OKUtility.GetPathAndFile(((UnitEnemyBase)m_parent_unit).m_enemy_data.prefab_ab_path + "/Eff/" + m_parent_path + "_Explosion");
		if (path == null) {
			return;
		}
		if (!ResourceManager.IsOpenAB(path.path)) {
			ResourceManager.OpenAB(path.path);
		}
		var bomb = ResourceManager.LoadToAB<GameObject>(path.path, path.file, true);
		var angles = bomb.transform.localEulerAngles;
		bomb.transform.parent = effectGenerator.transformex.transform;
		bomb.transform.localEulerAngles = angles;
		bomb.transform.localPosition = this.transformex.localPosition;
		bomb.transform.localScale = m_parent_unit.transformex.localScale;
		UnitBangEnemyBase bomb_base = bomb.AddComponent<UnitBangEnemyBase>();
		bomb_base.Init(m_parent_unit, this.m_attack_info, null, false);
	}
}
