/*
 * Applies this bang's attack to enemy units found on a triggering collider's parents, using
 * UnitEnemyBase and falling back to EnemyHeadquarterBase, with a cap on the number of hits. A unit
 * is skipped if it is in a no-damage state, is already in the hit list, or lies outside the list
 * passed to SetLimitTarget. Otherwise m_hit_count rises, and the loop stops once the count passes
 * hit_max. After each contact, PostDamage runs straight away on every unit in the hit list.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

public class UnitBangPlayerBase : UnitBangBase
{
	//リミット使う？
	bool	m_check_limit = false;

	//リミットリスト
	List<UnitBase>	m_limit_target = new List<UnitBase>();

	//=============================================
	//=============================================
	//============ コンストラクタ ===========
	//=============================================
	public UnitBangPlayerBase() : base()
	{
	}

	//=============================================
	//=============================================
	//=============　関数　オーバーライド ==========
	//=============================================
	//=============================================
	//コライダーが当たったら
	public override void OnTriggerEnter2D( Collider2D collider )
	{
		//接触したオブジェクトが、ダメージコライダーでも弱点でもないなら、返す
		if( !collider.name.StartsWith("DmgCannonBullet") && !collider.tag.Equals("WeakPoint") )
			return;

		//敵のコンポーネントを取得したリストを作る
		List<UnitBase>	unit_base_list = new List<UnitBase>( collider.gameObject.GetComponentsInParent<UnitEnemyBase>() );

		//取得したリストが無かったら
		if( unit_base_list == null || unit_base_list.Count <= 0 )
		{
			//リストを作り直し
			unit_base_list = new List<UnitBase>( collider.gameObject.GetComponentsInParent<EnemyHeadquarterBase>() );

			// If no enemy or headquarters component is on the parents, the contact is ignored.
			if( unit_base_list == null || unit_base_list.Count <= 0 )
				return;
		}

		//衝突可能数に、アビリティによるヒット数を加算する
		int	hit_max
		=	m_atk_collision.hit_max + m_parent_unit.AbilityProc_HitCount();

		//対象の敵数
		int count = unit_base_list.Count;

		//対象の敵数、繰り返し
		for( int i = 0; i < count; i++ )
		{
			//ノーダメージフラグが生きていたら、処理を飛ばす
			if( unit_base_list[i].IsStateNoDamage() == true )
				continue;

			//ヒットリストに登録されているならば、処理を飛ばす
			if( m_hit_unit_list.Contains( unit_base_list[i] ) )
				continue;

			//リミット使用時、リミットリストに無いなら処理を飛ばす
			if( m_check_limit && (m_limit_target == null || !m_limit_target.Contains( unit_base_list[i] )) )
				continue;

			//衝突数加算
			m_hit_count++;

			//衝突可能 数値より 衝突した物体の総合数オーバーなら
			if( hit_max < m_hit_count )
			{
				// For example, with m_atk_collision.hit_max 2 and an ability bonus of 1, hit_max
				// is 3, so the fourth counted unit makes m_hit_count 4 and is not damaged. This
				// class never lowers m_hit_count, so later contacts also stop at their first
				// eligible unit.
				break;
			}

			//ダメージ値計算
			UnitBase.DamageInfo info = m_parent_unit.CalcDamageValue( m_attack_info, unit_base_list[i], false );

			//攻撃した親ユニットを、親ユニットに設定
			info.main_attacker = m_parent_unit;

			//ヒット対象を生成
			info.target = new CollisionHitManager.HitTarget();

			//当たったコライダーを設定
			info.target.obj = collider;

			//当たったコライダーのトランスフォームを設定
			info.target.trs_obj = collider.transform;

			//当たったポジションをセット
			info.hit_position = collider.bounds.center;

			//ダメージを与える
			unit_base_list[i].Damaged( info );

			//ヒットリストに追加
			m_hit_unit_list.Add( unit_base_list[i] );
		}

		//ヒットリストの数分、繰り返し
		count = m_hit_unit_list.Count;
		// Units hit by earlier contacts are notified again too, because the whole list is walked.
		for( int i = 0; i < count; i++ )
			m_hit_unit_list[i].PostDamage();
	}

	/// <summary>
	/// Turns the limit filter on for good, since nothing in this class turns it off; from then on,
	/// a null list blocks every hit.
	/// </summary>
	public void SetLimitTarget( List<UnitBase> _targetList )
	{
		m_check_limit = true;
		// The list is kept by reference, so later changes the caller makes to it change which
		// units can be hit.
		m_limit_target = _targetList;
	}
}
