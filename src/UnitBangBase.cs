/*
 * A hit area spawned by a unit. On Awake it gathers every child 2D collider, adding a radius-32
 * circle if there are none, and makes sure a kinematic Rigidbody2D exists. One of the Init
 * overloads then binds the parent unit and its attack data. If the duplicate flag is set and the
 * parent's ability check passes, Init also spawns one offset copy, initialised with duplication
 * off so copies don't chain. The third Init adds a timer that Update counts down before disabling
 * all colliders. Trigger handling is left to subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitBangBase : IUnitBase
{
	protected List<Collider2D> m_bangColliders = new List<Collider2D>();
	protected List<UnitBase> m_hit_unit_list = new List<UnitBase>();

	protected GameClass.UnitAttackCollision m_atk_collision;
	protected GameClass.SpeciesKiller m_species_killer;
	protected int m_hit_count;

	//! 発生元のユニット
	protected UnitBase m_parent_unit;
	private Rigidbody2D m_rigidbody;

	//! 自己消滅関連
	private bool	 m_shouldKillCollider = false;
	/// <summary>
	/// Seconds left before the colliders are disabled. It only counts down while
	/// m_shouldKillCollider is set.
	/// </summary>
	private float	 m_colliderKillTime = 0.0f;

	protected AttackInfo	m_attack_info;
	public  AttackInfo		attackInfo			{ get { return m_attack_info; } }
	
	private void Awake()
	{
		// Passing true also collects colliders on inactive children. The list is filled in place.
		base.GetComponentsInChildren<Collider2D>(true, m_bangColliders);
		if (m_bangColliders.Count == 0)
		{
			Debug.LogWarning("Error: shellCollider is null. " + this);
			var sphere = base.gameObject.AddComponent<CircleCollider2D>();
			sphere.radius = 32f;
			m_bangColliders.Add(sphere);
		}

		m_rigidbody = base.gameObject.GetComponent<Rigidbody2D>();
		if (m_rigidbody == null)
		{
			m_rigidbody = base.gameObject.AddComponent<Rigidbody2D>();
		}
		// Kinematic, so the body moves only with its transform and never under physics. Run sets
		// this again.
		m_rigidbody.isKinematic = true;
		
		m_hit_count = 0;
	}
	
	public void Enable()
	{
		foreach (Collider2D collider_circle in m_bangColliders)
		{
			collider_circle.enabled = true;
		}
	}

	/// <summary>
	/// Leftmost collider edge relative to the object, never above 0.
	/// </summary>
	public float GetLeftOffset()
	{
		float leftOffset = 0;

		// A box's left edge is offset.x minus half its width, and a circle's is offset.x minus its
		// radius. Other collider types use plain offset.x. For example, a box at offset 10 with
		// width 40 gives -10. Starting from 0 means edges right of the origin report 0.
		for (int i = 0, size = m_bangColliders.Count; i < size; ++i)
		{
			float offset = m_bangColliders[i].offset.x;
			if (m_bangColliders[i] is BoxCollider2D)
			{
				offset -= ((BoxCollider2D)m_bangColliders[i]).size.x * 0.5f;	
			}

			if (m_bangColliders[i] is CircleCollider2D)
			{
				offset -= ((CircleCollider2D)m_bangColliders[i]).radius;
			}

			if (leftOffset > offset)
			{
				leftOffset = offset;
			}
		}
		
		return leftOffset;
	}
	
	/// <summary>
	/// Takes the largest width and the largest height separately across box and circle colliders,
	/// so they can come from different colliders. For example, a 40x10 box and a radius-8 circle
	/// give (40,16). Other collider types are ignored.
	/// </summary>
	public Vector2 GetColliderSizeMax()
	{
		Vector2 size = new Vector2(0, 0);
		
		for (int i = 0, size_ = m_bangColliders.Count; i < size_; ++i)
		{
			if (m_bangColliders[i] is BoxCollider2D)
			{
				Vector2 boxSize = ((BoxCollider2D)m_bangColliders[i]).size;
				if (size.x < boxSize.x)
				{
					size.x = boxSize.x;
				}
				if (size.y < boxSize.y)
				{
					size.y = boxSize.y;
				}
			}
			
			if (m_bangColliders[i] is CircleCollider2D)
			{
				float circleSize = ((CircleCollider2D)m_bangColliders[i]).radius * 2;
				if (size.x < circleSize)
				{
					size.x = circleSize;
				}
				if (size.y < circleSize)
				{
					size.y = circleSize;
				}
			}
		}
		
		return size;
	}

	//**functions
	public override void Run()
	{
		if (m_rigidbody)
		{
			m_rigidbody.isKinematic = true;
		}
	}
	
	//! 更新
	public virtual void Update()
	{
		if (m_shouldKillCollider)
		{
			// Counts down each frame. Once the timer reaches zero every collider is disabled, and
			// this repeats on each later frame because the flag stays set.
			m_colliderKillTime -= Time.deltaTime;
			if (m_colliderKillTime <= 0.0f)
			{
				for (int i = 0, size = m_bangColliders.Count; i < size; ++i)
				{
					m_bangColliders[i].enabled = false;
				}
			}
		}
	}
	
	//! 初期化
	public virtual void Init(UnitBase _parent, GameClass.UnitAttackCollision _collision = null, GameClass.SpeciesKiller _species_killer = null, bool _duplicate = false)
	{
		// A null parent leaves every field untouched.
		if (_parent == null)
		{
			return;
		}

		m_parent_unit = _parent;
		// Wraps the single collision in a new AttackInfo that carries the parent's no-effect flag.
		m_attack_info = new AttackInfo( new List<GameClass.UnitAttackCollision>() {_collision}, 0, m_parent_unit.isNoneAtkEffect, null );
		m_atk_collision = _collision;
		m_species_killer = _species_killer;

		// A copy is made only when duplication was asked for and the parent's ability call returns
		// true.
		if (m_parent_unit != null && _duplicate && m_parent_unit.AbilityProc_CreateBangDuplicate())
		{
			var duplicate = (GameObject)GameObject.Instantiate(this.gameObject);
			duplicate.transform.parent = transformex.transform.parent;
			duplicate.transform.localEulerAngles = Vector3.zero;
			duplicate.transform.localScale = Vector3.one;
			Vector3 pos = transformex.localPosition;
			// The copy is pushed half the widest collider width to one side, picked by comparing
			// the parent's local x with the copy's. For example, a widest collider of 64 with the
			// copy on the parent's right adds +32.
			float dirVal = m_parent_unit.transformex.localPosition.x < duplicate.transform.localPosition.x ? 1f : -1f;
			pos.x += dirVal * (GetColliderSizeMax().x * 0.5f);
			duplicate.transform.localPosition = pos;
			var bang = duplicate.GetComponent<UnitBangBase>();
			// Duplicate is passed as false so the copy cannot spawn further copies.
			bang.Init(_parent, _collision, _species_killer, false);			
		}
	}

	//! 初期化
	public virtual void Init(UnitBase _parent, AttackInfo _attack_info, GameClass.SpeciesKiller _species_killer = null, bool _duplicate = false)
	{
		if (_parent == null)
		{
			return;
		}
		
		m_parent_unit = _parent;
		// Works on the object returned by CloneByShallow, then overrides that object's no-effect
		// flag from the parent.
		m_attack_info = _attack_info.CloneByShallow();
		m_attack_info.isNoneEffect = m_parent_unit.isNoneAtkEffect;
		m_atk_collision = m_attack_info.collision;
		m_species_killer = _species_killer;
		
		if (m_parent_unit != null && _duplicate && m_parent_unit.AbilityProc_CreateBangDuplicate())
		{
			var duplicate = (GameObject)GameObject.Instantiate(this.gameObject);
			duplicate.transform.parent = transformex.transform.parent;
			duplicate.transform.localEulerAngles = Vector3.zero;
			duplicate.transform.localScale = Vector3.one;
			Vector3 pos = transformex.localPosition;
			float dirVal = m_parent_unit.transformex.localPosition.x < duplicate.transform.localPosition.x ? 1f : -1f;
			pos.x += dirVal * (GetColliderSizeMax().x * 0.5f);
			duplicate.transform.localPosition = pos;
			var bang = duplicate.GetComponent<UnitBangBase>();
			bang.Init(_parent, _attack_info, _species_killer, false);			
			// This Init overload does not set the kill timer, so the copy receives it here and
			// disappears on the same schedule.
			bang.m_shouldKillCollider = m_shouldKillCollider;
			bang.m_colliderKillTime = m_colliderKillTime;
		}
	}

	//! 初期化
	public virtual void Init(UnitBase _parent, AttackInfo _attack_info, float colliderKillTime, GameClass.SpeciesKiller _species_killer = null, bool _duplicate = false)
	{
		// The kill timer is set before the base Init, so copies made there get it too.
		m_shouldKillCollider = true;
		m_colliderKillTime = colliderKillTime;
		Init(_parent, _attack_info, _species_killer, _duplicate);
	}

	//! 当たり判定（トリガー）
	public virtual void OnTriggerEnter2D(Collider2D collider)
	{}
}
