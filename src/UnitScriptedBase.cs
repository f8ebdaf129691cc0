/*
 * Drives a script-controlled enemy unit. Init builds the unit, loads an AI script into a new
 * AIBrain and hands the brain this object, which exposes AIBrain.IAIApi and many public helpers
 * for registering attacks, choosing targets, moving, flying and playing animations. Each Run
 * rebuilds the list of valid player targets, runs the brain and child AIElements, advances the
 * eased move and fly tweens and syncs the hidden state. Attacks and their target filters are kept
 * in two parallel lists indexed by m_current_action, so an attack must be added before its range,
 * target type or selection is set. Damaged picks the hit part group, plays hit effects, handles
 * shields and kills, and finally forwards the hit to the brain.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitScriptedBase : UnitEnemyBase, AIBrain.IAIApi {
	/// <summary>
	/// Group codes read by SetTarget, which subtracts 6 from its argument before casting, so 6, 7
	/// and 8 select CLOSE, RANGE and ALL.
	/// </summary>
	public enum TargetGroupType {
		CLOSE,
		RANGE,
		ALL
	}

	/// <summary>
	/// Ranking applied by SearchAttackTarget once the candidate list is built; CLOSEST and CANNON
	/// fall to the default branch and keep the distance order.
	/// </summary>
	public enum TargetSelectionMethod {
		RANDOM,
		CLOSEST,
		ATTACK,
		SITUATION,
		CANNON
	}

	/// <summary>
	/// Target rule for one attack, stored at the same index as its action in m_actions. jobPriority
	/// is a bit mask over job type numbers; exclusive and includeFlying decide whether non-priority
	/// or flying units may be picked.
	/// </summary>
	public class AttackTargetFilter {
		public int minRange;
		public int maxRange;
		public int jobPriority;
		public bool exclusive;
		public bool includeFlying;

		public AttackTargetFilter(int range) {
			maxRange = range;
		}

		/// <summary>
		/// Tests bit jobType of the mask, so jobType 3 is checked against the value 8.
		/// </summary>
		public bool IsPriority(int jobType) {
			return (jobPriority & (1 << jobType)) != 0;
		}

		public void AddPriority(int jobType) {
			// The & 0x1f keeps the shift inside the 32 bits of an int, so job 33 sets the same bit
			// as job 1.
			jobPriority |= (1 << (jobType & 0x1f));
		}

		public void SetRange(int min, int max) {
			minRange = min;
			maxRange = max;
		}
	}

	[System.Serializable]
	public class AttackTarget {
		public UnitBase target;
		public AttackTargetStatus[] status;

		public AttackTarget(int attackCount) {
			status = new AttackTargetStatus[attackCount];
			for (int i = 0; i < attackCount; ++i) {
				status[i] = new AttackTargetStatus();
			}
		}

		/// <summary>
		/// Best quality among all of this unit's attack statuses, or 0 when no attack can use it.
		/// </summary>
		public int GetQuality() {
			int qual = 0;
			int q = 0;
			for (int i = 0, count = status.Length; i < count; ++i) {
				q = status[i].GetQuality();
				if (q > qual) {
					qual = q;
				}
			}

			return qual;
		}
	}

	[System.Serializable]
	public class AttackTargetStatus {
		public bool available;
		public bool priority;
		public bool needMove;
		public bool needFlip;
		public int needBackStep;

		public AttackTargetStatus() {
		}

		/// <summary>
		/// Unavailable scores 0; otherwise 10, plus 60 for priority, 10 if no move is needed, 10 if
		/// no flip is needed, and up to 10 from needBackStep. Mathf.Lerp clamps its fraction, so a
		/// backstep of 250 adds 5 and 500 or more adds the full 10. An available priority target
		/// that needs a move but no flip or backstep scores 10 + 60 + 10 = 80; the highest possible
		/// is 100.
		/// </summary>
		public int GetQuality() {
			if (!available) {
				return 0;
			}

			int quality = 10;
			if (priority) {
				quality += 60;
			}
			if (!needMove) {
				quality += 10;
			}
			if (!needFlip) {
				quality += 10;
			}

			quality += (int)Mathf.Lerp(0f, 10f, Mathf.Abs(needBackStep) / 500f);

			return quality;
		}
	}

	/// <summary>
	/// Height offset added to base_pos_y while flying or floating is on; set together with
	/// base_pos_y by SetFlyPosition.
	/// </summary>
	private float m_basic_local_position_y;
	private float base_pos_y; //local positionから座標を決定する場合、スペシャルムーブ時に、強制呼び戻しされて動きがおかしくなるのを防止するために追加
	/// <summary>
	/// Mirrors the animator's lock flag; Init sets it on the last wave and PlayIntro clears it.
	/// </summary>
	public bool m_locked = false;
	public UnitBase m_main_target;
	/// <summary>
	/// Filter i belongs to action i in m_actions.
	/// </summary>
	private List<AttackTargetFilter> m_attack_filters;
	private bool[] m_attack_availability;
	private bool m_can_be_destroyed = false;
	protected AIBrain m_brain;

	/// <summary>
	/// Actions registered through AddAttack, AddThrow and AddDummy; m_current_action indexes this
	/// list and m_attack_filters alike and is set by SetAction.
	/// </summary>
	private List<CommonActionBase> m_actions;
	private int m_current_action;

	/// <summary>
	/// Remaining and total time of the vertical tween started by SetFly or SetFloat; Run eases y
	/// from flyFrom to flyTo while flyTimer is positive.
	/// </summary>
	private float flyTimer = 0f;
	private float flyTimerMax = 0f;

	private float flyFrom = 0f;
	private float flyTo = 0f;

	private Easing.EASING_TYPE flyEasing;

	/// <summary>
	/// Horizontal tween set by SetMove with a nonzero delay and stopped by CancelMove.
	/// </summary>
	private float moveTimer = 0f;
	private float moveTimerMax = 0f;
	private float moveFrom = 0f;
	private float moveTo = 0f;
	private Easing.EASING_TYPE moveEasing;

	private int m_line = 0;

	/// <summary>
	/// Objects tagged WeakPoint under the event receiver, collected once in Init.
	/// </summary>
	List<GameObject> m_gmo_weak = new List<GameObject>();

	/// <summary>
	/// Once FreezeTarget sets this, projectiles aim at m_target_position instead of following
	/// m_main_target.
	/// </summary>
	bool m_target_freezed = false;
	Vector3 m_target_position = Vector3.zero;

	/// <summary>
	/// Lazily created flash effects: slot 0 covers all sprites and slot i+1 covers damage group i,
	/// so the array is one longer than m_grouped_parts.
	/// </summary>
	EffectDamagePart[] m_fx_dmg;
	/// <summary>
	/// Move speed factor set by SetSpeed and applied in Move.
	/// </summary>
	private float m_speed_mod = 1f;

	/// <summary>
	/// When false, Run skips the brain and child elements but still refreshes targets, tweens and
	/// hidden state.
	/// </summary>
	public bool m_ai_enabled = true;

	public bool CanBeDestroyed {
		get {
			return m_can_be_destroyed;
		}
		set {
			m_can_be_destroyed = value;
		}
	}

	public AIBrain brain {
		get {
			return m_brain;
		}
	}

	/// <summary>
	/// Down, living, attack and hidden states are read from listener flags on the brain rather than
	/// from the state machine.
	/// </summary>
	public override bool IsStateDown() {
		return m_brain.CheckListener(AIBrain.LISTENER.DOWN);
	}

	public override bool IsStateLiving() {
		return !m_brain.CheckListener(AIBrain.LISTENER.DEAD);
	}

	protected override bool HasImpactAnimationSpeed() {
		return m_brain.CheckListener(AIBrain.LISTENER.ATTACK);
	}

	/// <summary>
	/// The null check lets this be called before Init or InitAI has created the brain.
	/// </summary>
	public override bool IsHidden() {
		return m_brain != null && m_brain.CheckListener(AIBrain.LISTENER.HIDDEN);
	}

	/// <summary>
	/// Only an idle state with an empty update exists; behaviour comes from the brain, which Run
	/// drives.
	/// </summary>
	protected override IStateMachine CreateStateMachine () {
		StateMachine<eState> sm = new StateMachine<eState>(eState.IDLE);
		sm.Add(eState.IDLE, _update: StmEnemyUpdateIdle, _enter: StmBaseEnter);
		return sm;
	}

	/// <summary>
	/// Order matters: InitParam and InitInstantiate run before InitCommon and the collider search,
	/// and the brain is initialized after m_actions and m_attack_filters exist, so any AddAttack
	/// call made while it initializes finds the lists ready.
	/// </summary>
	public override void Init(bool _is_enemy, GameClass.BattleEnemyUnit _enemy_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		InitParam(_enemy_data, _is_boss, _ai_type);
		InitInstantiate(_enemy_data.prefab_path, "UnitImage", 1f);
		InitCommon(_is_enemy);

		// The first sphere collider whose name starts with Head becomes slot 4 of the checked
		// colliders, which CompareByDistance reads.
		foreach (var col2d in m_sphere_colliders) {
			if (col2d.name.StartsWith("Head")) {
				cc2d_head = col2d;
				m_checked_colliders[4] = cc2d_head;
				break;
			}
		}


		// Wave 1 keeps the defaults. On the last wave the unit cannot be destroyed and stays
		// locked until PlayIntro; on a middle wave it can be destroyed and its intro is skipped.
		if (battleManager.currentWave > 1) {
			if (battleManager.currentWave >= battleManager.waveMax) {
				m_can_be_destroyed = false;
				SetLock(true);
			} else {
				m_can_be_destroyed = true;
				m_anim.SetBool("skip", true);
			}
		}

		m_actions = new List<CommonActionBase>();
		m_attack_filters = new List<AttackTargetFilter>();
		AILoader loader = GetComponentInChildren<AILoader>();

		// The script is picked by index from the child AILoader; a missing loader, an index past
		// the array or a null entry all fall back to the dummy script.
		TextAsset script = (loader != null && _enemy_data.ai_script_id < loader.scripts.Length)
			? loader.scripts[_enemy_data.ai_script_id]
			: null;

		if (script == null) {
			Debug.LogWarning("AI Script not found, loading dummy script instead.");
			script = ResourceManager.LoadToLocal<TextAsset>("Ai/dummy");
		}

		// A new AIBrain component is added here, unlike InitAI, which reuses an existing one.
		m_brain = gameObject.AddComponent<AIBrain>();
		m_brain.LoadScript(script.bytes);
		m_brain.Init(this, _enemy_data.data_name);

		// No HP bar is made under a FlashbackManager. Bar size grows with enemy scale: size 100 at
		// scale 50 gives round(100 * 1.5) = 150. Only bosses get a rush controller and start with
		// the bar hidden.
		if (!(battleManager is FlashbackManager)) {
			if (_is_boss) {
				var o = GL3UIUtility.LoadPrefab(OKUtility.PATH_HP_BAR_BOSS_PREFAB, transformex.transform);
				m_hpbar_object = o.GetComponent<HpBar>();
				int barSize = Mathf.RoundToInt(m_hp_bar_size * (1f + _enemy_data.scale * 1f / 100f));
				m_hpbar_object.Init(this, HpBar.eDispMode.BOSS, barSize);
				o.SetActive(false);

				m_rush_controller = new EnemyRushController();
				m_rush_controller.Init(this);
			} else  {
				var o = GL3UIUtility.LoadPrefab(OKUtility.PATH_HP_BAR_S_PREFAB, transformex.transform);
				m_hpbar_object = o.GetComponent<HpBar>();
				int barSize = Mathf.RoundToInt(m_hp_bar_size * (1f + _enemy_data.scale * 1f / 100f));
				m_hpbar_object.Init(this, HpBar.eDispMode.NORMAL, barSize);
			}
		}

		// Sized by the filter count as it stands after the brain has initialized.
		m_attack_availability = new bool[m_attack_filters.Count];
		for (int i = 0; i < m_attack_filters.Count; ++i) {
			m_attack_availability[i] = false;
		}

		System.Array.ForEach (eventReceiver.transformex.transform.GetComponentsInChildren<CircleCollider2D> (true),
			delegate(CircleCollider2D col2d) {
				if (col2d.gameObject.tag == "WeakPoint")
				{
					m_gmo_weak.Add(col2d.gameObject);
				}
			});

		m_sprites = new List<SpriteRenderer>();
		SpriteRenderer[] sprs = eventReceiver.transformex.transform.GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer s in sprs)
		{
			if (s != null)
			{
				m_sprites.Add(s);
			}
		}

		// Parts are bucketed by groupId, padding with empty groups: parts in groups 0 and 2 give
		// three groups, with group 1 empty.
		m_parts = eventReceiver.transformex.transform.GetComponentsInChildren<DamagePart>(true);
		m_grouped_parts = new List<DamagePart.GroupedParts>();
		for (int i = 0; i < m_parts.Length; ++i) {
			while (m_parts[i].groupId >= m_grouped_parts.Count) {
				m_grouped_parts.Add(new DamagePart.GroupedParts());
			}
			m_grouped_parts[m_parts[i].groupId].Add(m_parts[i]);
		}

		m_fx_dmg = new EffectDamagePart[m_grouped_parts.Count + 1];

		m_speed_modifier = GetComponentInChildren<SpeedModifier>();

		// Child AIElements and LookAt components are initialized last, once the brain and parts
		// exist.
		AIElement[] elements = GetComponentsInChildren<AIElement>();
		foreach (var element in elements) {
			element.Init(this);
		}

		LookAt[] lookats = GetComponentsInChildren<LookAt>();
		foreach (var lookat in lookats) {
			lookat.Init(this);
		}
	}

	/// <summary>
	/// Loads a script by resource path and reuses an AIBrain component if one exists; the brain
	/// gets an empty name and AI is switched back on.
	/// </summary>
	public void InitAI(string scriptPath) {
		TextAsset script = ResourceManager.LoadToLocal<TextAsset>(scriptPath);

		if (script == null) {
			Debug.LogWarning("AI Script not found, loading dummy script instead.");
			script = ResourceManager.LoadToLocal<TextAsset>("Ai/dummy");
		}

		m_brain = gameObject.GetComponent<AIBrain>();
		if (m_brain == null) {
			m_brain = gameObject.AddComponent<AIBrain>();
		}
		brain.LoadScript(script.bytes);
		brain.Init(this, string.Empty);

		m_ai_enabled = true;
	}

	/// <summary>
	/// When the enemy data has actions, the normal attack collisions are replaced by every action's
	/// collisions in order, so each action's entries follow those of earlier actions; with no
	/// actions the base collisions stay.
	/// </summary>
	protected override void InitParam(GameClass.BattleEnemyUnit _enemy_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type) {
		base.InitParam(_enemy_data, _is_boss, _ai_type);

		if (_enemy_data.actions != null && _enemy_data.actions.Length > 0) {
			m_atk_normal_collisions.Clear();
			for (int i = 0; i < _enemy_data.actions.Length; i++) {
				if (_enemy_data.actions[i].collisions != null && _enemy_data.actions[i].collisions.Length > 0) {
					if (m_atk_normal_collisions == null) {
						m_atk_normal_collisions = new List<GameClass.UnitAttackCollision>();
					}
					m_atk_normal_collisions.AddRange(new List<GameClass.UnitAttackCollision>(_enemy_data.actions[i].collisions));
				}
			}
		}

	}

	/**
	 *	アニメーション再開.
	 */
	public override void ResumeAnimation()
	{
		// Reapplies the speed stored by SetSpeed, so a script-set animation speed survives a
		// pause.
		ChangeAnimationSpeed(m_anim_speed);
	}

	/**
	 * ダメージ.
	 */
	public override void Damaged(UnitBase.DamageInfo _damage_info)
	{
		// During an active-skill pause the body bounces even when the call then returns early.
		if (battleManager.pauseActvSkill) {
			Bounce bce = gameObject.GetComponent<Bounce>();
			if (bce == null) {
				bce = gameObject.AddComponent<Bounce>();
				bce.Init(50f, 0.2f);
			} else {
				bce.Reinit(50f, 0.2f);
			}
		}

		// Null info, misses, hits without an attacker and hits on a dying unit stop here, before
		// any HP bar, down gauge or brain update.
		if (_damage_info == null) {
			return;
		}
		if (_damage_info.is_miss) {		//外したら、ダメージのかわりにミスのエフェクトを出す.
			CreateMissEffects(_damage_info);
			return;
		}
		if (_damage_info.main_attacker == null) {
			return;
		}
		if (IsStateDying () == true) {	//死亡済み.
			return;
		}

		UnitBase attacker = _damage_info.main_attacker;
		UnitBase.eAttackType attack_type = _damage_info.attacktype;
		// With more than one part group, damage_part becomes the index of the first group touched
		// by the hit collider; with one group or none it keeps its given value.
		if (_damage_info.target != null && m_grouped_parts != null && m_grouped_parts.Count > 1) {
			int cnt = m_grouped_parts.Count;
			if (cnt > 1) {
				for (int i = 0; i < cnt; ++i) {
					if (m_grouped_parts[i].IsColliding(_damage_info.target.obj)) {
						_damage_info.damage_part = i;
						break;
					}
				}
			}
		}

		// attack_collision may be null here, as EffectDamagePart also allows.
		if (_damage_info.attack_collision != null) {
			_damage_info.attack_type = (int)_damage_info.attack_collision.hit_effect_type;
		}
		EffectDamagePart(_damage_info.target == null ? null : _damage_info.target.obj, _damage_info);
		EffectDamageCombo(attack_type);
		EffectDamageHpBar(false);
		EffectDamageMain(_damage_info);

		//被ダメクールタイム.
		m_hit_cooldown = 7f;

		//ダウンゲージ
		if (IsStateDown() == false) {
			// The down gauge only drains while the unit is not already down.
			m_downhp_cur -= _damage_info.damage_downhp;
		}

		//ダメージSE.
		if (!battleManager.pauseActvSkill) {
			// Scroll weapons and weapons not listed here play no hit sound.
			switch (attacker.weaponType) {
			case UnitBase.eWeapon.MAKIMONO:
				break;
			case UnitBase.eWeapon.BOW:
			case UnitBase.eWeapon.RIFLE:
			case UnitBase.eWeapon.PISTOL:
			case UnitBase.eWeapon.BALL:
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_HIT_LONG_RANGE);
				break;
			case UnitBase.eWeapon.THROW:
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_STICK);
				break;
			}
		}

		//枝
		if (isCoreUnit == true) {
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_BRANCH_DAMAGE);
		}

		// At zero HP a shielded unit loses its shield and refills HP to max instead of dying;
		// without a shield it drops items, leaves the target list and counts as a kill.
		if (lifeHp <= 0) {
			EvaluateHitstop(_damage_info);

			if (!m_shield) {
				RequestDropItem();

				UnitEnemyBase enemy = unitManager.RemoveFromTargetList(this);
				// The finisher only triggers when this removal emptied the last wave's target
				// list and the attacker is a player unit, as it is cast to TelvaTixBase.
				if (unitManager.waveTargetEnemies != null
					&& unitManager.waveTargetEnemies.Count == 0
					&& enemy != null
					&& battleManager.currentWave == battleManager.waveMax
					&& _damage_info.main_attacker is TelvaTixBase) {
					battleManager.SetFinisher((TelvaTixBase)_damage_info.main_attacker);
					((TelvaTixBase)_damage_info.main_attacker).SetFinisher();

					battleCamera.StateChangeEeee(BattleCamera.eState.MOVE_FINISH, _damage_info.main_attacker);
				}
				if (m_is_killall == false) {
					// Hits carrying any ATK_BOUND_MSK bit count as aerial kills.
					if ((_damage_info.attacktype & UnitBase.eAttackType.ATK_BOUND_MSK) != 0) {
						BattleActionManager.enemyKillCount.Add(attacker, this, BattleActionChecker.EnemyKillCount.eType.ARIAL);
					} else {
						BattleActionManager.enemyKillCount.Add(attacker, this, BattleActionChecker.EnemyKillCount.eType.NORMAL);
					}
				}
			} else {
				// The shield reference is cleared, so the next lethal hit takes the kill path.
				m_shield.Break();
				m_shield.gameObject.SetActive(false);
				m_shield = null;
				m_hpcur = lifeHpMax;
				stateMachine.ChangeState(eState.DROP_SHIELD, false);
				if (m_hpbar_object != null) {
					m_hpbar_object.SetHpBarLevel(0);
				}
			}
		}

		if (isBoss) {
			battleManager.isBossDamaged = true;
		}

		BattleActionManager.SetMaxDamage(_damage_info.damage_hp);

		// The brain sees every hit that got past the early returns, lethal hits and shield breaks
		// included.
		m_brain.Damage(_damage_info);
	}

	protected override void StmEnemyUpdateIdle() {
	}

	public void Attack() {
		// Runs the action chosen by SetAction, so at least one action must be registered.
		m_actions[m_current_action].Run();
	}

	/// <summary>
	/// Player units still valid as targets, rebuilt at the start of every Run.
	/// </summary>
	List<UnitBase> target_units = new List<UnitBase>();

	/// <summary>
	/// Skips null, zero-HP, dead-end, non-living and stand-by units and keeps unitManager's order.
	/// </summary>
	private void UpdateTargetList() {
		target_units.Clear();

		for (int i = 0, count = unitManager.playerUnits.Count; i < count; ++i) {
			if (unitManager.playerUnits[i] == null) {
				continue;
			}
			if (unitManager.playerUnits[i].lifeHp <= 0) {
				continue;
			}
			if (unitManager.playerUnits[i].isDeadEnd) {
				continue;
			}
			if (!unitManager.playerUnits[i].IsStateLiving()) {
				continue;
			}
			if (unitManager.playerUnits[i].IsStatePlyStandBy()) {
				continue;
			}
			target_units.Add(unitManager.playerUnits[i]);
		}
	}



	/// <summary>
	/// Ranked candidates from the last SearchAttackTarget; entry 0 is the target read by
	/// IsTargetInRange, IsTargetBehind, NeedBackStep, UpdateAttackTarget and SearchTarget.
	/// </summary>
	public List<AttackTarget> targets = new List<AttackTarget>();

	/// <summary>
	/// Sorts target_units by distance, builds one AttackTarget for each unit at least one filter
	/// accepts, then reorders targets by method. The list returned is target_units in distance
	/// order, not the ranked targets.
	/// </summary>
	public List<UnitBase> SearchAttackTarget(TargetSelectionMethod method) {
		targets.Clear();

		target_units.Sort(CompareByDistance);

		for (int j = target_units.Count, tc = 0; tc < j; ++tc) {
			bool isInvalid = true;
			AttackTarget target = new AttackTarget(m_attack_filters.Count);

			for (int i = 0; i < m_attack_filters.Count; ++i) {
				// In ATTACK mode only the current action's filter is evaluated; the other statuses
				// keep their default of unavailable.
				if (method == TargetSelectionMethod.ATTACK && i != m_current_action) {
					continue;
				}
				// A priority job marks the status; an exclusive filter rejects a non-priority unit
				// unless it is a core unit.
				if (m_attack_filters[i].IsPriority((int)target_units[tc].jobType)) {
					target.status[i].priority = true;
				} else if (m_attack_filters[i].exclusive && !target_units[tc].isCoreUnit) {
					target.status[i].available = false;
					continue;
				}
				if (!m_attack_filters[i].includeFlying && target_units[tc].isFlying) {
					target.status[i].available = false;
					continue;
				}
				isInvalid = false;
				target.status[i].available = true;
				// Gap between facing collider edges in unscaled units: d1 when this unit is right
				// of the target, d2 when it is left. A negative gap means the colliders overlap.
				float d1 = (checkedColliders[0].bounds.min.x - target_units[tc].checkedColliders[1].bounds.max.x) / transformex.lossyScale.x;
				float d2 = (target_units[tc].checkedColliders[0].bounds.min.x - checkedColliders[1].bounds.max.x) / transformex.lossyScale.x;
				float dist = transformex.localPosition.x > target_units[tc].transformex.localPosition.x ? d1 : d2;
				target.status[i].needMove = dist > m_attack_filters[i].maxRange;
				// With minRange 100 and a gap of 40.7, needBackStep is 100 - 40 = 60.
				if (dist < m_attack_filters[i].minRange) {
					// needBackStep is only set when the target is too close; fresh AttackTarget
					// objects start at 0.
					target.status[i].needBackStep = m_attack_filters[i].minRange - (int)dist;
				}
				// Facing left, a target at greater x is behind; facing right, one at smaller x is.
				// Any other direction never needs a flip.
				target.status[i].needFlip = moveDirection == UnitBase.eMoveDirection.LEFT
					? transformex.localPosition.x < target_units[tc].transformex.localPosition.x
					: moveDirection == UnitBase.eMoveDirection.RIGHT
					? transformex.localPosition.x > target_units[tc].transformex.localPosition.x
					: false;
			}

			// Units that no filter accepts are dropped and never reach targets.
			if (isInvalid) {
				target = null;
			} else {
				target.target = target_units[tc];
				targets.Add(target);
			}

		}

		switch (method) {
		case TargetSelectionMethod.RANDOM:
			// Core units go to the end; the others are ordered by a coin flip on each comparison.
			targets.Sort(delegate(AttackTarget a1, AttackTarget a2) {
				if (a1.target.isCoreUnit) {
					return 1;
				} else if (a2.target.isCoreUnit) {
					return -1;
				}
				return Random.Range(0, 100) > 50 ? 1 : -1;
			});
			break;
		case TargetSelectionMethod.ATTACK:
			// Ranks by the current action's quality, best first; core units go last unless that
			// filter has priority bit 0.
			targets.Sort(delegate(AttackTarget a1, AttackTarget a2) {
				if (!m_attack_filters[m_current_action].IsPriority(0)) {
					if (a1.target.isCoreUnit) {
						return 1;
					} else if (a2.target.isCoreUnit) {
						return -1;
					}
				}
				return a2.status[m_current_action].GetQuality().CompareTo(a1.status[m_current_action].GetQuality());
			});
			break;
		case TargetSelectionMethod.SITUATION:
			// Ranks by each unit's best quality over all attacks, core units last.
			targets.Sort(delegate(AttackTarget a1, AttackTarget a2) {
				if (a1.target.isCoreUnit) {
					return 1;
				} else if (a2.target.isCoreUnit) {
					return -1;
				}

				return a2.GetQuality().CompareTo(a1.GetQuality());
			});
			break;
		default:
			break;
		}

		return target_units;
	}

	/// <summary>
	/// Core units sort after everything else; others by horizontal distance between head collider
	/// centres in slot 4.
	/// </summary>
	private int CompareByDistance(UnitBase u1, UnitBase u2)
	{

		if (u1.isCoreUnit)
		{
			return 1;
		}
		else if (u2.isCoreUnit)
		{
			return -1;
		}

		float d1 = Mathf.Abs(checkedColliders[4].bounds.center.x - u1.checkedColliders[4].bounds.center.x);
		float d2 = Mathf.Abs(checkedColliders[4].bounds.center.x - u2.checkedColliders[4].bounds.center.x);
		return d1.CompareTo(d2);
	}

	/// <summary>
	/// Refreshes the distance fields of targets[0] for every filter without re-ranking, so targets
	/// must hold at least one entry. A missing or dead front target clears m_attack_targets
	/// instead.
	/// </summary>
	public void UpdateAttackTarget() {
		if (targets[0].target == null || !targets[0].target.IsStateLiving()) {
			m_attack_targets.Clear();
			return;
		}

		for (int i = 0; i < m_attack_filters.Count; ++i) {
			float d1 = (checkedColliders[0].bounds.min.x - targets[0].target.checkedColliders[1].bounds.max.x) / transformex.lossyScale.x;
			float d2 = (targets[0].target.checkedColliders[0].bounds.min.x - checkedColliders[1].bounds.max.x) / transformex.lossyScale.x;
			// Here the edge gap is chosen by facing direction, not by relative position as in
			// SearchAttackTarget.
			float dist = moveDirection == UnitBase.eMoveDirection.LEFT ? d1 : d2;
			targets[0].status[i].needMove = dist > m_attack_filters[i].maxRange;
			// Reset first because the same status object is reused across calls.
			targets[0].status[i].needBackStep = 0;
			if (dist < m_attack_filters[i].minRange) {
				targets[0].status[i].needBackStep = m_attack_filters[i].minRange - (int)dist;
			}
			targets[0].status[i].needFlip = moveDirection == UnitBase.eMoveDirection.LEFT
				? transformex.localPosition.x < targets[0].target.transformex.localPosition.x
				: moveDirection == UnitBase.eMoveDirection.RIGHT
				? transformex.localPosition.x > targets[0].target.transformex.localPosition.x
				: false;
		}

	}

	/**
	 * 攻撃.
	 */
	public override void EventUnitAttack(int _atk_collisions_index)
	{
		// The collision index comes from the animation event and goes to the current action.
		m_actions[m_current_action].Exec(this, _atk_collisions_index);
		m_actions[m_current_action].StartBossCutinEffect();
	}


	/**
	 *	攻撃エフェクトが出現中か、攻撃アクション中か.
	 */
	public override bool IsStateAttackExec()
	{
		return (m_brain.CheckListener(AIBrain.LISTENER.ATTACK) == true) ? true : false;
	}

	public int GetLineIndex()
	{
		return m_line;
	}

	public override void SetComponentID (UnitBase.eComponentId _component_id)
	{
	}

	public override void EventUnitAttackCollisionEnd()
	{
		m_actions[m_current_action].SyncAttackInfo ();
	}



	public override List<Vector3> GetWeakPointWorldPosition()
	{
		List<Vector3> list = new List<Vector3>();
		for (int i = 0; i < m_gmo_weak.Count; ++i)
		{
			list.Add(m_gmo_weak[i].transform.position);
		}

		return list;
	}

	public override bool HasWeakpoint ()
	{
		return m_gmo_weak.Count > 0 ? true : false;
	}

	/// <summary>
	/// Per frame: refresh targets, run the brain and elements, run the base update, advance the
	/// tweens, then sync hidden state.
	/// </summary>
	public override void Run() {
		UpdateTargetList();

		if (m_ai_enabled) {
			m_brain.Run();
			// Walking backwards lets destroyed elements be removed without skipping the next one.
			for (int i = m_elements.Count - 1; i >= 0; --i) {
				if (m_elements[i] != null) {
					m_elements[i].Run();
				} else {
					m_elements.RemoveAt(i);
				}
			}

		}
		base.Run();

		if (moveTimer > 0) {
			moveTimer -= m_delta_time;
			if (moveTimer <= 0) {
				moveTimer = 0;
			}

			// Progress is 1 - timer / max: a 0.5 s move with 0.3 s left is 0.4 of the way.
			transformex.localPosition = new Vector3(
				Easing.Ease(
					moveFrom,
					moveTo,
					1f - moveTimer / moveTimerMax,
					moveEasing),
				transformex.localPosition.y,
				transformex.localPosition.z);

			// Grounded units, and flying or floating units that block, cannot pass the cannon:
			// maxdist is the x at which this unit's left collider edge meets the cannon's right
			// edge.
			if ((!isFlying || (isFlying && isBlock)) && (!isFloating || (isFloating && isBlock))) {
				if (unitManager.cannonUnit.checkedColliders != null) {
					float maxdist = unitManager.cannonUnit.checkedColliders[1].bounds.max.x + (transformex.positionX - checkedColliders[0].bounds.min.x);
					transformex.positionX = Mathf.Max(transformex.position.x, maxdist);
				}
			}
		}

		if (flyTimer > 0) {
			flyTimer -= m_delta_time;
			if (flyTimer <= 0) {
				flyTimer = 0;
			}

			transformex.localPosition = new Vector3(
				transformex.localPosition.x,
				Easing.Ease(
					flyFrom,
					flyTo,
					1f - flyTimer / flyTimerMax,
					flyEasing),
				transformex.localPosition.z);
		}


		// The HP bar and shadow change only when the hidden state flips, not every frame.
		bool isHidden = IsHidden();
		if (!m_hidden && isHidden) {
			if (m_hpbar_object != null) {
				m_hpbar_object.gameObject.SetActive(false);
			}
			m_shadow.SetActive(false);
			m_hidden = true;
		} else if (m_hidden && !isHidden) {
			if (m_hpbar_object != null) {
				m_hpbar_object.gameObject.SetActive(true);
			}
			m_shadow.SetActive(true);
			m_hidden = false;
		}
	}

	/// <summary>
	/// Animation events carry a child index; a valid one goes to that element, anything else to the
	/// brain.
	/// </summary>
	public override void OnAnimOver(int childIndex) {
		if (childIndex >= 0 && childIndex < m_elements.Count && m_elements[childIndex] != null) {
			m_elements[childIndex].AnimOver();
		} else {
			m_brain.AnimOver();
		}
	}

	public override void OnCallback(int cb, int childIndex) {
		// Same routing as OnAnimOver, for numbered callbacks.
		if (childIndex >= 0 && childIndex < m_elements.Count && m_elements[childIndex] != null) {
			m_elements[childIndex].Callback(cb);
		} else {
			m_brain.Callback(cb);
		}
	}

	public override void Hook(eHookType _type) {
	}

	public override void SetLock(bool on) {
		m_locked = on;
		m_anim.SetBool("lock", on);
	}

	public override void SetFly() {
	}

	/// <summary>
	/// Takes the current y as ground and stores the flight offset; SetFly and SetFloat then move
	/// between ground and ground plus offset. With ground 0 and offset 120, turning flight on aims
	/// for y 120.
	/// </summary>
	public void SetFlyPosition(float y) {
		base_pos_y = transformex.localPosition.y;
		m_basic_local_position_y = y;
	}

	public void SetBlock(bool on) {
		m_is_block = on;
	}

	/// <summary>
	/// Floating turns blocking off and landing turns it back on. A zero delay jumps at once;
	/// otherwise Run eases y from the current height over delay seconds.
	/// </summary>
	public void SetFloat(bool on, float delay, int easing = 0) {
		m_is_floating = on;
		m_is_block = !on;
		if (delay == 0f) {
			transformex.localPosition = new Vector3(
				transformex.localPosition.x,
				on ? base_pos_y + m_basic_local_position_y : base_pos_y,
				transformex.localPosition.z);
		} else {
			flyFrom = transformex.localPosition.y;
			flyTo = on ? base_pos_y + m_basic_local_position_y : base_pos_y;
			flyTimerMax = delay;
			flyTimer = flyTimerMax;
			flyEasing = (Easing.EASING_TYPE)easing;
		}
	}

	/// <summary>
	/// Same as SetFloat, but sets the flying flag.
	/// </summary>
	public void SetFly(bool on, float delay, int easing = 0) {
		m_is_flying = on;
		m_is_block = !on;
		if (delay == 0f) {
			transformex.localPosition = new Vector3(
				transformex.localPosition.x,
				on ? base_pos_y + m_basic_local_position_y : base_pos_y,
				transformex.localPosition.z);
		} else {
			flyFrom = transformex.localPosition.y;
			flyTo = on ? base_pos_y + m_basic_local_position_y : base_pos_y;
			flyTimerMax = delay;
			flyTimer = flyTimerMax;
			flyEasing = (Easing.EASING_TYPE)easing;
		}
	}

	public void SetMove(float displacement, float delay, int easing) {
		SetMove(displacement, delay, (Easing.EASING_TYPE)easing);
	}

	/// <summary>
	/// A positive displacement moves forward: facing left it lowers x, facing right it is negated
	/// and raises x. Only the instant path caps x at fieldWidth; the eased path is checked against
	/// the cannon in Run.
	/// </summary>
	public override void SetMove(float displacement, float delay, Easing.EASING_TYPE easing) {
		if (moveDirection == UnitBase.eMoveDirection.RIGHT) {
			displacement = -displacement;
		}
		if (delay == 0f) {
			transformex.localPosition = new Vector3(
				Mathf.Min(transformex.localPosition.x - displacement
					, (float)battleManager.fieldWidth),  //強制送還でも出現位置より奥には行かないように制限
				transformex.localPosition.y,
				transformex.localPosition.z);
		} else {
			moveFrom = transformex.localPosition.x;
			moveTo = transformex.localPosition.x - displacement;
			moveTimerMax = delay;
			moveTimer = moveTimerMax;
			moveEasing = easing;
		}
	}

	public void CancelMove() {
		moveTimer = 0f;
	}

	public void Move(float x) {
		// Distance per frame scales with delta time and the move-speed ability, then with the
		// SpeedModifier factor and m_speed_mod; without a SpeedModifier the last motion factor is
		// kept.
		float calcMove = x * MOVE_SPEED_COEF * m_delta_time * AbilityProc_MoveSpeed();
		if (moveDirection == UnitBase.eMoveDirection.RIGHT) {
			calcMove = -calcMove;
		}
		if (Constants.DEBUG_ENEMY_DONTMOVE == true) {
			calcMove = 0f;
		}

		if (m_speed_modifier != null) {
			m_motion_speed_modifier = m_speed_modifier.factor;
		}

		RestrictMove(calcMove * m_motion_speed_modifier * m_speed_mod, 0);
	}

	public void Trigger(string trig) {
		// Trigger and Flag reset the motion factor to 1 until the next Move reads the
		// SpeedModifier again.
		m_motion_speed_modifier = 1f;
		m_anim.SetTrigger(trig);
	}

	public void Flag(string flg, bool on) {
		m_motion_speed_modifier = 1f;
		m_anim.SetBool(flg, on);
	}

	public void SearchTarget(int method) {
		// Ranks targets and makes the first the main target, falling back to the cannon when none
		// qualify; in debug mode the sub icon moves from the old main target to the new one.
		m_attack_targets = SearchAttackTarget((TargetSelectionMethod)method);
		if (m_brain.IsDebugMode() && m_main_target != null && m_main_target.unitSkillTarget != null) {
			m_main_target.unitSkillTarget.Hide(UnitSkillTarget.eIconType.SUB);
		}
		if (targets.Count > 0) {
			m_main_target = targets[0].target;
		} else {
			m_main_target = unitManager.cannonUnit;
		}
		if (m_brain.IsDebugMode() && m_main_target != null && m_main_target.unitSkillTarget != null) {
			m_main_target.unitSkillTarget.Display(UnitSkillTarget.eIconType.SUB);
		}
	}

	public int GetHp() {
		// HP as a percentage rounded up: 1 of 300 gives 0.33, reported as 1, so a living unit does
		// not read 0.
		return (int)Mathf.Ceil(lifeHp * 1f * 100f / (lifeHpMax * 1f));
	}

	public int GetDownHp() {
		return (int)Mathf.Ceil(downHp * 1f * 100f / (downHpMax * 1f));
	}

	public void Death() {
		// Non-bosses switch to the death animation and play effect 0; bosses only lose their
		// colliders. Both become dead end.
		if (!isBoss) {
			m_current_anim_name = ANIM_NAME_BTL_DEAD;
			PlayEffect(0, EffectController.EffectFlag.NONE);
		} else {
			EnableCollision(false);
		}
		m_dead_end = true;
	}

	public void EnableCollision(bool on) {
		foreach (var colider in m_sphere_colliders) {
			colider.enabled = on;
		}
	}

	public void AddAttack(string name) {
		// Each add appends an action and a filter together so their indices match; the filter's
		// max range starts at the current m_attack_range, and later SetAttackRange and SetTarget
		// calls change this newest filter.
		CommonActionBase action = gameObject.AddComponent<CommonActionBase>();
		action.Init(this, new GameClass.CommonAction(GameClass.CommonAction.eTrigger.NONE, 0f, name, GameClass.CommonAction.eComponentId.ENEMY_COLLISIONS_ATTACK, 0, m_atk_normal_collisions));
		m_actions.Add(action);
		m_attack_filters.Add(new AttackTargetFilter((int) m_attack_range));
	}

	public void AddThrow(string name) {
		CommonActionBase action = gameObject.AddComponent<CommonActionProjectile>();
		action.Init(this, new GameClass.CommonAction(GameClass.CommonAction.eTrigger.NONE, 0f, name, GameClass.CommonAction.eComponentId.ENEMY_THROW_ATTACK, 0, m_atk_normal_collisions));
		m_actions.Add(action);
		m_attack_filters.Add(new AttackTargetFilter((int) m_attack_range));
	}

	public void AddDummy(string name) {
		CommonActionBase action = gameObject.AddComponent<CommonActionBase>();
		action.Init(this, new GameClass.CommonAction(GameClass.CommonAction.eTrigger.NONE, 0f, name, GameClass.CommonAction.eComponentId.NONE, 0, m_atk_normal_collisions));
		m_actions.Add(action);
		m_attack_filters.Add(new AttackTargetFilter((int) m_attack_range));
	}

	public void SetAction(int id) {
		// id must be a registered action index; the attack range follows that action's filter.
		m_current_action = id;
		m_attack_range = m_attack_filters[m_current_action].maxRange;
	}

	public void EnablePart(int id, bool on) {
		// Group ids past the last group are ignored.
		if (id < m_grouped_parts.Count) {
			m_grouped_parts[id].EnableCollider(on);
		}
	}

	public override void EffectDamagePart(Collider2D col, UnitBase.DamageInfo _dmg_info) {
		// Flashes the hit part dmg_disp_count times, each delayed by i times hitstop_power: a
		// count of 3 with power 0.1 flashes at 0, 0.1 and 0.2 seconds.
		int cnt = 1;
		if (_dmg_info.attack_collision != null) {
			cnt = _dmg_info.attack_collision.dmg_disp_count;
		}
		for (int i = 0; i < cnt; ++i) {
			StartCoroutine(_effectDamagePart(col, i * _dmg_info.hitstop_power));
		}
	}

	/// <summary>
	/// Uses the slot of the first group touching col, creating its effect on first use; with no
	/// match, no collider or removed parts it flashes the whole body in slot 0.
	/// </summary>
	private System.Collections.IEnumerator _effectDamagePart(Collider2D col, float _delay) {
		if (_delay > 0) {
			yield return new WaitForSeconds(_delay);
		}
		if (col != null && m_grouped_parts != null) {
			int i = 1;
			foreach (var p in m_grouped_parts) {
				if (p.IsColliding(col)) {
					if (m_fx_dmg[i] == null) {
						m_fx_dmg[i] = gameObject.AddComponent<EffectDamagePart>();
						m_fx_dmg[i].Init(p.GetSprites());
					}
					m_fx_dmg[i].Init();
					yield break;
				}
				++i;
			}
		}
		if (m_fx_dmg[0] == null) {
			m_fx_dmg[0] = gameObject.AddComponent<EffectDamagePart>();
			m_fx_dmg[0].Init(m_sprites);
		}
		m_fx_dmg[0].Init();
	}

	public override float StartOffsetX () {
		// Local x of collider 1's right edge, less 20.
		return transformex.transform.InverseTransformVector(checkedColliders[1].bounds.max).x - 20f;
	}

	public void SetAttackRange(int rangeMin, int rangeMax) {
		// Range and target settings apply to the most recently added attack.
		if (m_attack_filters.Count == 0) {
			Debug.LogWarning("Add an attack before setting its range");
			return;
		}
		m_attack_filters[m_attack_filters.Count - 1].SetRange(rangeMin, rangeMax);
	}

	public void SetTarget(int t, bool exclusive, bool includeFlying) {
		if (m_attack_filters.Count == 0) {
			Debug.LogWarning("Add an attack before setting its target type");
			return;
		}
		// Values below 6 add one job bit; 6, 7 and 8 add jobs 1-3, 4-5 or 1-5 through
		// TargetGroupType, and higher values add none. exclusive and includeFlying are set in
		// every case.
		if (t >= 6) {
			t = t - 6;
			switch ((TargetGroupType)t) {
			case TargetGroupType.CLOSE:
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(1);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(2);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(3);
				break;
			case TargetGroupType.RANGE:
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(4);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(5);
				break;
			case TargetGroupType.ALL:
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(1);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(2);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(3);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(4);
				m_attack_filters[m_attack_filters.Count - 1].AddPriority(5);
				break;
			}
		} else {
			m_attack_filters[m_attack_filters.Count - 1].AddPriority(t);
		}
		m_attack_filters[m_attack_filters.Count - 1].exclusive = exclusive;
		m_attack_filters[m_attack_filters.Count - 1].includeFlying = includeFlying;
	}

	public void SetAttackWaitTime(float time) {
		m_attack_waittime = time;
	}

	public float GetAttackWaitTime() {
		return m_attack_waittime;
	}

	public void DownEffect() {
		actionManager.AddDownCount();
		EffectDown();
	}

	public void ResetDownHp () {
		m_downhp_cur = m_downhp_max;
	}

	public float GetDownTime () {
		return m_down_resttime_max;
	}

	public float GetHpMax () {
		return m_hpmax;
	}

	public float GetDownHpMax () {
		return m_downhp_max;
	}

	public void RemoveDamageParts() {
		// Once null, Damaged, the hit flash and Colorize use the whole body instead of part
		// groups.
		m_grouped_parts = null;
	}

	public void SetLineIndex(int i) {
		m_line = i;
	}

	public void Flip() {
		SetDirection(moveDirection == UnitBase.eMoveDirection.LEFT ? UnitBase.eMoveDirection.RIGHT : UnitBase.eMoveDirection.LEFT);
	}

	public bool IsTargetInRange() {
		// These three read targets[0] for the current action; with no targets they log and return
		// false or 0.
		if (targets.Count > 0) {
			bool result = !targets[0].status[m_current_action].needMove;
			return result;
		} else {
			Debug.Log("IsTargetInRange: no target found");
		}
		return false;
	}

	public bool IsTargetBehind() {
		if (targets.Count > 0) {
			return targets[0].status[m_current_action].needFlip;
		} else {
			Debug.Log("IsTargetBehind: no target found");
		}
		return false;
	}

	public int NeedBackStep() {
		if (targets.Count > 0) {
			return targets[0].status[m_current_action].needBackStep;
		} else {
			Debug.Log("NeedBackStep: no target found");
		}
		return 0;
	}

	public void SetSpeed(float moveSpeed, float animSpeed) {
		m_speed_mod = moveSpeed;
		m_anim.speed = m_anim_speed = animSpeed;
	}

	public void CancelThrow() {
		if (m_shell != null) {
			(m_shell as UnitShellProjectile).Destroy();
		}
	}

	public void FreezeTarget(int baseCollider, int xOffset, bool useGround) {
		// Fixes the projectile aim at a collider centre of the main target, or the cannon if none,
		// divided by scale and shifted by xOffset; useGround replaces y with that target's default
		// depth. GetProjectileTarget then returns null so this position is used.
		if (m_main_target == null) {
			Debug.LogWarning("Main target is null, using Cannon");
			m_main_target = unitManager.cannonUnit;
		}
		Vector3 pos = (m_main_target.checkedColliders[baseCollider].bounds.center / transformex.lossyScale.x);
		pos.x += xOffset;
		if (useGround) {
			pos.y = m_main_target.defaultDepth;
		}
		m_target_freezed = true;
		m_target_position = pos;
	}

	public override Transform GetProjectileSource () {
		// Caches the Equipment_Cannon transform, trying a direct child before a full search; if
		// neither finds it, the search repeats on the next call.
		if (m_shell_cannon == null) {
			m_shell_cannon = eventReceiver.transformex.transform.FindChild("Equipment_Cannon");
			if (m_shell_cannon == null) {
				Transform[] tr = eventReceiver.transformex.transform.GetComponentsInChildren<Transform>();
				foreach (Transform t in tr) {
					if (t.name == "Equipment_Cannon") {
						m_shell_cannon = t;
						break;
					}
				}
			}
			return m_shell_cannon;
		}

		return m_shell_cannon;
	}

	public override UnitBase GetProjectileTarget () {
		if (m_target_freezed) {
			return null;
		}

		return m_main_target;
	}

	public override Vector3 GetProjectileTargetPosition () {
		return m_target_position;
	}

	public int GetAction() {
		return m_current_action;
	}

	public int CheckSituation(int flag, int p2 = 0) {
		// Flag cases return 1 or 0, the distance cases return gaps in unscaled units, and p2 is
		// not read.
		switch ((SituationFlag)flag) {
		case SituationFlag.SOMEONE_BEHIND:
			for (int i = 0; i < target_units.Count; ++i) {
				if (moveDirection == UnitBase.eMoveDirection.LEFT && transformex.localPosition.x < target_units[i].transformex.localPosition.x) {
					return 1;
				}
				if (moveDirection == UnitBase.eMoveDirection.RIGHT && transformex.localPosition.x > target_units[i].transformex.localPosition.x) {
					return 1;
				}
			}
			break;
		case SituationFlag.SOMEONE_IN_FRONT:
			for (int i = 0; i < target_units.Count; ++i) {
				if (moveDirection == UnitBase.eMoveDirection.LEFT && transformex.localPosition.x > target_units[i].transformex.localPosition.x) {
					return 1;
				}
				if (moveDirection == UnitBase.eMoveDirection.RIGHT && transformex.localPosition.x < target_units[i].transformex.localPosition.x) {
					return 1;
				}
			}
			break;
		case SituationFlag.AERIAL_BOUNCING:
			for (int i = 0; i < target_units.Count; ++i) {
				if (target_units[i].isCoreUnit == false) {
					// Non-core targets are cast to TelvaTixBase here.
					if ((target_units[i] as TelvaTixBase).IsStateShot()) {
						return 1;
					}
				}
			}
			break;
		case SituationFlag.DISTANCE_TO_CANNON:
			// Same edge gap as SearchAttackTarget, chosen by facing direction.
			if (moveDirection == UnitBase.eMoveDirection.LEFT) {
				return (int)((checkedColliders[0].bounds.min.x - unitManager.cannonUnit.checkedColliders[1].bounds.max.x) / transformex.lossyScale.x);
			} else {
				return (int)((unitManager.cannonUnit.checkedColliders[0].bounds.min.x - checkedColliders[1].bounds.max.x) / transformex.lossyScale.x);
			}
		case SituationFlag.DISTANCE_TO_LEFT:
			// Measured from this unit's left collider edge to the constant -1600.
			return (int)((checkedColliders[0].bounds.min.x / transformex.lossyScale.x) - (-1600));

		case SituationFlag.DISTANCE_TO_RIGHT:
			return (int)(battleManager.fieldWidth - (checkedColliders[1].bounds.max.x / transformex.lossyScale.x));

		case SituationFlag.DISTANCE_TO_TARGET:
			if (m_main_target != null) {
				// Always uses the gap for a target on the left, whatever the facing.
				return (int)((checkedColliders[0].bounds.min.x - m_main_target.checkedColliders[1].bounds.max.x) / transformex.lossyScale.x);
			} else {
				return 0;
			}
		case SituationFlag.CURRENT_DIRECTION:
			return moveDirection == UnitBase.eMoveDirection.LEFT ? 0 : 1;
		default:
			return 0;
		}

		return 0;
	}

	private Color m_colorize = Color.white;

	public void Colorize(float delay, int part, bool reverse) {
		// Tints one damage group in slot part+1 or, for an invalid part or removed parts, the
		// whole body in slot 0, with the colour from InitColorize, white by default.
		if (m_grouped_parts != null && part >= 0 && part < m_grouped_parts.Count) {
			if (m_fx_dmg[part + 1] == null) {
				m_fx_dmg[part + 1] = gameObject.AddComponent<EffectDamagePart>();
				m_fx_dmg[part + 1].Init(m_grouped_parts[part].GetSprites());
			}
			m_fx_dmg[part + 1].Init(delay, m_colorize, reverse);
		} else {
			if (m_fx_dmg[0] == null) {
				m_fx_dmg[0] = gameObject.AddComponent<EffectDamagePart>();
				m_fx_dmg[0].Init(m_sprites);
			}
			m_fx_dmg[0].Init(delay, m_colorize, reverse);
		}
	}

	public void InitColorize(Color c) {
		m_colorize = c;
	}

	public override void PlayIntro(bool single) {
		// single false sets skip so the intro is skipped; the unit is unlocked either way.
		m_anim.SetBool("skip", !single);
		SetLock(false);
	}

	/// <summary>
	/// Pushes non-core targets within _maxDistance in local x, and _ignoreBack spares those behind.
	/// The sign of _power sets the direction flag and its size over 1000 the strength: -500 gives
	/// 0.5 with the flag true.
	/// </summary>
	public void ForceFlinch (int _power, int _maxDistance, bool _ignoreBack) {
		for (int i = 0; i < targets.Count; ++i) {
			if (targets[i].target == null || targets[i].target.isCoreUnit) {
				continue;
			}
			if (_ignoreBack && targets[i].status[m_current_action].needFlip) {
				continue;
			}
			if (Mathf.Abs(targets[i].target.transformex.localPosition.x - transformex.localPosition.x) < _maxDistance) {
				(targets[i].target as TelvaTixBase).ForceFlinch(this, Mathf.Abs(_power) / 1000f, _power < 0);
			}
		}
	}

	public Animator GetAnim() {
		return m_anim;
	}

	public void Reinit() {
		// Initializes the brain again with an empty name, without loading a script.
		m_brain.Init(this, string.Empty);
	}

	public BattleManager GetBattleManager() {
		return battleManager;
	}

	public UnitManager GetUnitManager() {
		return unitManager;
	}

	public int GetLifeHpMax() {
		return (int)lifeHpMax;
	}

	public override UnitBase GetMainTarget() {
		return m_main_target;
	}

	public UnitBase.eMoveDirection GetDirection() {
		return moveDirection;
	}

	public bool IsLocked() {
		return m_locked;
	}

	public List<UnitBase> GetAttackTargets() {
		return attackTargets;
	}

	public float GetMoveSpeed() {
		return moveSpeed;
	}

	public BattleCamera GetBattleCamera() {
		return battleCamera;
	}

	/// <summary>
	/// Child elements run by Run and addressed by child index in OnAnimOver, OnCallback and
	/// OnChildNormalAttack.
	/// </summary>
	List<AIElement> m_elements = new List<AIElement>();

	public void AddElement(AIElement element) {
		m_elements.Add(element);
	}

	public List<GameClass.UnitAttackCollision> GetCollisions() {
		return m_atk_normal_collisions;
	}

	public void SetCollisionIndex(int i) {
		m_atk_collision_index = i;
	}

	public void OnChildNormalAttack (int atkCounter, int collisionIndex, int childIndex) {
		if (childIndex < m_elements.Count && m_elements[childIndex] != null) {
			m_elements[childIndex].EventBaseColliderAtkEnable(collisionIndex, atkCounter);
		}
	}

	/// <summary>
	/// Base animator speed set by SetSpeed and reapplied by ResumeAnimation.
	/// </summary>
	private float m_anim_speed = 1f;

	/// <summary>
	/// Loads an effect prefab from the enemy's asset bundle under /Eff/, opening the bundle if
	/// needed, and parents it to the effect generator. xpos counts forward: facing left, xpos 100
	/// places it 100 below this unit's x. An AIElement on it joins this unit, and a UnitBangBase is
	/// armed with the current action's last normal collision.
	/// </summary>
	public void Spawn(string filename, int xpos, int ypos) {
		OKUtility.PathAndFile pf = OKUtility.GetPathAndFile(m_enemy_data.prefab_ab_path + "/Eff/" + filename);
		if (pf == null) {
			return;
		}
		if (!ResourceManager.IsOpenAB(pf.path)) {
			ResourceManager.OpenAB(pf.path);
		}
		GameObject o = ResourceManager.LoadToAB<GameObject>(pf.path, pf.file, true);
		if (o == null) {
			return;
		}
		o.transform.parent = effectGenerator.transformex.transform;
		o.transform.localScale = Vector3.one;
		o.transform.localPosition = new Vector3(transformex.localPosition.x + (moveDirection == UnitBase.eMoveDirection.RIGHT ? xpos : -xpos), ypos, OKUtility.BATTLE_EFFECT_DISTANCE_Z);
		if (o != null) {
			AIElement element = o.GetComponent<AIElement>();
			if (element != null) {
				element.Init(this);
			}
			UnitBangBase b = o.GetComponent<UnitBangBase>();
			if (b  != null && m_last_normal_atk_collision_index > 0) {
				// The index is shifted by one, so a stored value of 0 is skipped.
				b.Init(this, m_actions[m_current_action].action.collisions[m_last_normal_atk_collision_index - 1]);
				b.Enable();
			}
		}
	}

	public override bool IsRanged() {
		// Ranged only when the current action is an EnemyActionThrow.
		return m_actions[m_current_action] is EnemyActionThrow;
	}

	public void StartRush() {
		battleManager.entryEnemyManager.ReserveRush(new EnemyRushInfo(this));
	}

	public void RequestControl(bool on) {
	}

	public void InitiateBirth(int p = 0) {
	}

	public void StartHoming(bool on) {
	}

	public override void ChangeAnimationSpeed(float _value, bool fx = true)
	{
		// The effective speed is the value times GetAnimationSpeed and goes to every unit animator
		// and child element; with a base speed of 0, effect controllers are left alone.
		float baseSpeed = GetAnimationSpeed();
		if (baseSpeed == 0f && fx) {
			fx = false;
		}
		if (unitAnimation) {
			m_animation_speed = _value;
			float speed = m_animation_speed * baseSpeed;
			foreach (var anim in unitAnimations)
			{
				anim.speed = speed;
			}
			foreach (var ele in m_elements) {
				ele.anim.speed = speed;
			}
			if (fx) {
				foreach (var effect in effectControllers.Values) {
					effect.ChangeAnimationSpeed(speed);
				}
			}
		}
	}

	/// <summary>
	/// The interface members forward to the inherited alteration methods.
	/// </summary>
	void AIBrain.IAIApi.ApplyAlteration(int _id, UnitBase _attacker, int _value, int _spread) {
		ApplyAlteration(_id, _attacker, _value, _spread);
	}

	void AIBrain.IAIApi.ClearAlteration(int _id, UnitBase _attacker, int _spread) {
		ClearAlteration(_id, _attacker, _spread);
	}
}
