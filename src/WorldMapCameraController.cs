/*
 * Moves the world-map camera in its local space. A drag sets a velocity that decays every frame
 * and is softly pulled back inside bounds derived from the visible stage icons. StartMoveAuto
 * instead eases the camera toward a stage icon. Each frame, Update first checks whether the press
 * hit a UI button or a "blocker" collider, then runs automatic or free movement, then periodically
 * asks the owner map to check in-camera visibility. UpdateClippingPos needs SetOwnerMap to have
 * been called, and it fills the bounds that CheckClippingPos clamps to. Icon positions become
 * camera positions by projecting along the camera's view direction onto the plane z = m_camera_z.
 */
using UnityEngine;

public class WorldMapCameraController : MonoBehaviour {
	private const float GESTURE_MULTIPLIER = 1.75f;
	/// <summary>
	/// Margin allowed beyond the camera positions of the outermost visible icons before the bounce
	/// pulls back.
	/// </summary>
	private const float CLIPPING_POS_SPACE_X = 200f;
	private const float CLIPPING_POS_SPACE_Y = 200f;
	
	[SerializeField]
	private float m_camera_rot_x = -40f;

	[SerializeField]
	private float m_attenuation_coef = 0.8f;

	[SerializeField]
	private float m_camera_z = -1700f;

	[SerializeField]
	private UIPanel m_main_panel;

	private bool m_drag_enable = true;
	private Vector3 m_velocity;
	private Vector3 m_target_pos;
	private bool m_auto_move_flag;
	private float m_auto_move_speed;
	private bool m_is_open_overrail_map;
	private WorldMap m_owner_map;

	/// <summary>
	/// Set on mouse release and consumed at the start of the next frame, so m_touch_ui stays true
	/// through the release frame and still blocks drags arriving then.
	/// </summary>
	private bool m_touch_ui_req;
	private bool m_touch_ui;

	//チェック頻度
	private const int CHECK_IN_CAMERA_CNT = 3;
	/// <summary>
	/// Frames since the last visibility check.
	/// </summary>
	private int m_check_in_camera_cnt;

	/// <summary>
	/// Camera positions for the outermost visible icons, filled by UpdateClippingPos and read by
	/// CheckClippingPos.
	/// </summary>
	private Vector3 left_clip;
	private Vector3 right_clip;
	private Vector3 top_clip;
	private Vector3 bottom_clip;

	private StageIcon left_clip_stage;
	private StageIcon right_clip_stage;
	private StageIcon top_clip_stage;
	private StageIcon bottom_clip_stage;

	public Camera mainCamera { get; private set; }
	
  void Start() 
  {
		mainCamera = GetComponent<Camera>();
  	transform.localRotation = Quaternion.Euler(m_camera_rot_x, 0f, 0f);

		UIScrollView scroll = m_main_panel.GetComponent<UIScrollView>();
		// The panel's scroll view stays off while this controller is active; OnDisable turns it
		// back on.
		scroll.enabled = false;
  }

  void Update() {

		if (m_touch_ui_req)
		{
			m_touch_ui_req = false;
			m_touch_ui = false;
		}

		if (Input.GetMouseButtonDown(0))
		{
			Ray ray = WorldMapManager.instance.uiCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] _hit = Physics.RaycastAll(ray, Mathf.Infinity);
			if (_hit.Length > 0)
			{
				foreach (RaycastHit hit in _hit)
				{
					GameObject _obj = hit.collider.gameObject;

					//ボタンにヒットしたらタッチカメラの動きを抑制する
					if (_obj.GetComponent<UIButton>() != null ||
						hit.collider.name.StartsWith("blocker"))
					{
						m_touch_ui = true;
						// Returning skips movement and the visibility check for this frame.
						return;
					}
				}
			}
		}
		if (Input.GetMouseButtonUp(0))
		{
			m_touch_ui_req = true;
		}

		if (m_auto_move_flag)
		{
			MoveAuto();
		}
		else
		{
			MoveNormal();
		}
		
		//表示中ステージのSpriterAnimationデータのロードチェック
		if (m_owner_map != null && m_check_in_camera_cnt > CHECK_IN_CAMERA_CNT)
		{
			// The counter is reset to 0 and then incremented to 1, so the check passes again at 4,
			// i.e. every fourth frame that reaches this point.
			m_owner_map.CheckIsInCameraView();
			m_check_in_camera_cnt = 0;
		}
		m_check_in_camera_cnt++;
  }

	private void MoveAuto()
	{
		// Each frame covers a fraction m_auto_move_speed of the remaining distance. With 0.5 and
		// 100 units left, the steps are 50, 25, 12.5 and so on, until a step of 1 or less snaps to
		// the target and ends auto movement.
		Vector3 dist = (m_target_pos - transform.localPosition) * m_auto_move_speed;
		Vector3 pos = transform.localPosition + dist;

		if (dist.magnitude <= 1.0f)
		{
			pos = m_target_pos;
			m_auto_move_flag = false;
		}

		transform.localPosition = pos;
	}

	private void MoveNormal()
	{
		// While a tutorial plays, free movement is frozen and the velocity does not decay.
		if (UITutorialManager.IsPlaying()) return;

		Vector3 now_pos = mainCamera.transform.localPosition;
		Vector3 pos = now_pos + m_velocity;

		if (m_velocity.sqrMagnitude != 0 &&
			m_drag_enable && !m_is_open_overrail_map)
		{
			// Moves 20% of the way toward the clamped position each frame. A position 50 units
			// past a limit ends up 40 past it, then keeps easing back while velocity remains.
			pos = Vector3.Lerp(pos, CheckClippingPos(pos), 0.2f);	//バウンド
		}

		m_velocity *= m_attenuation_coef;

		mainCamera.transform.localPosition = pos;
	}

	public void StartMoveAuto(Vector3 _icon_pos_local)
	{
		m_auto_move_flag = true;
		m_auto_move_speed = 0.5f;
		// Setting the flag makes Update run MoveAuto instead of MoveNormal until the target is
		// reached.
		m_target_pos = IconLocalPosToCameraPos(_icon_pos_local);
	}

	public void SetPositionToTargetPos(Vector3 _look_pos_local)
	{
		StartMoveAuto(_look_pos_local);
		// Snaps at once. The auto flag stays set, but the next MoveAuto finds zero distance and
		// clears it.
		transform.localPosition = m_target_pos;
	}

	public void SetOwnerMap(WorldMap _owner_map)
	{
		m_owner_map = _owner_map;
	}

	/// <summary>
    /// カメラの画面へのバウンディング
    /// </summary>
	private Vector3 CheckClippingPos(Vector3 _local_pos)
	{
		// Clamps x to [left-200, right+200] and y to [bottom-200, top+200], leaving z unchanged;
		// for example, x 1300 with right 1000 becomes 1200. Without an owner map the position is
		// returned as is.
		Vector3 pos = _local_pos;

		if (m_owner_map != null)
		{
			float left_x = left_clip.x;
			float right_x = right_clip.x;
			float top_y = top_clip.y;
			float bottom_y = bottom_clip.y;
			
			float x = pos.x;
			float y = pos.y;

			if (x > right_x + CLIPPING_POS_SPACE_X) x = right_x + CLIPPING_POS_SPACE_X;
			if (x < left_x - CLIPPING_POS_SPACE_X) x = left_x - CLIPPING_POS_SPACE_X;
			if (y > top_y + CLIPPING_POS_SPACE_Y) y = top_y + CLIPPING_POS_SPACE_Y;
			if (y < bottom_y - CLIPPING_POS_SPACE_Y) y = bottom_y - CLIPPING_POS_SPACE_Y;

			pos = new Vector3(x, y, pos.z);
		}

		return pos;
	}

	/// <summary>
    /// カメラの画面へのバウンディングの為の位置の調整
    /// </summary>
	public void UpdateClippingPos()
	{
		// Scans the visible icons for the minimum x, maximum x, maximum y and minimum y. The first
		// icon seeds all four, and strict comparisons keep the earlier icon on ties. m_owner_map
		// must be set, because it is dereferenced.
		StageIcon left_clip_obj = null;
		StageIcon right_clip_obj = null;
		StageIcon top_clip_obj = null;
		StageIcon bottom_clip_obj = null;

		Vector3 left_vec = Vector3.zero;
		Vector3 right_vec = Vector3.zero;
		Vector3 top_vec = Vector3.zero;
		Vector3 bottom_vec = Vector3.zero;

		foreach (StageIcon stage_icon in m_owner_map.stageIconManager.GetVisibleStages())
		{
			if (left_clip_obj == null)
			{
				left_clip_obj = right_clip_obj = top_clip_obj = bottom_clip_obj = stage_icon;
				left_vec = left_clip_obj.transform.localPosition;
				right_vec = right_clip_obj.transform.localPosition;
				top_vec = top_clip_obj.transform.localPosition;
				bottom_vec = bottom_clip_obj.transform.localPosition;
			}

			Vector3 local_pos = stage_icon.transform.localPosition;

			//左端
			if (local_pos.x < left_vec.x)
			{
				left_clip_obj = stage_icon;
				left_vec = left_clip_obj.transform.localPosition;
			}
			//右端
			if (local_pos.x > right_vec.x)
			{
				right_clip_obj = stage_icon;
				right_vec = right_clip_obj.transform.localPosition;
			}
			//上端
			if (local_pos.y > top_vec.y)
			{
				top_clip_obj = stage_icon;
				top_vec = top_clip_obj.transform.localPosition;
			}
			//下端
			if (local_pos.y < bottom_vec.y)
			{
				bottom_clip_obj = stage_icon;
				bottom_vec = bottom_clip_obj.transform.localPosition;
			}
		}

		// The camera positions are recomputed only when one of the edge icons changes; with no
		// visible icons the previous positions are kept.
		if (left_clip_obj == null) return;
		if (left_clip_stage != left_clip_obj ||
			right_clip_stage != right_clip_obj ||
			top_clip_stage != top_clip_obj ||
			bottom_clip_stage != bottom_clip_obj)
		{
			left_clip_stage = left_clip_obj;
			right_clip_stage = right_clip_obj;
			top_clip_stage = top_clip_obj;
			bottom_clip_stage = bottom_clip_obj;

			left_clip = IconLocalPosToCameraPos(left_clip_stage.transform.localPosition);
			right_clip = IconLocalPosToCameraPos(right_clip_stage.transform.localPosition);
			top_clip = IconLocalPosToCameraPos(top_clip_stage.transform.localPosition);
			bottom_clip = IconLocalPosToCameraPos(bottom_clip_stage.transform.localPosition);

		}
	}

	private void OnDrag(DragGesture gesture)
	{
		if (m_is_open_overrail_map) return;
		if (SceneRoot.popCamera != null) return;	//ポップアップカメラ優先
		if (!enabled) return;
		if (!m_drag_enable) return;
		if (m_touch_ui) return;

		// The velocity is replaced, not accumulated, with the negated drag delta, so the map
		// follows the finger; z is kept.
		m_velocity = new Vector3(-gesture.DeltaMove.x, -gesture.DeltaMove.y, m_velocity.z);
	}

	private void OnDisable()
	{
		UIScrollView map_scroll = m_main_panel.GetComponent<UIScrollView>();
		map_scroll.enabled = true;
	}

	/// <summary>
    /// アイコンローカル座標を画面に描画する時のカメラ座標に変換
    /// </summary>
	private Vector3 IconLocalPosToCameraPos(Vector3 _icon_pos_local)
	{
		// The line through the icon runs along the camera's backward direction. gv is its dz/dy
		// slope, gz is its z at y 0, and cy is the y where it reaches m_camera_z. With the default
		// pitch of -40, backward is about (0, -0.643, -0.766), so gv ≈ 1.19, and an icon at y 0, z
		// 0 gives cy ≈ -1426.
		Vector3 camera_dir = mainCamera.transform.forward * -1.0f;
		Vector3 icon_pos = _icon_pos_local;
		Vector3 camera_pos = _icon_pos_local + camera_dir;

		float gv = (camera_pos.z - icon_pos.z) / (camera_pos.y - icon_pos.y);
		float gz = icon_pos.z - (gv * icon_pos.y);
		float cy = (m_camera_z - gz) / gv;

		// x is taken from the icon unchanged, and the panel's local position offsets the result.
		return m_main_panel.transform.localPosition + new Vector3(_icon_pos_local.x, cy, m_camera_z);
	}

	public void SetDragEnable(bool _flag)
	{
		m_drag_enable = _flag;
	}

	public bool IsMoveAuto()
	{
		return m_auto_move_flag;
	}

    public void SetIsOpenOverrailMap(bool _set)
    {
		m_is_open_overrail_map = _set;
		// Clamps right away and stops any drag momentum, so the camera does not keep sliding when
		// the overrail map state changes.
		mainCamera.transform.localPosition = CheckClippingPos(mainCamera.transform.localPosition);
		m_velocity = Vector3.zero;
    }
}
