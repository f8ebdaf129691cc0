/*
 * Runs one unit's attack as a small state machine of setup, step-in, attack and step-out phases.
 * Init runs once. After that the owner calls SyncAttackInfo, calls Run every frame, and plays
 * GetAnimationNameByStateCur whenever IsNeedChangeAnimation is true, then clears the flag with
 * ResetChangeAnimationFlag. A phase ends when the animator's layer-0 clip for that phase reaches
 * normalized time 1, and Next then moves on to the next state in the active list. The first attack
 * after Reset uses the first-attack list. After that list has wrapped once, the loop list is used
 * and IsFinishAttack reports true for that frame. The step phases slide the unit along X between a
 * start and a target, computed when the step begins.
 */
using UnityEngine;
using System.Collections.Generic;

public class TelvaTixAttackController
{
    /// <summary>
    /// Filled in by SetAttackAnimationNames and mapped to states by GetAnimationNameByStateCur, so
    /// renaming a clip only needs changing there.
    /// </summary>
    private string ANIM_NAME_BTL_ATK_SETUP;
    private string ANIM_NAME_BTL_ATK_STEP_IN;
    private string ANIM_NAME_BTL_ATK_STEP_BACK;
    private string ANIM_NAME_BTL_ATK_NORMAL;

    /// <summary>
    /// Built on first use through the stateMachine property; code reaches it only through that
    /// property.
    /// </summary>
    private StateMachine<eAttackState> m_fsm_etry;

    private TelvaTixBase m_unit;

    /// <summary>
    /// Kept equal to the state machine's state by ChangeAtkState, which sets both together.
    /// </summary>
    private eAttackState m_current_state;

    private bool m_is_finish_attack = false;           // ユニットが今回呼び出しで一回の攻撃動作が完了したならtrue

    /// <summary>
    /// Set by StmEnterStepIn when the unit did not need to move forward; Next then jumps over
    /// STEP_OUT.
    /// </summary>
    private bool m_is_skip_step_out;

    /// <summary>
    /// The first list serves the first attack after Reset, and the loop list serves every attack
    /// after the first wrap. m_active_atk_state_list points at one of the two, and
    /// m_atk_state_index indexes into it.
    /// </summary>
    private List<eAttackState> m_first_atk_state_list = new List<eAttackState>();
    private List<eAttackState> m_loop_atk_state_list = new List<eAttackState>();
    private List<eAttackState> m_active_atk_state_list;
    private int m_atk_state_index;

    private bool m_is_need_change_animation = false;   // アニメーション変更が必要ならtrue
    /// <summary>
    /// Set only by CancelAtk for units that do not step out; it keeps IsFinishAttack true until the
    /// next Reset.
    /// </summary>
    private bool m_is_cancel_force;

    private UnitBase.eStepType m_step_type;             // 接敵あり攻撃かどうか
    private AttackInfo m_attack_info;						// 攻撃情報
    private float m_stepin_start_world_x;                // 攻撃接敵動作のwolrd座標X
    private float m_stepin_target_world_x;               // 攻撃接敵動作の目標world座標X
    private float m_step_move_x;                         // 攻撃接敵動作のX移動量
    private float m_step_time;                         // 攻撃動作のステップ時間
    private float m_current_step_time;                   // 経過時間

    /// <summary>
    /// MoveStep moves the unit only when both this flag and m_step_initialized are set. This one
    /// comes from StartStepMove and the other from the step enter callbacks. Next clears both after
    /// a step state.
    /// </summary>
    private bool m_step_started;

    private bool m_step_initialized;

    /// <summary>
    /// Tells MoveStep to restart its timer and recompute the speed on the next moving frame.
    /// </summary>
    private bool m_is_step_first_frame;

    private UnitAttackSetting m_attack_setting;

	public bool UseShellElement() {
		// Reads the setting found in Init, so Init must have run first.
		return m_attack_setting.useShellElement;
	}

    /// <summary>
    /// 攻撃ステートマシーン（初回アクセス時に初期化）.
    /// </summary>
    private StateMachine<eAttackState> stateMachine
    {
        get
        {
            // チェック初期化
            if (m_fsm_etry == null)
            {
                // 攻撃ステートマシーン初期化。投入したデフォルト
                m_fsm_etry = new StateMachine<eAttackState>(eAttackState.ATK_SETUP);
                // STEP_IN and STEP_OUT also pass StmEnterStepIn and StmEnterStepOut, which prepare
                // the start and target X that MoveStep needs.
                m_fsm_etry.Add(eAttackState.ATK_SETUP, StmUpdateAtkSetup);
                m_fsm_etry.Add(eAttackState.STEP_IN, StmUpdateStepIn, null, null, StmEnterStepIn, null);
                m_fsm_etry.Add(eAttackState.ATK_EXEC, StmUpdateAtkExec);
                m_fsm_etry.Add(eAttackState.STEP_OUT, StmUpdateStepOut, null, null, StmEnterStepOut, null);
            }
            return m_fsm_etry;
        }
    }

    /// <summary>
    /// 攻撃コントローラーの初期化
    /// </summary>
    public void Init( TelvaTixBase _unit, UnitBase.eStepType _step_type, int _atk_motion_number )
    {
        // 攻撃チェックパラメーターの初期化
        m_unit = _unit;
        m_step_type = _step_type;
		// Read later by UseShellElement and GetDistanceFromSetting.
		m_attack_setting = _unit.GetComponentInChildren<UnitAttackSetting>();

        SetAttackAnimationNames();
        SetAttackStateList(_step_type);

        // Reset comes last because it indexes the state list that SetAttackStateList has just
        // filled.
        Reset();
    }

    /// <summary>
    /// unitの攻撃情報を更新
    /// </summary>
    public void SyncAttackInfo()
    {
        // A null result makes AttackProc do nothing, so an invalid collision index turns the
        // attack phases into pure animation. An index past the end falls back to collision 0. For
        // example, with 3 collisions, index 5 uses collision 0.
        m_attack_info = null;
        if (m_unit.atkCollisionIndex != OKUtility.INVALID_VALUE)
        {
			if ( m_unit.atkCollisionIndex < m_unit.atkNormalCollisions.Count ) {
	            m_attack_info = new AttackInfo( 
					m_unit.atkNormalCollisions,
					m_unit.atkCollisionIndex,
					m_unit.isNoneAtkEffect );
			} else {
				Debug.LogWarning("Wrong collision index, using collision 0");
				m_attack_info = new AttackInfo (
					m_unit.atkNormalCollisions,
					0,
					m_unit.isNoneAtkEffect );
			}
        }
    }

    public void Run()
    {
        // Cleared on every call, so IsFinishAttack reports a wrap only for the frame in which Next
        // wrapped the list.
        m_is_finish_attack = false;
        stateMachine.ExecUpdate();
    }

    /// <summary>
    /// 攻撃アニメーション状態をリセットします
    /// </summary>
    public void Reset()
    {
        m_atk_state_index = 0;
        // Forces the owner to restart the animation for the first state.
        m_is_need_change_animation = true;
        m_is_finish_attack = false;
        m_is_cancel_force = false;

        m_active_atk_state_list = m_first_atk_state_list;

        // An unrecognised step type leaves both lists empty; Reset then stops here without
        // changing state.
        if (m_active_atk_state_list.Count <= m_atk_state_index)
        {
            return;
        }
        ChangeAtkState(m_active_atk_state_list[m_atk_state_index]);
    }

    public bool IsNeedChangeAnimation()
    {
        return m_is_need_change_animation;
    }

    public string GetAnimationNameByStateCur()
    {
        switch (m_current_state)
        {
            case eAttackState.ATK_SETUP:
                {
                    return ANIM_NAME_BTL_ATK_SETUP;
                }
            case eAttackState.STEP_IN:
                {
                    return ANIM_NAME_BTL_ATK_STEP_IN;
                }
            case eAttackState.ATK_EXEC:
                {
                    return ANIM_NAME_BTL_ATK_NORMAL;
                }
            case eAttackState.STEP_OUT:
                {
                    return ANIM_NAME_BTL_ATK_STEP_BACK;
                }
            default:
                {
                    return string.Empty;
                }
        }
    }

    public void ResetChangeAnimationFlag()
    {
        m_is_need_change_animation = false;
    }

	public bool IsFinishAttack()
	{
		// A forced cancel counts as finished on every later call, not just for one frame.
		return m_is_finish_attack || m_is_cancel_force;
	}

    public void CancelAtk()
    {
        if (m_step_type == UnitBase.eStepType.STEP_IN_OUT)
        {
            // Jumps to the last state, STEP_OUT, so the unit still steps back before the attack
            // ends; from the setup, before any step-in, the step-out stays where the unit is.
            if (m_current_state == eAttackState.ATK_SETUP)
            {
                m_stepin_start_world_x = m_stepin_target_world_x = m_unit.unitImage.position.x;
            }
            // Both lists for STEP_IN_OUT end with STEP_OUT, so the last index is always that
            // state. This path does not go through Next, so m_is_skip_step_out is not checked.
            m_atk_state_index = m_active_atk_state_list.Count - 1;
            ChangeAtkState(m_active_atk_state_list[m_atk_state_index]);
            m_is_need_change_animation = true;
        }
        else
        {
            // The state machine keeps running; only the finish report changes.
            m_is_cancel_force = true;
        }
    }

    public float GetAtkCancelRange(int _atk_index)
    {
        // The value comes from player data, which GetDistanceFromSetting fills in.
        return m_unit.m_player_data.cancel_distance;
    }

    public bool IsNeedCheckTargetExist()
    {
        var state = stateMachine.stateCur;
        // A target check is needed only where the unit is not committed to a step or a hit.
        return state == eAttackState.ATK_SETUP || state == eAttackState.STEP_OUT;
    }

    public void StartStepMove(float time = 0.5f)
    {
        // MoveStep divides by this time, so values near zero are replaced. For example, 0 becomes
        // 0.03 seconds and the default is half a second.
        if (time < 0.001f)
        {
            time = 0.03f;
        }

        m_step_time = time;
        m_step_started = true;
    }


    /// <summary>
    /// 各ステートで使用するアニメーション名を初期化
    /// </summary>
    private void SetAttackAnimationNames()
    {
        ANIM_NAME_BTL_ATK_SETUP = "Btl_Atk01_SetUp";
        ANIM_NAME_BTL_ATK_STEP_IN = "Btl_Atk01_StepIn";
        ANIM_NAME_BTL_ATK_STEP_BACK = "Btl_Atk01_StepOut";
        ANIM_NAME_BTL_ATK_NORMAL = "Btl_Atk01_Loop";
    }

    /// <summary>
    /// 攻撃コントローラーが持つ状態リストを初期化
    /// </summary>
    private void SetAttackStateList(UnitBase.eStepType _step_type)
    {
        // For NONE and STEP_IN_OUT the loop list repeats the whole sequence. For STEP_IN_ONLY
        // later attacks repeat only ATK_EXEC, so the unit stays where it stepped in.
        switch (_step_type)
        {
            // ゴーレム 爆弾 メガカノン 兵器等
            case UnitBase.eStepType.NONE:
                m_first_atk_state_list.Add(eAttackState.ATK_SETUP );
                m_first_atk_state_list.Add(eAttackState.ATK_EXEC );
                m_loop_atk_state_list.Add(eAttackState.ATK_SETUP );
                m_loop_atk_state_list.Add(eAttackState.ATK_EXEC );
                break;
            case UnitBase.eStepType.STEP_IN_ONLY:
                m_first_atk_state_list.Add(eAttackState.ATK_SETUP );
                m_first_atk_state_list.Add(eAttackState.STEP_IN );
                m_first_atk_state_list.Add(eAttackState.ATK_EXEC );
                m_loop_atk_state_list.Add(eAttackState.ATK_EXEC );
                break;
            case UnitBase.eStepType.STEP_IN_OUT:
                m_first_atk_state_list.Add(eAttackState.ATK_SETUP );
                m_first_atk_state_list.Add(eAttackState.STEP_IN );
                m_first_atk_state_list.Add(eAttackState.ATK_EXEC );
                m_first_atk_state_list.Add(eAttackState.STEP_OUT );
                m_loop_atk_state_list.Add(eAttackState.ATK_SETUP );
                m_loop_atk_state_list.Add(eAttackState.STEP_IN );
                m_loop_atk_state_list.Add(eAttackState.ATK_EXEC );
                m_loop_atk_state_list.Add(eAttackState.STEP_OUT );
                break;
        }
    }

    /// <summary>
    /// 現在の状態に応じて接敵を動かします
    /// </summary>
    private void MoveStep()
    {
        if (!m_step_started || !m_step_initialized)
        {
            return;
        }

        if (m_is_step_first_frame)
        {
            m_is_step_first_frame = false;
            m_current_step_time = 0;
            // The speed is the distance divided by the time. For example, start 100, target 400
            // and time 0.5 give 600 per second.
            m_step_move_x = (m_stepin_target_world_x - m_stepin_start_world_x) / m_step_time;
        }

        // The unit moves frame by frame until the elapsed time reaches the step time; afterwards
        // it stays put while the phase's animation finishes.
        if (m_step_time > m_current_step_time)
        {
            float _delta_time = Time.deltaTime;
            Vector3 _player_position = m_unit.transformex.position;
            _player_position.x += m_step_move_x * _delta_time;
            m_unit.transformex.position = _player_position;
            m_current_step_time += _delta_time;
        }
    }


    /// <summary>
    /// 次のモーションに移動する時のステートです
    /// </summary>
    private void Next()
    {
        // Leaving a step state clears the step flags, so the next step waits for a fresh
        // StartStepMove and enter callback.
        if( m_active_atk_state_list[m_atk_state_index] == eAttackState.STEP_IN
            || m_active_atk_state_list[m_atk_state_index] == eAttackState.STEP_OUT )
        {
            m_step_initialized = false;
            m_step_started = false;
        }

        m_atk_state_index++;

        // Wrapping reports the finished attack and switches to the loop list for every later
        // attack.
        if (m_atk_state_index >= m_active_atk_state_list.Count)
        {
            m_is_finish_attack = true;
            m_atk_state_index = 0;
            m_active_atk_state_list = m_loop_atk_state_list;
        }

        // When the step-in never had to move forward, STEP_OUT is skipped by recursing straight to
        // the next state.
        if(m_active_atk_state_list[m_atk_state_index] == eAttackState.STEP_OUT)
        {
            if (m_is_skip_step_out)
            {
                Next();
                return;
            }
        }

        ChangeAtkState(m_active_atk_state_list[m_atk_state_index] );
        // Each state change asks the owner to play the clip for the new state.
        m_is_need_change_animation = true;
    }

    /// <summary>
    /// 変更して指定されたステートに変更します
    /// </summary>
    private void ChangeAtkState( eAttackState _new_state )
    {
        m_current_state = _new_state;
        stateMachine.ChangeState( _new_state );
    }

    /// <summary>
    /// アニメーションの終了を監視し次のステートへ移動します
    /// </summary>
    private void ObserveAnimationState()
    {
        // The check runs only while the animator shows the clip for the current state, so a clip
        // still blending in cannot end the phase early.
        if (m_unit.unitAnimation.GetCurrentAnimatorStateInfo(0).IsName(GetAnimationNameByStateCur()))
        {
            if (m_unit.unitAnimation.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                // OnStartAttack fires as ATK_EXEC ends, before Next changes the state.
                if (m_active_atk_state_list[m_atk_state_index] == eAttackState.ATK_EXEC)
                {
                    m_unit.OnStartAttack();
                }

                Next();
            }
        }
    }

    private void AttackProc()
    {
        if (m_attack_info == null)
        {
            return;
        }

        m_unit.AttackProc(m_attack_info);
    }

    // 最大の攻撃射程
    private float GetAtkCancelDefaultRange()
    {
        // Looks up a range by weapon type, with 100 for any weapon not listed.
        float range = 0.0f;

        switch (m_unit.weaponType)
        {
            case UnitBase.eWeapon.LANCE:
                range = 400f;
                break;
            case UnitBase.eWeapon.PISTOL:
                range = 750f;
				break;
			case UnitBase.eWeapon.RIFLE:
				range = 850f;
				break;
			case UnitBase.eWeapon.THROW:
				range = 500f;
				break;
			case UnitBase.eWeapon.BALL:
				range = 500f;
				break;
			case UnitBase.eWeapon.BOW:
                range = 700f;
                break;
            default:
                range = 100f;
                break;
        }

        return range;
    }

    #region FSMステート

    // モーション送り中
    private void StmUpdateAtkSetup()
    {
        ObserveAnimationState();
    }

    private void StmEnterStepIn()
    {
        float _enemy_front_world_x = float.NaN;
        float _enemy_back_world_x = float.NaN;
        m_is_skip_step_out = false;

        // Front and back are the lower and upper X bounds of the target's collider.
        _enemy_front_world_x = m_unit.attackTarget.collider.bounds.min.x;
        _enemy_back_world_x = m_unit.attackTarget.collider.bounds.max.x;

        // An early return leaves m_step_initialized false, so MoveStep does not move the unit for
        // this step.
        if (float.IsNaN(_enemy_front_world_x))
        {
            return;
        }

        if (float.IsNaN(_enemy_back_world_x))
        {
            return;
        }

        float _enemy_center_x = (_enemy_front_world_x + _enemy_back_world_x) / 2;
        float _step_in_distance = OKUtility.ATTACK_STEP_IN_VALUE_DEFAULT;
		// The total stop distance is the shared default plus the unit's own step-in distance.
		_step_in_distance += m_unit.m_player_data.stepin_distance;

        // A unit left of the target's centre stops short of the front edge and faces right;
        // otherwise it stops past the back edge and faces left.
        if (m_unit.unitImage.position.x <= _enemy_center_x)
        {
            m_stepin_target_world_x = _enemy_front_world_x + (_step_in_distance * -1 * m_unit.unitImage.lossyScale.x); ; // X軸下がマイナスだからなんとなく後ろと決めつけ
            m_unit.SetDirection(UnitBase.eMoveDirection.RIGHT, false );
            // The step-out is skipped if the stop point lies behind the unit. For example, with
            // front 500, distance 150 and scale 1 the target is 350; a unit at 400 is already
            // closer, so it gets no step-out.
            if( m_stepin_target_world_x < m_unit.unitImage.position.x )
            {
                m_is_skip_step_out = true;
            }
        }
        else
        {
            m_stepin_target_world_x = _enemy_back_world_x + (_step_in_distance * m_unit.unitImage.lossyScale.x ); ; // X軸下がマイナスだからなんとなく後ろと決めつけ
            m_unit.SetDirection(UnitBase.eMoveDirection.LEFT, false );
            if( m_unit.unitImage.position.x < m_stepin_target_world_x )
            {
                m_is_skip_step_out = true;
            }
        }

        // The start is taken after the target is set; MoveStep reads both on its first frame.
        m_stepin_start_world_x = m_unit.unitImage.position.x;
        m_step_initialized = true;
        m_is_step_first_frame = true;

    }

    private void StmUpdateStepIn()
    {
        MoveStep();
        AttackProc();
        ObserveAnimationState();
    }

    private void StmUpdateAtkExec()
    {
        AttackProc();
        ObserveAnimationState();
    }

    private void StmEnterStepOut()
    {
        // Swapping start and target makes the step-out retrace the step-in path in reverse. After
        // a cancel from setup both are equal, so the unit does not move.
        float _temp = m_stepin_target_world_x;
        m_stepin_target_world_x = m_stepin_start_world_x;
        m_stepin_start_world_x = _temp;

        m_step_initialized = true;
        m_is_step_first_frame = true;
    }

    private void StmUpdateStepOut()
    {
        MoveStep();
        AttackProc();
        ObserveAnimationState();
    }

	public void GetDistanceFromSetting( int motion )
	{
		// The motion number starts at 1, so motion 1 reads entry 0. Both values are truncated to
		// int, and only the first cancel range is used.
		m_unit.m_player_data.stepin_distance = (int)m_attack_setting.atkSettingParams[motion-1].stepinDistance;
		m_unit.m_player_data.cancel_distance = (int)m_attack_setting.atkSettingParams[motion-1].cancelRanges[0];
	}

	enum eAttackState
	{
		ATK_SETUP,
		STEP_IN,
		ATK_EXEC,
		STEP_OUT,
	}

    #endregion
}
