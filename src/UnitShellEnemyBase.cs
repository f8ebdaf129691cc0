/*
 * Common behaviour of enemy projectiles. Awake ensures a circle collider and a kinematic
 * Rigidbody2D, and the Set* methods store direction, range, parent and lock-on after spawning. Run
 * moves the shell along m_move_vector until a timer or distance limit requests destruction.
 * OnTriggerEnter2D turns contact with a player-side target into damage computed by the parent unit
 * and plays hit effects. It then destroys the shell, lets it fly on, or hands off to a second
 * shell prefab that inherits its state through TransferFromFirstShell. Once m_after_image is set,
 * the shell stops moving and reacting and vanishes after m_after_image_time.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitShellEnemyBase : UnitShellBase
{
    public         GameObject secondShellEffect;
    public         GameObject disappearEffect;
    public         GameObject hitEffect;
    public         string     effectPath = "Eff/";
    protected      float      m_move_speed = 900f;
    protected      float      m_move_life_time = 5f;
    protected UnitBase.eMoveDirection  m_move_dir;
    protected      float      m_attack_range;
    protected      float      m_destroy_distance;
    protected      float      m_pre_attack_power;
    protected      Vector3    m_lpos_start;
    protected Vector3 m_move_vector;
    public         bool       penetrate;
    public         bool       forceStraight;
    public         bool       penetrateWithoutDamage;
    public         int        maxDistanceAfterHit = 250;
    protected      bool       m_first_hit;
    protected      Vector2    m_first_hit_pos;
    protected      CircleCollider2D shellCollider;
    protected      UnitBase   m_parent_unit;
    protected      bool       m_after_image;
    protected      float      m_after_image_time = 0.3f;
    protected      float      m_base_line;
    /// <summary>
    /// Units already damaged by this penetrating shell. It stays null until the first hit, so
    /// non-penetrating shells skip the duplicate check.
    /// </summary>
    protected      List<UnitBase>   m_hit_units;
    protected      UnitBase   m_unit_locked_on;

	protected virtual void Awake()
	{
		this.m_is_enemy_shell = true;
		this.shellCollider = GetComponentInChildren<CircleCollider2D>();
		if (this.shellCollider == null)
		{
			this.shellCollider = gameObject.AddComponent<CircleCollider2D>();
			this.shellCollider.radius = 32f;
		}
		Rigidbody2D component = GetComponentInChildren<Rigidbody2D>();
		if (component == null)
		{
			component = gameObject.AddComponent<Rigidbody2D>();
		}
		// Kinematic, so physics does not move the shell; its position is set only by Run.
		component.isKinematic = true;
	}

	public override void Run()
	{
		base.Run();

		if (isPostDestroyRequest) {
			return;
		}
		
		if (m_after_image)
		{
			m_after_image_time -= m_dt;
			if (m_after_image_time < 0)
			{
				this.PostDestroyRequest();
				this.PlayDisappearEffect();
			}
			return;
		}
		if (m_first_hit) {
			// Does not return after requesting destruction, so the shell still moves once more
			// this frame.
			Vector2 diff = m_first_hit_pos - (Vector2)transformex.localPosition;
			if (diff.magnitude > this.maxDistanceAfterHit)
			{
				this.PostDestroyRequest();
				this.PlayDisappearEffect();
			}
		}
		
		float t_move_speed = m_move_speed * m_dt;
		var t_pos = this.transformex.localPosition;
		t_pos.x += m_move_vector.x * t_move_speed;
		t_pos.y += m_move_vector.y * t_move_speed;
		this.transformex.localPosition = t_pos;
		
		// A lifetime of zero or less disables this timeout; otherwise it ends with the disappear
		// effect.
		if (m_move_life_time > 0)
		{
			m_move_life_time -= m_dt;
			if (m_move_life_time <= 0)
			{
				PostDestroyRequest();
				this.PlayDisappearEffect();
			}
		}
		
		if (!penetrate) {
			// Only horizontal distance counts: with range 500 the shell is removed 2000 units from
			// the start SetRange recorded, without a disappear effect.
			if (Mathf.Abs(transformex.localPosition.x - m_lpos_start.x) > m_destroy_distance)
			{
				PostDestroyRequest();
			}
		}
	}

	public virtual void SetMoveVector(Vector3 _move_vector)
	{
		if (forceStraight) {
			_move_vector.y = 0f;
		}
		// Normalized so that speed alone sets the distance per second; with forceStraight, a
		// purely vertical input becomes zero and the shell stands still.
		this.m_move_vector = _move_vector.normalized;
	}

	public virtual void SetDirection(UnitBase.eMoveDirection _move_dir)
	{
		this.m_move_dir = _move_dir;
	}

	public virtual void SetRange(float _attack_range)
	{
		this.m_attack_range = _attack_range;
		// The start position is taken here, so SetRange has to follow placement of the shell.
		this.m_lpos_start = this.transformex.localPosition;
		this.m_destroy_distance = Mathf.Abs(_attack_range * 4f);
	}

	public virtual void SetPreAttackPower(float _pre_attack_power)
	{
		this.m_pre_attack_power = _pre_attack_power;
	}

	public virtual void SetParentUnit(UnitBase _parent)
	{
		this.m_parent_unit = _parent;
	}

	public virtual void SetBaseLine(float _base_line)
	{
		this.m_base_line = _base_line;
	}

	public virtual void OnTriggerEnter2D(Collider2D collider)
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
		
		// TelvaTixBase parents of the collider are looked up first, falling back to Cannon
		// parents; if neither is found, the contact is ignored.
		List<UnitBase>	t_target = new List<UnitBase>(collider.gameObject.GetComponentsInParent<TelvaTixBase>());
		
		if (t_target == null || t_target.Count <= 0) {
			t_target = new List<UnitBase>(collider.gameObject.GetComponentsInParent<Cannon>());
			if (t_target == null ||  t_target.Count <= 0) {
				return;
			}
		} 

		this.m_is_hit = true;
		// Removes every target already hit, matched by unitId, and remembers the new ones, so a
		// penetrating shell damages each unit once.
		if (this.m_hit_units != null) {
			for (int i = 0; i < this.m_hit_units.Count; i++) {
				UnitBase same_unit = t_target.Find(u => u.unitId == m_hit_units[i].unitId);
				if (same_unit != null) {
					t_target.Remove(same_unit);
				}
			}
			if (t_target.Count > 0) {
				m_hit_units.AddRange (t_target);
			}
		}

		if (m_unit_locked_on != null) {
			// A locked-on shell ignores contacts that do not include its target.
			bool flg = t_target.IndexOf(m_unit_locked_on) >= 0;
			if(!flg) {
				return;
			}
		}

		foreach( UnitBase unit in t_target ) {
			if (m_unit_locked_on != null && unit != m_unit_locked_on) {
				continue;
			}
			if (this.m_parent_unit != null) 
			{
				// A target in a no-damage state ends the whole handler, so no hit effects play and
				// the shell is neither destroyed nor passed on.
				if(unit.IsStateNoDamage())
					return;
				
				UnitBase.DamageInfo computed_damage = this.m_parent_unit.CalcDamageValue(m_attack_info, unit);
				
				// ダメージを与える
				computed_damage.main_attacker = this.m_parent_unit;
				computed_damage.hit_position = transformex.position;
				unit.Damaged( computed_damage );

				if(m_battle_sound_controller) m_battle_sound_controller.PlayBattleSEAll();
			}
		}

		// Hit effects run for every remaining target, including ones skipped above for the lock-on
		// and ones hit while there is no parent to deal damage.
		foreach(UnitBase unit in t_target) {
			// ヒットエフェクト
			unit.PostDamage();
			this.PlayHitEffect(unit);
		}
		
		// 貫通
		if(penetrate) {
			// Only the first penetrating hit hands off to a second shell; later contacts just deal
			// damage.
			if( m_first_hit ) {
				return;
			}
			m_first_hit = true;
			m_first_hit_pos = this.transformex.localPosition;
			// The same list object becomes the hit record, so later contacts extend it.
			m_hit_units = t_target;
			this.TransferToSecondShell();
		}
		// 貫通によるダメージ判定なしを行う
		else if(penetrateWithoutDamage) {
			Destroy( GetComponent<Rigidbody2D>() );
		}
		
		// それ以外
		else {
			PostDestroyRequest();
		}
	}

	protected void changeAfterImage() {
		m_after_image = true;
		// The body is removed as well, and Run then only counts down m_after_image_time.
		Destroy( GetComponent<Rigidbody2D>() );
	}
	
	public void TransferFromFirstShell(Vector3 _move_vector, UnitBase.eMoveDirection _move_dir, float _attack_range, float _pre_attack_power, UnitBase _parent, float _base_line, float _move_life_time, Vector3 _lpos_start, AttackInfo _attackInfo, List<UnitBase> _hit_units)
	{
		m_hit_units = _hit_units;
		m_move_vector = _move_vector;
		m_move_dir = _move_dir;
		// SetRange resets m_lpos_start to this shell's position, so the original start is written
		// back below to keep the destroy distance measured from the first launch.
		SetRange(_attack_range);
		m_pre_attack_power = _pre_attack_power;
		m_parent_unit = _parent;
		m_base_line = _base_line;
		m_move_life_time = _move_life_time;
		// The hand-off point counts as the first hit, so maxDistanceAfterHit is measured from
		// here.
		m_first_hit_pos = transformex.localPosition;
		m_lpos_start = _lpos_start;
		m_first_hit = true;
		Init(_attackInfo);
	}

	protected virtual void TransferToSecondShell()
	{
		if (secondShellEffect == null) {
			return;
		}
		GameObject obj = GameObject.Instantiate(this.secondShellEffect);
		ABLoader.RestoreInfo( obj, m_parent_unit.GetABPath(), effectPath + secondShellEffect.name);
		var focus_shell = obj.GetComponent<UnitShellEnemyBase>();
		// Without the shell component, the instantiated object is left as is and this shell is not
		// marked for destruction.
		if (focus_shell == null) {
			return;
		}
		// Assigning a parent keeps world rotation, so the prefab's local angles are saved and
		// restored around it.
		var angles = obj.transform.localEulerAngles;
		obj.transform.parent = effectGenerator.transformex.transform;
		obj.transform.localEulerAngles = angles;
		obj.transform.position = this.transformex.position;
		obj.transform.localScale = m_parent_unit.transformex.localScale;
		
		focus_shell.TransferFromFirstShell(m_move_vector, m_move_dir, m_attack_range, m_pre_attack_power, m_parent_unit, m_base_line, m_move_life_time, m_lpos_start, m_attack_info, m_hit_units);
		this.shellManager.AddUnitShell(focus_shell);
		PostDestroyRequest();
	}

	public void SetLockOnTarget(UnitBase unit) {
		m_unit_locked_on = unit;
	}

	private void PlayDisappearEffect()
	{
		if (disappearEffect == null) {
			return;
		}
		GameObject obj = GameObject.Instantiate(this.disappearEffect);
		ABLoader.RestoreInfo( obj, m_parent_unit.GetABPath(), effectPath + disappearEffect.name);

		var angles = obj.transform.localEulerAngles;
		obj.transform.parent = effectGenerator.transformex.transform;
		obj.transform.localEulerAngles = angles;
		obj.transform.position = this.transformex.position;
		obj.transform.localScale = m_parent_unit.transformex.localScale;
		obj.transform.rotation = transform.rotation;
	}

	private void PlayHitEffect(UnitBase unit)
	{
		if (hitEffect == null) {
			return;
		}
		GameObject obj = GameObject.Instantiate(this.hitEffect);
		if (m_parent_unit != null) {
			ABLoader.RestoreInfo( obj, m_parent_unit.GetABPath(), effectPath + hitEffect.name);
		}

		var angles = obj.transform.localEulerAngles;
		obj.transform.parent = effectGenerator.transformex.transform;
		obj.transform.localEulerAngles = angles;
		obj.transform.position = new Vector3(unit.transformex.position.x, this.transformex.position.y, this.transformex.position.z);
		obj.transform.localScale = transformex.localScale;
		obj.transform.rotation = transform.rotation;
	}
}
