/*
 * Fireball shell that flies straight along the base movement, with no gravity of its own. It
 * explodes on reaching the ground line or on touching a player-side target. The explosion loads a
 * prefab from the parent's asset bundle, named partly by SetPath, and receives the attack
 * collision, so damage comes from that object rather than from this shell.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitShellEnemyFireBall : UnitShellEnemyBase
{
	private	string m_parent_path;
	private float minRange = 1000f;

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
        Vector3 diff_vector = this.transformex.localPosition - t_pre_pos;
		// The position is moved back along the last step onto the ground line before the
		// explosion.
		if (this.transformex.localPositionY < OKUtility.BATTLE_FIELD_Y + m_base_line) {
        	transformex.localPositionX -= diff_vector.x * ((transformex.localPositionY - (OKUtility.BATTLE_FIELD_Y + m_base_line)) / diff_vector.y);
        	transformex.localPositionY = OKUtility.BATTLE_FIELD_Y + m_base_line;
			
			PlayBombEffect();
		}

		var coefficient = m_move_dir == UnitBase.eMoveDirection.RIGHT ? 180f : -180f;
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
		
		// Short ranges are raised to the minimum, which also makes the base destroy distance four
		// times the raised range.
		if (_attack_range < minRange) {
			_attack_range = minRange;
		}
		
		base.SetRange(_attack_range);
	}

	public override void OnTriggerEnter2D(Collider2D collider)
	{
		if ( this.isPostDestroyRequest ) {
			return;
		}
		
		if (m_after_image) {
			return;
		}
		
		// 攻撃対象、攻撃判定でなかったら終了
		if ( ! collider.name.StartsWith( "DmgCannonBullet" ) && !collider.tag.Equals( "WeakPoint" )) {
			return;
		}
		
		// Same target lookup as the base handler, but any valid target sets off the explosion,
		// with no direct damage or hit effects.
		List<UnitBase>	units = new List<UnitBase>(collider.gameObject.GetComponentsInParent<TelvaTixBase>());
		if (units == null || units.Count <= 0) {
			units = new List<UnitBase>(collider.gameObject.GetComponentsInParent<Cannon>());
			if (units == null || units.Count <= 0) {
				return;
			}
		} 

		PlayBombEffect();
	}

	private void PlayBombEffect()
	{
		changeAfterImage();
		PostDestroyRequest();
		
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
		// Only the collision part of the attack info is passed, while the cannonball passes the
		// whole info.
		bomb_base.Init(m_parent_unit, this.m_attack_info.collision, null, false);
	}
}
