/*
 * Collects 2D trigger hits from a unit's attack and cannon colliders and returns them as a
 * deduplicated, ordered target list. The manager is built for a unit or for an AI element's parent
 * unit. It attaches a listener to each matching circle collider, and each listener deactivates its
 * own game object. StartHitCollision activates one collider type and clears the previous hit
 * state. Listeners then filter trigger contacts and report them through AddHitObject,
 * GetHitTargets turns hits not yet returned into one entry per unit, and FinishHitCollision
 * deactivates the colliders again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 衝突イベント検知
/// </summary>
public class CollisionEventListener : MonoBehaviour {
	public enum eColliderType{
		ATTACK,
		CANNON,

		MAX
	}

	UnitBase			m_unit;
	CollisionHitManager	m_manager;
	eColliderType		m_type;
	GameObject			m_this_game_object;
	Rigidbody2D			m_rigidbody;
	Collider2D			m_collider;

	/// <summary>
	/// Fetched on first use and added when missing, since 2D trigger messages need a Rigidbody2D on
	/// at least one side of the contact.
	/// </summary>
	Rigidbody2D p_rigidbody{
		get{
			if(m_rigidbody==null){
				m_rigidbody = GetComponent<Rigidbody2D>();
				if(m_rigidbody==null){
					m_rigidbody = gameObject.AddComponent<Rigidbody2D>();
				}
			}
			return m_rigidbody;
		}
	}

	Collider2D p_collider{
		get{
			if(m_collider==null){
				m_collider = GetComponent<Collider2D>();
			}
			return m_collider;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(CollisionHitManager _manager, UnitBase _unit, eColliderType _type) {
		m_manager = _manager;
		m_unit = _unit;
		m_type = _type;
		m_this_game_object = base.gameObject;
		// Kinematic and fully frozen, so the body follows only its transform and is never pushed
		// by physics.
		p_rigidbody.isKinematic = true;
		p_rigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;
		p_rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
		// Listeners start inactive and are switched on only through StartHitCollision.
		SetEnable(false);
		
		p_collider.isTrigger = true;
	}

	/// <summary>
	/// 当たり判定の有効/無効設定
	/// </summary>
	public void SetEnable(bool _enable) {
		// Toggles the whole game object, so the collider and this component stop receiving
		// triggers together. Without a Collider2D nothing changes.
		if (p_collider != null) {
			m_this_game_object.SetActive(_enable);
		}
	}
	
	/// <summary>
	/// 判定
	/// </summary>
	private void OnTriggerEnter2D(Collider2D _collider) {
		// Contacts that arrive before Init has set the owning unit are ignored.
		if (m_unit == null) {
			return;
		}
		var unit = _collider.GetComponentInParent<UnitBase>();
		if (unit != null) {
			if (m_type == eColliderType.ATTACK) {
				// A TelvaTixBase owner registers attack hits only while in the ATTACK_EXEC,
				// ATTACK_WAIT or SM_EXEC state.
				if(this.m_unit is TelvaTixBase){
					var p = (TelvaTixBase)this.m_unit;
					if(!p.IsActionState(TelvaTixBase.eState.ATTACK_EXEC)
							&& !p.IsActionState(TelvaTixBase.eState.ATTACK_WAIT)
							&& !p.IsActionState(TelvaTixBase.eState.SM_EXEC)
					) return;
				}

				// Only colliders whose name starts with DmgCannonBullet or that are tagged
				// WeakPoint count as hittable.
				if (!_collider.name.StartsWith("DmgCannonBullet") && !_collider.tag.Equals("WeakPoint")) {
					return;
				}

				if (this.m_unit.lifeHp <= 0) {
					return;
				}

				// Non-enemy owners skip TelvaTixBase and Cannon units, and enemy owners skip
				// UnitEnemyBase units.
				if (!m_unit.isEnemy && unit is TelvaTixBase) {
					return;
				}
				if (!m_unit.isEnemy && unit is Cannon) {
					return;
				}
				if (m_unit.isEnemy && unit is UnitEnemyBase) {
					return;
				}

			} else if (m_type == eColliderType.CANNON) {
				// Cannon colliders also accept objects with the battle block tag, but skip cannons
				// and the owning unit itself.
				if (!_collider.name.StartsWith("DmgCannonBullet") && !_collider.tag.Equals("WeakPoint") && !_collider.tag.Equals(OKUtility.TAG_NAME_BATTLE_BLOCK)) {
					return;
				}

				if (this.m_unit.lifeHp <= 0) {
					return;
				}
				
				if (unit is Cannon) {
					return;
				}
				
				if (unit.gameObject == m_unit.gameObject) {
					return;
				}
			}
			
			m_manager.AddHitObject(_collider, p_collider);

		} else {
			// A contact with no unit among its parents only fires a StageObjectHitEvent found on
			// the same object; the collider type plays no part here.
			var evt = _collider.GetComponent<StageObjectHitEvent>();
			if (evt == null) {
				return;
			}
			evt.Reaction();
		}
	}
}

/// <summary>
/// 衝突マネージャ
/// </summary>
public class CollisionHitManager {
	
	const string ATTACK_COLLIDER_NAME = "AtkBattleNormal";
	const string CANNON_COLLIDER_NAME = "AtkCannonBullet";
	
	/// <summary>
	/// Pairs the touched collider with the listener's own collider that touched it.
	/// </summary>
	class HitObj {
		public Collider2D target;
		public Collider2D own;
		
		public HitObj(Collider2D _target, Collider2D _own) {
			target = _target;
			own = _own;
		}
	}
	
	public class HitTarget {
		public Collider2D obj;
		public Collider2D own_obj;
		public UnitBase unit;
		public Transform trs_obj;
		public Transform trs_own_obj;
		
		public HitTarget(Collider2D _obj, Collider2D _own, UnitBase _unit) {
			obj = _obj;
			own_obj = _own;
			unit = _unit;
			trs_obj = _obj.transform;
			trs_own_obj = _own.transform;
		}
		
		public HitTarget() {
		}
	}

	/// <summary>
	/// Holds one list per collider type, created in the constructor for every value below MAX.
	/// </summary>
	Dictionary<CollisionEventListener.eColliderType, List<CollisionEventListener>> m_listeners;
	List<HitObj> 										m_hit_objects;
	List<UnitBase>										m_hit_targets;
	/// <summary>
	/// Hits already turned into targets, so repeated GetHitTargets calls within one activation
	/// return only new hits.
	/// </summary>
	List<HitObj>										m_finish_hit_objects;
	UnitBase											m_target;
	int	m_hit_count;
	bool m_index_from_collision;
	
	public bool indexFromCollision { get { return m_index_from_collision; } }
	public int hitCount { get { return m_hit_count; } }
	public int hitObjectsCount { get { return m_hit_objects.Count; } }
	
	/// <summary>
	/// ユニット用初期化
	/// </summary>
	public CollisionHitManager(UnitBase _target) {
		m_target = _target;
		
		// 攻撃用・カノン用の当たり判定情報を走査
		m_listeners = new Dictionary<CollisionEventListener.eColliderType, List<CollisionEventListener>>();
		for (int i = 0; i < (int)CollisionEventListener.eColliderType.MAX; i++) {
			m_listeners[(CollisionEventListener.eColliderType)i] = new List<CollisionEventListener>();
		}

		m_hit_objects = new List<HitObj>();
		m_hit_targets = new List<UnitBase>();
		m_finish_hit_objects = new List<HitObj>();

		var objs = new List<Collider2D>();
		// Inactive children are included, so colliders hidden at construction time still get
		// listeners.
		objs.AddRange(_target.gameObject.GetComponentsInChildren<CircleCollider2D>(true));
		
		objs.FindAll(
			(x) =>{
				return x.name.Contains(ATTACK_COLLIDER_NAME);
			}
		).ForEach((col)=> {
			var listener = col.gameObject.AddComponent<CollisionEventListener>();
			listener.Init(this, _target, CollisionEventListener.eColliderType.ATTACK);
			m_listeners[CollisionEventListener.eColliderType.ATTACK].Add(listener);
		});
		
		objs.FindAll(
			(x) =>{
				return x.name.Contains(CANNON_COLLIDER_NAME);
			}
		).ForEach((col) =>{
			var listener = col.gameObject.AddComponent<CollisionEventListener>();
			listener.Init(this, _target, CollisionEventListener.eColliderType.CANNON);
			m_listeners[CollisionEventListener.eColliderType.CANNON].Add(listener);
		});
	}
	
	/// <summary>
	/// 要素用初期化
	/// </summary>
	public CollisionHitManager(AIElement _target) {
		// Listeners report for the element's parent unit, so hits and distances are measured
		// against that unit.
		m_target = _target.parent.GetUnit();
		
		// 攻撃用・カノン用の当たり判定情報を走査
		m_listeners = new Dictionary<CollisionEventListener.eColliderType, List<CollisionEventListener>>();
		for (int i = 0; i < (int)CollisionEventListener.eColliderType.MAX; i++) {
			m_listeners[(CollisionEventListener.eColliderType)i] = new List<CollisionEventListener>();
		}

		m_hit_objects = new List<HitObj>();
		m_hit_targets = new List<UnitBase>();
		m_finish_hit_objects = new List<HitObj>();

		var objs = new List<Collider2D>();
		objs.AddRange(_target.gameObject.GetComponentsInChildren<CircleCollider2D>(true));
		
		objs.FindAll(
			(x) =>{
				return x.name.Contains(ATTACK_COLLIDER_NAME);
			}
		).ForEach((col)=> {
			var listener = col.gameObject.AddComponent<CollisionEventListener>();
			listener.Init(this, m_target, CollisionEventListener.eColliderType.ATTACK);
			m_listeners[CollisionEventListener.eColliderType.ATTACK].Add(listener);
		});
		
		objs.FindAll(
			(x) =>{
				return x.name.Contains(CANNON_COLLIDER_NAME);
			}
		).ForEach((col) =>{
			var listener = col.gameObject.AddComponent<CollisionEventListener>();
			listener.Init(this, m_target, CollisionEventListener.eColliderType.CANNON);
			m_listeners[CollisionEventListener.eColliderType.CANNON].Add(listener);
		});
	}
	
	/// <summary>
	/// 当たり対象収集
	/// </summary>
	public virtual List<HitTarget> GetHitTargets() {
		var ret = new List<HitTarget>();
		
		//当たり相手を生成
		for (int i = 0, max = hitObjectsCount; i < max; i++) {
			// Each stored hit is processed once. A second collider belonging to an already
			// returned unit is marked finished but yields no new entry.
			if (m_hit_objects[i] != null && !m_finish_hit_objects.Contains(m_hit_objects[i])) {
				m_finish_hit_objects.Add(m_hit_objects[i]);
				var target = m_hit_objects[i].target.gameObject.GetComponentInParent<UnitBase>();
				
				//重複しないようにする
				if (!m_hit_targets.Contains(target)) {
					ret.Add(new HitTarget(m_hit_objects[i].target, m_hit_objects[i].own, target));
					m_hit_targets.Add(target);
				}
			}
		}

		var distance_a = 0.0f;
		var distance_b = 0.0f;
		//コアユニットをなんとしても最後に設定
		ret.Sort(
			(HitTarget a, HitTarget b) => {
				//コアを後ろに
				if (a.unit.isCoreUnit) {
					return 1;
				}
				if (b.unit.isCoreUnit) {
					return -1;
				}
				//距離が近い順
				distance_a = Mathf.Min(Mathf.Abs(a.unit.globalMinX - m_target.globalMaxX), Mathf.Abs(a.unit.globalMaxX - m_target.globalMinX));
				distance_b = Mathf.Min(Mathf.Abs(b.unit.globalMinX - m_target.globalMaxX), Mathf.Abs(b.unit.globalMaxX - m_target.globalMinX));
				return distance_a.CompareTo(distance_b);
			}
		);

		return ret;
	}
	
	/// <summary>
	/// 当たり判定追加
	/// </summary>
	public void AddHitObject(Collider2D _obj, Collider2D _own) {
		var init = true;
		
		for (int i = 0, max = hitObjectsCount; i < max; i++) {
			// Duplicates are detected by the touched collider alone, so a later contact from
			// another own collider keeps the first pairing.
			if (m_hit_objects[i].target == _obj) {
				init = false;
				break;
			}
		}
		
		if (init) {
			m_hit_objects.Add(new HitObj(_obj, _own));
		}
	}
	
	/// <summary>
	/// 当たり判定開始
	/// </summary>
	public void StartHitCollision(CollisionEventListener.eColliderType _type, bool _index_from_collision = false) {
		var hitCollision = m_listeners[_type];
		 
		for (int i = 0, max = hitCollision.Count; i < max; i++) {
			hitCollision[i].SetEnable(true);
		}
		
		// Clearing resets the per-activation state, so a unit hit in an earlier activation can be
		// returned again.
		m_hit_objects.Clear();
		m_hit_targets.Clear();
		m_finish_hit_objects.Clear();
		m_hit_count = 0;
		// Only exposed to callers through indexFromCollision; this class does not read it.
		m_index_from_collision = _index_from_collision;
	}
	
	/// <summary>
	/// 当たり判定終了
	/// </summary>
	public void FinishHitCollision(CollisionEventListener.eColliderType _type) {
		var hitCollision = m_listeners[_type];
		
		for (int i = 0, max = hitCollision.Count; i < max; i++) {
			hitCollision[i].SetEnable(false);
		}
	}
	
	/// <summary>
	/// hitCount is reset by StartHitCollision and rises only through this call.
	/// </summary>
	public void IncHitCount(int _value = 1) {
		m_hit_count += _value;
	}
}
