/*
 * Base component for a special motion that builds and applies its attack data. Init aligns the
 * collision data with the attacking player, and SyncAttackInfo builds AttackInfo from the player's
 * current collision index. AttackProc then hands that data to the player each frame, while Exec
 * keeps the target data for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitSpecialMotionBase : BattleBehaviour
{
	#region protected member

	protected TelvaTixBase					m_player;
	protected AttackInfo						m_attack_info;
	protected Vector3							m_target_position;
	protected List<UnitBase>					m_targets;
	protected GameClass.SpecialMotionInfo	m_sm_info;
	protected List<GameClass.UnitAttackCollision> m_collisions;
	#endregion

	private string		m_last_anim_name;	//!< ラストモーションのアニメーション名（ easy_battle_1 での増減Hit対策 )

	#region public methods

	public virtual void Init( TelvaTixBase _player, GameClass.SpecialMotionInfo _sm_info )
	{
		m_player = _player;
		m_sm_info = _sm_info;

		// atk_element_rateを、アタッカーに合わせて再計算
		if( m_sm_info.collisions != null){
			for( int i = 0; i < m_sm_info.collisions.Length; i++){
				// An element of 0 or less is replaced with the player's element, and every
				// collision takes the player's element rate.
				if( (int)m_sm_info.collisions[i].atk_element <= 0){
					m_sm_info.collisions[i].atk_element = m_player.elementType;
				}
				m_sm_info.collisions[i].atk_element_rate	= m_player.m_player_data.atk_element_rate;
			}
		}
		m_collisions = ( m_sm_info.collisions != null ? new List<GameClass.UnitAttackCollision>(m_sm_info.collisions) : new List<GameClass.UnitAttackCollision>() );

		// アニメーションの接尾辞（Stepin-out時と通常時で異なる名称）
		m_last_anim_name = ( m_sm_info.step_type == UnitBase.eStepType.STEP_IN_OUT ? "_StepOut" : "_Loop" ); 
	}

	public AttackInfo attackInfo {
		get{ return m_attack_info; }
	}

	public void		SyncAttackInfo()
	{
		// Cleared first, so any early return leaves no attack info and AttackProc does nothing.
		m_attack_info = null;

		if (m_sm_info == null) {
			return;
		}

		if( m_sm_info.collisions == null ){
			return;
		}

		if( m_sm_info.collisions.Length <= 0 ){
			return;
		}

		if( m_player.atkCollisionIndex >= m_sm_info.collisions.Length ){
			return;
		}

		// スペモの攻撃情報を作成

		m_attack_info = new AttackInfo( m_collisions, m_player.atkCollisionIndex, m_player.isNoneAtkEffect );
		m_attack_info.AddDamageCoef( m_sm_info.damage_coef );
		m_attack_info.downDamage = m_sm_info.down_dmg;
		
		// A main alteration is added as a buff only for enemy-area motions with a positive
		// alteration id.
		if( m_sm_info.area_type == GameClass.SpecialMotionInfo.eEffectAreaType.ENEMY && m_sm_info.main_alteration_id > 0 ){
			m_attack_info.AddBuff( m_sm_info.main_alteration_id, m_sm_info.main_alteration_value, m_sm_info.main_alteration_rate, m_sm_info.main_alteration_duration ); 
		}
	}

	public virtual void Exec( Vector3 _position, List<UnitBase> _targets = null )
	{
		m_target_position = _position;
		m_targets = _targets;
	}

	public virtual void AttackProc()
	{
		if( m_attack_info == null ){
			return;
		}

		m_player.AttackProc(m_attack_info);
	}

	public virtual void OnEventAttack()
	{
	}

	public virtual bool isFinish {
		get{
			// Builds the final clip name from the motion number padded to two digits: motion 3
			// with the loop suffix checks "Btl_Sp03_Loop".
			return m_player.unitAnimation.GetCurrentAnimatorStateInfo (0).IsName ("Btl_Sp" + m_sm_info.atk_motion_number.ToString("D2") + m_last_anim_name) && 
				m_player.unitAnimation.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1f;
		}
	}

	public virtual Transform GetLeaderSkillTransform()
	{
		return null;
	}

	public List<UnitBase> GetTargets()
	{
		return m_targets;
	}

	#endregion
}
