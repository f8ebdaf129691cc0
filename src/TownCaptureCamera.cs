/*
 * Runs the town screenshot flow as a state machine driven from Update. In STANDBY the user drags
 * and pinches a framed background board, which is kept within the screen. Tapping the board enters
 * SHUTTER_DIRC, which hides the children and UI buttons and steps through a fade in, a shutter
 * sound and a fade out. CAPTURE then writes a temporary PNG through the CaptureScreen component.
 * Its completion callback crops the area under the board into m_texture, deletes the temporary
 * file and opens a confirmation popup. When the popup closes, the state returns to STANDBY and the
 * children are shown again.
 */
using UnityEngine;
using System;

/// <summary>
/// 街のデコレーションシーン中でのスクリーンショット機能
/// </summary>
public class TownCaptureCamera : GMonoBehaviour
{
	
	/// シャッター演出の段階.
	private enum eShutterPhase
	{
		FadeIn,		//!< フェードイン.
		FadeInWait,	//!< フェードインの終了待ち.
		FadeOut,		//!< フェードアウト.
		FadeOutWait,	//!< フェードアウトの終了待ち.
	}

	/// カメラの状態.
	private enum eState
	{
		STANDBY,			//!< 待機 ボードへの干渉が実装されている.
		CAPTURE,			//!< screenshot実行状態.
		SHUTTER_DIRC,		//!< シャッター演出.
		CAPTURE_MENU,		//!< 撮影後のメニュー表示.
	}

	/// シーン演出でボードの大きさよりも背景画像が下回ることを防ぐための定数値
	private const float MIN_SCALE = 0.5f;
	/// <summary>
	/// Pinch scaling clamps X to this range, and at either limit Y is set to the same value.
	/// </summary>
	private const float MAX_SCALE = 1.5f;


	private const string PREFAB_POPUP_TOWN_CAMERA_CONFIMATION = "Popup/PopupTownCameraConfimation";

	private eState m_state = eState.STANDBY;
	private eShutterPhase m_shutter_phase = eShutterPhase.FadeIn;

	/// <summary>
	/// True while a drag on the board is in progress; the start point is captured only on its first
	/// frame.
	/// </summary>
	private bool m_move_flag = false;
	/// <summary>
	/// Set while a pinch is changing scale, and blocks dragging in CheckTouchMoveBoard.
	/// </summary>
	private bool m_set_pinchinout_flag = false;

	private PopupTownCameraConfimation m_camera_confimation;

	/// <summary>
	/// The board sprite's unscaled size; it is multiplied by the local scale for bounds and for the
	/// crop rectangle.
	/// </summary>
	private Vector2 m_size = Vector2.zero;

	/// <summary>
	/// A timestamped PNG name. The temporary file uses it with a temp_ prefix in
	/// persistentDataPath, and the popup receives the name without the prefix.
	/// </summary>
	private string m_file_name = string.Empty;

	private GameObject m_cache_go_in_out = null;
	private Transform m_cache_trans_background = null;

	private Texture2D m_texture = null;

	private Vector3 m_move_start_pos = Vector3.zero;
	private Vector3 m_back_ground_pos = Vector3.zero;

	/// アウェイク.
	private void Awake()
	{
		// キャッシュ用.
		m_cache_go_in_out = transform.FindChild("InOut").gameObject;
		// Both children are found by name. InOut is dereferenced at once, so it must exist, while
		// BackGround is null-checked in several places.
		m_cache_trans_background = transform.FindChild("BackGround");
	}

	/// スタート.
	private void Start()
	{
		if(m_cache_trans_background != null)
		{
			UISprite sp = m_cache_trans_background.GetComponent<UISprite>();
			m_size = sp.localSize;
			UIButton btn = m_cache_trans_background.gameObject.GetComponent<UIButton>();
			// The board's own button starts the capture when it is tapped.
			EventDelegate.Add(btn.onClick, new EventDelegate(this, "TapCaptureScreen"));
		}
		// Entering STANDBY reactivates every child and the UI buttons.
		ChangeState(eState.STANDBY);
	}

	/// 更新.
	private void Update()
	{
		switch(m_state){
		case eState.STANDBY:
			CheckTouchMoveBoard();
			break;
		// CAPTURE waits for the CaptureScreen callback, so Update has nothing to do in this state.
		case eState.CAPTURE:
			// Nothing.
			break;
		case eState.SHUTTER_DIRC:
			ShutterDirc();
			break;
		case eState.CAPTURE_MENU:
			CaptureMenu();
			break;
		}
	}

	/// スクリーンショット用のボタンをタップした時.
	public void TapCaptureScreen()
	{
		// Taps outside STANDBY are ignored, so a capture in progress cannot be restarted.
		if( m_state != eState.STANDBY )return;

		ChangeState(eState.SHUTTER_DIRC);
	}

	/// スクリーンショット成功時.
	private void CaptureScreenEnd()
	{
		if(m_cache_trans_background == null)return;
		// Reads back the full-screen temporary PNG written in the CAPTURE step.
		Texture2D resultTex = TownUtility.ReadPng(string.Format("{0}/{1}", Application.persistentDataPath, "temp_"+m_file_name));

		Camera back_cam = TownManager.instance.backCamera;

		// フレームの大きさで切り抜く.
		Vector3 back_min_pos = m_cache_trans_background.localPosition;
		// The board's lower-left corner in local space: its centre minus half the scaled size.
		back_min_pos.x -= m_size.x*0.5f*m_cache_trans_background.localScale.x;
		back_min_pos.y -= m_size.y*0.5f*m_cache_trans_background.localScale.y;
		Vector3 min_pos = transform.TransformPoint(back_min_pos);
		// The board centre in screen space. Doubling the distance from the corner to the centre
		// gives the crop width and height.
		Vector3 max_pos = back_cam.WorldToScreenPoint(m_cache_trans_background.position);

		Vector3 min_spos = back_cam.WorldToScreenPoint(min_pos);
		// Example: a centre at 500,400 and a corner at 300,250 give a 400 by 300 crop starting at
		// 300,250.
		float x = (max_pos.x-min_spos.x)*2;
		float y = (max_pos.y-min_spos.y)*2;

		Rect rect = new Rect(min_spos.x, min_spos.y, x, y);

		Color[] pix = resultTex.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
		// The full screenshot is destroyed once its pixels are copied; only the cropped m_texture
		// is kept.
		UnityEngine.GameObject.Destroy(resultTex);
		m_texture = new Texture2D((int)rect.width, (int)rect.height);
		m_texture.SetPixels(pix);
		// Apply uploads the copied pixels so the popup can show the texture.
		m_texture.Apply();

		// Tempファイルを削除

		TownUtility.FileDelete(string.Format("{0}/{1}", Application.persistentDataPath, "temp_"+m_file_name));
		ChangeState(eState.CAPTURE_MENU);
	}

	/// シャッター演出.
	private void ShutterDirc()
	{
		switch(m_shutter_phase){
		// Each phase runs on a separate Update call, and the two wait phases poll until
		// TownManager reports the fade has finished.
		case eShutterPhase.FadeIn:
			TownManager.instance.FadeIn();
			m_shutter_phase = eShutterPhase.FadeInWait;
			break;
		case eShutterPhase.FadeInWait:
			if(TownManager.instance.IsFadeWait() == false){
				// The shutter sound plays between the fade in and the fade out.
				SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_SHUTTER);
				m_shutter_phase = eShutterPhase.FadeOut;
			}
			break;
		case eShutterPhase.FadeOut:
			TownManager.instance.FadeOut();
			m_shutter_phase = eShutterPhase.FadeOutWait;
			break;
		case eShutterPhase.FadeOutWait:
			if(TownManager.instance.IsFadeWait() == false){
				// CAPTURE begins only after the fade out finishes, while the board and buttons are
				// still hidden.
				ChangeState(eState.CAPTURE);
			}
			break;
		}
	}

	/// キャプチャメニュー中.
	private void CaptureMenu()
	{
		// Polled every frame; closing the popup returns to STANDBY.
		if(PopupControllerUtil.IsClosed(m_camera_confimation))
		{
			ChangeState(eState.STANDBY);
		}
	}

	/// 状態を変更.
	private void ChangeState(eState _state)
	{
		switch(_state){
		case eState.STANDBY:
			SetGoActive(true);
			break;
		case eState.CAPTURE:

			// 撮影.
			DateTime date = System.DateTime.Now;
			// The name is the prefix, then the year, then the month, day, hour, minute and second,
			// each as two zero-padded digits.
			m_file_name = OKUtility.SCREEN_SHOT_NAME+date.Year+date.Month.ToString("D2")+date.Day.ToString("D2")+date.Hour.ToString("D2")+date.Minute.ToString("D2")+date.Second.ToString("D2")+".png";
			string filename = string.Format("{0}/{1}", Application.persistentDataPath, "temp_"+m_file_name);
			CaptureScreen capture = this.gameObject.GetComponent<CaptureScreen>();
			// CaptureScreenEnd is passed as the second delegate and continues the flow; the first
			// is an empty EventDelegate.
			capture.ScreenShot(filename, new EventDelegate(), new EventDelegate(CaptureScreenEnd));
			break;
		case eState.SHUTTER_DIRC:
			// Hides every child and the UI buttons before the shutter sequence, and restarts the
			// phase at FadeIn for each capture.
			SetGoActive(false);
			m_shutter_phase = eShutterPhase.FadeIn;

			// ここでフレームをタップ不可に.
			break;
		case eState.CAPTURE_MENU:
			m_camera_confimation = PopupListManager.instance.Open<PopupTownCameraConfimation>(null, null);
			// The texture and name are handed over only when the popup actually opened.
			if(m_camera_confimation != null){
				m_camera_confimation.textureData = m_texture;
				m_camera_confimation.textureDataName = m_file_name;
			}
			break;
		}
		m_state = _state;
	}

	/// タッチ移動の確認.
	private void CheckTouchMoveBoard()
	{
		// Dragging needs the button held, exactly one touch and no active pinch, and the ray from
		// the back camera must hit the board's own collider.
		Camera back_cam = TownManager.instance.backCamera;

		// 地面をタッチしている時.
		if(!m_set_pinchinout_flag && Input.GetMouseButton(0) && Input.touchCount == 1)
		{
			// マウスのワールド座標をスクリーン座標に変換.
			Ray ray = back_cam.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();

			// 条件内のレイが作られた時.
			if(Physics.Raycast(ray, out hit))
			{
				// 対象のオブジェクトにRayがあたったら.
				if(hit.collider.gameObject == m_cache_trans_background.gameObject)
				{
					if(!m_move_flag){
						// The start point and board position are taken once, so each frame moves
						// the board by the total finger travel since the press, not by an
						// accumulated delta.
						m_move_flag = true;
						// 画面のワールド座標最大値
						m_move_start_pos = back_cam.ScreenToWorldPoint(Input.mousePosition);
						m_back_ground_pos = m_cache_trans_background.position;
					}
					// ボードを移動させる.
					MoveBoard();
					return;
				}
			}
		}
	
		// Any frame without a qualifying hit ends the drag, so the next hit anchors a new one.
		m_move_flag = false;

		m_move_start_pos = Vector3.zero;
	}

	/// 移動.
	private void MoveBoard()
	{
		if(m_cache_trans_background == null)return;
		Camera back_cam = TownManager.instance.backCamera;
		Vector3 scr_pos = back_cam.ScreenToWorldPoint(Input.mousePosition);
		Vector3 dif1 = m_move_start_pos - scr_pos;
		// The board follows the finger: if the finger moved 2 units right, start minus current is
		// -2, so the board sits 2 units right of its position at the press.
		m_cache_trans_background.position = m_back_ground_pos - dif1;

		AdjustFramePos();
	}

	/// ピンチイン・ピンチアウトイベント.
	private void OnPinch(PinchGesture _gesture)
	{
		if( m_state != eState.STANDBY )return;
		// A pinch delta within ±0.01 counts as idle: InOut is shown and dragging is allowed again.
		// Otherwise InOut is hidden and dragging is blocked.
		if(_gesture.Delta < 0.01f && _gesture.Delta > -0.01f){
			m_cache_go_in_out.SetActive(true);
			m_set_pinchinout_flag = false;
		}else{
			m_cache_go_in_out.SetActive(false);
			m_set_pinchinout_flag = true;
		}

		// Example: a delta of 24 adds 0.1 to the scale, so 1.45 becomes 1.55 and is clamped to
		// 1.5.
		float scaleValue = _gesture.Delta/240.0f;
		Vector3 v = m_cache_trans_background.localScale;
		v.x += scaleValue;
		v.y += scaleValue;
		// Only X is compared against the limits; Y follows it.
		if(v.x > MAX_SCALE){
			v.x = MAX_SCALE;
			v.y = MAX_SCALE;
		}else if(v.x < MIN_SCALE){
			v.x = MIN_SCALE;
			v.y = MIN_SCALE;
		}
		// スケールを反映.
		m_cache_trans_background.localScale = new Vector3(v.x, v.y, 1.0f);

		AdjustFramePos();
	}

	/// フレーム内に収まるように拡大を自動的に調整する
	private void AdjustFramePos()
	{
		Camera back_cam = TownManager.instance.backCamera;

		// まずは拡大のチェックする.
		Vector3 half_size = Vector3.zero;
		half_size.x = m_size.x*0.5f*m_cache_trans_background.localScale.x;
		half_size.y = m_size.y*0.5f*m_cache_trans_background.localScale.y;

		// The board bounds in the parent's local space, converted to world space through this
		// transform below.
		Vector3 max_pos = m_cache_trans_background.localPosition+half_size;
		Vector3 min_pos = m_cache_trans_background.localPosition-half_size;

		Vector3 max_s = transform.TransformPoint(max_pos);
		Vector3 min_s = transform.TransformPoint(min_pos);

		// World position of the screen's top-right corner; the left and bottom limits use its
		// negation, mirrored about zero.
		Vector3 w_max_pos = back_cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0.0f));
		Vector3 add_pos = m_cache_trans_background.position;

		if(w_max_pos.x < max_s.x)	// 右に抜けた.
		{
			// Overflowing the right edge places the centre half a board width inside it, so the
			// board's right side touches the limit; the other three sides work the same way.
			add_pos.x = w_max_pos.x-(max_s.x-min_s.x)*0.5f;
		}
		else if(-w_max_pos.x > min_s.x)	// 左に抜けた.
		{
			add_pos.x = -w_max_pos.x+(max_s.x-min_s.x)*0.5f;
		}

		if(w_max_pos.y < max_s.y) // 上に抜けた.
		{
			add_pos.y = w_max_pos.y-(max_s.y-min_s.y)*0.5f;
		}
		else if(-w_max_pos.y > min_s.y) // 下に抜けた.
		{
			add_pos.y = -w_max_pos.y+(max_s.y-min_s.y)*0.5f;
		}

		// tranformに反映.
		m_cache_trans_background.position = add_pos;
	}

	/// 子Transformすべてに指定の値を反映する
	private void SetGoActive(bool _flag)
	{
		// Toggles each direct child, including the board and InOut.
		foreach( Transform child in transform ){
			child.gameObject.SetActive(_flag);
		}
		TownManager.instance.SetActiveButtonsUI(_flag);
	}

	/// リセット時.
	public void ResetPosition()
	{
		if(m_cache_trans_background != null){
			// Only the position is reset; the scale stays as last pinched.
			m_cache_trans_background.localPosition = Vector3.zero;
		}
	}
}
