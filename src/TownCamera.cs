/*
 * Scrolls the town camera horizontally. Callers set a target X through SetCameraPos, SetCameraWPos
 * or a drag, and each Run call eases the working position toward that target. Awake records this
 * object as the singleton and caches its camera, Init starts Load, and Run does nothing until Load
 * has measured the half screen width. SetCameraDefault sets the starting X and the min/max X
 * range. The target is clamped to that range with a margin while dragging, and exactly on touch
 * release or when asked. m_pos holds the working local position and is copied to the transform
 * only when an update is flagged. The static helpers forward to the current instance's camera and
 * return defaults when there is none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 街用のカメラ制御
/// </summary>
public class TownCamera : GMonoBehaviour
{

	/// <summary>
	/// The margin by which a drag may push the target past the min/max range; a later touch release
	/// clamps it back inside.
	/// </summary>
	private const float SET_CAMERA_OFFSET_X = 250.0f;			//!< カメラ移動を振動させないための距離.
	private const float CAMERA_SPEED_RATE = 0.5f;					//!< カメラの移動速度.
	/// <summary>
	/// Multiplier on the drag delta: a drag of 10 units moves the target X by 35 in the opposite
	/// direction.
	/// </summary>
	private const float CAMERA_MOVE_POWER = 3.5f;			//!< カメラの移動力.

	
	// プロパティ

	/// インスタンス.
	private static TownCamera s_instance = null;
	public static TownCamera instance
	{
		get{ return s_instance; }
	}

	/// 読み込みが完了しているか.
	public bool isLoaded{
		get{ return m_is_loaded; }
	}


	/// 移動をしているか.
	public bool is_move_camera{
		get{ return m_is_move_camera; }
	}

	// メンバ

	/// ターゲットとするカメラの位置.
	private Vector3 m_target_camera_pos			= Vector3.zero;

	/// カメラの移動限界点.
	private Vector3 m_target_camera_pos_min = Vector3.zero;
	private Vector3 m_target_camera_pos_max = Vector3.zero;

	/// 更新フラグ.
	private bool m_is_update = false;

	/// カメラ移動フラグ.
	private bool m_is_move_camera = false;
	
	/// 画面の半分以上のオフセット.
	private float m_half_screen_width		= 0.0f;
	/// <summary>
	/// Set to 0.1 on each drag, and counted down by frame time while the camera is still gliding
	/// with the button released.
	/// </summary>
	private float m_touch_offset_sec 	= 0.0f;

	/// メインカメラ.
	private Camera m_main_camera = null;

	/// 座標計算用.
	private Vector3	m_pos = Vector3.zero;
	
	/// キャッシュ用Transform.
	private Transform m_cache_trans = null;

	/// 読み込みが完了しているか.
	private bool m_is_loaded = false;

	////////////
	//ライフサイクル

	void Awake()
	{
		// Whichever TownCamera woke most recently becomes the instance used by the static helpers.
		s_instance = this;
		m_cache_trans = this.transform;
		m_main_camera = GetComponent<Camera>();
  }

  /// 初期化.
  public void Init()
	{
		// 現在の位置を反映させる.
		m_target_camera_pos = m_cache_trans.localPosition;
		// 読み込み開始.
		StartCoroutine(Load());
	}

	/// 読み込み.
	private IEnumerator Load()
	{
		m_is_loaded = false;

		// 一度だけ（取れれば）
		Vector3 wpos1 = m_main_camera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
		// The world point of the screen's bottom-right corner is converted into field-local space,
		// and its X is kept for widening the edges in GetOffsetInEdge.
		Vector3 local_pos1 = TownFieldManager.instance.ConvWorldToLocal(wpos1);
		m_half_screen_width = local_pos1.x;

		// This is set before the first yield, so StartCoroutine has already marked loading done
		// when Init returns.
		m_is_loaded = true;

		yield return null;
	}

	/// 動作.
	public void Run()
	{
		if( m_is_loaded == false )
		{
			return;
		}
		// Clamping on touch release runs before the easing step, so a released overshoot starts
		// returning in the same frame.
		CheckCameraPos();
		SyncCameraPos();
	}

	/// カメラのデフォルト値を指定する.
	public void SetCameraDefault(float _set_pos_x, float _min_move_pos_x, float _max_move_pos_x)
	{
		// Starts from the current transform so Y and Z are kept; the min/max vectors share that Y
		// and Z.
		m_pos = m_cache_trans.localPosition;
		m_pos.x = _set_pos_x;

		m_target_camera_pos_min = new Vector3(_min_move_pos_x, m_pos.y, m_pos.z);
		m_target_camera_pos_max = new Vector3(_max_move_pos_x, m_pos.y, m_pos.z);

		// The transform is written directly instead of eased; the target is left unchanged, so the
		// next Run eases from here toward the old target.
		_UpdateTrans();	// 直で座標を反映。
	}

	// カメラの位置を指定する.
	public void SetCameraPos(float _set_pos_x, bool isRestrictX = false)
	{
		// The target copies m_pos so that Y and Z follow the working position; only X takes the
		// new value.
		m_target_camera_pos = m_pos;
		m_target_camera_pos.x = _set_pos_x;

		if(isRestrictX){
			// Without isRestrictX the target may lie outside the min/max range, until a touch
			// release clamps it in CheckCameraPos.
			m_target_camera_pos.x = CheckRestrictPosX(m_target_camera_pos.x);
		}

		// Makes the next SyncCameraPos write the transform even when no easing step runs.
		m_is_update = true;
	}

	/// カメラの位置をワールド座標で指定する.
	public void SetCameraWPos(Vector3 _wpos, float _offsetX = 0.0f)
	{
		// The world point is expressed relative to the camera transform, so its local X is an
		// offset that is added to m_pos.x to give an absolute target.
		Vector3 local_pos = m_cache_trans.InverseTransformPoint(_wpos);
		SetCameraPos(local_pos.x + m_pos.x + _offsetX);
	}

	/// ローカル座標を取得.
	public Vector3 GetPos()
	{
		return m_pos;
	}

	/////////////
	/// private


	/// 位置を同期する.
	private void SyncCameraPos()
	{
		// 移動量を算出.
		float OffsetX = m_target_camera_pos.x - m_pos.x;
		float abs_offset = Mathf.Abs(OffsetX);
		if(abs_offset > 0.1f)
		{
			// Eases by one eighth of the remaining gap per call: a gap of 80 moves 10 and leaves
			// 70. Movement stops once the gap is at most 0.1.
			m_pos.x += OffsetX * 0.125f;
			m_is_update = true;

			// フラグを立てる.
			m_is_move_camera = true;
			// Within 3 units the shared move flag is cleared, which also stops CheckCameraPos from
			// clamping on release.
			if(abs_offset < 3.0f){
				TownUtility.isMoveCamera = false;
			} else {
				TownUtility.isMoveCamera = true;
				if(Input.GetMouseButton(0) == false){
					if(m_touch_offset_sec > 0.0f)
						m_touch_offset_sec -= Time.deltaTime;
				}
			}
		}else{
			m_is_move_camera = false;
		}

		// 更新用のローカル座標をオブジェクトに反映.
		if(m_is_update)
		{
			_UpdateTrans();

			m_is_update = false;
		}	
	}

	/// transformの更新.
	private void _UpdateTrans()
	{
		// 更新用のローカル座標をオブジェクトに反映.
		m_cache_trans.localPosition = m_pos;
	}

	/// カメラの位置を同期する.
	private void CheckCameraPos()
	{
		// 移動できない状態なら抜ける.
		if(TownUtility.CanMoveCamera() == false){
			return;
		}

		// 移動中でなければ抜ける.
		if(TownUtility.isMoveCamera == false){
			return;
		}

		// TOUCH END
		if(Input.GetMouseButtonUp(0)){
			// Runs only on the frame the button is released, pulling a drag overshoot back into
			// the exact min/max range.
			m_target_camera_pos.x = CheckRestrictPosX(m_target_camera_pos.x);
		}
	}

	/// カメラのX位置をチェック.
	private float CheckRestrictPosX(float _srcX ,float _ofs = 0)
	{
		// A nonzero _ofs widens the range on both sides: with min 0, max 1000 and ofs 250, any X
		// from -250 to 1250 is accepted.
		if(_srcX < m_target_camera_pos_min.x-_ofs) return m_target_camera_pos_min.x-_ofs;
		else if(_srcX > m_target_camera_pos_max.x+_ofs) return m_target_camera_pos_max.x+_ofs;

		return _srcX;
	}

	/////////////
	/// callback

	/// ドラッグイベント
	private void OnDrag(DragGesture _drag_gesture)
	{
		// 移動できない状態なら抜ける.
		if(TownUtility.CanMoveCamera() == false){
			return;
		}
		
		// 操作つけない状態なら無視.
		if(TownUtility.CanTouch() == false){
			return;
		}
		
		// 終了.
		if(_drag_gesture.Phase == ContinuousGesturePhase.Ended){
			return;
		}

		// 状態で抑制.
		if(TownManager.instance.IsStandby() == false) return;

		// カーソルを動かしたと認識する.
		TownUtility.isMoveCamera = true;
		// Marks a drag as active, so SyncCameraPos and CheckCameraPos treat the camera as moving.
		m_touch_offset_sec = 0.1f;

		// 移動量を算出.
		float tgt_x = m_target_camera_pos.x - _drag_gesture.DeltaMove.x*CAMERA_MOVE_POWER;
		// The drag delta is subtracted, so the target moves opposite to the finger, limited to the
		// range widened by SET_CAMERA_OFFSET_X.
		m_target_camera_pos.x = CheckRestrictPosX(tgt_x ,SET_CAMERA_OFFSET_X);

	}

	/// 指定の位置から左右端までの距離を算出する
	public float GetOffsetInEdge(float _centerX, float _halfWidth)
	{
		float l_edge = m_target_camera_pos_min.x;
		float r_edge = m_target_camera_pos_max.x;
		// A centre strictly inside the range needs no correction. At or beyond an edge, the span
		// is compared against that edge extended by the half screen width.
		if( l_edge < _centerX && _centerX < r_edge ) return 0.0f;

		float t_size = m_main_camera.orthographicSize;
		// The half width is scaled by orthographicSize into field units, and the returned offset
		// is divided back by the same size.
		_halfWidth *= t_size;

		float ofs_x = 0.0f;
		float m_x = _centerX + _halfWidth;
		// Example: r_edge 1000, half screen width 500, centre 1400 and scaled half width 200 give
		// a right side of 1600, past 1500, so the offset is -100 divided by the size.
		float t_x = r_edge + m_half_screen_width;
		if(m_x > t_x){
			ofs_x = (t_x-m_x) / t_size;
		}else{
			// The left side is tested only when the right side does not overflow.
			m_x = _centerX - _halfWidth;
			t_x = l_edge - m_half_screen_width;
			if(m_x < t_x){
				ofs_x = (t_x-m_x) / t_size;
			}
		}
		return ofs_x;
	}

/// カメラをワールド座標に変換した先のRay情報を取得する.
public static Ray ScreenPointToRay(Vector3 _position)
	{
		// Each static helper falls back when no instance exists: an empty Ray, a zero vector, or a
		// size of 1.
		if( s_instance != null ){
			return s_instance.m_main_camera.ScreenPointToRay(_position);
		}
		else return new Ray();
	}

	public static Vector3 WorldToViewportPoint(Vector3 _position)
	{
		if(s_instance != null)
			return s_instance.m_main_camera.WorldToViewportPoint(_position);
		else return Vector3.zero;
	}

	/// カメラのワールド位置→スクリーン座標.
	public static Vector3 WorldToScreenPoint(Vector3 _position)
	{
		if(s_instance != null)
			return s_instance.m_main_camera.WorldToScreenPoint(_position);
		else return Vector3.zero;
	}

	/// カメラのサイズ幅を取得する
	public static float orthographicSize
	{
		get{
			if( s_instance != null ) return s_instance.m_main_camera.orthographicSize;
			else return 1.0f;
		}
	}
}
