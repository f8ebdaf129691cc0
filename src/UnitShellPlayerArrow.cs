/*
 * Arrow shell that flies along an arc. Base Run moves it along the move vector, then this class
 * adds a vertical speed that gravity lowers every frame. When the arrow drops below the field line
 * it is snapped to the ground, turned into an after-image, and rotated to face its latest step.
 * SetRange derives the launch power from range divided by speed, so speed and move vector should
 * be set before it.
 */
using UnityEngine;

public class UnitShellPlayerArrow : UnitShellPlayerBase{
	public float m_y_power_coefficient = 10.0f;
	private float m_power = 0.0f;
	private float m_gravity;
	private float m_y_coef;

	public float m_move_speed_override = 0.0f;	//!< 移動速度無視して移動させたい場合は0以上を指定

	public override void Init(GameClass.UnitAttackCollision _atk_collision , bool _is_none_effect , GameClass.SpeciesKiller _killer=null)
	{
		base.Init(_atk_collision, _is_none_effect , _killer);
		// A nonzero override fixes the speed here, and SetSpeed below then leaves it alone.
		if(m_move_speed_override != 0.0f){
			InitDefaultFPS();
			m_move_speed = m_move_speed_override * m_default_fps;
		}
	}
	//==============================================================================
	public override void Run(){

		if(isPostDestroyRequest){ return; }

		//前回位置の取得
		Vector3 old_pos = transformex.localPosition;
		
		//親方のRunを実行
		base.Run();

		//残像の場合以下の処理を実行しない
		if(m_after_image){ return; } 

		//yの移動
		transformex.localPositionY += m_power * m_dt;

		//yの減少
		m_power -= m_gravity * m_y_coef * m_dt;

		//移動量を算出
		Vector3 move = transformex.localPosition - old_pos;
		
		//yが地面を下回った時の処理
		if(transformex.localPositionY < OKUtility.BATTLE_FIELD_Y){
			//yとxを地面に合うように修正
			transformex.localPositionX -= move.x * ((transformex.localPositionY - (OKUtility.BATTLE_FIELD_Y + m_base_line)) / move.y);
			// The line above pulls x back by the share of this frame's step that ended below the
			// ground line, so x and y land on the ground together before y is pinned.
			transformex.localPositionY = OKUtility.BATTLE_FIELD_Y + m_base_line;

			//残像に変更
			changeAfterImage();

			// Without this flag the arrow stays as an after-image, and base Run removes it after
			// the after-image time runs out.
			if(isDestroyByGround){
				PostDestroyRequest();
			}
		}

		//回転
		transformex.localEulerAngles = new Vector3( transformex.localEulerAngles.x , transformex.localEulerAngles.y , Mathf.Atan2(move.y,move.x)*Mathf.Rad2Deg);
	}
	
	public override void SetRange(float _attack_range){
		base.SetRange(_attack_range);

		InitDefaultFPS();

		//重力と移動量から弾が飛ばす力を決める
		m_gravity = OKUtility.GRAVITY_DEFAULT * m_default_fps;
		m_y_coef = m_y_power_coefficient * m_default_fps;
		// Time to cover the range at horizontal speed, halved, is the time to the top of the arc;
		// power is set so vertical speed reaches zero there. Example: range 600, speed 300 gives
		// time 2, halved to 1, so power equals gravity times m_y_coef.
		float time = m_attack_range / m_move_speed;
		time *= 0.5f;
		m_power  = time * m_gravity * m_y_coef;

		// Estimated first-frame velocity, used only to tilt the sprite before the first Run.
		Vector3 move = m_move_vector * m_move_speed + Vector3.up * m_power/m_default_fps;
		float rotate = Mathf.Atan2(move.y,move.x) * Mathf.Rad2Deg;
		transformex.localEulerAngles = new Vector3( transformex.localEulerAngles.x , transformex.localEulerAngles.y , rotate);
	}

	public override void SetSpeed(float _speed){
		if(m_move_speed_override == 0.0f){	//移動速度が無視されている場合は、スピードを補正するのはやめる
			base.SetSpeed(_speed);
		}
	}

	public override void OnTriggerEnter2D(Collider2D collider){
		base.OnTriggerEnter2D(collider);
	}
}
