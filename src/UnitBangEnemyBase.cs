/*
 * On a 2D trigger contact with a collider whose name starts with "DmgCannonBullet" or whose tag is
 * "WeakPoint", it finds TelvaTixBase components on that object's parents, falling back to Cannon,
 * and damages each one not already in the shared hit list. Update then calls PostDamage on every
 * listed unit once after a batch of hits. It also clears the list when the first bang collider
 * goes from enabled to disabled, so the same units can be hit again on the next activation.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

/// <summary>
/// m_hit_unit_list, m_parent_unit, m_attack_info and m_bangColliders are not declared here and come
/// from the base class.
/// </summary>
public class UnitBangEnemyBase : UnitBangBase
{
	//=============================================
	//================ フラグ管理 =================
	//=============================================
	bool	m_collided	= false;
	/// <summary>
	/// Holds the last seen enabled state of m_bangColliders[0]; only the change from true to false
	/// empties the hit list.
	/// </summary>
	bool	m_enabled	= false;

	//=============================================
	//=============================================
	//============ コンストラクタ ===========
	//=============================================
	public UnitBangEnemyBase() : base()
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

		//プレイヤーのコンポーネントを取得したリストを作る
		List<UnitBase>	unit_base_list = new List<UnitBase>( collider.gameObject.GetComponentsInParent<TelvaTixBase>() );

		//取得したリストが無かったら、砲台を探す
		if( unit_base_list == null || unit_base_list.Count <= 0 )
		{
			//リストを作り直し
			unit_base_list = new List<UnitBase>( collider.gameObject.GetComponentsInParent<Cannon>() );

			// If neither component type is on the parents, the contact is ignored.
			if( unit_base_list == null || unit_base_list.Count <= 0 )
				return;
		}

		//対象のプレイヤー数、繰り返し
		for( int i = 0, max = unit_base_list.Count; i < max; i++ )
		{
			//ヒットリストに登録されていないならば
			if( !m_hit_unit_list.Contains( unit_base_list[i] ) )
			{
				//ノーダメージフラグが生きていたら、処理を飛ばす
				if( unit_base_list[i].IsStateNoDamage() == true )
					continue;

				//ヒットリストに追加
				m_hit_unit_list.Add( unit_base_list[i] );

				//ダメージ値計算
				UnitBase.DamageInfo info = m_parent_unit.CalcDamageValue( m_attack_info, unit_base_list[i], false );

				//攻撃した親ユニットを、親ユニットに設定
				info.main_attacker = m_parent_unit;

				//当たったポジションをセット
				info.hit_position = collider.bounds.center;

				//ダメージを与える
				unit_base_list[i].Damaged( info );

				//当たったフラグを立てる
				m_collided = true;
				//以下、PostDamage()を発動させる
			}
		}
	}

	//=============================================
	//更新
	public override void Update()
	{
		//更新処理
		base.Update();

		//当たってたら
		if( m_collided == true )
		{
			// Reset before notifying so that several contacts in the same physics step lead to a
			// single round of PostDamage calls on the next Update.
			m_collided = false;

			//ダメージセットへの通知
			for( int i = 0, max = m_hit_unit_list.Count; i < max; i++ )
				m_hit_unit_list[i].PostDamage();
		}

		//もしコライダーが無かったら
		if( m_bangColliders.Count == 0)
			return;

		//有効フラグが立っているのに、コライダーのコンポーネントが無効だったら
		if( m_enabled == true && m_bangColliders[0].enabled == false )
		{
			//有効フラグ解除
			m_enabled = false;

			//ヒットリストを空に
			m_hit_unit_list.Clear();
		}
		//もし有効フラグが消えている時に、コライダーが有効だったら
		else if( m_enabled == false && m_bangColliders[0].enabled == true )
		{
			//有効フラグオン
			m_enabled = true;
		}
	}
}
