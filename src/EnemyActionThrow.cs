/*
 * Fires an enemy's ranged attack. Exec stores the collision index, runs the base action, picks a
 * fire point and builds the projectile prefab path, then gets the shell from the shell manager and
 * initialises it with the attack info. Enemy shells receive a direction, range, baseline and aim
 * vector toward the main target. Projectile shells receive a target unit or position and are
 * launched with the searched range. SyncAttackInfo builds the attack info from the stored index,
 * clamped to the action's collision list.
 */
using UnityEngine;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
//
//  EnemyActionThrow.cs
//
//  History:
//      2017/01/27  ver 1.27.?
//
///////////////////////////////////////////////////////////////////////////////

//--------------------------------------------------
//
//  エネミーの投射攻撃アクションクラス
//
//--------------------------------------------------
public class EnemyActionThrow : CommonActionBase {

	//==================================================
	//
	//  コンストラクタ
	//
    private int m_atk_collision_index = -1;
	public EnemyActionThrow() {
	}

    //-------------------------------------------------
    //  コントローラー通知実行.
    public override void Exec( UnitBase _unit, int _atk_collisions_index = OKUtility.INVALID_VALUE ) {
        GameObject event_receiver = m_unit.GetComponentInChildren<EventReceiverUnit>().gameObject;
        // Stored before base.Exec, so SyncAttackInfo reads this call's index whenever it runs.
        m_atk_collision_index = _atk_collisions_index;

        base.Exec(_unit, _atk_collisions_index);

        if ( event_receiver ) {
            float direction = 1.0f;
            if (m_unit.moveDirection == UnitBase.eMoveDirection.RIGHT)
            {
                direction = -1.0f;
            }

            Vector3 fire_pos;
            Quaternion cannon_rot;
            // Without an "Equipment_Cannon" child, the shot starts from the event receiver's
            // position.
            Transform cannon = event_receiver.transform.FindChild("Equipment_Cannon");
            if (cannon == null) {
                fire_pos = event_receiver.transform.position;
                cannon_rot = m_unit.unitImage.localRotation;
                Debug.LogWarning("Warning: firepot is null.");
            }
            else {
                fire_pos = cannon.position;
                cannon_rot = cannon.localRotation;
            }

            // 弾のプレハブ名作成.
            string prefab_path = string.Empty;
            // A named shell takes priority over the motion-based name. Both paths append a size
            // index from attackCounter, using 1 when the counter is 0 or below.
            if (this.m_shell_name != string.Empty) {
                prefab_path = this.m_shell_name;
                prefab_path += string.Format(OKUtility.PATH_ATTACK_PROJECTILE, (m_unit.attackCounter > 0 ? m_unit.attackCounter : 1));
            }
            else {
                // 弾のプレハブ名作成（攻撃モーションによって変化する.
                prefab_path = "Btl_Atk";
                if ( this.m_action.anime_index > 0 ) {
                    prefab_path = string.Format( "Btl_Sp{0:D2}", this.m_action.anime_index ) ;
                }
                prefab_path += _unit.CheckGround();

                // 弾のサイズ
                prefab_path = prefab_path + "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (m_unit.attackCounter > 0 ? m_unit.attackCounter : 1));
            }
            
            // The path is rooted at the enemy's asset bundle path plus "/Eff/".
            GameObject g = shellManager.UnitShellFactory<UnitShellBase>( (m_unit as UnitEnemyBase).m_enemy_data.prefab_ab_path + "/Eff/" + prefab_path);
            if (g == null) {
                Debug.Log("Do not load " + prefab_path);
                return;
            }
            else {
                UnitShellBase shell = g.GetComponent<UnitShellBase>();
                // A prefab without a UnitShellBase is still positioned and set up below, only
                // without attack info.
                if (shell == null) {
                    Debug.LogError("No shell found on " + prefab_path);
                }
                else {
                    shell.Init(m_attack_info, _unit.isNoneAtkEffect);
                }
                // 初期.
                g.transform.position = fire_pos;
                g.transform.localScale = Vector3.one;

                EffectController.SetDirection(g, m_unit.moveDirection);

                UnitShellEnemyBase _uShell = g.GetComponent<UnitShellEnemyBase>();
                if (_uShell != null) {
                    UnitBase.eMoveDirection _nowDir = m_unit.moveDirection;
                    // Without a target, range stays attackRange and the shot flies straight left
                    // or right.
                    float range = m_unit.attackRange;

                    Vector3 move_vec = (_nowDir == UnitBase.eMoveDirection.LEFT) ? Vector3.left : Vector3.right;
                    UnitBase target = (UnitBase)m_unit.GetMainTarget();
                    if (target != null) {
                        // range is the horizontal gap from the fire point to the target's near
                        // edge, divided by the target's scale. Facing LEFT with maxX 5, fire x 8
                        // and lossyScale.x 2 gives 1.5.
                        float x = (_nowDir == UnitBase.eMoveDirection.LEFT) ? target.globalMaxX : target.globalMinX;
                        range = (Mathf.Abs(x - fire_pos.x) / target.transformex.lossyScale.x);
                        // Collider slot 4 is used as the aim point.
                        move_vec = new Vector3(target.checkedColliders[4].bounds.center.x, target.checkedColliders[4].bounds.center.y, target.checkedColliders[4].bounds.center.z) - fire_pos;
                    }
                    // Zeroing z keeps the shot in the battle plane.
                    move_vec.z = 0.0f;

                    _uShell.SetParentUnit(m_unit);
                    _uShell.SetDirection(_nowDir);
                    _uShell.SetRange(range);
                    _uShell.SetBaseLine(m_unit.unitImage.localPosition.y);
                    _uShell.SetPath(prefab_path);
                    _uShell.SetMoveVector(move_vec);
                }

                UnitShellProjectile _pShell = g.GetComponent<UnitShellProjectile>();
                if (_pShell != null) {
                    // The shell is flipped only when the unit faces LEFT and an EffectReverser is
                    // present.
                    if (_unit.moveDirection == UnitBase.eMoveDirection.LEFT) {
                        EffectReverser effRev = g.GetComponent<EffectReverser>();
                        if (effRev) {
                            EffectController.SetDirection(g, UnitBase.eMoveDirection.LEFT);
                            _pShell.flipped = true;
                        }
                    }

                    _pShell.SetParent(_unit);
                    UnitBase _target = _unit.GetProjectileTarget();
                    // Falls back to a target position when no projectile target unit exists.
                    if (_target == null) {
                        _pShell.SetTarget(_unit.GetProjectileTargetPosition());
                    }
                    else {
                        _pShell.SetTarget(_target);
                    }

                    float targetRange = _unit.AbilityProc_SearchTargetRange(_unit.attackRange);
                    // cannon is null here when the unit has no cannon child.
                    _pShell.Launch(cannon, targetRange);
                }
            }
        }
    }

    /// <summary>
    /// 攻撃の当たり判定を作成して、AttackInfoに入れる.
    /// </summary>
    public override void SyncAttackInfo() {
        // Cleared first, so a missing index or an empty collision list leaves no stale attack
        // info.
        m_attack_info = null;

        // 弾に使う Collision
        if (m_atk_collision_index != OKUtility.INVALID_VALUE) {
            List<GameClass.UnitAttackCollision> collisions = new List<GameClass.UnitAttackCollision>(m_action.collisions);
            if (collisions != null && collisions.Count > 0) {
                // 参照するデータ(Collisionの配列index)
                int ref_index = Mathf.Clamp(m_atk_collision_index, 0, collisions.Count - 1);
                m_attack_info = new AttackInfo(collisions, ref_index, m_unit.isNoneAtkEffect, null);
            }
        }
    }

    //-------------------------------------------------
    //  ランアウェイ実行
    public override List<UnitBase> Run() {

		// This action has no run-away behaviour and returns no units.
		return null ;
	}


}
