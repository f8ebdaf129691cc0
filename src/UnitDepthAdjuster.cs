/*
 * Moves the local Y of a target transform, used as a depth, by keeping an offset from a default
 * depth. ResetDepth and SetTargetDifference start a timed move: each turns the gap to a goal depth
 * and a duration into a per-second step. Run must be called every frame to apply that step while
 * the battle is active, and Stop ends the move. EnemyStartTargetDepth and CalcTargetObjectDepth
 * work out a depth from this unit's horizontal distance to another unit and that unit's image
 * height.
 */
using UnityEngine;

/// <summary>
/// 深度調整クラス
/// </summary>
public class UnitDepthAdjuster
{
	/// <summary>
	/// The target's current local Y becomes the default depth, and the offset and timers start at
	/// zero, so nothing moves until a timed move begins.
	/// </summary>
	public UnitDepthAdjuster( UnitBase _unit, GameObject _target )
	{
		m_unit = _unit;
		m_target = _target.transform;
		m_default_depth = m_target.localPosition.y;
		m_current_adjustment_value = 0.0f;
		m_target_value = 0.0f;
		m_step_time = 0.0f;
	}

	public float defaultDepth
	{
		get { return m_default_depth; }
	}
	
	/// <summary>
	/// デフォルト深度へ戻すのを開始する
	/// </summary>
	public void ResetDepth( float _time = 0 )
	{
		// The move starts only when none is running and the depth is off its default. Otherwise
		// the call is ignored, so it never replaces a running move.
		if( m_step_time <= 0.0f && m_current_adjustment_value != 0.0f )
		{
			if( _time < 0.0001f )
			{
				// Without a usable time, the duration comes from speed and frame time. For a
				// product that truncates to 6: 6 × 60 = 360, and 360 / 30 gives 12 seconds. The
				// floor of 60 gives at least 2 seconds.
				float cnt_per_frame = (int)( ( m_unit.moveSpeed * 60f ) * Time.deltaTime );
				cnt_per_frame = cnt_per_frame * 60;
				if( cnt_per_frame < 60 ) cnt_per_frame = 60;
				_time = cnt_per_frame / 30;
			}

			m_target_value = m_default_depth;

			m_step_time = _time;
			m_step_value = ( m_target_value - ( m_default_depth + m_current_adjustment_value ) ) * OKUtility.SIDE_DEPTH_MOVE_ADJUST_RATE / m_step_time;
		}
	}

	/// <summary>
	/// 出現開始直前に深度の設定
	/// </summary>
	public void SetStartDepth( float _depth )
	{
		// Only the stored offset changes here. The transform is not written until Run or another
		// call writes it.
		m_current_adjustment_value = _depth - m_default_depth;
	}

	/// <summary>
	/// スポーンタイミング開始時、自分のY位置によって自分の深度をデフォルトの深度から特定の深度にする
	/// </summary>
	/// <param name="_depth"> 設定したい深度 </param>
	/// <param name="_reset_width"> 深度を操作する範囲 </param>
	public void EnemyStartTargetDepth( float _depth, UnitBase _obj = null, float _obj_width = 0, float _reset_width = 0 )
	{
		m_default_depth = _depth;

		if( _obj != null )
		{
			// The gap is clamped to [-_reset_width, 0], so the ratio runs from 0 at or past the
			// other unit's X minus _obj_width up to 1 at _reset_width before it. With a zero
			// _reset_width the ratio is NaN, and only the default depth changes.
			float tmp_val = Mathf.Clamp( m_unit.transformex.localPositionX - ( _obj.transformex.localPositionX - _obj_width ), -_reset_width, -0f );
			tmp_val = Mathf.Abs( tmp_val ) / _reset_width;
			if( tmp_val < 1f )
			{
				float retained_depth = m_default_depth * ( _obj.unitImage.localPosition.y / OKUtility.BATTLE_UNIT_LINE_RANGE );
				float difference_depth = m_default_depth - retained_depth;

				m_target_value = retained_depth + ( difference_depth * tmp_val * OKUtility.SIDE_DEPTH_MOVE_ADJUST_RATE );
				m_current_adjustment_value = m_target_value - m_default_depth;
				m_target.localPosition = new Vector3( m_target.localPosition.x, m_default_depth + m_current_adjustment_value, m_target.localPosition.z);
			}
		}
	}

	public void SetTargetDifference( float _target_value, float _time = 0.5f )
	{
		// _target_value is an absolute depth, measured against default plus offset, and it
		// replaces any running move. A time under 0.0001 becomes 0.03 seconds.
		m_target_value = _target_value;

		if( _time < 0.0001f )
		{
			_time = 0.03f;
		}

		m_step_time = _time;
		m_step_value = ( m_target_value - ( m_default_depth + m_current_adjustment_value ) ) * OKUtility.SIDE_DEPTH_MOVE_ADJUST_RATE / m_step_time;
	}

	/// <summary>
	/// 目標対象の深度を条件を満たした時の深度で再計算する
	/// </summary>
	/// <param name="_obj">    Object.        </param>
	/// <param name="_obj_width">Width.        </param>
	/// <param name="_reset_width">Reset width.</param>
	/// <param name="_isNarrowLeft">If set to <c>true</c> is narrow left.</param>
	public float CalcTargetObjectDepth( UnitBase _obj,
	                                      float _obj_width,
	                                      float _reset_width,
	                                      bool _isNarrowLeft = true )
	{
		// Changes no state. The result is the default depth unless this unit is within _obj_width
		// past the other unit's edge. In that case it blends from the retained depth at the edge
		// toward the default. Here the ratio divides by _obj_width, so a zero width returns the
		// default.
		float new_depth = m_default_depth;

		if( _obj == null )
		{
			return new_depth;
		}

		float tmp_val = 0;
		if( _isNarrowLeft )
		{
			tmp_val = Mathf.Clamp( m_unit.transformex.localPositionX - ( _obj.transformex.localPositionX + _obj_width ), 0f, _reset_width );
			tmp_val = tmp_val / _obj_width;
		}
		else
		{
			tmp_val = Mathf.Clamp( m_unit.transformex.localPositionX - ( _obj.transformex.localPositionX - _obj_width ), -_reset_width, -0f );
			tmp_val = Mathf.Abs( tmp_val );
			tmp_val = tmp_val / _obj_width;
		}

		if( tmp_val < 1f )
		{
			float retained_depth = m_default_depth * ( _obj.unitImage.localPosition.y / OKUtility.BATTLE_UNIT_LINE_RANGE );
			float difference_depth = m_default_depth - retained_depth;
			new_depth = retained_depth + ( difference_depth * tmp_val );
		}
		return new_depth;
	}

	/// <summary>
	/// 深度調整の進行をストップする
	/// </summary>
	public void Stop()
	{
		m_step_time = 0.0f;
		m_step_value = 0.0f;
	}

	/// <summary>
	/// 移動中処理
	/// </summary>
	public void Run()
	{
		// The countdown runs only during battle. There is no clamp at the goal, so the depth keeps
		// moving by step × frame time until the time runs out.
		if( 0.0f < m_step_time && m_unit.battleManager.isBattle == true )
		{
			m_step_time -= Time.deltaTime;
			m_current_adjustment_value += m_step_value * Time.deltaTime;
			m_target.localPosition = new Vector3( m_target.localPosition.x, m_default_depth + m_current_adjustment_value, m_target.localPosition.z);
		}
	}

	/// <summary>
	/// 任意でデフォルト深度にしたい場合、最新の深度にする
	/// </summary>
	public void InitDepth()
	{
		// The stored offset is kept, so the next Run writes the new default plus that offset.
		m_default_depth = m_target.localPosition.y;
	}
	
	//----------------------------------- private ------------------------------------
	private UnitBase m_unit = null;
	private Transform m_target = null;
	private float m_default_depth = 0.0f;
	private float m_current_adjustment_value = 0.0f;
	private float m_target_value = 0.0f;
	private float m_step_value = 0.0f;						//!< １秒あたりの移動量
	private float m_step_time = 0.0f;						//!< 移動時間

}
