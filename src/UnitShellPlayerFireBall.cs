/*
 * Fireball that moves in a straight line at a speed set in Awake and explodes on the first living
 * enemy it touches or on reaching the ground line. Run does its own movement instead of calling
 * base Run, so the base after-image countdown is never used. PlayBombEffect requests destruction
 * itself. It spawns an effect with a UnitBangPlayerBase that gets the parent and attack info, so
 * damage comes from that component rather than from the shell.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitShellPlayerFireBall : UnitShellPlayerBase{
	/// <summary>
	/// Used as the minimum range only when no parent unit is set.
	/// </summary>
	private float		minRange = 1000;
	public GameObject	explosionEffect;
	public string		explosionPath = "Eff/";
	public bool			artsEffect;

	//==============================================================================
	protected override void Awake(){
		base.Awake();
		// m_default_fps must be initialised before the fixed speed of 60 per frame is converted to
		// units per second.
		InitDefaultFPS();

		//投げる速さ
		m_move_speed = 60.0f * m_default_fps;
	}

	//==============================================================================
	public override void Run(){
		if(isPostDestroyRequest){ return; }


		//前回位置の取得
		Vector3 old_pos = new Vector3(transformex.localPosition.x, transformex.localPosition.y, transformex.localPosition.z);

		//移動
		m_dt = Time.deltaTime;
		// Uses Time.deltaTime directly for this frame's step.
		float move_speed = m_move_speed * m_dt;
		Vector3 locpos = transformex.localPosition;
		locpos.x += m_move_vector.x * move_speed;
		locpos.y += m_move_vector.y * move_speed;
		transformex.localPosition = locpos;

		//射程の処理
		if(Mathf.Abs(transformex.localPosition.x - m_lpos_start.x) > m_destroy_distance){
			PostDestroyRequest();
		}
		//地面に着いた時の処理
		if(isDestroyByGround && transformex.localPositionY < OKUtility.BATTLE_FIELD_Y){
			PostDestroyRequest();
		}

		//残像時の処理
		if(m_after_image){ return; } //残像の場合は以下を実行しない

		//移動量の取得
		Vector3 move = transformex.localPosition - old_pos;
		//地面に着弾した時の処理
		if(transformex.localPositionY < OKUtility.BATTLE_FIELD_Y + m_base_line){
			//位置をきれいに求める
			transformex.localPositionX -= move.x * ((transformex.localPositionY - (OKUtility.BATTLE_FIELD_Y + m_base_line)) / move.y);
			// The line above moves x back along this frame's step so the fireball lands exactly on
			// the base line.
			transformex.localPositionY = OKUtility.BATTLE_FIELD_Y + m_base_line;

			PlayBombEffect();
		}
		//回転
		float rotate_vec = m_move_dir == UnitBase.eMoveDirection.RIGHT ? 180.0f : -180.0f;
		// Atan of the slope times ±180/PI gives degrees, with the sign flipped for left and right
		// facing. Example: step (1,1) facing right gives 45, facing left gives -45.
		transformex.localEulerAngles = new Vector3( transformex.localEulerAngles.x , transformex.localEulerAngles.y , Mathf.Atan(move.y/move.x)*rotate_vec/Mathf.PI);
	}
	
	public override void SetRange(float _attack_range){
		if(m_parent_unit != null){
			// Shorter requested ranges are raised to half the parent's attack range.
			minRange = m_parent_unit.attackRange / 2;
		}
		if(_attack_range < minRange){
			_attack_range = minRange;
		}
		base.SetRange(_attack_range);

		// Replaces the base limit of 4 times range with 1.5 times. Example: parent range 800 and
		// request 300 clamp to 400, so the fireball is destroyed after 600.
		m_destroy_distance = Mathf.Abs(_attack_range * 1.5f);
	}

	//==============================================================================
	public override void OnTriggerEnter2D(Collider2D collider){

		if(isPostDestroyRequest){ return; }

		if(m_after_image){ return; }

		if(!(collider.name.StartsWith("DmgCannonBullet") || collider.tag.Equals("WeakPoint"))){ return; }
		
		List<UnitBase> hit_enemies = new List<UnitBase>(collider.gameObject.GetComponentsInParent<UnitEnemyBase>() );
		if( hit_enemies == null || hit_enemies.Count <= 0  ){	//ユニットが見つからなかった場合
			return;
		}

		List<UnitBase> dmg_enemies = new List<UnitBase>();
		foreach(var unit in hit_enemies){
			//ウェポンスキル使用時のタイムストップ中は攻撃が当たるように
			if(!battleManager.pauseActvSkill){
				// Dead units are skipped unless an active-skill pause is running.
				if( unit.lifeHp <= 0.0f ){ continue; }
			}

			dmg_enemies.Add(unit);
		}


		if( dmg_enemies.Count <= 0  ){	//ユニットが見つからなかった場合
			return;
		}

		// No damage is dealt here; the spawned explosion handles it.
		PlayBombEffect();

		if(m_battle_sound_controller){
			m_battle_sound_controller.PlayBattleSEAll();
		}
	}

	private void PlayBombEffect(){
		// Setting the after-image flag and requesting destruction first makes both Run and this
		// handler return early from now on.
		changeAfterImage();
		PostDestroyRequest();

		if(explosionEffect == null){ return; }

		GameObject effect = Instantiate(explosionEffect);
		// With artsEffect set, the parent must be a TelvaTixBase.
		ABLoader.RestoreInfo(effect , artsEffect ? (m_parent_unit as TelvaTixBase).GetArtsPath() : m_parent_unit.GetABPath() , explosionPath+explosionEffect.name);

		//エフェクトが横に飛ばないように回転を維持する
		Vector3 rotation = effect.transform.localEulerAngles;
		// The rotation is read before reparenting and written back, so the effect keeps its own
		// angle under the effect generator.
		effect.transform.parent = effectGenerator.transformex.transform;
		effect.transform.localEulerAngles = rotation;
		effect.transform.localPosition = transformex.localPosition;
		effect.transform.localScale = m_parent_unit.transformex.localScale;

		// The explosion uses the same attack info as the shell.
		UnitBangPlayerBase bang = effect.AddComponent<UnitBangPlayerBase>();
		bang.Init(m_parent_unit, m_attack_info);
	}
}
