/*
 * Shell that can brake to a stop and burst into child shells of the same type, curve downward
 * after a random boost time and fall under its own gravity. It ends at a randomized ground height
 * with an optional impact effect and a spawned unit. SetSpeed and SetMoveVector capture the start
 * speed, start x and start angle that the easing in Run works from. SpawnCluster sets up each
 * child through the same setters and aims it at m_original_vector or along an angle drawn from
 * clusterAngle.
 */
using UnityEngine;

public class UnitShellEnemyCluster : UnitShellEnemyBase 
{
    public Vector2 groundRange = Vector2.zero;
	
	public bool groundLimit = false;
	public Transform groundEffect;
	public Vector2 groundEffectOffset;

	public bool ignoreCollision = false;

	public string explosionPath = "Eff";
	public Vector2 clusterSpeed = Vector2.one;
	public Vector2 clusterAngle = Vector3.zero;

	public float gravity;
	public Vector2 verticalLimiter;

	public Vector2 boostTime;

	public bool spawnUnit;
	public Vector2 spawnUnitAnim;

	private float m_ground_y = OKUtility.BATTLE_FIELD_Y;
	private float m_boost;
	private float m_boost_duration;
	private float m_x_at_start;
	private float m_angle_at_start;

	public float slowDownDuration;
	private float m_speed_at_start;
	private float m_slow_down_timer;

	public Transform cluster;
	public int clusterCount;
	public bool flipCluster;

	private Vector3 m_original_vector;

	protected override void Awake()
	{
		base.Awake();
		// Each shell gets its own ground height, offset by a value in groundRange, and its own
		// boost time.
		m_ground_y += UnityEngine.Random.Range(groundRange.x, groundRange.y);
		m_move_life_time = 1f;
		m_boost = UnityEngine.Random.Range(boostTime.x, boostTime.y);
		m_boost_duration = m_boost;
		m_move_life_time = 20f;
        if(ignoreCollision) {
            shellCollider.enabled = false;
        }
	}

	public virtual void SetSpeed(float _speed)
	{
		InitDefaultFPS();
		// Converted to per-second: 45 at 30 fps gives 1350.
		m_move_speed = _speed * m_default_fps;
		if (slowDownDuration > 0) {
			m_speed_at_start = m_move_speed;
			m_slow_down_timer = slowDownDuration;
		}
	}

	public void SetOriginalMoveVector(Vector3 _move_vector)
	{
		this.m_original_vector = _move_vector;
	}

	public override void SetMoveVector(Vector3 _move_vector)
	{
		base.SetMoveVector (_move_vector);
		m_x_at_start = _move_vector.x;
		m_angle_at_start = transform.localRotation.eulerAngles.z;
	}

	public override void Run()
	{
		if(this.isPostDestroyRequest) {
			return;
		}
		
		base.Run();

		if (slowDownDuration > 0) {
			m_slow_down_timer -= m_dt;
			// Speed eases from its start value down to 0 as the timer runs out; then the shell
			// bursts and stops updating this frame.
			m_move_speed = Easing.Ease(m_speed_at_start, 0, 1f - m_slow_down_timer / slowDownDuration, Easing.EASING_TYPE.OUT);
			if (m_slow_down_timer <= 0) {
				// spawn cluster
				SpawnCluster();
				return;
			}
		}

		if (m_boost > 0) {
			m_boost -= m_dt;
			// t goes from 0 to 1 over the boost. The x motion eases to 0 while the z angle turns
			// toward -90 or 270, depending on which side of 90 it started, and squaring t delays
			// the turn.
			float t = 1f - m_boost / m_boost_duration;
			m_move_vector.x = Easing.Ease(m_x_at_start, 0f, 1f - m_boost / m_boost_duration, Easing.EASING_TYPE.OUT);
			var t_quat = transform.localRotation;
			t_quat.eulerAngles = new Vector3(0, 0, Easing.Ease(m_angle_at_start, m_angle_at_start < 90f ? -90f : 270f, t * t, Easing.EASING_TYPE.IN));
			transform.localRotation = t_quat;

			if (m_boost <= 0) {
				Animator animr = GetComponentInChildren<Animator>();
				if (animr != null) {
					animr.SetTrigger("fall");
				}
			}
		}

		// Gravity changes the direction vector itself, so it is no longer unit length and the
		// distance per frame grows with it; verticalLimiter caps it only when gravity is nonzero.
		m_move_vector.y -= gravity * m_dt;

		if (gravity != 0f) {
			m_move_vector.y = Mathf.Clamp(m_move_vector.y, verticalLimiter.x, verticalLimiter.y);
		}

		if(this.groundLimit && this.transformex.localPositionY < m_ground_y) {
			if (groundEffect) {
				var cloned = Instantiate(groundEffect).transform;
				ABLoader.RestoreInfo( cloned.gameObject, m_parent_unit.GetABPath(), this.explosionPath + groundEffect.name);
				cloned.parent = shellManager.transformex.transform;
				cloned.position = this.transformex.position + (Vector3)groundEffectOffset * transform.lossyScale.x;
				cloned.localScale = Vector3.one;
			}
			PostDestroyRequest();

			// Random.Range on integers excludes the maximum, hence the +1 to make the animation
			// index range inclusive.
			if (spawnUnit) {
				((UnitEnemyZako)m_parent_unit).InitiateBirth(transform.localPosition.x, Random.Range((int)spawnUnitAnim.x, (int)spawnUnitAnim.y + 1));
			}
		}
	}

	private void SpawnCluster() {
		if (cluster != null && clusterCount > 0) {
			for (int i = 0; i < clusterCount; i++) {
				var cloned = Instantiate(cluster).transform;
				ABLoader.RestoreInfo( cloned.gameObject, m_parent_unit.GetABPath(), this.explosionPath + cluster.name);
				cloned.parent = shellManager.transformex.transform;
				cloned.position = new Vector3(transformex.position.x, transformex.position.y, 0f);
				cloned.localScale = Vector3.one;
				var child = cloned.GetComponent<UnitShellEnemyCluster>();

				Vector3 localPos = transform.localPosition;
				localPos.z = 0f;

				var reverser = cloned.GetComponent<EffectReverser>();
				// When the parent faces left, a reversible effect is turned 180 degrees about y
				// and the z positions of its targets are mirrored.
				if (reverser != null && this.m_parent_unit.moveDirection == UnitBase.eMoveDirection.LEFT) {
					cloned.localEulerAngles = new Vector3(cloned.localEulerAngles.x, cloned.localEulerAngles.y + 180, cloned.localEulerAngles.z);
					reverser.m_reverse_target.ForEach(tgt => {
						if (tgt != null) {
							tgt.transform.localPosition = new Vector3(tgt.transform.localPosition.x, tgt.transform.localPosition.y, -tgt.transform.localPosition.z);
						}
					});
				}

				if (child != null) {
					shellManager.AddUnitShell(child);
					child.SetParentUnit(m_parent_unit);
					child.SetDirection(m_parent_unit.moveDirection);
					child.SetRange(m_parent_unit.attackRange);
					child.Init(m_attack_info, this.m_parent_unit.isNoneAtkEffect);
					child.SetOriginalMoveVector(m_original_vector);

					Vector3 t_move_vector;
					float t_angle;
					// A zero clusterAngle aims each child from this shell toward
					// m_original_vector, with the angle measured from the facing direction and
					// made negative when the aim points down; otherwise a random angle rotates the
					// right vector.
					if (clusterAngle.x == 0f && clusterAngle.y == 0f) {
						t_move_vector = (m_original_vector - localPos).normalized;
						t_angle = Vector3.Angle(m_parent_unit.moveDirection == UnitBase.eMoveDirection.LEFT ? Vector3.left : Vector3.right, t_move_vector.normalized);
						if (t_move_vector.y < 0) {
							t_angle = -t_angle;
						}

					} else {
						t_angle = Random.Range(clusterAngle.x, clusterAngle.y);
						t_move_vector = Quaternion.AngleAxis(t_angle, Vector3.forward) * Vector3.right;
						if(flipCluster && this.m_parent_unit.moveDirection == UnitBase.eMoveDirection.LEFT){
							t_move_vector.x = -t_move_vector.x;
						}
					}

					// Rotation is set first because SetMoveVector reads it as the child's starting
					// angle.
					cloned.eulerAngles = new Vector3(0, cloned.localEulerAngles.y, t_angle);
					child.SetMoveVector(t_move_vector);
					// A base speed of 30 is scaled by a random clusterSpeed factor, then by the
					// frame rate in SetSpeed.
					child.SetSpeed(30f * Random.Range(clusterSpeed.x, clusterSpeed.y));
					if (m_unit_locked_on != null) {
						child.SetLockOnTarget(m_unit_locked_on);
					}
				}
			}
		}
		PostDestroyRequest();
	}
}
