/*
 * Pages through the child objects of this transform one at a time, like a carousel, either after a
 * drag passes a pixel threshold or when one of the Set*Scroll methods is called. A two-state
 * machine drives it. In STANDBY, Update reads the mouse drag and picks a direction. The Set*Scroll
 * methods pick the neighbouring child with wraparound, place it one interval away and switch to
 * SCROLL. In SCROLL, each frame eases the current and next child toward their targets until both
 * arrive and the next becomes current, while start, cancel and end events receive the current and
 * next ids.
 */
using UnityEngine;

public class ScrollObject : GMonoBehaviour
{
	// 構想部の象限を縦方向で切り換えます
	private enum eType
	{
		HORIZONTAL,	// 横方向
		VERTICAL,	// 縦方向
	}

	// 構想部の回転方向
	public enum eRotate
	{
		NONE,	// 静止状態
		RIGHT,	// 右回転
		LEFT,	// 左回転
		TOP,	// 上回転
		BOTTOM,	// 下回転
	}

	// ステート
	private enum eState
	{
		STANDBY,	// 待機
		SCROLL,		// スクロール中
	}

	//----------------------------------------
	// パブリック参照

	[SerializeField]
	private eType m_type;
	[SerializeField]
	private float m_placement_interval = 1280.0f;	// 描画する間隔
	[SerializeField]
	private float m_scroll_speed_rate = 0.5f;		// スクロールのスロースピード
	[SerializeField]
	private float m_scroll_length = 30.0f;			//　スクロールを認識するpixel距離
	[SerializeField]
	private bool m_scroll_se_flag = true;			//	スクロール時にseを鳴らすかどうか

	//----------------------------------------
	// プライベート参照
	[SerializeField]
	private Vector3 m_draw_pos;
	/// <summary>
	/// The initializer is overwritten in Awake by m_range_check; while true, the extra neighbours
	/// m_prev and m_next_next are never assigned or moved.
	/// </summary>
	private bool m_banner = true; //バナーではない場合手前の要素も使う
	[SerializeField]
	private bool m_range_check;
	
	private int m_now_id;									// 現在表示しているIDです
	private int m_next_id;									// 次に描画するIDです
	private eRotate m_rotate;								// 構想部の回転方向

	private GameObject m_prev;							//	ひとつ前のオブジェ
	private GameObject m_now;								// 現在描画しているオブジェクト
	private GameObject m_next;							// 次に描画するオブジェクト
	private GameObject m_next_next;			//	次の次に描画するオブジェクト
	private readonly StateMachine<eState> m_state_machine = new StateMachine<eState>(eState.STANDBY);	// 状態遷移
	private Vector3 m_now_end_pos;							// 捲り演出もどきの終了座標
	private Vector3 m_mouse_start_pos;						// 入力を監視し始めたPos
	private bool m_enable;
	/// <summary>
	/// Recomputed every SCROLL frame as the next object's progress toward its target; Update
	/// cancels a scroll below 0.7 when another popup takes focus, and GetMarginActiveID offsets the
	/// id by it.
	/// </summary>
	private float m_scroll_scale = 1.0f; // スクロール率（強制開閉の際に逆方向に強制スクロールするため）
	private PopupController m_parent_pop;

	private EventDelegate m_scroll_start_event;
	private EventDelegate m_scroll_canceled_event;
	private EventDelegate m_scroll_end_event;

	public bool enable
	{
		get
		{
			return m_enable;
		}
		set
		{
			m_enable = value;
		}
	}

	private void Awake()
	{
		// 式の追加
		m_state_machine.Add( eState.STANDBY, Standby );
		// Only SCROLL has enter and exit handlers, which raise the start and end events through
		// OnScrollStart and OnScrollEnd.
		m_state_machine.Add( eState.SCROLL, Scroll, _enter: ScrollStart, _exit: ScrollEnd );

		// 初期化
		Transform trans_temp = ( 0 < this.transform.childCount ) ? this.transform.GetChild( 0 ) : null;

		m_now_id = 0;	// 現在表示しているIDです
		m_next_id = 0;	// 次に描画するIDです
		m_rotate = eRotate.NONE;	// 構想部の回転方向

		m_now = ( null != trans_temp ) ? trans_temp.gameObject : null;	// 現在表示しているIDのオブジェクトです
		m_next = null;	// 次に描画するオブジェクトです

		m_now_end_pos = Vector3.zero;		// 捲れて移動し終わる座標
		m_mouse_start_pos = Vector3.zero;	// マウスの入力始まり
		m_banner = m_range_check;

		// Inactive parents are included; the first PopupController found is kept so Update and
		// CanNotStartScroll can compare it with the active popup.
		var poplist = GetComponentsInParent<PopupController>(true);
		if (poplist != null && poplist.Length > 0)
		{
			m_parent_pop = poplist[0];
		}
	}


	private void Start()
	{
	}


	private void Update()
	{
		if( ! m_enable ) return;

		// This only blocks starting a scroll; an animation already in SCROLL keeps running with
		// several fingers down.
		if ((m_state_machine.stateCur == eState.STANDBY) && IsMultiTouch()) {
			//マルチタッチで動作させない
			return;
		}

		var diff_popup = (m_parent_pop != PopupListManager.instance.activePopup);

		// A scroll that is under 70% done is rolled back once this object's popup is no longer the
		// active one; past that point it is allowed to finish.
		if (diff_popup && 
			m_state_machine.stateCur == eState.SCROLL && 
			m_scroll_scale < 0.7f){
			ForceCancel();
			return;
		}

		//// つつかれたら回転します
		m_state_machine.ExecUpdate();
	}


	// 待機
	private void Standby()
	{
		// With fewer than two children there is nothing to scroll to, so drags are ignored.
		if( 2 > this.transform.childCount ) return;

		Vector3 drag = this.GetDrag();

		switch( m_type )
		{
			case eType.HORIZONTAL:
				// The drag must cover m_scroll_length pixels on the configured axis; with the
				// default 30, a drag.x of -45 starts a LEFT scroll (next id +1) and 20 does
				// nothing. On the vertical axis a downward (negative y) drag picks TOP.
				if (Mathf.Abs(drag.x) < m_scroll_length) return;
				this.SetScroll( drag.x < 0.0f ? eRotate.LEFT : eRotate.RIGHT );
			break;

			case eType.VERTICAL:
				if (Mathf.Abs(drag.y) < m_scroll_length) return;
				this.SetScroll( drag.y < 0.0f ? eRotate.TOP : eRotate.BOTTOM );
			break;
		}
	}


	// 入力取得
	private Vector3 GetDrag()
	{
		// The start point is captured only on the press frame, so the returned value is the total
		// offset since the button went down, not a per-frame delta.
		if( Input.GetKeyDown( KeyCode.Mouse0 ) )
		{
			m_mouse_start_pos = Input.mousePosition;
		}

		if( ! Input.GetKey( KeyCode.Mouse0 ) ) return Vector3.zero;

		// With range checking on, a press that began outside the shown object yields no drag for
		// as long as it is held.
		if (!CheckRange(m_mouse_start_pos))
			return Vector3.zero;

		return Input.mousePosition - m_mouse_start_pos;
	}

	private bool CheckRange(Vector3 _screen_pos)
	{
		if (!m_range_check)
			return true;

		// The box uses collider sizes only, not their offsets. The lower-left corner is the shown
		// object's local position minus half the smallest width and height, and the upper-right is
		// that position plus half the largest. Both corners go through this transform and the
		// camera tagged BackCamera into screen space.
		var obj = GetActiveObject();
		var colliders = obj.GetComponentsInChildren<BoxCollider>();
		var width_min = float.MaxValue;
		var height_min = float.MaxValue;
		var width_max = float.MinValue;
		var height_max = float.MinValue;

		foreach (var collider in colliders)
		{
			if (collider.size.x < width_min)
				width_min = collider.size.x;
			if (collider.size.y < height_min)
				height_min = collider.size.y;
			if (collider.size.x > width_max)
				width_max = collider.size.x;
			if (collider.size.y > height_max)
				height_max = collider.size.y;
		}

		var back_cam = GameObject.FindGameObjectWithTag("BackCamera");

		// Without that camera, or without a Camera on it, every point counts as outside.
		if (back_cam == null)
			return false;

		var camera = back_cam.GetComponent<Camera>();

		if (camera == null)
			return false;

		//オブジェクトの矩形の角の座標をオブジェクトのローカル座標で計算して、ワールド座標で取得する。
		var point_min = new Vector3(obj.transform.localPosition.x - width_min * 0.5f, obj.transform.localPosition.y - height_min * 0.5f);
		var point_max = new Vector3(obj.transform.localPosition.x + width_max * 0.5f, obj.transform.localPosition.y + height_max * 0.5f);

        var world_min = camera.WorldToScreenPoint(base.transform.TransformPoint(point_min));
        var world_max = camera.WorldToScreenPoint(base.transform.TransformPoint(point_max));

        if (_screen_pos.x >= world_min.x && _screen_pos.x <= world_max.x &&
            _screen_pos.y >= world_min.y && _screen_pos.y <= world_max.y)
            return true;

		return false;
	}

	private void ScrollStart()
	{
		OnScrollStart();
	}


	// 回転
	private void Scroll()
	{
		// give drag interval to previous object
		if (!m_banner)
			MoveObject(m_prev, m_now_end_pos * 2.0f);

		// move active object
		bool now_end = this.MoveObject( m_now, m_now_end_pos );

		// move next object
		bool next_end = this.MoveObject( m_next, m_draw_pos );

		// give drag interval to next next object
		if (!m_banner)
			MoveObject(m_next_next, m_now_end_pos * -1.0f);

        // The fraction of the interval the next object has covered: with m_draw_pos at the origin
        // and a LEFT scroll from 0 with interval 1280, the next starts at 1280 (scale 0), sits at
        // 640 after one frame at rate 0.5 (scale 0.5) and approaches 1. The previous object slides
        // to twice the end position and the next-next to where the next one started, keeping
        // neighbours one interval apart.
        m_scroll_scale = Vector2.Distance(-m_now_end_pos, m_next.transform.localPosition) / Vector2.Distance(Vector2.zero, m_now_end_pos);

		// スクロール終了
		if( ! now_end 
		||  ! next_end ) return;

		// パラメータをリセット
		m_rotate = eRotate.NONE;
		m_now_id = m_next_id;
		m_now = m_next;
		// Reached only after both moved objects have arrived; m_now_id and m_now already point at
		// the new object before the state returns to STANDBY.
		m_state_machine.ChangeState( eState.STANDBY );
	}


	private void ScrollEnd()
	{
		OnScrollEnd();
	}


	// 回転方向の設定
	public void SetRightScroll()
	{
		if (CanNotStartScroll()) return;

		// パラメータ調整
		m_rotate = eRotate.RIGHT;		// 回転方向
		// RIGHT shows the previous child, wrapping from 0 to the last: with 4 children and id 0
		// the next id is 3.
		m_next_id = m_now_id - 1;	// 次のスロット
		if( m_next_id < 0 ) m_next_id = this.transform.childCount - 1;

		// オブジェクトの移動先指定
		this.SetObject( m_now_id, m_next_id );
		// The current object moves one interval right while the next is placed one interval to its
		// left, so both shift together; the next then eases to m_draw_pos.
		m_now_end_pos = new Vector3( m_placement_interval + m_now.transform.localPosition.x, 0.0f, 0.0f );
		m_next.transform.localPosition = new Vector3( m_now.transform.localPosition.x - m_placement_interval, 0.0f, 0.0f );

		// give drag interval to next next object
		if (!m_banner && m_next_next != null)
			m_next_next.transform.localPosition = new Vector3((m_now.transform.localPosition.x - m_placement_interval) * 2.0f, 0.0f, 0.0f);

		// スクロール音
		if (m_scroll_se_flag)
		{
			SoundUtil.PlaySE_PositiveButton();
		}

		// 状態遷移
		m_state_machine.ChangeState( eState.SCROLL );
	}

	// 回転方向の設定
	public void SetLeftScroll()
	{
		if (CanNotStartScroll()) return;

		// パラメータ調整
		m_rotate = eRotate.LEFT;		// 回転方向
		// The mirror of RIGHT: the id goes up by one, wrapping to 0, the current object goes left
		// and the next starts one interval to its right.
		m_next_id = m_now_id + 1;	// 次のスロット
		if( m_next_id >= this.transform.childCount ) m_next_id = 0;

		// オブジェクトの移動先指定
		this.SetObject( m_now_id, m_next_id );
		m_now_end_pos = new Vector3( m_now.transform.localPosition.x - m_placement_interval, 0.0f, 0.0f );
		m_next.transform.localPosition = new Vector3( m_now.transform.localPosition.x + m_placement_interval, 0.0f, 0.0f );

		// give drag interval to next next object
		if (!m_banner && m_next_next != null)
			m_next_next.transform.localPosition = new Vector3((m_now.transform.localPosition.x + m_placement_interval) * 2.0f, 0.0f, 0.0f);

		// スクロール音
		if (m_scroll_se_flag)
		{
			SoundUtil.PlaySE_PositiveButton();
		}

		// 状態遷移
		m_state_machine.ChangeState( eState.SCROLL );
	}

        // 回転方向の設定
	public void SetTopScroll()
	{
		if (CanNotStartScroll()) return;

		// パラメータ調整
		m_rotate = eRotate.TOP;		// 回転方向
		// TOP takes id -1 like RIGHT, moving the current object down and bringing the next from
		// above; unlike the horizontal versions, neither vertical method plays a sound.
		m_next_id = m_now_id - 1;	// 次のスロット
		if( m_next_id < 0 ) m_next_id = this.transform.childCount - 1;

		// オブジェクトの移動先指定
		this.SetObject( m_now_id, m_next_id );
		m_now_end_pos = new Vector3( 0.0f, m_now.transform.localPosition.y - m_placement_interval, 0.0f );
		m_next.transform.localPosition = new Vector3( 0.0f, m_now.transform.localPosition.y + m_placement_interval, 0.0f );

		// give drag interval to next next object
		if (!m_banner && m_next_next != null)
			m_next_next.transform.localPosition = new Vector3(0.0f, (m_now.transform.localPosition.y + m_placement_interval) * 2.0f, 0.0f);

		// 状態遷移
		m_state_machine.ChangeState( eState.SCROLL );
	}


	// 回転方向の設定
	public void SetBottomScroll()
	{
		if (CanNotStartScroll()) return;

		// パラメータ調整
		m_rotate = eRotate.BOTTOM;		// 回転方向
		// BOTTOM takes id +1, moving the current object up with the next starting below.
		m_next_id = m_now_id + 1;	// 次のスロット
		if( m_next_id >= this.transform.childCount ) m_next_id = 0;

		// オブジェクトの移動先指定
		this.SetObject( m_now_id, m_next_id );
		m_now_end_pos = new Vector3( 0.0f, m_now.transform.localPosition.y + m_placement_interval, 0.0f );
		m_next.transform.localPosition = new Vector3( 0.0f, m_now.transform.localPosition.y - m_placement_interval, 0.0f );

		// give drag interval to next next object
		if (!m_banner && m_next_next != null)
			m_next_next.transform.localPosition = new Vector3(0.0f, (m_now.transform.localPosition.y - m_placement_interval) * 2.0f, 0.0f);

		// 状態遷移
		m_state_machine.ChangeState( eState.SCROLL );
	}


	// 回転方向の設定
	private void SetScroll( eRotate _e_rotate )
	{
		// NONE or any other value leaves the state unchanged.
		switch ( _e_rotate )
		{
            case eRotate.BOTTOM: SetBottomScroll(); break;
            case eRotate.LEFT: SetLeftScroll(); break;
            case eRotate.RIGHT: SetRightScroll(); break;
            case eRotate.TOP: SetTopScroll(); break;
            case eRotate.NONE: return;
            default: return;
		}
	}


	// オブジェクトの情報をセット
	private void SetObject( int _now_id, int _next_id )
	{
		// The previous object is one step beyond the current on the side away from the next, and
		// the next-next is one step past the next; adding childCount keeps the modulus
		// non-negative. With 4 children, now 0 and next 1, they are 3 and 2.
		if (!m_banner)
			m_prev = transform.GetChild((_now_id + _now_id - _next_id + transform.childCount) % transform.childCount).gameObject;
		m_now = this.transform.GetChild( _now_id ).gameObject;
		m_next = this.transform.GetChild( _next_id ).gameObject;
		if (!m_banner)
			m_next_next = transform.GetChild((_next_id + _next_id - _now_id + transform.childCount) % transform.childCount).gameObject;
		// With two children these neighbours coincide with the next or current object, so they are
		// dropped rather than moved twice.
		if (m_prev == m_next) m_prev = null;
		if (m_next_next == m_now) m_next_next = null;
	}


	// オブジェクトの移動
	private bool MoveObject( GameObject _select_obj, Vector3 _end_pos )
	{
		// A missing object counts as already arrived, so null neighbours never hold a scroll open.
		if( null == _select_obj ) return true;

		// スロースピードにしてオブジェクトを移動します
		Vector3 diff = _end_pos - _select_obj.transform.localPosition;
		// Each call covers m_scroll_speed_rate of the remaining distance and snaps once within 0.2
		// units: at rate 0.5 a 1280 gap halves each call and snaps on the 14th.
		if( Mathf.Abs( diff.magnitude ) <= 0.2f )
		{
			_select_obj.transform.localPosition = _end_pos;
			return true;
		}

		_select_obj.transform.localPosition = _select_obj.transform.localPosition + ( diff * m_scroll_speed_rate );

		return false;
	}


	// スクロール時の距離をセット
	public void SetPlacementInterval( float _value )
	{
		m_placement_interval = _value;
	}


	//---------------------
	// Set・Get
	//---------------------

	// 初期ポジションを設定
	public void SetDefaultPosition( int _default_id )
	{
		// Only an id at or past childCount is rejected.
		if( this.transform.childCount <= _default_id )
		{
			Debug.LogError( "指定された初期IDは存在しない値です" );
			return;
		}

		// 初期化
		m_now_id = _default_id;

		// 初期位置
		for( int i = 0; i < this.transform.childCount; i ++ )
		{
			GameObject obj_temp = this.transform.GetChild ( i ).gameObject;

			if( i == _default_id )
			{
				m_now = obj_temp;
				obj_temp.transform.localPosition = Vector3.zero;
			}
			else if( i == ( ( this.transform.childCount + _default_id + 1 ) % this.transform.childCount ) )
			{
				obj_temp.transform.localPosition = ( m_type == eType.HORIZONTAL ) ? new Vector3( m_placement_interval, 0.0f, 0.0f ) : new Vector3( 0.0f, m_placement_interval, 0.0f );
			}
			else if( i == ( ( this.transform.childCount + _default_id - 1 ) % this.transform.childCount ) )
			{
				obj_temp.transform.localPosition = ( m_type == eType.HORIZONTAL ) ? new Vector3( -m_placement_interval, 0.0f, 0.0f ) : new Vector3( 0.0f, -m_placement_interval, 0.0f );
			}
			else
			{
				obj_temp.transform.localPosition = ( m_type == eType.HORIZONTAL ) ? new Vector3( m_placement_interval * 2.0f, 0.0f, 0.0f ) : new Vector3( 0.0f, m_placement_interval * 2.0f, 0.0f );
			}
		}
	}


	// 回転方向のリセット
	public void ResetStatus( int _default_id )
	{
		m_rotate = eRotate.NONE;
		this.SetDefaultPosition( _default_id );
	}


	// マルチタッチ調査
	private bool IsMultiTouch()
	{
		// Two or more touches are required; with m_range_check set that alone blocks, otherwise
		// the first touch that passes CheckRange decides.
		if (Input.touchCount <= 1)
			return false;

		if (m_range_check)
			return true;

		foreach (var touch in Input.touches)
		{
			var result = CheckRange(touch.position);
			if (!result) continue;

			return true;
		}

		return false;
	}


	// スクロールした時の表示のズレを修正するメソッド
	private void RestoreBeforeScrollStart() 
	{
		// m_now_id changes only at the end of Scroll, so during a scroll this snaps back to the
		// object shown before it started.
		this.SetDefaultPosition ( m_now_id );
		m_mouse_start_pos = Vector3.zero;
		m_rotate = eRotate.NONE;
	}


	//---------------------
	// アクセサ
	//---------------------
	public bool IsScroll()
	{
		return m_state_machine.stateCur == eState.SCROLL;
	}


	// 現在回転してる方向を取得
	public eRotate GetScrollId()
	{
		return m_rotate;
	}


	// 現在表示中のオブジェクトを取得
	public GameObject GetActiveObject()
	{
		return m_now;
	}


	// 表示($スクロール終了後に表示する)予定のオブジェクトを取得
	public GameObject GetNextObject()
	{
		return m_next;
	}


	// 現在表示中のオブジェクトのIDを取得
	public int GetActiveID()
	{
		return m_now_id;
	}

	// 次に表示するオブジェクトのIDを取得
	public int GetNextID()
	{
		return m_next_id;
	}

    // 現在表示中もしくは見切れている表示待機中のオブジェクトのIDを取得
    public int GetMarginActiveID()
    {
        // Outside SCROLL this is the current id. During a scroll the id is shifted by
        // m_scroll_scale and rounded without wrapping: id 2 scrolling LEFT at 0.6 gives 3, while
        // id 0 scrolling RIGHT at 0.8 gives -1.
        if (m_state_machine.stateCur != eState.SCROLL)
            return GetActiveID();
		switch (m_rotate)
		{
			case eRotate.NONE:
				break;
			case eRotate.RIGHT:
			case eRotate.TOP:
				return Mathf.RoundToInt(GetActiveID() - m_scroll_scale);
			case eRotate.LEFT:
			case eRotate.BOTTOM:
				return Mathf.RoundToInt(GetActiveID() + m_scroll_scale);
			default:
				break;
		}
		return GetActiveID();
	}

	private void OnScrollStart()
	{
		EventExecute(m_scroll_start_event);
	}

	private void OnScrollEnd()
	{
		EventExecute(m_scroll_end_event);
	}

	private void OnScrollCanceled()
	{
		EventExecute(m_scroll_canceled_event);
	}

	private void EventExecute(EventDelegate _event_delegate)
	{
		// Without a delegate nothing runs; when present, the first two parameters are overwritten
		// with the current and next ids just before execution.
		if (_event_delegate == null) return;

		if (_event_delegate.parameters.Length > 0)
		{
			_event_delegate.parameters[0] = new EventDelegate.Parameter(GetActiveID());

			if (_event_delegate.parameters.Length > 1)
			{
				_event_delegate.parameters[1] = new EventDelegate.Parameter(GetNextID());
			}
		}

		_event_delegate.Execute();
	}

	public void SetScrollStartEvent(EventDelegate _event_delegate)
	{
		m_scroll_start_event = _event_delegate;
	}

	public void SetScrollCancelEvent(EventDelegate _event_delegate)
	{
		m_scroll_canceled_event = _event_delegate;
	}

	public void SetScrollEndEvent(EventDelegate _event_delegate)
	{
		m_scroll_end_event = _event_delegate;
	}

	private bool CanNotStartScroll() {
		// A scroll cannot start while one is running, while a popup other than this object's is
		// active, or while a deck edit change is in progress.
		if(m_state_machine.stateCur != eState.STANDBY )
		{
			return true;
		}
		if (PopupListManager.instance != null && !PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_pop))
		{
			return true;
		}
		if (DeckEditManager.instance != null && DeckEditManager.instance.started_change_edit)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Positions are restored first, then the cancel event fires while the ids still hold their
	/// pre-scroll values, and only then does the state return to STANDBY.
	/// </summary>
	public void ForceCancel() {
		this.RestoreBeforeScrollStart ();
		OnScrollCanceled();
		m_state_machine.ChangeState( eState.STANDBY );
	}
}
