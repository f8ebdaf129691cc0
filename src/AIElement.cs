/*
 * Drives a scripted sub-part of a unit. Init loads an AI script into an added AIBrain, and later
 * Run, AnimOver and Callback forward to that brain. The brain calls back into the IAIApi methods
 * here: they set animator parameters, pick and run attack actions built by AddAttack and AddThrow,
 * and move or flip the transform. Damage starts in EventBaseColliderAtkEnable, which opens or
 * closes the hit window and syncs the current action's AttackInfo. Attack and AttackProc then
 * apply that info to the targets the hit manager has gathered. Many queries return fixed values
 * and many commands only log a warning.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIElement : BattleBehaviour, AIBrain.IAIApi
{
	/// <summary>
	/// Only SetLock and IsLocked read or write this; nothing else in this class branches on it.
	/// </summary>
	bool m_locked = false;
	/// <summary>
	/// Index into m_actions, set by SetAction. Attack, EventBaseColliderAtkEnable and Spawn all
	/// index with it, so it must point at an action added by AddAttack or AddThrow before any of
	/// them runs.
	/// </summary>
	int m_current_action = 0;

	public Animator anim;
	/// <summary>
	/// When true, AttackProc bases the hit position on the target's transform instead of the
	/// midpoint between this part and the target.
	/// </summary>
	public bool damageOnTarget = false;
	/// <summary>
	/// Decides in Death between destroying the object at once and letting its particles run down.
	/// </summary>
	public bool instantDestroy = false;

	AIBrain m_brain;
	/// <summary>
	/// Owning API passed to Init. It supplies the unit, the collision data and the collision index
	/// that the attack methods use.
	/// </summary>
	AIBrain.IAIApi m_parent;
	/// <summary>
	/// Actions in the order AddAttack and AddThrow created them; a position in this list is the
	/// value SetAction takes.
	/// </summary>
	List<CommonActionBase> m_actions = new List<CommonActionBase>();

	public AIBrain.IAIApi parent{ get{ return m_parent; } }

	CollisionHitManager m_hit_manager;

	/// <summary>
	/// One less than the last positive collision index given to EventBaseColliderAtkEnable, or -1
	/// until then. Spawn arms a bang effect only once this is set.
	/// </summary>
	int m_last_normal_atk_collision_index = -1;

	/// <summary>
	/// Stored by SetSpeed and reported by GetMoveSpeed.
	/// </summary>
	float m_speed_mod = 1;

	BattleSoundController m_battle_sound_controller;

	/// <summary>
	/// The script is the first asset of a child AILoader, or the Ai/dummy resource with a warning.
	/// The brain component is added and loaded with the bytes before its own Init runs, and the
	/// element registers with the parent only after the brain exists.
	/// </summary>
	public void Init( AIBrain.IAIApi p )
	{
		m_parent = p;
		if( anim == null ) {
			anim = GetComponentInChildren<Animator>();
		}
		m_hit_manager = new CollisionHitManager( this );
		AILoader loader = GetComponentInChildren<AILoader>();
		TextAsset script = loader != null ? loader.script : null;
		if (script == null) {
			Debug.LogWarning( "AI Script not found, loading dummy script instead." );
			script = ResourceManager.LoadToLocal<TextAsset>( "Ai/dummy" );
		}
		m_brain = gameObject.AddComponent<AIBrain>();
		m_brain.LoadScript( script.bytes );
		m_brain.Init( this, string.Empty );
		m_parent.AddElement( this );
		m_battle_sound_controller = gameObject.GetComponent<BattleSoundController>();
		if (m_battle_sound_controller != null) {
			m_battle_sound_controller.Init(null);
		}
	}
	
	/// <summary>
	/// Run, AnimOver and Callback do nothing until Init has created the brain.
	/// </summary>
	public void Run()
	{
		if( m_brain != null ) {
			m_brain.Run();
		}
	}
	
	public void AnimOver()
	{
		if( m_brain != null ) {
			m_brain.AnimOver();
		}
	}
	
	public void Callback( int cb )
	{
		if( m_brain != null ) {
			m_brain.Callback( cb );
		}
	}
	
	public BattleManager GetBattleManager()
	{
		return battleManager;
	}
	
	public UnitManager GetUnitManager()
	{
		return unitManager;
	}
	
	public BattleCamera GetBattleCamera()
	{
		return battleCamera;
	}
	
	public int GetAction()
	{
		return m_current_action;
	}
	
	public void SetAction( int i )
	{
		m_current_action = i;
	}
	
	public bool IsLocked()
	{
		return m_locked;
	}
	
	public void SetLock( bool b )
	{
		m_locked = b;
	}

	public void Trigger(string s)
	{
		if( anim != null ) {
			anim.SetTrigger(s);
		}
	}

	public void Flag(string s, bool b)
	{
		if( anim != null ) {
			anim.SetBool(s,b);
		}
	}

	/// <summary>
	/// Either destroys the object at once, or adds PlayOnceAndDelete and sets every child particle
	/// system's emission rate to zero. With a zero rate no new particles are emitted, while the
	/// ones already alive finish.
	/// </summary>
	public void Death()
	{
		if( instantDestroy ){
			Destroy(gameObject);
		} else {
			gameObject.AddComponent<PlayOnceAndDelete>();
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particle in particles)
			{
				ParticleSystem.EmissionModule em = particle.emission;
				ParticleSystem.MinMaxCurve mmrate = em.rate;
				mmrate.constantMax = 0.0f;
				mmrate.constantMin = 0.0f;
				em.rate = mmrate;
			}
		}
	}

	/// <summary>
	/// Creates a collision-attack action with no trigger, bound to the parent's unit and
	/// collisions. It is appended, so its index is the next value SetAction should use.
	/// </summary>
	public void AddAttack(string name)
	{
		CommonActionBase action = gameObject.AddComponent<CommonActionBase>();
		action.Init(m_parent.GetUnit(), new GameClass.CommonAction(GameClass.CommonAction.eTrigger.NONE, 0, name, GameClass.CommonAction.eComponentId.ENEMY_COLLISIONS_ATTACK, 0, m_parent.GetCollisions(), string.Empty));
		m_actions.Add( action );
	}
	
	/// <summary>
	/// Does nothing when the current action has no synced attack info.
	/// </summary>
	public void Attack()
	{
		if ( m_actions[m_current_action].attackInfo == null ) return;
		AttackProc(m_actions[m_current_action].attackInfo);
	}

	/// <summary>
	/// A positive _atk_collisions_index is one-based. For 3, it opens the attack collision, sets
	/// the parent's collision index to 2, executes the current action with 3 and records 2 for
	/// Spawn. Zero or below closes the collision, marks the parent index invalid and resyncs the
	/// action so its info matches that state.
	/// </summary>
	public void EventBaseColliderAtkEnable(int _atk_collisions_index, int _atk_counter, bool _is_none_effect = false)
	{
		if ( _atk_collisions_index <= 0 )
		{
			m_hit_manager.FinishHitCollision( CollisionEventListener.eColliderType.ATTACK );
			m_parent.SetCollisionIndex(OKUtility.INVALID_VALUE);
			m_actions[m_current_action].SyncAttackInfo();
		}
		else
		{
			m_hit_manager.StartHitCollision(CollisionEventListener.eColliderType.ATTACK, false);
			m_parent.SetCollisionIndex( Mathf.Max( 0, _atk_collisions_index - 1)  );
			m_actions[m_current_action].Exec(m_parent.GetUnit(), _atk_collisions_index);
			m_last_normal_atk_collision_index = _atk_collisions_index - 1;
		}
	}

	/// <summary>
	/// Returns null when the allowed hit count is not positive; otherwise returns the units damaged
	/// in this call, possibly none. hit_max adds the unit's ability bonus to the collision limit,
	/// so 2 + 1 allows three hits. The limit is checked against the hit manager's running hitCount.
	/// </summary>
	public List<UnitBase> AttackProc(AttackInfo _atk_info)
	{
		List<UnitBase> damaged_units = null;
		int hit_max = _atk_info.collision.hit_max + m_parent.GetUnit().AbilityProc_HitCount();
		if ( hit_max <= 0 )
		{
			return damaged_units;
		}

		damaged_units = new List<UnitBase>();

		List<CollisionHitManager.HitTarget> hit_target_list = m_hit_manager.GetHitTargets();
		// Find serves as a loop that can stop early. Returning false moves on to the next target,
		// and returning true once hitCount reaches hit_max ends the scan. Dead and no-damage units
		// are skipped without being counted.
		hit_target_list.Find
		(
			(CollisionHitManager.HitTarget target) =>
			{
				UnitBase unit = target.unit;
				if ( unit.isDeadEnd ) { return false; }
				if ( unit.IsStateNoDamage() ) { return false; }
				if(m_hit_manager.hitCount >= hit_max)
				{
					return true;
				}

				UnitBase.DamageInfo info = m_parent.GetUnit().CalcDamageValue(_atk_info, unit.GetUnit(), false);
				info.main_attacker = m_parent.GetUnit();
				info.sub_attacker = null;
				info.target = target;
				// Example: this part at x 0 and the target at x 10 give a midpoint of 5. Offsets
				// of 2 and 4 at scale 1 average to 3, so the hit lands at x 8. The z value always
				// comes from the target.
				info.hit_position =  (damageOnTarget)? target.trs_obj.position : (target.trs_own_obj.position + target.trs_obj.position) * 0.5f;
				Vector2 offset = (target.own_obj.offset * target.trs_own_obj.lossyScale.x + target.obj.offset * target.trs_obj.lossyScale.x) * 0.5f;
				info.hit_position = new Vector3(info.hit_position.x + offset.x, info.hit_position.y + offset.y, target.trs_obj.position.z);
				unit.Damaged(info);
				damaged_units.Add(unit);
				
				m_hit_manager.IncHitCount(1);

				return false;
			}
		);
		
		// PostDamage runs in a second pass, after every target in this call has taken its damage.
		damaged_units.ForEach
		(
			(UnitBase unit) =>
			{
				unit.PostDamage();
			}
		);

		// The hit sound plays once per call, and only if at least one unit was damaged.
		if (m_battle_sound_controller != null && (damaged_units.Count > 0))
		{
			m_battle_sound_controller.PlayBattleSEAll();
		}

		return damaged_units;
	}
	
	/// <summary>
	/// These queries report fixed values: the element gives the brain no HP, down state, target or
	/// attack wait of its own.
	/// </summary>
	public int GetHp()
	{
		return 0;
	}
	
	public int GetLifeHpMax()
	{
		return 0;
	}
	
	public bool IsTargetInRange()
	{
		return false;
	}
	
	public bool IsTargetBehind()
	{
		return false;
	}
	
	public UnitBase GetMainTarget()
	{
		return null;
	}
	
	public int NeedBackStep()
	{
		return 0;
	}
	
	public float GetDownTime()
	{
		return 0f;
	}


	public int GetDownHp()
	{
		return 0;
	}
	
	public float GetDownHpMax()
	{
		return 0;
	}
	
	public float GetAttackWaitTime()
	{
		return 0f;
	}

	/// <summary>
	/// Only TARGET_IN_RANGE is handled; any other flag returns 0. It counts player units that are
	/// neither core units nor on stand-by and whose horizontal local distance is below param.
	/// Example: element x 100, player x 130, param 50 counts that player.
	/// </summary>
	public int CheckSituation( int flag, int param = 0 )
	{
		List<UnitBase> enemies =  unitManager.playerUnits;
		UnitEnemyBase.SituationFlag flags = (UnitEnemyBase.SituationFlag)flag;
		switch (flags)
		{
			case UnitEnemyBase.SituationFlag.TARGET_IN_RANGE:
			{
				int counter = 0;
				for (int i=0; i<unitManager.playerUnits.Count; i++)
				{
					if (enemies[i].isCoreUnit) continue;
					if (enemies[i].IsStatePlyStandBy()) continue;
					float distanceEnemy = Mathf.Abs(transformex.localPosition.x - enemies[i].transformex.localPosition.x);
					if (distanceEnemy < param)
					{
						counter ++;
					}
				}

				return counter;
			}
		}
		return 0;
	}

	/// <summary>
	/// Always reports left; Flip does not change this value.
	/// </summary>
	public UnitBase.eMoveDirection GetDirection()
	{
		return UnitBase.eMoveDirection.LEFT;
	}
	
	public List<UnitBase> GetAttackTargets()
	{
		return null;
	}
	
	public float GetMoveSpeed()
	{
		return m_speed_mod;
	}
	
	/// <summary>
	/// Returns null, which is why the attack code here takes the unit from m_parent.GetUnit().
	/// </summary>
	public UnitBase GetUnit()
	{
		return null;
	}
	
	/// <summary>
	/// Commands like this one only log a warning and change no state on the element.
	/// </summary>
	public void SearchTarget( int i )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void SetFlyPosition( float f )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void SetFly( bool b, float f, int i )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	public void SetFloat( bool b, float f, int i )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	public void SetTarget( int i, bool b1, bool b2 )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	/// <summary>
	/// Shifts the local x position by f and keeps y and z.
	/// </summary>
	public void Move( float f )
	{
		Vector3 pos = transformex.localPosition;
		pos.x = pos.x + f;
		transformex.localPosition = pos;
	}
	
	public void EnablePart( int i, bool b )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	/// <summary>
	/// Same as AddAttack, but creates a projectile action with the throw component id.
	/// </summary>
	public void AddThrow(string name)
	{
		CommonActionBase action = gameObject.AddComponent<CommonActionProjectile>();
		action.Init(m_parent.GetUnit(), new GameClass.CommonAction(GameClass.CommonAction.eTrigger.NONE, 0, name, GameClass.CommonAction.eComponentId.ENEMY_THROW_ATTACK, 0, m_parent.GetCollisions(), string.Empty));
		m_actions.Add( action );
	}
	
	public void SetMove( float f1, float f2, int i )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void DownEffect()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	public void ResetDownHp()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void RemoveDamageParts()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void SetAttackRange( int i1, int i2 )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void SetAttackWaitTime( float f )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void SetLineIndex( int i )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void ApplyAlteration( int a, UnitBase u, int b, int c )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void ClearAlteration( int a, UnitBase u, int b )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
    /// <summary>
    /// Sets an absolute 180-degree y rotation, so a second call does not turn the element back.
    /// </summary>
    public void Flip()
	{
		transform.localEulerAngles = new Vector3(0,180,0);
	}
	
    /// <summary>
    /// Only moveSpeed is stored; it becomes what GetMoveSpeed returns.
    /// </summary>
    public void SetSpeed( float moveSpeed, float animSpeed)
	{
		m_speed_mod = moveSpeed;
	}
	
	public void FreezeTarget( int i1, int i2, bool b)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void CancelThrow()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void UpdateAttackTarget()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void AddDummy( string s )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	public void CancelMove()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void InitColorize( Color c )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void ForceFlinch( int i1, int i2, bool b )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
    /// <summary>
    /// Loads the prefab named filename from the enemy's asset bundle path under /Eff/, opening the
    /// bundle first if needed. It goes under the effect generator at this element's x plus xpos, at
    /// absolute y ypos, and at the shared battle effect depth. The parent's unit must be a
    /// UnitEnemyBase for the path lookup.
    /// </summary>
    public void Spawn(string filename, int xpos, int ypos)
	{
		OKUtility.PathAndFile info = OKUtility.GetPathAndFile((m_parent.GetUnit() as UnitEnemyBase).m_enemy_data.prefab_ab_path + "/Eff/" + filename);
		if ( info == null ) return;
        if(!ResourceManager.IsOpenAB(info.path))
        {
            ResourceManager.OpenAB(info.path);
        }
        GameObject effContainer = ResourceManager.LoadToAB<GameObject>(info.path,info.file,true);
		if ( effContainer == null ) return;
		effContainer.transform.parent = effectGenerator.transformex.transform;
		effContainer.transform.localScale = Vector3.one;
		effContainer.transform.localPosition = new Vector3(transformex.localPosition.x + xpos, ypos, OKUtility.BATTLE_EFFECT_DISTANCE_Z );

		if( effContainer != null ) {
			// A UnitBangBase effect is armed only after a collision has been opened. It uses the
			// current action's collision at the index recorded then.
			UnitBangBase bang = effContainer.GetComponent<UnitBangBase>();
			if( bang != null ){
				if ( m_last_normal_atk_collision_index >= 0 )
				{
					bang.Init( m_parent.GetUnit(), m_actions[m_current_action].action.collisions[m_last_normal_atk_collision_index], null, false );
					bang.Enable();
				}
			}
		}
	}

	public void SetRush()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	public void StartRush()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void EnableCollision( bool on )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void RequestControl( bool on )
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void InitiateBirth( int p = 0)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
 	}

	public void StartHoming( bool p)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
 	}

	public void SetBlock(bool on)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
	
	public void AddElement(AIElement e)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}

	/// <summary>
	/// Returns null after logging the warning.
	/// </summary>
	public List<GameClass.UnitAttackCollision> GetCollisions()
	{
		Debug.LogWarning("Command not implemented in AIElement.");
		return null;
	}

	public void SetCollisionIndex(int i)
	{
		Debug.LogWarning("Command not implemented in AIElement.");
	}
}
