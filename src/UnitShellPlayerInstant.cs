/*
 * Instant-hit shell. In Start it casts a ray along the move vector and damages enemy units in ray
 * order through OnCustomTriggerEnter2D. It stops after the first enemy, or after the hit limit for
 * penetrating shots, then calls PostDamage on every hit unit and requests destruction in the same
 * frame. Run and the normal trigger callback do nothing, so collider contact never deals damage.
 * The move vector, range, parent and attack info must be set before Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitShellPlayerInstant : UnitShellPlayerBase{
	private Vector3 m_hit;
	public GameObject explosionEffect;
	public string explosionPath = "Eff/";
	public bool artsEffect;

	//==============================================================================
	protected override void Awake(){
		base.Awake();
	}

	//==============================================================================
	public void Start(){
		bool hit_miss = true;
		//rayでhitした場所の取得
		RaycastHit2D[] hits = Physics2D.RaycastAll(transformex.position, m_move_vector, 10000 * transformex.lossyScale.x);
		for (int i = 0; i < hits.Length; i++) {
			if (hits[i].collider == null) {
				continue;
			}
			// Only DmgCannonBullet colliders pass, so the WeakPoint tag branch in
			// OnCustomTriggerEnter2D is not reached from here.
			if(!hits[i].collider.name.StartsWith("DmgCannonBullet")){
				continue;
			}
			var unit = hits[i].collider.transform.GetComponentInParent<UnitBase>();
			if(unit != null && unit is UnitEnemyBase){
				// The hit point keeps the shell's z.
				m_hit = new Vector3(hits[i].point.x, hits[i].point.y, transformex.position.z);
				OnCustomTriggerEnter2D(hits[i].collider, m_hit);
				hit_miss = false;
				if(m_parent_unit.AbilityProc_HitShellIsPenetrate() || m_attack_info.collision.hit_type == UnitBase.eHitType.PENETRATE){
					// m_hit_count grows once per completed OnCustomTriggerEnter2D call. Example:
					// hit_max 2 with no bonus stops after the second enemy.
					if(m_hit_count >= m_attack_info.collision.hit_max + m_parent_unit.AbilityProc_HitCount()){
						break;
					}
				}else{
					break;
				}
			}
		}

		//rayで何にも当たらなかったら、射程の先
		if( hit_miss ){
			// On a miss the shell is moved to the end of its range.
			m_hit = transformex.position + m_move_vector * m_attack_range;
			transformex.position = m_hit;
		}else{
			// PostDamage runs once per unit, after all damage has been dealt.
			m_hit_list.ForEach(delegate(UnitBase unit) {
				unit.PostDamage();
			});
		}

		PostDestroyRequest();
	}

	//==============================================================================
	public override void Run(){
		if(isPostDestroyRequest){ return; }
	}

	/// <summary>
	/// Empty on purpose, so base collision handling never runs for this shell.
	/// </summary>
	public override void OnTriggerEnter2D(Collider2D collider){
	}
	public void OnCustomTriggerEnter2D(Collider2D collider , Vector3 position){
		if(isPostDestroyRequest){ return; }

		if(m_after_image){ return; }

		if(!(collider.name.StartsWith("DmgCannonBullet") || collider.tag.Equals("WeakPoint"))){ return; }

		List<UnitBase> hit_enemies = new List<UnitBase>(collider.gameObject.GetComponentsInParent<UnitEnemyBase>() );
		if( hit_enemies == null || hit_enemies.Count <= 0  ){	//UnitEnemyが見つからなかった場合
			hit_enemies = new List<UnitBase>(collider.gameObject.GetComponentsInParent<EnemyHeadquarterBase>() );
			if( hit_enemies == null || hit_enemies.Count <= 0  ){	//EnemyHQも見つからなかった場合
				return;
			}
		}

		m_is_hit = true;

		//Damageの計算
		foreach( var unit in hit_enemies ){
			//ダメージ無効の時は、この矢弾を破棄
			if( unit.IsStateNoDamage() ){ return; }

			//ウェポンスキル使用時のタイムストップ中は攻撃が当たるように
			if( !battleManager.pauseActvSkill ){
				if( unit.lifeHp <= 0.0f ){ return; }
			}
			// As in the base class, rejecting any unit returns from the whole call and skips the
			// hit-count increment.
			if( m_hit_list.Contains(unit) ){ return; }

			//MEMO: エラー処理。ここにくる時は設定忘れ
			//ここに来たなら、確実にcollisionの設定忘れなので、
			//キャラ名を記載、catchしたエラーも表示
			try {
				// If reading the collision settings throws, the error is logged and the damage
				// below still goes ahead.
				if( m_attack_info.collision.hit_conditions == UnitBase.eFindTargetType.GROUND_ONLY && unit.isFlying ){ return; }
				if( m_attack_info.collision.hit_conditions == UnitBase.eFindTargetType.FLY_ONLY && !unit.isFlying ){ return; }
			} catch( System.Exception e ) {
				Debug.LogError("キャラクター"+unit.name+"の弾丸(Instant)のコリジョンが正しく設定されていない恐れがあります\n"+e);
			}

			UnitBase.DamageInfo dmg_info = m_parent_unit.CalcDamageValue(m_attack_info , unit , false);

			dmg_info.main_attacker = m_parent_unit;
			dmg_info.hit_position = position;
			dmg_info.target = new CollisionHitManager.HitTarget();
			dmg_info.target.obj = collider;
			unit.Damaged(dmg_info);
			if(m_battle_sound_controller){
				m_battle_sound_controller.PlayBattleSEAll();
			}

			// One effect per damaged unit, placed at the ray point with that unit's z.
			PlayBombEffect(new Vector3(position.x, position.y, unit.transformex.position.z));

			m_hit_list.Add(unit);
		}

		// Only reached when every unit in the list was damaged.
		m_hit_count++;

	}

	//==============================================================================
	private void PlayBombEffect(Vector3 position){
		if(explosionEffect == null){ return; }

		GameObject effect = Instantiate(explosionEffect);
		ABLoader.RestoreInfo(effect , artsEffect ? (m_parent_unit as TelvaTixBase).GetArtsPath() : m_parent_unit.GetABPath() , explosionPath+explosionEffect.name);

		//エフェクトが横に飛ばないように回転を維持する
		Vector3 rotation = effect.transform.localEulerAngles;
		effect.transform.parent = effectGenerator.transformex.transform;
		effect.transform.localEulerAngles = rotation;
		// Set in world space, because the hit point comes from the ray.
		effect.transform.position = position;
		effect.transform.localScale = m_parent_unit.transformex.localScale;
	}
}
