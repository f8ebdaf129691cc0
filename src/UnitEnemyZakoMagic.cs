/*
 * Gives an enemy a two-phase ranged magic attack. While moving, it watches the forefront player;
 * once that player is within m_attack_range and on the same ground, it switches to ATTACK_WAIT and
 * arms the action phase with a countdown taken from NezuInfo. LateUpdate advances the phases only
 * while the state machine is in ATTACK_EXEC. The action phase ends when its countdown runs out or
 * when the target is gone or has changed. The rise phase counts down again, then returns the unit
 * to ATTACK_WAIT with its wait timer refilled. The attack animation event spawns an explosion
 * effect at attack range in front of the unit.
 */
using UnityEngine;

/// <summary>
/// 魔法を使うモンスタークラス.
/// ねずきん魔法を使うタイプの敵.
/// </summary>
public class UnitEnemyZakoMagic : UnitEnemyZako
{
    /// <summary>
    /// ねずきんの情報.
    /// </summary>
    public struct NezuInfo
    {
        /// <summary>
        /// GetAnimNeedTime reads p1 for the action phase and p2 for the rise phase.
        /// </summary>
        public int p1;
        public int p2;
        public NezuInfo(int p1, int p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }
    }

    /// <summary>
    /// ねずきん攻撃の状態.
    /// </summary>
    public enum eNezuState
    {
        NONE,
        ATTACK_EXEC_ACTION,
        ATTACK_EXEC_RISE,
    }

    /// <summary>
    /// 着弾時に前方へ移動を停止するか否か.
    /// </summary>
    private bool m_sub_moving_stop;

    /// <summary>
    /// 現在のステート.
    /// </summary>
    private eNezuState m_nezu_state;

    /// <summary>
    /// ねずきん魔法のターゲット.
    /// モーション中に死んだ場合を考慮.
    /// </summary>
    private UnitBase m_nezu_target;

    /// <summary>
    /// ねずきんの情報.
    /// </summary>
    private UnitEnemyZakoMagic.NezuInfo m_nezu_info = new UnitEnemyZakoMagic.NezuInfo(14, 16);

    /// <summary>
    /// 攻撃動作中の残り時間.
    /// 死亡した場合 アニメーションが再生されないことがあるので
    /// LateUpdateでアニメーションで再生した時間を模擬する.
    /// m_nezu_stateごとに再生時間が違う.
    /// -1はアニメーション中ではない状態.
    /// </summary>
    private float m_rest_time = -1.0f;

    /// <summary>
    /// 初期化.
    /// </summary>
    /// <param name="_is_enemy"> Whether it is enemy or not.</param>
    /// <param name="_unit_data"> Unit data info.</param>
    /// <param name="_is_boss"> Whether it is boss or not.</param>
	/// <param name="_ai_type">AIタイプ</param>
    public override void Init(bool _is_enemy, GameClass.BattleEnemyUnit _unit_data, bool _is_boss, GameClass.EnemyGroup.eAiType _ai_type)
    {
        // Adds nothing to the base initialisation.
        base.Init(_is_enemy, _unit_data, _is_boss, _ai_type);
    }

    #region For Animation Event

    /// <summary>
    /// 攻撃イベントイベント.
    /// アニメーションから呼ばれます.
    /// </summary>
    public override void EventUnitAttack(int _atk_collisions_index)
    {
        // The collision index is ignored; the attack happens only in ATTACK_EXEC.
        if (stateMachine.stateCur == eState.ATTACK_EXEC)
        {

            NormalAttackAttackRangeLong();
        }
    }

    #endregion

    /// <summary>
    /// 攻撃ターゲットが近くにいるかチェックする.
    /// 足元の近くにいるターゲットを探すため距離を少し縮めて検索する.
    /// </summary>
    private bool IsNearByAttackTarget(UnitBase target)
    {
        bool rtn = false;

        if (target)
        {
            if (m_sphere_colliders != null)
            {
                if (m_sphere_colliders.Count > 0)
                {
                    foreach (var tgt in target.sphereColliders)
                    {
                        // Distances are measured from the unit's checked collider at index 4 to
                        // each sphere collider of the target; the first match is enough.
                        float distance_x = m_checked_colliders[4].bounds.center.x - tgt.bounds.center.x;
                        float distance_y = m_checked_colliders[4].bounds.center.y - tgt.bounds.center.y;

                        float check_range_x = m_checked_colliders[4].bounds.extents.x + tgt.bounds.extents.x;
                        float check_range_y = m_checked_colliders[4].bounds.extents.y + tgt.bounds.extents.y;
                        // The squared distance is held against the plain sum of the extents, so
                        // only a target close to the feet counts.
                        if ((distance_x * distance_x + distance_y * distance_y) <
                            (check_range_x + check_range_y))
                        {
                            rtn = true;
                            break;
                        }
                    }
                }
            }
        }

        return rtn;

    }


    /// <summary>
    /// LateUpdate.
    /// </summary>
    private void LateUpdate()
    {
        switch (stateMachine.stateCur)
        {
            // The state machine has no other hook into these phases; every other state is left to
            // the base class.
            case eState.ATTACK_EXEC: LateUpdateAttackExec(); break;
            default: break;
        }
    }


    /// <summary>
    /// 攻撃中処理.
    /// </summary>
    private void LateUpdateAttackExec()
    {
        switch (m_nezu_state)
        {
            case eNezuState.ATTACK_EXEC_ACTION: AttackExecFall(); break;
            case eNezuState.ATTACK_EXEC_RISE: AttackExecRise(); break;
            default: break;
        }
    }

    /// <summary>
    /// 攻撃中落下時処理.
    /// </summary>
    private void AttackExecFall()
    {
        // The target is searched again every frame, so a player who dies or is overtaken during
        // the action phase ends it early.
        UnitBase.AttackTarget atk_target = SearchAttackTargetByRange(m_attack_range, true, null);
        UnitBase actual_target = null;

        if (atk_target.IsValid())
        {
            actual_target = atk_target.unit;
        }

        //プレイヤーがいない場合・倒された場合・プレイヤーが変わった場合は上昇へ移行
        if (actual_target == null
            || m_nezu_target == null
            || actual_target != m_nezu_target)
        {
            m_nezu_state = eNezuState.ATTACK_EXEC_RISE;
        }
        else if (m_rest_time > 0.0f)
        {
            // The countdown runs on m_delta_time, so it follows the battle's delta time rather
            // than the animator.
            m_rest_time -= m_delta_time;

            // 残り時間が0になったら次の処理をする.
            if (m_rest_time < 0.0f)
            {
                m_nezu_state = eNezuState.ATTACK_EXEC_RISE;
                m_sub_moving_stop = false;
                // The remaining time is a frame count multiplied by the current delta time. For
                // example, 16 frames at a delta of 0.02 give 0.32 seconds.
                m_rest_time = (float)(GetAnimNeedTime(m_nezu_state)) * m_delta_time;
            }
            else if (!m_sub_moving_stop)
            {
                // The proximity check is skipped once the flag is set.
                if (IsNearByAttackTarget(actual_target))
                {
                    m_sub_moving_stop = true;
                }
            }
        }

    }

    /// <summary>
    /// 攻撃中上昇時処理.
    /// </summary>
    private void AttackExecRise()
    {
        // A dead unit stays in the rise phase and never returns to ATTACK_WAIT.
        if (IsDeadState())
        {
            return;
        }

        if (m_rest_time > 0.0f)
        {
            m_rest_time -= m_delta_time;

            // 残り時間が0になったら次の処理をする.
            if (m_rest_time < 0.0f)
            {
                stateMachine.ChangeState(eState.ATTACK_WAIT);
                // The wait timer is refilled here and then counted down in StmEnemyUpdateMove.
                m_rest_attack_wait_time = m_attack_waittime;

                m_nezu_state = eNezuState.NONE;
                m_sub_moving_stop = false;
                m_rest_time = -1.0f;
            }
        }


    }


    /// <summary>
    /// ねずきん魔法の残り時間を取得する.
    /// </summary>
    private int GetAnimNeedTime(eNezuState nezu_state)
    {
        // Any other phase gives 0 and logs an error. A zero time leaves m_rest_time at 0, and
        // since both countdowns run only while it is above 0, no phase change happens from the
        // timer.
        int rtn = 0;

        switch (nezu_state)
        {
            case eNezuState.ATTACK_EXEC_ACTION: rtn = m_nezu_info.p1; break;
            case eNezuState.ATTACK_EXEC_RISE: rtn = m_nezu_info.p2; break;
            default: break;
        }

        if (rtn == 0)
        {
            Debug.LogError(string.Format("Error: Frame error. m_nezu_info({0})", m_nezu_info));
        }

        return rtn;
    }


    // 移動状態.
    protected override void StmEnemyUpdateMove()
    {
        // 攻撃ターゲットが射程に入った.
        if (unitManager.forefrontPlayer != null)
        {
            // Only the X distance to the forefront player is compared with the attack range.
            if (Mathf.Abs(unitManager.forefrontPlayer.transformex.localPositionX - transformex.localPositionX) < m_attack_range)
            {
                if (FieldComprehensionCheck(this))// 同じ地面にいる
                {


                    // ねずきん攻撃開始
                    stateMachine.ChangeState(eState.ATTACK_WAIT);
                    {
                        // The action phase, its target and its countdown are armed together, so
                        // AttackExecFall has a target to compare against.
                        m_nezu_state = eNezuState.ATTACK_EXEC_ACTION;
                        m_sub_moving_stop = false;
                        m_nezu_target = unitManager.forefrontPlayer;
                        m_rest_time = (float)(GetAnimNeedTime(m_nezu_state)) * m_delta_time;
                    }
                }
            }
        }
        // Movement runs every call, including the one that starts the attack; the leftward sign is
        // the same for every call.
        float move_amount = -(moveSpeed * MOVE_SPEED_COEF * m_delta_time);
        if (Constants.DEBUG_ENEMY_DONTMOVE)
            move_amount = 0.0f;

        //速度が更新される前に受け取る
        float delta_time = m_delta_time;

        RestrictMove(move_amount, 0.0f);
        if (m_rest_attack_wait_time > 0.0f)
        {
            //速度が更新されるため更新前の値を使用し待機時間を減らす
            m_rest_attack_wait_time -= delta_time;
            if (m_rest_attack_wait_time < 0.0f)
            {
                m_rest_attack_wait_time = 0.0f;
            }
        }
        // MOVE_WAIT turns into MOVE_EXEC as soon as a move update runs.
        if (stateMachine.stateCur == eState.MOVE_WAIT)
        {
            stateMachine.ChangeState(eState.MOVE_EXEC);
        }

        SideDepthAdjust();
    }

    /// <summary>魔法攻撃の生成</summary>
    /// <remarks>遠距離ターゲット</remarks>
    protected override bool NormalAttackAttackRangeLong(string se_string = null)
    {
        // Actionの検索.
        GameObject action_object = GetComponentInChildren<EventReceiverUnit>().gameObject;

        if (action_object)
        {


            int dir = 1;
            // dir is -1 when facing right, so the effect appears range units toward +X. For
            // example, at x 100 with range 300, facing right gives 400 and facing otherwise gives
            // -200.
            if (moveDirection == eMoveDirection.RIGHT)
            {
                dir = -1;
            }
            // Y is the centre of checked collider 4, converted into local space by
            // transformex.transform.InverseTransformPoint.
            Vector3 pos = new Vector3(
                transformex.localPosition.x - m_attack_range * dir,
                transformex.transform.InverseTransformPoint(checkedColliders[4].bounds.center).y,
                transformex.localPosition.z);

            GameObject ball;

            OKUtility.PathAndFile path_and_file = OKUtility.GetPathAndFile(OKUtility.PATH_EFFECT_MAGIC_EXPLOSION);
            if (path_and_file == null)
            {
                return false;
            }

			// The asset bundle is opened only when it is not open yet, before the effect is loaded
			// from it.
			if ( !ResourceManager.IsOpenAB( path_and_file.path ) ) {
				ResourceManager.OpenAB( path_and_file.path );
			}

			ball = ResourceManager.LoadToAB<GameObject>( path_and_file.path, path_and_file.file, true );

            // The rotation is saved before reparenting and written back afterwards, so the new
            // parent does not change the effect's local angles.
            Vector3 v = ball.transform.localEulerAngles; //親変更前の回転を保持

            ball.transform.parent = effectGenerator.transformex.transform;
            ball.transform.localEulerAngles = v;
            ball.transform.localPosition = pos;
            ball.transform.localScale = action_object.transform.localScale;

            UnitBangEnemyBase bang_enemy_base = ball.AddComponent<UnitBangEnemyBase>();
            // The effect's damage comes from the added UnitBangEnemyBase, which is set up with no
            // collision data.
            bang_enemy_base.Init(this, (GameClass.UnitAttackCollision)null, null);
        }


        // Both exit paths return false.
        return false;
    }
}
