/*
 * Runs one small enemy unit in battle. It builds a state machine that maps each eState to its
 * handlers. When the unit's data selects an AI script it also attaches an AIBrain, which is ticked
 * every frame and is forwarded hooks, damage, animation-over and callback events. The same class
 * serves that brain through the AIBrain.IAIApi members: some return fixed values or do nothing,
 * and the rest drive movement, homing, attack slots, collisions and AI-controlled state. Each
 * frame, Run ticks the brain and its AIElement children, then the base unit, then any eased move
 * started by SetMove, then homing. Init must run first so the brain, weak points and animation map
 * exist.
 */
using System;
using System.Collections.Generic;
using GameClass;
using UnityEngine;

/**
 * ザコ敵ユニット用、UnitEnemyBaseの派生クラス
 */
public class UnitEnemyZako : UnitEnemyBase, AIBrain.IAIApi, IEventBase, IEventEnemyZako
{
	// ＡＩ用に一部の定数をアクセス可能に
	protected const float HOMING_HSPEED = 0.2f;
	protected const float HOMING_VSPEED = 0.2f;

	// AI
	private AIBrain m_brain;
	/// <summary>
	/// Filled only for bosses, from CircleCollider2D objects tagged "WeakPoint". HasWeakpoint and
	/// GetWeakPointWorldPosition read it.
	/// </summary>
	protected List<GameObject> m_gmo_weak = new List<GameObject>();
	/// <summary>
	/// When homing is on, Run pulls the unit toward (homing_x, homing_y). homing_freeze stops
	/// refreshing that point from the target. homing_self makes GetProjectileTargetPosition offset
	/// from this unit rather than from the target.
	/// </summary>
	protected bool homing;
	protected float homing_x;
	protected float homing_y;
	protected bool homing_freeze;
	protected bool homing_self;
	/// <summary>
	/// Filled only through AddElement. The childIndex arguments of OnAnimOver, OnCallback and
	/// OnChildNormalAttack index this list. Run removes null entries, which shifts the indices of
	/// later elements.
	/// </summary>
	private List<AIElement> m_elements = new List<AIElement>();

	// 誕生時のアニメーション
	float	m_birth_merge_timer = 0.0f;
	float	m_birth_merge_timer_max = 0.0f;
	float	m_birth_merge_from_y = 0.0f;
	float	m_birth_merge_to_y = 0.0f;
	float	m_birth_merge_from_x = 0.0f;
	float	m_birth_merge_to_x = 0.0f;

	/// <summary>
	/// Cleared by SetLock(true). While false, SetDirection returns before changing anything.
	/// </summary>
	protected bool m_allow_flip = true;

	/// <summary>
	/// Index of the next action slot. AddAttack, AddThrow and AddDummy each advance it by one and
	/// compare it with the action manager's list size to decide whether to reuse a slot or create
	/// one.
	/// </summary>
	int m_action_count = 0;

	// 移動補間
	private float moveTimer;
	private float moveTimerMax;
	private float moveFrom;
	private float moveTo;
	private Easing.EASING_TYPE moveEasing;


	// サブステート作成
	// 継承（ステートを定義したもの）を個体生成
	protected override IStateMachine CreateStateMachine()
	{
		// ステートマシン作成
		StateMachine<eState> stm = new StateMachine<eState>( eState.IDLE );
		if ( stm != null )
		{
			stm.Add( eState.IDLE, StmEnemyUpdateIdle, null, null, StmBaseEnter, null );
			stm.Add( eState.MOVE_WAIT, StmEnemyUpdateMove, null, null, StmEnemyEntertMove ,null );
			stm.Add( eState.MOVE_EXEC, StmEnemyUpdateMove, null, null, StmEnemyEntertMove ,null );
			stm.Add( eState.ATTACK_EXEC, StmEnemyUpdateAttackExec, null, null, StmEnemyEnterAttackExec, StmEnemyExitAttackExec );
			stm.Add( eState.ATTACK_WAIT, StmEnemyUpdateAttackWait, null, null, StmBaseEnter, null );
			stm.Add( eState.AMBUSH, StmEnemyUpdateAmbush, null, null, StmBaseEnter, null ); 
			stm.Add( eState.DAMAGED, StmEnemyUpdateDamaged, null, null, StmBaseEnter, null );
			stm.Add( eState.DEAD_DEF_BGN, StmEnemyUpdateDeadDefBgn, null, null, StmEnemyEnterDeadDefBgn, null );
			stm.Add( eState.DEAD_DEF_END, StmBaseDummy, null, null, StmBaseEnter, null );
			stm.Add( eState.DEAD_JMP_BGN, StmEnemyUpdateDeadDefBgn, null, null, StmEnemyEnterDeadDefBgn, null );
			stm.Add( eState.DEAD_JMP_END, StmBaseDummy, null, null, StmBaseEnter, null );
			stm.Add( eState.DOWN_START, StmEnemyUpdateDownBase, null, null, StmEnemyEnterDownStart, null );
			stm.Add( eState.DOWN_IDLE,StmEnemyUpdateDownIdle, null, null, StmBaseEnter, null );
			stm.Add( eState.DOWN_DAMAGE, StmEnemyUpdateDownIdle, null, null, StmBaseEnter, null );
			stm.Add( eState.DOWN_REVERSE, StmUpdateDownPost, null, null, StmBaseEnter, StmExitDownPost );
			stm.Add( eState.FLINCH_BGN, StmEnemyUpdateFlinchBgn, null, null, StmBaseEnter, null );
			stm.Add( eState.FLINCH_EXE, StmEnemyUpdateFlinchExe, null, null, StmBaseEnter, null );
			stm.Add( eState.DROP_SHIELD, StmEnemyUpdateShieldBreak, null, null, StmEnemyEnterShieldBreak, null );
			stm.Add( eState.ASSAULT_MOVE, StmEnemyUpdateAssaultMoveExec, null, null, StmBaseEnter, null );
			stm.Add( eState.ASSAULT_ATTACK, StmEnemyUpdateAssaultAttackExec, null, null, StmEnemyEnterAssaultAttackExec, StmEnemyExitAssaultAttackExec );
			stm.Add( eState.BIRTH, StmEnemyUpdateBirth, null, null, StmEnemyEnterBirth, null );
			stm.Add( eState.AI_CONTROLLED, StmEnemyUpdateAiControlled, null, null, StmEnemyEnterAiControlled, StmEnemyExitAiControlled );
		}
		
		return stm;
	}

	/// <summary>
	/// Empty, and used as the per-frame handler of both DEAD_*_END states, so those states change
	/// only when something else changes them.
	/// </summary>
	protected override void StmBaseDummy()
	{
	}

	/**
	 * 初期化
	 * @param	_is_enemy		敵か
	 * @param	_unit_data		敵データ
	 * @param	_is_boss		ボスか
	 * @param	_ai_type		AIタイプ
	 */
	public override void Init( bool _is_enemy, BattleEnemyUnit _unit_data, bool _is_boss, EnemyGroup.eAiType _ai_type )
	{
		// Base setup runs first; every step below reads components or data after it.
		base.Init( _is_enemy, _unit_data, _is_boss, _ai_type );

		// 中型
		if ( _unit_data.prefab_ab_name.Contains("_Msize") )
		{
			m_is_Msize = true;
			m_down_motion = false;
		}

		// Move reads this modifier on every call.
		m_speed_modifier = GetComponentInChildren<SpeedModifier>();

		if (_is_boss)
		{
			// Passing true to GetComponentsInChildren also returns inactive objects, so weak
			// points hidden at spawn are still collected.
			Array.ForEach(
				eventReceiver.transformex.transform.GetComponentsInChildren<CircleCollider2D>(true),
				(col2d) => {
					if (col2d.gameObject.tag == "WeakPoint")
					{
						m_gmo_weak.Add(col2d.gameObject);
					}
				}
			);
		}

		// BIRTH, AI_CONTROLLED and DEAD_DEF_END have no entry in this map.
		m_animation_map = new Dictionary<eState, string>()
		{
			{ eState.IDLE,				ANIM_NAME_BTL_IDLE },
			{ eState.MOVE_WAIT,			ANIM_NAME_BTL_IDLE },
			{ eState.MOVE_EXEC,			ANIM_NAME_BTL_MOVE },
			{ eState.ATTACK_EXEC,		ANIM_NAME_BTL_ATK_NORMAL },
			{ eState.ATTACK_WAIT,		ANIM_NAME_BTL_IDLE },
			{ eState.AMBUSH,			ANIM_NAME_BTL_IDLE },

			{ eState.DEAD_DEF_BGN,		ANIM_NAME_BTL_DEAD },
			{ eState.DEAD_JMP_BGN,		ANIM_NAME_DOWN_START },
			{ eState.DEAD_JMP_END,		ANIM_NAME_DOWN_START },
			{ eState.DAMAGED,			ANIM_NAME_BTL_DAMAGE },

			{ eState.DOWN_START,		ANIM_NAME_DOWN_START },
			{ eState.DOWN_IDLE,			ANIM_NAME_DOWN_IDLE },
			{ eState.DOWN_REVERSE,		ANIM_NAME_DOWN_REVERSE },
			{ eState.DOWN_DAMAGE,		ANIM_NAME_DOWN_DAMAGE },

			{ eState.FLINCH_BGN,		ANIM_NAME_BTL_DAMAGE },
			{ eState.FLINCH_EXE,		ANIM_NAME_BTL_DAMAGE },

			{ eState.DROP_SHIELD,		ANIM_NAME_BTL_SHIELD_BREAK },
			{ eState.ASSAULT_MOVE,		ANIM_NAME_BTL_ASSAULT_MOVE },
			{ eState.ASSAULT_ATTACK,	ANIM_NAME_BTL_ASSAULT_ATTACK },
		};

		AILoader aiLoader = eventReceiver.GetComponent<AILoader>();
		// The brain is created only when the loader exists and ai_script_id is below the number of
		// scripts. Otherwise m_brain stays null and the state machine runs the unit alone.
		if ( aiLoader != null && _unit_data.ai_script_id < aiLoader.scripts.Length )
		{
			TextAsset text_asset = aiLoader.scripts[_unit_data.ai_script_id];
			
			// The script bytes are loaded before Init hands the brain this unit as its API.
			m_brain = gameObject.AddComponent<AIBrain>();
			m_brain.LoadScript(text_asset.bytes);
			m_brain.Init(this, string.Empty);
		}

		// These children are initialised here but not added to m_elements; only AddElement adds to
		// that list.
		AIElement[] elements = GetComponentsInChildren<AIElement>();

		foreach ( AIElement element in elements )
		{
			element.Init(this);
		}
	}

	/**
	 * 毎フレーム更新
	 */
	public override void Run()
	{
		if (m_brain != null)
		{
			m_brain.Run();

			// The loop runs backwards so that RemoveAt does not skip the entry after a removed
			// one. A destroyed Unity component compares equal to null, so dead elements are
			// dropped here.
			for (int i = m_elements.Count - 1; i >= 0; i--)
			{
				if (m_elements[i] != null)
				{
					m_elements[i].Run();
				}
				else
				{
					m_elements.RemoveAt(i);
				}
			}
		}

		base.Run();

		// Progress is 1 - timer/max. With a delay of 0.5, after 0.25 s the position sits at
		// Ease(from, to, 0.5). Clamping the timer to 0 makes the last frame land on moveTo.
		if (moveTimer > 0)
		{
			moveTimer -= m_delta_time;
			if (moveTimer <= 0.0f)
			{
				moveTimer = 0.0f;
			}
			transformex.localPosition = new Vector3(Easing.Ease(moveFrom, moveTo, 1 - moveTimer / moveTimerMax, moveEasing), transformex.localPosition.y, transformex.localPosition.z);

			// Applies to units that are not flying or floating, or that block, and only while the
			// cannon's colliders exist. The clamp keeps this unit's left collider edge at or
			// beyond the cannon's right edge. For example, with the cannon's max x at 100, own x
			// at 150 and own min x at 140, the bound is 100 + 10 = 110.
			if ((!isFlying || isFlying && isBlock) && (!isFloating || isFloating && isBlock) && unitManager.cannonUnit.checkedColliders != null)
			{
				float cannon = unitManager.cannonUnit.checkedColliders[1].bounds.max.x + (transformex.positionX - checkedColliders[0].bounds.min.x);
				transformex.positionX = Mathf.Max(transformex.position.x, cannon);
			}
		}

		if (homing)
		{
			// Unless frozen, the homing point follows the target's center x and transform y every
			// frame. A frozen point keeps its last value.
			if (!homing_freeze && m_attack_target.IsValid())
			{
				homing_x = m_attack_target.unit.globalCenterX;
				homing_y = m_attack_target.unit.transform.position.y;
			}
			transformex.positionX = Mathf.SmoothStep(transformex.position.x, homing_x, HOMING_HSPEED);
			transformex.positionY = Mathf.SmoothStep(transformex.position.y, homing_y, HOMING_VSPEED);
		}
	}

	/// <summary>
	/// Returns false in this class; derived classes may override it.
	/// </summary>
	protected virtual bool NormalAttackAttackRangeLong(string se_string = null)
	{
		return false;
	}

	// 被ダメージ
	public override void Damaged(UnitBase.DamageInfo _damage_info)
	{
		// The base reaction is applied before the brain hears of the hit.
		base.Damaged(_damage_info);

		if (m_brain != null)
		{
			m_brain.Damage(_damage_info);
		}
	}

	public void EventZakoDownEnd()
	{
	}

	// ステート：DOWN待機
	public void EventZakoDownIdleEnd()
	{
		if (IsDeadState())
		{
			return;	// 死んでいる場合はステートを進ませない
		}

		// A down that ends normally stays in DOWN_IDLE here; only a kill-all moves it on to death.
		if (m_is_killall == true)
		{
			stateMachine.ChangeState(eState.DEAD_DEF_BGN);		// 一掃による死亡なら、状態を進める
		}
	}

	// ステート：ダウン解除（最遅）
	public void EventZakoDownReverseEnd()
	{
		if (IsDeadState())
		{
			return;	// 死んでいる場合はステートを進ませない
		}

		m_downhp_cur = m_downhp_max;					// 消すのはExit()で
		stateMachine.ChangeState(eState.IDLE);
	}

	// ステート：ダウン継続被ダメージ
	public void EventZakoDownDamageEnd()
	{
		if (IsDeadState())
		{
			return;	// 死んでいる場合はステートを進ませない
		}

		stateMachine.ChangeState(eState.DOWN_IDLE);
	}

	public void EventLineMove()
	{
	}

	public void EventLineBack()
	{
	}

	// 無理矢理IDLEにする（次の行動指定がくるまで動かしたくない場合などに）
	public void EnemyStateIdel()
	{
		if (IsDeadState())
		{
			return;	// 死んでいる場合はステートを進ませない
		}

		stateMachine.ChangeState(eState.IDLE);
	}

	// ステート：被ダメージ
	protected virtual void StmEnemyUpdateDamaged()
	{
		// モーション再生終了待ち
		// anim.normalizedTimeは、再生完了で1を返す。
		if (unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
		{
			stateMachine.ChangeState(eState.IDLE);
		}
	}

	// ステート：死亡前
	private void StmEnemyEnterDeadDefBgn()
	{
		// The DEATH hook fires before any direction or effect changes below.
		Hook(eHookType.DEATH);

		// 死亡処理に入るなら、死亡ボイスを再度鳴らしてみる
		if (battleManager.currentWave != battleManager.waveMax && (isBoss || isCoreUnit))
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_DEATH_MIDDLE_BRANCH);
		}

		if (m_unit_killed_me != null )
		{
			// 誰に一掃（死亡）させられたのか？
			eMoveDirection dir = (m_unit_killed_me.checkedColliders[4].bounds.center.x >= checkedColliders[4].bounds.center.x) ? eMoveDirection.RIGHT : eMoveDirection.LEFT;
			// ダメージ受けた時、殺害者と反対側を向かせる
			if ( m_moveDir != dir )
			{
				SetDirection(dir);	// 吹き飛ばし方向も同時に変わる
			}
			
			m_unit_killed_me = null;
		}

		StmBaseEnter();

		// Flying units get the first set of blow parameters and others the second.
		if (m_down_motion)
		{
			if (isFlying)
			{
				// フワ敵死亡時
				SetBlowParam(1.5f, 300f, 240f, flinchInfo);
			}
			else
			{
				// ピョン死亡時
				SetBlowParam(0.8f, 400f, 80f, flinchInfo);
			}
		}

		// ベースとは火の粉演出が違う
		m_dead_ember_frame = OKUtility.BATTLE_DEAD_EMBER_FRAME_ENEMY_ZAKO;
		Transform parent = GetPlayEffectTarget();
		if ( parent )
		{
			EffectController effree_parent = parent.GetComponent<EffectController>();
			if ( effree_parent )
			{
				m_dead_ember_frame += OKUtility.GetRand(m_dead_ember_frame / 2, m_dead_ember_frame);	// 少しバラツキを持たせます
			}
		}
	}

	protected virtual void StmEnemyEnterShieldBreak()
	{
		// m_shield must be set on entry. After this the reference is null.
		m_shield.Break();
		m_shield.gameObject.SetActive(false);
		m_shield = null;
		StmBaseEnter();
	}

	protected virtual void StmEnemyUpdateShieldBreak()
	{
		// During a blow the down update runs; otherwise the damaged update returns to IDLE once
		// the animation finishes.
		if ( m_is_blow_now )
		{
			StmEnemyUpdateDownBase();
		}
		else
		{
			StmEnemyUpdateDamaged();
		}
	}

	// ステート：移動
	protected virtual void StmEnemyEntertMove()
	{
		Hook(eHookType.MOVE_ENTER);

		// A pending AI-control request diverts entry straight into AI_CONTROLLED, and the move
		// reset below is skipped.
		if (m_ai_control_requested)
		{
			stateMachine.ChangeStateImmediate(eState.AI_CONTROLLED);
		}
		else
		{
			StmBaseEnter();
			move_time = 0;
			is_assault = false;
		}
	}

	// ステート：攻撃開始
	protected override void StmEnemyEnterAttackExec()
	{
		// Same diversion as the move entry: a pending request replaces the normal attack entry.
		Hook(eHookType.ATTACK_ENTER);

		if (m_ai_control_requested)
		{
			stateMachine.ChangeStateImmediate(eState.AI_CONTROLLED);
		}
		else
		{
			base.StmEnemyEnterAttackExec();
		}
	}

	protected virtual void StmEnemyUpdateAssaultMoveExec()
	{
		// The flag is set on every frame and the normal move update is then reused.
		// StmEnemyEntertMove clears it when a MOVE state is entered.
		is_assault = true;
		StmEnemyUpdateMove();
	}

	protected virtual void StmEnemyUpdateAssaultAttackExec()
	{
		StmEnemyUpdateAttackExec();
	}

	protected virtual void StmEnemyEnterAssaultAttackExec()
	{
		StmEnemyEnterAttackExec();
		// Depth adjustment is stopped after the normal attack entry has run.
		depthAdjuster.Stop();
	}

	protected virtual void StmEnemyExitAssaultAttackExec()
	{
		StmEnemyExitAttackExec();
	}

	// ステート: AiControlled
	protected void StmEnemyEnterAiControlled()
	{
		// The request is cleared first so the next MOVE or ATTACK entry does not bounce back into
		// this state.
		m_ai_control_requested = false;
		m_action_manager.EnterMotion();
		Hook(eHookType.ENTER_AI_STATE);
	}
	protected void StmEnemyUpdateAiControlled()
	{
	}
	protected void StmEnemyExitAiControlled()
	{
		// On exit the hook fires, the motion is closed, and any cut-in still active is ended by
		// force.
		Hook(eHookType.EXIT_AI_STATE);
		m_action_manager.ExitMotion();
		if (eventReceiver.IsActiveCutin())
		{
			eventReceiver.EndCutSceneForce();
		}
	}

	// 誕生オフセット
	public void SetBirthOffset(float _y)
	{
		// The current world y becomes the end point, so call this after placing the unit at its
		// final height.
		m_birth_merge_to_y = transformex.position.y;
		m_birth_merge_from_y = _y;
	}

	public void StartBirthOffset(float _timer, int _x_offset)
	{
		m_birth_merge_from_x = transformex.localPosition.x;
		// The x offset points in the facing direction. At x 100 with offset 50, facing RIGHT gives
		// 150 and facing LEFT gives 50.
		m_birth_merge_to_x = transformex.localPosition.x + (int)(moveDirection == eMoveDirection.RIGHT ? _x_offset : -_x_offset);
		m_birth_merge_timer = _timer;
		m_birth_merge_timer_max = _timer;
	}

	/**	誕生アニメーションを変更する */
	public void SetBirthAnim(int _anim_id)
	{
		m_birth_anim = _anim_id;
	}

	// ステート：誕生アニメーション
	protected virtual void StmEnemyEnterBirth()
	{
		eventReceiver.transform.FindChild("Center").gameObject.SetActive(true);
		// With id 0 the base name is played; otherwise the id is appended as text, so id 2 plays
		// ANIM_NAME_BTL_BIRTH + "2". The update checks the same name.
		m_anim.Play(ANIM_NAME_BTL_BIRTH + ((m_birth_anim == 0) ? string.Empty : (string.Empty + m_birth_anim)));
	}

	protected virtual void StmEnemyUpdateBirth()
	{
		depthAdjuster.Stop();

		// モーション再生終了待ち
		AnimatorStateInfo cur = m_anim.GetCurrentAnimatorStateInfo(0);
		// Returns to IDLE only when the named birth state is current and has finished.
		if (cur.IsName(ANIM_NAME_BTL_BIRTH + ((m_birth_anim == 0) ? string.Empty : (string.Empty + m_birth_anim))) && cur.normalizedTime >= 1.0f)
		{
			stateMachine.ChangeState(eState.IDLE);
		}

		// The merge keeps running on the frame IDLE is requested. y is interpolated linearly in
		// world space, while x is eased OUT in local space.
		if (m_birth_merge_timer > 0)
		{
			m_birth_merge_timer -= m_delta_time;
			if (m_birth_merge_timer < 0.0f)
			{
				m_birth_merge_timer = 0.0f;
			}
			float progress = 1.0f - m_birth_merge_timer / m_birth_merge_timer_max;
			float y = Mathf.Lerp(m_birth_merge_from_y, m_birth_merge_to_y, progress);
			float x = Easing.Ease(m_birth_merge_from_x, m_birth_merge_to_x, progress, Easing.EASING_TYPE.OUT);
			transformex.positionY = y;
			transformex.localPositionX = x;
		}
	}

	/** ダメージシェイクを行なわせるかのフラグ（継承によるオーバーライドあり）*/
	protected override bool IsStateDamageShake()
	{
		// Only these four states allow a damage shake.
		bool is_damage_shake = false;
		eState state = stateMachine.stateCur;

		if (state == eState.ATTACK_WAIT ||
			state == eState.IDLE ||
			state == eState.DAMAGED ||
			state == eState.FLINCH_EXE)
		{
			is_damage_shake = true;
		}

		return is_damage_shake;
	}

	/** 攻撃する前（ステート） */
	public override bool IsStateAttackExec()
	{
		// AI_CONTROLLED also counts as attacking.
		return stateMachine.stateCur == eState.ATTACK_EXEC || stateMachine.stateCur == eState.ASSAULT_ATTACK || stateMachine.stateCur == eState.AI_CONTROLLED;
	}

	protected override void AttackAnimPlayEnd()
	{
		if (IsDeadState())
		{
			return;	// 死んでいる場合はステートを進ませない
		}

		// The hook fires, then the wait time is reloaded before entering ATTACK_WAIT.
		Hook(eHookType.ATTACK_OVER);
		m_rest_attack_wait_time = m_attack_waittime;
		stateMachine.ChangeState(eState.ATTACK_WAIT);
	}

	/** 誕生開始処理 */
	public void InitiateBirth(int _anim_id = 0)
	{
		// Uses the unit's local x, or the world x of the "Birth_Position" child divided by
		// lossyScale.x. For example, world x 2 at scale 0.01 gives 200.
		float pos_x = transformex.localPositionX;
		Transform birth_position = eventReceiver.transformex.transform.FindChild("Birth_Position");
		if (birth_position != null)
		{
			pos_x = birth_position.position.x / transformex.lossyScale.x;
		}
		battleManager.entryEnemyManager.InitiateBirth(this, m_enemy_group, pos_x, _anim_id);
	}

	/** 誕生開始処理 */
	public void InitiateBirth(float _pos_x, int _anim_id)
	{
		battleManager.entryEnemyManager.InitiateBirth(this, m_enemy_group, _pos_x, _anim_id);
	}

	// BATTLE_EFF_STAND_UP演出用
	public override void PlayIntro(bool on)
	{
		// Only true fires the "start" trigger; false does nothing.
		if (on)
		{
			m_anim.SetTrigger("start");
		}
	}

	/// <summary>
	/// The enum is passed to the brain as an int. Without a brain this does nothing.
	/// </summary>
	public override void Hook(eHookType _type)
	{
		if (m_brain != null)
		{
			m_brain.Hook((int)_type);
		}
	}

	public override void OnAnimOver(int childIndex)
	{
		if (m_brain != null)
		{
			// An index that is in range and points to a live element goes to that element;
			// anything else, such as -1, goes to the brain.
			if (childIndex >= 0 && childIndex < m_elements.Count && m_elements[childIndex] != null)
			{
				m_elements[childIndex].AnimOver();
			}
			else
			{
				m_brain.AnimOver();
			}
		}
	}

	public override void OnCallback(int cb, int childIndex)
	{
		if (m_brain != null)
		{
			if (childIndex >= 0 && childIndex < m_elements.Count && m_elements[childIndex] != null)
			{
				m_elements[childIndex].Callback(cb);
			}
			else
			{
				m_brain.Callback(cb);
			}
		}
	}

	public override List<Vector3> GetWeakPointWorldPosition()
	{
		List<Vector3> ret = new List<Vector3>();
		for (int i = 0; i < m_gmo_weak.Count; ++ i)
		{
			ret.Add(m_gmo_weak[i].transform.position);
		}

		return ret;
	}

	/** 弱点があるか */
	public override bool HasWeakpoint()
	{
		return m_gmo_weak.Count > 0;
	}

	public override Transform GetProjectileSource()
	{
		// The cached cannon is used when set; otherwise the child is looked up on every call.
		if (m_shell_cannon == null)
		{
			return eventReceiver.transformex.transform.FindChild("Equipment_Cannon");
		}

		return m_shell_cannon;
	}

	public override UnitBase GetProjectileTarget()
	{
		// While homing is frozen, projectiles get no target unit.
		if (homing_freeze)
		{
			return null;
		}

		return GetMainTarget();
	}

	public override Vector3 GetProjectileTargetPosition()
	{
		// The base point is the target's local position, or this unit's own local position when
		// homing_self is set or there is no target. The homing point is added to that base as an
		// offset.
		Vector3 offset = transformex.localPosition;
		if (!homing_self && GetMainTarget() != null)
		{
			offset = GetMainTarget().transformex.localPosition;
		}

		return offset + new Vector3(homing_x, homing_y, 0);
	}

	// 以下AI用
	public void AddElement(AIElement element)
	{
		m_elements.Add(element);
	}

	public UnitManager GetUnitManager()
	{
		return unitManager;
	}

	public BattleManager GetBattleManager()
	{
		return battleManager;
	}

	public BattleCamera GetBattleCamera()
	{
		return battleCamera;
	}

	/// <summary>
	/// These IAIApi members return fixed values in this class.
	/// </summary>
	public bool IsLocked()
	{
		return false;
	}

	public void Trigger(string s)
	{
		m_anim.SetTrigger(s);
	}

	public void Flag(string s, bool b)
	{
		m_anim.SetBool(s, b);
	}

	public int GetAction()
	{
		return 0;
	}

	public void SetAction(int i)
	{
		// SetAction chooses the index, and Attack then runs the action manager with it.
		m_action_manager.m_action_index = i;
	}

	public void Attack()
	{
		m_action_manager.Run();
	}

	public void Death()
	{
	}

	public int GetHp()
	{
		return (int)lifeHp;
	}

	public int GetLifeHpMax()
	{
		return (int)lifeHpMax;
	}

	public bool IsTargetInRange()
	{
		return false;
	}

	public bool IsTargetBehind()
	{
		return false;
	}

	public int NeedBackStep()
	{
		return 0;
	}

	public float GetDownTime()
	{
		return 0;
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
		return 0;
	}

	public int CheckSituation(int flag, int param = 0)
	{
		// Returns 1 or 0 for yes/no flags, distances in local units (world width divided by
		// lossyScale.x), or counts of players.
		List<UnitBase> players = unitManager.playerUnits;

		switch ((SituationFlag)flag)
		{
			case SituationFlag.SOMEONE_BEHIND:
				for (int i = 0; i < players.Count; ++ i)
				{
					// Facing RIGHT, a player at a smaller x is behind. The first match returns 1.
					if (moveDirection == eMoveDirection.RIGHT && transformex.localPosition.x > players[i].transformex.localPosition.x ||
						moveDirection == eMoveDirection.LEFT && transformex.localPosition.x < players[i].transformex.localPosition.x)
					{
						return 1;
					}
				}
				break;
			case SituationFlag.SOMEONE_IN_FRONT:
				for (int i = 0; i < players.Count; ++ i)
				{
					if (moveDirection == eMoveDirection.RIGHT && transformex.localPosition.x < players[i].transformex.localPosition.x ||
						moveDirection == eMoveDirection.LEFT && transformex.localPosition.x > players[i].transformex.localPosition.x)
					{
						return 1;
					}
				}
				break;
			case SituationFlag.AERIAL_BOUNCING:
				for (int i = 0; i < players.Count; ++ i)
				{
					if (!players[i].isCoreUnit)
					{
						if ((players[i] as TelvaTixBase).IsStateShot())
						{
							return 1;
						}
					}
				}
				break;
			case SituationFlag.DISTANCE_TO_CANNON:
				// Facing LEFT it measures own left edge minus the cannon's right edge; otherwise
				// the cannon's left edge minus own right edge. For example, (3.0 - 2.0) / 0.01
				// gives 100.
				return moveDirection == eMoveDirection.LEFT ? (int)((checkedColliders[0].bounds.min.x - unitManager.cannonUnit.checkedColliders[1].bounds.max.x) / transformex.lossyScale.x) : (int)((unitManager.cannonUnit.checkedColliders[0].bounds.min.x - checkedColliders[1].bounds.max.x) / transformex.lossyScale.x);
			case SituationFlag.DISTANCE_TO_LEFT:
				// Own left edge in local units minus -1600. A left edge at -1500 gives 100.
				return (int)((checkedColliders[0].bounds.min.x / transformex.lossyScale.x) - (-1600f));
			case SituationFlag.DISTANCE_TO_RIGHT:
				return (int)(battleManager.fieldWidth - checkedColliders[1].bounds.max.x / transformex.lossyScale.x);
			case SituationFlag.DISTANCE_TO_TARGET:
				if (GetMainTarget() != null)
				{
					// Always own left edge minus the target's right edge, whichever way the unit
					// faces.
					return (int)((checkedColliders[0].bounds.min.x - GetMainTarget().checkedColliders[1].bounds.max.x) / transformex.lossyScale.x);
				}
				return 0;
			case SituationFlag.CURRENT_DIRECTION:
				return moveDirection == eMoveDirection.RIGHT ? 1 : 0;
			case SituationFlag.TARGET_IN_RANGE:
				// Counts players that are neither core units nor in stand-by, with an x distance
				// strictly less than param.
				int countIn = 0;
				for (int i = 0; i < unitManager.playerUnits.Count; ++ i)
				{
					if (players[i].isCoreUnit || players[i].IsStatePlyStandBy())
					{
						continue;
					}
					if (Mathf.Abs(transformex.localPosition.x - players[i].transformex.localPosition.x) < param)
					{
						countIn++;
					}
				}
				return countIn;
			case SituationFlag.TARGET_IN_DIRECTION_RANGE:
				int countInDir = 0;
				for (int i = 0; i < unitManager.playerUnits.Count; ++ i)
				{
					if (players[i].isCoreUnit || players[i].IsStatePlyStandBy())
					{
						continue;
					}
					// Same as TARGET_IN_RANGE, but players that are not ahead in the facing
					// direction are skipped first.
					if (! (moveDirection == eMoveDirection.RIGHT && transformex.localPosition.x < players[i].transformex.localPosition.x ||
						moveDirection == eMoveDirection.LEFT && transformex.localPosition.x > players[i].transformex.localPosition.x))
					{
						continue;
					}
					if (Mathf.Abs(transformex.localPosition.x - players[i].transformex.localPosition.x) < param)
					{
						countInDir++;
					}
				}
				return countInDir;
		}

		// Unknown flags, and loops that find no match, return 0.
		return 0;
	}

	/**
	 *  モンスターの向きを取得する
	 *  @return 移動方向
	 */
	public eMoveDirection GetDirection()
	{
		// Returns LEFT whatever moveDirection holds.
		return eMoveDirection.LEFT;
	}

	/** 攻撃すべき対象を返す */
	public List<UnitBase> GetAttackTargets()
	{
		return null;
	}

	/** 移動速度を返す */
	public float GetMoveSpeed()
	{
		return 1.0f;
	}

	public void SearchTarget(int method)
	{
		// CANNON limits the search to core units; every other value searches all units.
		UnitScriptedBase.TargetSelectionMethod method2 = (UnitScriptedBase.TargetSelectionMethod)method;
		switch (method2)
		{
			case UnitScriptedBase.TargetSelectionMethod.CANNON:
				m_search_target_type = eFindTargetType.CORE_ONLY;
				break;
			default:
				m_search_target_type = eFindTargetType.ALL;
				break;
		}
	}

	public void SetFlyPosition(float f)
	{
	}

	/** 浮遊するかどうか */
	public virtual void SetFly(bool b, float f, int i)
	{
	}

	public void SetFloat(bool b, float f, int i)
	{
	}

	public void SetTarget(int i, bool b1, bool b2)
	{
	}

	public void Move(float x)
	{
		// The step scales with frame time and ability speed. Its sign flips when facing RIGHT, and
		// the debug flag zeroes it.
		float px = x * MOVE_SPEED_COEF * m_delta_time * AbilityProc_MoveSpeed();

		if (moveDirection == eMoveDirection.RIGHT)
		{
			px = -px;
		}

		if (Constants.DEBUG_ENEMY_DONTMOVE)
		{
			px = 0.0f;
		}

		// Without a SpeedModifier, the previous m_motion_speed_modifier stays in use.
		if (m_speed_modifier != null)
		{
			m_motion_speed_modifier = m_speed_modifier.factor;
		}

		RestrictMove(px * m_motion_speed_modifier, 0);
	}

	public void EnablePart(int i, bool b)
	{
	}

	public void AddAttack(string name)
	{
		// An existing slot is left unchanged here. The counter always advances, so slot order
		// follows call order.
		if (m_action_count >= m_action_manager.m_common_actions.Count)
		{
			CommonActionBase action = gameObject.AddComponent<CommonActionBase>();
			action.Init(
				this,
				new CommonAction(CommonAction.eTrigger.NONE, 0.0f, name, CommonAction.eComponentId.ENEMY_COLLISIONS_ATTACK, 0, m_atk_normal_collisions, string.Empty)
			);
			m_action_manager.Add(action);
		}

		m_action_count++;
	}

	public void AddThrow(string name)
	{
		// An existing slot is reused by renaming its shell; past the end, a projectile action is
		// created.
		if (m_action_count < m_action_manager.m_common_actions.Count)
		{
			m_action_manager.m_common_actions[m_action_count].m_shell_name = name;
		}
		else
		{
			CommonActionBase action = gameObject.AddComponent<CommonActionProjectile>();
			action.Init(
				this,
				new CommonAction(CommonAction.eTrigger.NONE, 0.0f, name, CommonAction.eComponentId.ENEMY_THROW_ATTACK, 0, m_atk_normal_collisions, string.Empty)
			);
			m_action_manager.Add(action);
		}

		m_action_count++;
	}

	public void SetMove(float displacement, float delay, int easing)
	{
		// The int from the AI is cast straight to the easing enum.
		SetMove(displacement, delay, (Easing.EASING_TYPE)easing);
	}

	public override void SetMove(float displacement, float delay, Easing.EASING_TYPE easing)
	{
		// The new x is x minus displacement, with the sign flipped for RIGHT. A positive
		// displacement therefore lowers x when facing LEFT and raises it when facing RIGHT.
		if (moveDirection == eMoveDirection.RIGHT)
		{
			displacement = -displacement;
		}

		if (delay == 0)
		{
			// Only this immediate path caps x at fieldWidth; the timed path is bounded only by the
			// cannon clamp in Run.
			transformex.localPosition = new Vector3(Mathf.Min(transformex.localPosition.x - displacement, battleManager.fieldWidth), transformex.localPosition.y, transformex.localPosition.z);
		}
		else
		{
			moveFrom = transformex.localPosition.x;
			moveTo = transformex.localPosition.x - displacement;
			moveTimerMax = delay;
			moveTimer = moveTimerMax;
			moveEasing = easing;
		}
	}

	public void DownEffect()
	{
	}

	public void ResetDownHp()
	{
	}

	public void RemoveDamageParts()
	{
	}

	public void SetAttackRange(int i1, int i2)
	{
		// Only the second argument is stored.
		m_attack_range = i2;
	}

	public void SetAttackWaitTime(float f)
	{
	}

	public void SetLineIndex(int i)
	{
	}

	public void Flip()
	{
	}

	public void SetSpeed(float f1, float f2)
	{
	}

	/** homingをセットした状態で、homingを強制的にフリーズさせる */
	public void FreezeTarget(int i1, int i2, bool b)
	{
		// With b false, the target's current center must be valid and is snapshotted. With b true,
		// i1 and i2 become offsets from this unit, through homing_self.
		homing_freeze = true;
		if (!b)
		{
			homing_x = m_attack_target.unit.globalCenterX;
			homing_y = m_attack_target.unit.transform.position.y;
		}
		else
		{
			homing_x = i1;
			homing_y = i2;
		}
		homing_self = b;
	}

	public void CancelThrow()
	{
		if (m_shell != null)
		{
			(m_shell as UnitShellProjectile).Destroy();
		}
	}

	public void UpdateAttackTarget()
	{
	}

	public void AddDummy(string s)
	{
		// Takes a slot without creating an action, so the indices of later actions stay aligned
		// with script order.
		m_action_count++;
	}

	public void CancelMove()
	{
		// The eased move stops wherever it currently stands.
		moveTimer = 0.0f;
	}

	public void InitColorize(Color c)
	{
	}

	public void ForceFlinch(int i1, int i2, bool b)
	{
	}

	public void Spawn(string filename, int xpos, int ypos)
	{
		// Loads the effect from the "Eff" folder under the prefab's bundle path, opening that
		// bundle first if needed.
		OKUtility.PathAndFile pf = OKUtility.GetPathAndFile(m_enemy_data.prefab_ab_path + "/Eff/" + filename);
		if (pf == null)
		{
			return;
		}
		if (!ResourceManager.IsOpenAB(pf.path))
		{
			ResourceManager.OpenAB(pf.path);
		}
		GameObject new_eff_go = ResourceManager.LoadToAB<GameObject>(pf.path, pf.file, true);
		if (new_eff_go == null)
		{
			return;
		}
		new_eff_go.transform.parent = effectGenerator.transformex.transform;
		new_eff_go.transform.localScale = Vector3.one;
		// x is offset in the facing direction like the birth offset; y is taken as given and z is
		// fixed.
		new_eff_go.transform.localPosition = new Vector3(transformex.localPosition.x + (int)(moveDirection == eMoveDirection.RIGHT ? xpos : -xpos), ypos, OKUtility.BATTLE_EFFECT_DISTANCE_Z);
		if (new_eff_go != null)
		{
			AIElement ai = new_eff_go.GetComponent<AIElement>();
			if (ai != null)
			{
				ai.Init(this);
			}
			UnitBangBase bang = new_eff_go.GetComponent<UnitBangBase>();
			// The collision index is 1-based, so 0 means no normal-attack collision is attached.
			if (bang != null && m_last_normal_atk_collision_index > 0)
			{
				bang.Init(this, m_atk_normal_collisions[m_last_normal_atk_collision_index - 1], null);
				bang.Enable();
			}
		}
	}

	public void StartRush()
	{
	}

	public void EnableCollision(bool on)
	{
		for (int i = 0; i < m_sphere_colliders.Count; ++ i)
		{
			m_sphere_colliders[i].enabled = on;
		}
	}

	public void RequestControl(bool on)
	{
		// Turning control on only raises a request, which the next MOVE or ATTACK entry consumes.
		// Turning it off leaves AI_CONTROLLED only when that is the current state, and does not
		// clear a pending request.
		if (on)
		{
			m_ai_control_requested = true;
		}
		else if (stateMachine.stateCur == eState.AI_CONTROLLED)
		{
			stateMachine.ChangeState(eState.MOVE_WAIT);
		}
	}

	public void StartHoming(bool on)
	{
		// Stopping clears the freeze; starting keeps whatever freeze is already set.
		homing = on;
		if (!on)
		{
			homing_freeze = false;
		}
	}

	public void SetBlock(bool on)
	{
	}

	public override bool Destroy()
	{
		Hook(eHookType.DESTROY);

		// Medium units only disable collision and return false; all other units return true.
		if (m_is_Msize == true)
		{
			EnableCollision(false);
		}
		else
		{
			return true;
		}

		return false;
	}

	public List<UnitAttackCollision> GetCollisions()
	{
		return m_atk_normal_collisions;
	}

	public void SetCollisionIndex(int i)
	{
		m_atk_collision_index = i;
	}

	public void OnChildNormalAttack(int atkCounter, int collisionIndex, int childIndex)
	{
		if (childIndex < m_elements.Count && m_elements[childIndex] != null)
		{
			m_elements[childIndex].EventBaseColliderAtkEnable(collisionIndex, atkCounter);
		}
	}

	public override void SetLock(bool on)
	{
		m_allow_flip = !on;
	}

	public override void SetDirection(eMoveDirection _new_dir, bool _force = false)
	{
		if (!m_allow_flip)
		{
			return;	// 向き固定中
		}

		// The direction is stored even when forced, but the visual flip is skipped when forced or
		// when m_gl3_direction is null.
		m_moveDir = _new_dir;
		
		if (_force)
		{
			return;
		}

		if (m_gl3_direction == null)
		{
			// 祝福演出途中などで、無効のことがある
			return;
		}

		m_gl3_direction.Change(_new_dir);

		if (effBuffDebuff)
		{
			// The buff/debuff effect is turned 0 degrees about y for RIGHT and 180 for LEFT.
			effBuffDebuff.localEulerAngles = new Vector3(0, (m_moveDir == eMoveDirection.RIGHT ? 0 : 180), 0);
		}
	}

	/** 指定の最大距離の中で、近い敵を探し return する */
	public override AttackTarget SearchAttackTargetByRange(float _range, bool _skip_behind_target, List<UnitBase> _target_units = null, bool _ignore_height = false, bool _force_prior_distant = false)
	{
		return base.SearchAttackTargetByRange(_range, _skip_behind_target, _target_units, _ignore_height, _force_prior_distant);
	}

	/** 取得したコンポーネントでアニメータのスピードを設定する */
	public override void ChangeAnimationSpeed(float _value, bool fx = true)
	{
		// The final speed is _value times the current speed rate, so 1.0 × 0.5 gives 0.5. When the
		// rate is 0, effect speeds are left unchanged.
		float speed_rate = GetAnimationSpeed();

		if (speed_rate == 0.0f && fx == true)
		{
			fx = false;
		}

		if (unitAnimation)
		{
			m_animation_speed = _value;
			float speed = m_animation_speed * speed_rate;

			foreach (Animator animator in unitAnimations)
			{
				animator.speed = speed;
			}
			// Each registered element's animator gets the same speed as the unit.
			foreach (AIElement element in m_elements)
			{
				element.anim.speed = speed;
			}
			if (fx)
			{
				foreach (EffectController effect in effectControllers.Values)
				{
					effect.ChangeAnimationSpeed(speed);
				}
			}
		}
	}

	/// <summary>
	/// Explicit interface members that forward to the inherited alteration methods.
	/// </summary>
	void AIBrain.IAIApi.ApplyAlteration(int _id, UnitBase _attacker, int _value, int _spread)
	{
		ApplyAlteration(_id, _attacker, _value, _spread);
	}

	void AIBrain.IAIApi.ClearAlteration(int _id, UnitBase _attacker, int _spread)
	{
		ClearAlteration(_id, _attacker, _spread);
	}
}
