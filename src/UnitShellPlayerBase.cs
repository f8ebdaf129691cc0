/*
 * Shared behaviour of player projectiles. Awake makes sure there is a circle collider and a
 * kinematic Rigidbody2D. Run moves the shell along a normalized direction at m_move_speed scaled
 * by m_dt, and requests destruction once it has gone too far sideways or reached the ground when
 * flagged. OnTriggerEnter2D filters colliders, finds enemy units or headquarters, damages each
 * unit once through the parent unit, and decides whether a penetrating shot keeps flying.
 * changeAfterImage switches the shell to a short-lived image that neither moves nor hits.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitShellPlayerBase : UnitShellBase{
	protected UnitBase.eMoveDirection	m_move_dir;
	protected float 		m_move_speed = 30.0f;		//移動スピード
	protected float 		m_move_life_time = 5.0f;
	protected float			m_attack_range;		//!< 攻撃射程
	protected float			m_destroy_distance;	//!< 破棄する移動距離
	protected float			m_pre_attack_power;
	protected Vector3		m_lpos_start;		//!< 玉の初期位置
	protected Vector3		m_move_vector;		//!< 進行ベクトル

	protected CircleCollider2D shellCollider;	//!< 当たり判定

	protected UnitBase 		m_parent_unit;		//!< 親ユニット
	protected bool			m_after_image;		//残像
	protected float			m_after_image_time = 0.3f;//残像の時間
	protected List<UnitBase> m_hit_list = new List<UnitBase>();
	protected float			m_base_line;
	protected int			m_hit_count;
	protected bool          m_is_destroy_by_ground = false;	//!< 地面についたら消えるか

	/**
	 * 地面につくと消えるか
	 */
	public bool isDestroyByGround{
		get{ return m_is_destroy_by_ground; }
		set{ m_is_destroy_by_ground = value; }
	}
	
	//==============================================================================
	protected virtual void Awake(){
		shellCollider = GetComponentInChildren<CircleCollider2D>();
		if(shellCollider == null){
			Debug.LogWarning("Error: shellCollider is null. "+this);
			shellCollider = gameObject.AddComponent<CircleCollider2D>();
			// Fallback radius when the prefab has no circle collider.
			shellCollider.radius = 32;
		}
		Rigidbody2D rigid = gameObject.GetComponent<Rigidbody2D>();
		if(rigid == null){
			rigid = gameObject.AddComponent<Rigidbody2D>();
		}

		// Kinematic so the physics engine does not push the shell; Run moves it by hand.
		rigid.isKinematic = true;
	}

	//==============================================================================
	public override void Run(){

		base.Run();

		if(isPostDestroyRequest){ return; } //破壊リクエストがある場合以下の処理を実行しない

		//残像時間の処理
		if(m_after_image){
			// m_after_image_time is never reset, so once the shell becomes an after-image it lasts
			// about 0.3 seconds by default.
			m_after_image_time -= m_dt;
			if(m_after_image_time < 0){
				PostDestroyRequest();
			}
			return;
		}

		//移動
		float move_speed = m_move_speed * m_dt;
		Vector3 locpos = transformex.localPosition;
		locpos.x += m_move_vector.x * move_speed;
		locpos.y += m_move_vector.y * move_speed;
		transformex.localPosition = locpos;

		// Only horizontal distance counts. With range 200 the destroy distance is 800 units from
		// the spot recorded in SetRange.
		if(Mathf.Abs(transformex.localPosition.x - m_lpos_start.x) > m_destroy_distance){
			PostDestroyRequest();
		}

		if(isDestroyByGround && transformex.localPositionY < OKUtility.BATTLE_FIELD_Y){
			PostDestroyRequest();
		}
	}

	//==============================================================================
	// 移動方向
	public virtual void SetMoveVector( Vector3 _move_vector ){
		// Normalized so only m_move_speed sets the speed; a zero vector leaves the shell in place.
		m_move_vector = _move_vector.normalized;
	}

	//==============================================================================
	public virtual void SetDirection( UnitBase.eMoveDirection _move_dir ){
		m_move_dir = _move_dir;
	}

	//==============================================================================
	public virtual void SetRange( float _attack_range ){
		m_attack_range = _attack_range;
		// Abs keeps the limit positive even for a negative range.
		m_destroy_distance = Mathf.Abs(m_attack_range * 4.0f);
		// The start point is taken now, so the shell should already be in place when SetRange is
		// called.
		m_lpos_start = transformex.localPosition;
	}

	//==============================================================================
	public virtual void SetSpeed( float _delta_speed ){
		InitDefaultFPS();
		// The input speed is per frame at the default rate; multiplying by m_default_fps turns it
		// into units per second for Run.
		m_move_speed = _delta_speed * m_default_fps;
	}

	//==============================================================================
	public virtual void SetPreAttackPower( float _pre_attack_power ){
		m_pre_attack_power = _pre_attack_power;
	}

	//==============================================================================
	public virtual void SetParentUnit( UnitBase _parent ){
		m_parent_unit = _parent;
	}

	/**
	 * 発射ライン(足元からの高さ)の設定
	 */
	public virtual void SetBaseLine( float _base_line ){
		m_base_line = _base_line;
	}

	//==============================================================================
	public virtual void OnTriggerEnter2D(Collider2D collider){

		if(isPostDestroyRequest){ return; }

		if(m_after_image){ return; }

		// Only colliders whose name starts with DmgCannonBullet or that carry the WeakPoint tag
		// can be hit.
		if(!(collider.name.StartsWith("DmgCannonBullet") || collider.tag.Equals("WeakPoint"))){ return; }

		// Enemy units are looked up first; headquarters are tried only when no enemy unit is
		// found.
		List<UnitBase> hit_enemies = new List<UnitBase>(collider.gameObject.GetComponentsInParent<UnitEnemyBase>() );
		if( hit_enemies == null || hit_enemies.Count <= 0  ){	//UnitEnemyが見つからなかった場合
			hit_enemies = new List<UnitBase>(collider.gameObject.GetComponentsInParent<EnemyHeadquarterBase>() );
			if( hit_enemies == null || hit_enemies.Count <= 0  ){	//EnemyHQも見つからなかった場合
				return;
			}
		}

		// Set before the per-unit checks, so it stays true even if every unit below is rejected.
		m_is_hit = true;

		//Damageの計算
		foreach( var unit in hit_enemies ){
			//ダメージ無効の時は、この矢弾を破棄
			if( unit.IsStateNoDamage() ){ return; }

			//ウェポンスキル使用時のタイムストップ中は攻撃が当たるように
			if(!battleManager.pauseActvSkill){
				// During an active-skill pause, units at zero HP can still be hit.
				if( unit.lifeHp <= 0.0f ){ return; }
			}
			// Any rejection returns from the whole handler rather than skipping one unit, so the
			// hit count and destroy steps below are also skipped.
			if( m_hit_list.Contains(unit) ){ return; }

			if( m_attack_info == null || m_attack_info.collision == null ){ return; }

			// Hit conditions restrict the attack to ground-only or flying-only targets.
			if( m_attack_info.collision.hit_conditions == UnitBase.eFindTargetType.GROUND_ONLY && unit.isFlying ){ return; }
			if( m_attack_info.collision.hit_conditions == UnitBase.eFindTargetType.FLY_ONLY    && !unit.isFlying ){ return; }

			// m_parent_unit must be set by now; it works out the damage and is recorded as the
			// attacker.
			UnitBase.DamageInfo dmg_info = m_parent_unit.CalcDamageValue(m_attack_info , unit , false);

			dmg_info.main_attacker = m_parent_unit;
			dmg_info.hit_position = transformex.position;
			dmg_info.target = new CollisionHitManager.HitTarget();
			dmg_info.target.obj = collider;

			unit.Damaged(dmg_info);

			if(m_battle_sound_controller){
				m_battle_sound_controller.PlayBattleSEAll();
			}

			// Recording the unit stops later triggers from damaging it twice.
			m_hit_list.Add(unit);

			//チュートリアルの毒妖姫Zの時には、再開ボタンが押されるまでポーズをかける
			if( BattleTutorialManager.activeTutorialController != null  )//チュートリアルの時には以下の処理を実行する
			{
				if( unit.GetComponentInChildren<UnitEnemyZakoFuwa>() )//毒妖姫Zの時
				{
					//再開ボタンが押されるまでポーズをかける
					battleManager.pauseScenario = true;
				}
			}
		}

		// PostDamage runs for every unit hit so far, including those from earlier triggers.
		foreach(var unit in m_hit_list){
			unit.PostDamage();
		}

		//同じ矢が何体かに当たる処理
		m_hit_count++;

		//敵に当たったあと進行する処理 
		if(m_parent_unit.AbilityProc_HitShellIsPenetrate() ||
			m_attack_info.collision.hit_type == UnitBase.eHitType.PENETRATE){
				// A penetrating shot keeps flying until the hit count reaches hit_max plus the
				// ability bonus. Example: hit_max 3 and bonus 1 return on hits 1 to 3, and the
				// shell is destroyed on hit 4.
				if(m_hit_count < m_attack_info.collision.hit_max + m_parent_unit.AbilityProc_HitCount()){
					return;
				}
		}

		//ヒットリスト上に敵がいない場合または、貫通の最大当たり数を越している場合は削除
		if(m_hit_list.Count <= 0){ return; }

		PostDestroyRequest();
	}

	//残像に変更
	protected void changeAfterImage(){
		m_after_image = true;
		// The shell is already flagged as an after-image, which stops it moving and hitting in
		// this class; the Rigidbody2D is then removed.
		Destroy(GetComponent<Rigidbody2D>());
	}
}
