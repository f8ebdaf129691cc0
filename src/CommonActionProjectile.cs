/*
 * Projectile variant of the attack action. Exec records the collision index, lets the base resync
 * and turn the unit, then launches a shell toward the unit's target or target position. The shell
 * is either one the unit already holds or a new one created from the enemy's effect path. Its
 * attack info comes from the recorded index rather than the unit's, and Run applies no damage
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;


public class CommonActionProjectile : CommonActionBase
{
	/// <summary>
	/// Stored on every Exec and read by SyncAttackInfo, which base.Exec calls right after it is
	/// stored.
	/// </summary>
	private int m_atk_collision_index = -1;
	
	public CommonActionProjectile()
	{
	}
	
	public override void Exec( UnitBase _unit, int _atk_collisions_index )
	{
		m_atk_collision_index = _atk_collisions_index;
		
		base.Exec( _unit, _atk_collisions_index );
		
		// A target position is fetched only when there is no target unit.
		Transform trans = m_unit.GetProjectileSource();
		UnitBase target = m_unit.GetProjectileTarget();
		Vector3 target_position = Vector3.zero;

		if (target == null)
		{
			target_position = m_unit.GetProjectileTargetPosition();
		}

		// Without a held projectile, a shell path is built. With an action name, it is the name
		// plus the projectile pattern for the attack counter, at least 1; otherwise it is Btl_Atk,
		// the ground check result and the arrow pattern. A shell without UnitShellProjectile gets
		// a destroy request and nothing is launched.
		UnitShellProjectile projectile = m_unit.GetProjectileObject() as UnitShellProjectile;
		if ( projectile == null )
		{
			string atk_anime_name = "Btl_Atk";
			int atk_counter = m_unit.attackCounter;
			
			if ( m_action.name != string.Empty )
			{
				atk_anime_name = m_action.name + string.Format(OKUtility.PATH_ATTACK_PROJECTILE, (atk_counter > 0) ? atk_counter : 1);
			}
			else
			{
				atk_anime_name += _unit.CheckGround();
				atk_anime_name += "/" + string.Format(OKUtility.PATH_ATTACK_OBJECT_ARROW, (atk_counter > 0) ? atk_counter : 1);
			}
			GameObject ins_shell = shellManager.UnitShellFactory<UnitShellBase>(((UnitEnemyBase)m_unit).m_enemy_data.prefab_ab_path + "/Eff/" + atk_anime_name);
			if ( ins_shell == null ) return ;
			ins_shell.transform.position = trans.position;

			projectile = ins_shell.GetComponent<UnitShellProjectile>();
			if ( projectile == null )
			{
				UnitShellBase shell = ins_shell.GetComponent<UnitShellBase>();
				if( shell ) shell.PostDestroyRequest();
				return ;
			}
			
			// Left-facing shells are mirrored only when they carry an EffectReverser.
			if ( m_unit.moveDirection == UnitBase.eMoveDirection.LEFT )
			{
				EffectReverser effRev = ins_shell.GetComponent<EffectReverser>();
				if( effRev ) {
					EffectController.SetDirection(ins_shell, UnitBase.eMoveDirection.LEFT, false);
					projectile.flipped = true;
				}
			}
		}
		else
		{
			// A held projectile loses any Follower, moves under the shell manager at the source
			// position and is registered there.
			Follower follower = projectile.GetComponent<Follower>();
			if (follower != null) GameObject.Destroy(follower);
			projectile.transformex.transform.parent = shellManager.transformex.transform;
			projectile.transformex.position = trans.position;
			shellManager.AddUnitShell(projectile);
		}
		
		// An out-of-range index is logged and reset to 0 for the rest of this call only; the
		// stored field keeps its value.
		if ( _atk_collisions_index >= m_action.collisions.Length ) 
		{
			Debug.LogError( "Collision index is wrong, " + _atk_collisions_index + " max (" + m_action.collisions.Length + ")" );
			_atk_collisions_index = 0;
		}
		
		if ( projectile != null )
		{
			projectile.Init( m_attack_info, _unit.isNoneAtkEffect );
			projectile.SetParent( _unit );
			if(target != null)
			{
				projectile.SetTarget(target);
			}
			else
			{
				projectile.SetTarget(target_position);
			}
			// The launch search range is the unit's attack range after ability adjustment.
			float search_range = _unit.AbilityProc_SearchTargetRange( _unit.attackRange );
			projectile.Launch( trans, search_range);
		}
	}
	
	/// <summary>
	/// Same rebuild as the base, but from the index stored by Exec and clamped: index 4 with three
	/// collisions uses index 2.
	/// </summary>
	public override void SyncAttackInfo()
	{
		m_attack_info = null;
		if(m_atk_collision_index != OKUtility.INVALID_VALUE)
		{
			List<GameClass.UnitAttackCollision> collisions = new List<GameClass.UnitAttackCollision>(m_action.collisions);
			if(collisions != null && collisions.Count > 0)
			{
				int index = Mathf.Clamp(m_atk_collision_index, 0, collisions.Count-1);
				m_attack_info = new AttackInfo(collisions, index, m_unit.isNoneAtkEffect, null);
			}
		}
	}
	
	public override List<UnitBase> Run()
	{
		return null;		// 打撃判定は行わない（爆発がスペシャルアンロボの様に触れたら爆発→移動先で再度爆発が可能なので）
	}
}
