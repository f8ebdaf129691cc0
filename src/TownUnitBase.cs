/*
 * Loads a town character model from an asset bundle, mounts it under a "UnitImage" child and runs
 * its idle, walking, reaction and talk behaviour through a StateMachine keyed by eState. Init
 * stores the action data and enters LOAD, whose enter handler starts the Load coroutine; Load ends
 * in OnLoadEnd, which builds the direction helper, collider, position, route, emotion and face
 * before the first state is picked from the motion id. Run advances the state machine once and
 * then calls the OnPostRun hook. Walking units go back and forth along a node route, and units
 * with a repeat motion switch between idle and walking on random timers. Taps send player units to
 * medal control and give other units a reaction plus either a quest or a dialogue popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TownUnitBase : TownObjectBase
{
	//==========================================
	// TownObjectBase 継承用メソッド
	//==========================================
	public override eType objType { get { return eType.Unit; } }

	//==========================================
	// 定数
	//==========================================
	public enum eMove
	{
		SET_DIR,
		DURING_MOVE,
	}

	/// <summary>
	/// Scaled by m_speed and Time.deltaTime in DuringMove, so move_speed_rate 100 gives m_speed 1.0
	/// and 100 local units of x per second.
	/// </summary>
	private const float MOVE_SPEED = 100.0f;		// 移動速度

	//　次のステートに移行する時間
	private const int WAIT_NEXT_STATE_TIME_MIN = 15;
	/// <summary>
	/// Despite the name, this 15–20 range is the walking time: CheckNextActionTime(true) from idle
	/// picks it, and OnLoadEnd seeds the first timer with it.
	/// </summary>
	private const int WAIT_NEXT_STATE_TIME_MAX = 20;

	//　待機時間
	private const int WAIT_TIME_MIN	= 5;
	/// <summary>
	/// Idle pause between walks: CheckNextActionTime() from the move state picks 5–7 for the next
	/// idle phase.
	/// </summary>
	private const int WAIT_TIME_MAX = 7;


	/// <summary>
	/// Zero marks "no motion": ChangeAnim ignores it, and m_regist_motion_id uses it for "nothing
	/// pending".
	/// </summary>
	private const int INVALID_MOTION_ID = 0;

	//　アニメーション名定数
	private const string ANIM_NAME_TWN_IDLE			= "Twn_Idle";
	private const string ANIM_NAME_TWN_MOVE			= "Twn_Move";
	private const string ANIM_NAME_TWN_DRUNK		= "Twn_Alcohol";
	private const string ANIM_NAME_TWN_DRUNK_MOVE	= "Twn_AlcoholMove";
	private const string ANIM_NAME_TWN_REACTION		= "Twn_Reaction";
	private const string ANIM_NAME_TWN_TALK			= "Twn_Talk";
	private const string ANIM_NAME_TWN_RUN			= "Twn_Run";

	/// <summary>キャラクターのZ間隔 2D同士の重なりを手前にずらすための値 プレイヤーの場合 </summary>
	private const float PC_UNIT_Z_INTERVAL = 80f;
	/// <summary>キャラクターのZ間隔 2D同士の重なりを手前にずらすための値 </summary>
	private const float NPC_UNIT_Z_INTERVAL = 10f;
	/// <summary>Z座標のマージン　建物のBoxColliderヒット判定用
	/// 300〜399の間に入るようにWINで使っていないところは300でそろえます
	///  </summary>
	private const float NPC_UNIT_Z_MARGIN = 300.0f;

	/// <summary>
	/// Indexed by the integer value of a MotionId, so its order has to follow that enum; index 0 is
	/// empty, and StartAnimation does nothing for an empty name.
	/// </summary>
	protected readonly string[] ANIM_NAME_TBL = new string[]
	{
		string.Empty
		,ANIM_NAME_TWN_IDLE
		,ANIM_NAME_TWN_MOVE
		,ANIM_NAME_TWN_DRUNK
		,ANIM_NAME_TWN_DRUNK_MOVE
		,ANIM_NAME_TWN_MOVE
		,ANIM_NAME_TWN_DRUNK_MOVE
		,ANIM_NAME_TWN_TALK
		,ANIM_NAME_TWN_RUN
		,"Twn_Dance"
		,"Twn_Drink"
		,"Twn_Eat"
		,"Twn_Throw"
		,"Twn_Fishing"
		,"Twn_Attack"
		,"Twn_Read"
		,"Twn_Jump"
		,"Twn_Listed"
		,"Twn_Lift"
		,"Twn_Lookup"
		,"Twn_Transform"
		,"Twn_Win"
	};

	//==========================================
	// 変数
	//==========================================
	GameClass.UserTownUnitAction	m_unit_action;
	/// <summary>
	/// Model instance loaded in Load; while null, OnLoadEnd skips reparenting, head lookup and
	/// Animator lookup.
	/// </summary>
	GameObject						m_unit_go;
	bool							m_need_move_direction;	// 移動の向きを設定する必要があるかどうか
	bool							m_repeat_move_flag;		// 移動を繰り返すかどうか
	/// <summary>
	/// Seconds gathered since the last idle/walk switch; only advanced for repeat-move units.
	/// </summary>
	float							m_action_time;
	float							m_next_action_time;
	UnitBase.eMoveDirection			m_moveDir;				// 移動方向
	/// <summary>
	/// Built in OnLoadEnd on the image transform; SetDirection calls it, so it has to exist before
	/// SetAction runs.
	/// </summary>
	GL3Direction					m_gl3_direction;
	/// <summary>
	/// move_speed_rate read as a percentage, e.g. 150 gives 1.5.
	/// </summary>
	float							m_speed;
	/// <summary>
	/// True while walking back from the last route node toward node 0.
	/// </summary>
	bool							m_return_flag;
	[SerializeField]
	List<DijkstraNode>				m_dijkstra_node_list;       // ダイクストラリスト
	/// <summary>
	/// Index of the node currently being walked toward.
	/// </summary>
	int								m_dijkstra_node_list_index; // ダイクストラリストのインデックス
	Vector3							m_start_pos;				// 今の座標
	Vector3							m_next_pos;					// 次の座標

	/// <summary>
	/// Dialogue popup object; StmMobTalkUpdate waits for it to compare equal to null, which Unity
	/// does once the object is destroyed.
	/// </summary>
	GameObject						m_open_menu_instance;
	/// <summary>
	/// When set, the end of the reaction animation leads to TOWN_MEDAL_TALKING instead of
	/// TOWN_IDLE.
	/// </summary>
	bool							m_is_medal_talking;
	/// <summary>
	/// Position among units, used by GetMarginZ to spread them in depth.
	/// </summary>
	int m_index;

	/// <summary>
	/// Parent of the loaded model; Move zeroes its local y each frame.
	/// </summary>
	Transform m_transform_unit_image = null;

	Animator				m_unit_animation = null;
	Transform				m_trans_head = null;
	TouchUnitAction			m_touch_action = null;
	TownUnitEmotion			m_emotion = null;


	int						m_cache_action_id = 0;
	int						m_cache_unit_id = 0;
	GameClass.eTownUnitType	m_cache_type = GameClass.eTownUnitType.NONE;
	/// <summary>
	/// Motion requested through ChangeAnim outside medal talking, played on the next entry into
	/// TOWN_MEDAL_TALKING.
	/// </summary>
	int						m_regist_motion_id = 0;

	//==========================================
	// ステートマシン
	//==========================================
	public enum eState
	{
		IDLE = 0,
		LOAD,
		TOWN_IDLE,
		TOWN_MOVE,
		TOWN_DRUNK,
		TOWN_DRUNK_MOVE,
		TOWN_REACTION,
		TOWN_GET_MEDAL_REACTION,	// メダル取得中の汎用反応アニメーション
		TOWN_GET_MEDAL_REACTION_WAIT,	// メダル取得中の汎用反応アニメーション終了後のアクション
		TOWN_MOB_TALK,
		TOWN_MEDAL_TALKING,	// メダルかいわ中はアニメーションが変わる
	}

	protected StateMachine<eState> m_sm;

	/// <summary>
	/// State to go back to after a mob talk or a medal reaction ends.
	/// </summary>
	eState	m_prev_state	= eState.TOWN_IDLE;	// 直前のステートを保存しておく

	public GameClass.UserTownUnitAction	unitAction{ get { return m_unit_action; } }
	public int							actionId { get { return m_cache_action_id; } }
	public int							unitId { get { return m_cache_unit_id; } }
	public GameClass.eTownUnitType		unitType { get { return m_cache_type; } }

	bool m_is_loaded = false;
	public override bool	isLoaded { get { return m_is_loaded; } }

	public TownUnitBase()
	{
		// Created in the constructor so it exists before Awake registers the state handlers.
		m_sm = new StateMachine<eState>(eState.IDLE);

		m_need_move_direction = true;
		m_start_pos = Vector3.zero;
		m_next_pos = Vector3.zero;
	}

	protected override void Awake()
	{
		base.Awake();
		// Registration has to happen before Init switches to LOAD.
		CreateStateMachine();
	}

	public virtual void Init(GameClass.UserTownUnitAction _unit_action, int _index)
	{
		// With no action data the unit stays in IDLE and never loads.
		if (_unit_action == null)
		{
			return;
		}

		m_unit_action	= _unit_action;
		m_cache_action_id	= m_unit_action.id;
		m_cache_unit_id		= m_unit_action.unit_id;
		m_cache_type		= m_unit_action.unit_type;
		m_index	= _index;

		m_is_medal_talking = false;

		// Needed before OnLoadEnd, which reparents the model under this transform.
		m_transform_unit_image = this.trans.FindChild( "UnitImage" );

		//　読み込み開始
		m_sm.ChangeState( eState.LOAD );
	}

	/// <summary>
	/// Steps run in a fixed order: GL3Direction before SetAction because SetAction sets the facing,
	/// and the collider before SetAction because CheckRemoveCollider there may disable it.
	/// </summary>
	protected virtual void OnLoadEnd()
	{
		//　ユニットオブジェクトのイメージを親にくっつける
		if( m_unit_go != null )
		{
			Transform t = m_unit_go.transform;
			Vector3 pos = t.localPosition;
			Vector3 sca = t.localScale;
			Vector3 ang = t.localEulerAngles;
			// Assigning the parent keeps the world pose, so the local pose saved above is restored
			// to keep the prefab's own offsets relative to the new parent.
			t.parent = m_transform_unit_image;
			t.localPosition = pos;
			t.localScale = sca;
			t.localEulerAngles = ang;

			//　顔を探す
			m_trans_head = OKUtility.FindDeepChild( trans, "Head");
		}

		m_gl3_direction = new GL3Direction( m_transform_unit_image );

		// First timer, used by the first walking phase of a repeat-move unit.
		m_next_action_time = OKUtility.GetRand( WAIT_NEXT_STATE_TIME_MIN, WAIT_NEXT_STATE_TIME_MAX );

		_SetupCollider();

		SetAction();

		m_need_move_direction = true;

		if( m_unit_go != null )
		{
			m_unit_animation = m_unit_go.GetComponent<Animator>();
		}

		//　タッチ
		m_touch_action = base.gameObject.AddComponent<TouchUnitAction>();
	}

	//==========================================
	// Update()
	//==========================================
	public void Run()
	{
		// One tick of the current state, then the subclass hook.
		m_sm.ExecUpdate();
		OnPostRun();
	}

	protected virtual void OnPostRun()
	{
	}

	public override void OnTouch( TouchController child, bool _isPlayAnim )
	{
		base.OnTouch( child, _isPlayAnim );

		//　カメラを動かして、タッチしたユニットを中央にする
		TownCamera.instance.SetCameraPos( trans.localPosition.x, !( this is TownUnitBuilding ) );

		if(unitType == GameClass.eTownUnitType.PC_UNIT){
			TownUnitManager.instance.SetUnitToMedalCtrl(this);
		}else{
			//　アニメーション
			TapUnitAction();

			//　クエストをクリアしたか
			GameClass.UserTownQuest canClearQuest = TownUtility.GetUserTownQuest( (int)unitType, unitId );
			// A quest the unit can clear takes priority over its ordinary dialogue.
			if( canClearQuest != null )
			{
				TownUnitManager.instance.townQuest.Setup( canClearQuest, this );
			}
			else
			{
				SetupTownSerif();
			}
		}
	}

	/// <summary>
	/// 振り向くアニメーションに切り替える
	/// </summary>
	public void TapUnitAction()
	{
		// A repeated tap during the reaction does not restart it.
		if( m_sm.stateCur == eState.TOWN_REACTION )
		{
			return;
		}

		//　振り向くモーションを持っているかどうか
		if( !m_unit_animation.HasState( 0, Animator.StringToHash(ANIM_NAME_TWN_REACTION) ) )
		{
			return;
		}

		// Saved so the reaction or a later talk can return to the interrupted state.
		m_prev_state = m_sm.stateCur;
		m_sm.ChangeState( eState.TOWN_REACTION );
		SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_TAP_CHARA );
	}

	public void TapGetMedalUnitAction()
	{
		// Guards on the medal reaction states but enters TOWN_REACTION with the medal flag set, so
		// StmReactionUpdate moves on to TOWN_MEDAL_TALKING when the animation ends.
		if( m_sm.stateCur == eState.TOWN_GET_MEDAL_REACTION || m_sm.stateCur == eState.TOWN_GET_MEDAL_REACTION_WAIT )
		{
			return;
		}

		m_is_medal_talking = true;

		m_prev_state = m_sm.stateCur;
		m_sm.ChangeState( eState.TOWN_REACTION );
		SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_TAP_CHARA );
	}

	public void TapGetMedalUnitActionEnd()
	{
		// Clears the medal flag and returns to the state saved when the tap began.
		m_is_medal_talking = false;
		m_sm.ChangeState( m_prev_state );
	}

	/// <summary>
	/// コライダーを追加する
	/// </summary>
	private void _SetupCollider()
	{
		if( m_unit_go == null )
		{
			return;
		}

		//　一旦ゲームオブジェクトを隠す
		Transform t = m_unit_go.transform.FindChild( "Colliders" );
		if( t != null )
		{
			t.gameObject.SetActive( false );
		}

		// Default box is 150×225×50, centred at y 80; an NPC with an emotion gets centre y 120 and
		// height 300.
		Vector3 center = new Vector3( 0f, PC_UNIT_Z_INTERVAL, 0f );
		Vector3 size = new Vector3( 150f, 225f, 50f );

		//　NPCユニット 
		if (unitAction.unit_type == GameClass.eTownUnitType.NPC_UNIT && unitAction.emotion_name != "None")
		{
			center.y = 120.0f;
			size.y = NPC_UNIT_Z_MARGIN;
		}

		//　コライダー
		BoxCollider boxColl = base.gameObject.AddComponent<BoxCollider>();
		boxColl.center = center;
		boxColl.size = size;
	}

	//==========================================
	// 歩行者引数部
	//==========================================
	private void SetDirection( UnitBase.eMoveDirection _new_dir )
	{
		m_moveDir = _new_dir;
		m_gl3_direction.Change( _new_dir );
	}

	private void SetAction()
	{
		//　スピード
		m_speed = unitAction.move_speed_rate * 0.01f;
		// Cleared for every action; only the repeat cases below set it again.
		m_repeat_move_flag = false;

		//　座標
		SetUnitPosition();


		//　モーションIDによって挙動がかわる
		switch( unitAction.motion_id )
		{
		//　アイドル
		case GameClass.UserTownUnitAction.MotionId.IDLE:
		case GameClass.UserTownUnitAction.MotionId.DRUNK:
		case GameClass.UserTownUnitAction.MotionId.TALK:
		case GameClass.UserTownUnitAction.MotionId.DANCE:
		case GameClass.UserTownUnitAction.MotionId.DRINK:
		case GameClass.UserTownUnitAction.MotionId.EAT:
		case GameClass.UserTownUnitAction.MotionId.THROW:
		case GameClass.UserTownUnitAction.MotionId.FISHING:
		case GameClass.UserTownUnitAction.MotionId.ATTACK:
		case GameClass.UserTownUnitAction.MotionId.READ:
		case GameClass.UserTownUnitAction.MotionId.JUMP:
		case GameClass.UserTownUnitAction.MotionId.LISTED:
		case GameClass.UserTownUnitAction.MotionId.LIFT:
		case GameClass.UserTownUnitAction.MotionId.LOOK_UP:
		case GameClass.UserTownUnitAction.MotionId.TRANSFORM:
		case GameClass.UserTownUnitAction.MotionId.WIN:
			m_sm.ChangeState( eState.TOWN_IDLE );
			break;

		//　移動＝繰り返しなし
		case GameClass.UserTownUnitAction.MotionId.MOVE:
		case GameClass.UserTownUnitAction.MotionId.DRUNK_MOVE:
		case GameClass.UserTownUnitAction.MotionId.RUN:
			m_sm.ChangeState( eState.TOWN_MOVE );
			break;
			
		//　移動＝繰り返しあり
		case GameClass.UserTownUnitAction.MotionId.REPEAT_MOVE:
		case GameClass.UserTownUnitAction.MotionId.REPEAT_DRUNK_MOVE:
			// The flag is cleared above for every action, so only these actions keep it set.
			m_repeat_move_flag = true;
			m_sm.ChangeState( eState.TOWN_MOVE );
			break;

		default:
			// An unknown motion id is logged, and the unit keeps whatever state it had.
			Debug.LogError( "該当しない : " + unitAction.unit_id );
			break;
		}

		SetEmotion();	// エモーション
		SetFace();		// 表情
		SetDirection( unitAction.direction );	// 初期の向き

		// Runs after _SetupCollider, so a unit placed inside a building loses the touch box just
		// added.
		CheckRemoveCollider();
	}

	private void SetUnitPosition()
	{
		List<TownUnitPosition.SetTownUnitInfo> tuiList = TownUnitManager.instance.unitPos.setTownUnitInfo; // 設定座標
		// Matches start_point against the named positions; with no match, neither the position nor
		// the route is changed.
		TownUnitPosition.SetTownUnitInfo tui = tuiList.Find( tuiL => unitAction.start_point == tuiL.position_name );

		if( tui != null )
		{
			trans.localPosition = new Vector3( tui.position.x, tui.position.y, tui.position.z + GetMarginZ() );

			// The route is requested only while the list is null, so ResetAction reuses the route
			// it already has.
			if( m_dijkstra_node_list == null )
			{
				m_dijkstra_node_list = TownUnitManager.instance.unitPos.GetPositionList( unitAction.start_point, unitAction.end_point );
			}

			// NULLの場合は空のリストを作る
			if( m_dijkstra_node_list == null )
			{
				m_dijkstra_node_list = new List<DijkstraNode>();
			}
		}
	}

	private void SetEmotion()
	{
		// Adds a new component on each call; ResetAction destroys the old one first.
		m_emotion = this.gameObject.AddComponent<TownUnitEmotion>();
		m_emotion.townUnitAction = unitAction;
	}

	private void SetFace()
	{
		if( m_trans_head == null )
		{
			return;
		}

		foreach( Transform t in m_trans_head )
		{
			if( t.name.IndexOf("Face") >= 0 )
			{
				// Among children whose name contains "Face", only the one named exactly face_name
				// stays active, e.g. with face_name "Face02" a "Face01" child is hidden.
				t.gameObject.SetActive(t.name == unitAction.face_name);
			}
		}
	}

	/// <summary>
	/// 建物の中にいる場合はコライダーを消してタッチ判定をなくす
	/// </summary>
	private void CheckRemoveCollider()
	{
		// A start point containing "Unit_Position_MB" marks a unit inside a building, which also
		// gets no Z margin in GetMarginZ.
		if( unitAction.start_point.IndexOf( "Unit_Position_MB" ) >= 0 )
		{
			BoxCollider b = base.gameObject.GetComponent<BoxCollider>();
			if (b != null)
			{
				b.enabled = false;
			}
		}
	}

	/// <summary>
	/// Subclasses can replace the popup setup but still reuse _SetupTownSerif.
	/// </summary>
	protected virtual void SetupTownSerif()
	{
		PopupTownSerif ps = _SetupTownSerif();
		ps.Setup( unitAction, this );
	}

	protected PopupTownSerif _SetupTownSerif()
	{
		m_open_menu_instance = PopupTownSerif.Instance.OpenAndGetInstance();
		PopupTownSerif ps = m_open_menu_instance.GetComponent<PopupTownSerif>();

		//　会話アニメーションを流す
		m_prev_state = m_sm.stateCur;
		// Touch and camera stay locked until StmMobTalkUpdate sees the popup gone and restores
		// them.
		m_sm.ChangeState( eState.TOWN_MOB_TALK );

		TownUtility.canTouch = false;
		TownUtility.canMoveCamera = false;
		
		return ps;
	}

	/// <summary>
	/// ポジション更新
	/// </summary>
	private void Move()
	{
		//　子供のY座標をリセット
		Vector3 pos = m_transform_unit_image.localPosition;
		// Keeps the model's vertical offset at zero while the root moves.
		pos.y = 0;
		m_transform_unit_image.localPosition = pos;

		// 移動中処理
		DuringMove();
	}

	/// <summary>
	/// 歩行者の移動方向設定
	/// </summary>
	private void SetMoveDir()
	{
		// With an empty route the segment and facing stay as they were.
		if (m_dijkstra_node_list.Count == 0)
		{
			Debug.LogWarning("ダイクストラで取得したノード情報がNULLです");
			return;
		}

		if (m_return_flag == false)
		{
			m_dijkstra_node_list_index++;

			// Stepping past the last node turns the unit back. With 3 nodes, index goes 1 (segment
			// 0→1), 2 (1→2), then 3 clamps to 2 and sets the return flag without a new segment;
			// the next overshoot clamp gives index 1 (segment 2→1).
			if (m_dijkstra_node_list_index == m_dijkstra_node_list.Count)
			{
				m_dijkstra_node_list_index = m_dijkstra_node_list.Count - 1;
				m_return_flag = true;
				return;
			}

			m_start_pos = TownUnitManager.instance.unitPos.GetPosition(m_dijkstra_node_list[m_dijkstra_node_list_index - 1]);
			m_next_pos = TownUnitManager.instance.unitPos.GetPosition(m_dijkstra_node_list[m_dijkstra_node_list_index]);
		}
		else
		{
			m_dijkstra_node_list_index--;

			// Going below node 0 turns the unit forward again, in the same way as at the far end.
			if (m_dijkstra_node_list_index < 0)
			{
				m_dijkstra_node_list_index = 0;
				m_return_flag = false;
				return;
			}

			m_start_pos = TownUnitManager.instance.unitPos.GetPosition(m_dijkstra_node_list[m_dijkstra_node_list_index + 1]);
			m_next_pos = TownUnitManager.instance.unitPos.GetPosition(m_dijkstra_node_list[m_dijkstra_node_list_index]);
		}

		// Facing depends only on x; equal x gives LEFT.
		if( m_start_pos.x < m_next_pos.x )
		{
			SetDirection( UnitBase.eMoveDirection.RIGHT );
		}
		else
		{
			SetDirection( UnitBase.eMoveDirection.LEFT );
		}
	}

	/// <summary>
	/// 動いているとき処理
	/// </summary>
	private void DuringMove()
	{
		if (m_need_move_direction)
		{
			SetMoveDir();
			m_need_move_direction = false;
		}

		// The x step is the signed speed times MOVE_SPEED times frame time.
		float x_move_pos = ( m_moveDir == UnitBase.eMoveDirection.LEFT ? -m_speed : m_speed );

		// X座標に対してのY座標を算出
		x_move_pos = x_move_pos * MOVE_SPEED * Time.deltaTime;
		float y_move_pos = 0f;
		float x_dir = m_next_pos.x - m_start_pos.x;
		float y_dir = m_next_pos.y - m_start_pos.y;

		if( y_dir > 0 )
		{
			// The y step is y_dir × step / x_dir, made to have the same sign as y_dir. From (0,0)
			// to (200,50) with speed 1 and deltaTime 0.02: the x step is 2 and the y step
			// 50/(200/2) = 0.5; walking left gives −0.5, which the sign check turns into +0.5.
			y_move_pos = y_dir / ( x_dir / ( m_speed * MOVE_SPEED * Time.deltaTime ) );

			if( y_move_pos < 0 )
			{
				y_move_pos *= -1f;
			}
		}
		else if( y_dir < 0 )
		{
			y_move_pos = y_dir / ( x_dir / ( -m_speed * MOVE_SPEED * Time.deltaTime ) );

			if( y_move_pos > 0 )
			{
				y_move_pos *= -1f;
			}
		}

		// Z is not interpolated: it takes the target node's z plus the margin for this unit.
		Vector3 pos = new Vector3( trans.localPosition.x + x_move_pos, trans.localPosition.y + y_move_pos, m_next_pos.z + GetMarginZ() );

		// 移動可能範囲外の場合は範囲内に戻ってくる
		if (( m_moveDir == UnitBase.eMoveDirection.LEFT && pos.x < m_next_pos.x ) || ( m_moveDir == UnitBase.eMoveDirection.RIGHT && pos.x > m_next_pos.x ))
		{
			// An overshoot snaps to the node and asks for the next segment on the following frame.
			pos.x = m_next_pos.x;
			pos.y = m_next_pos.y;

			// 方向転換
			m_need_move_direction = true;
		}

		trans.localPosition = pos;
	}

	/// <summary>
	/// 次の行動にうつるかどうかチェック
	/// </summary>
	private bool CheckNextActionTime(bool _next_action_flag = false )
	{
		// Without the repeat flag this always returns false, so such a unit never leaves idle on
		// its own and walks until the route has one node or fewer.
		if (m_repeat_move_flag)
		{
			m_action_time += Time.deltaTime;

			//　時間内なら何もしない
			if( m_action_time <= m_next_action_time )
			{
				return false;
			}

			//　行動
			m_action_time = 0;

			if (_next_action_flag)
			{
				// Called from idle: the walk that follows lasts 15–20 seconds.
				m_next_action_time = OKUtility.GetRand(WAIT_NEXT_STATE_TIME_MIN, WAIT_NEXT_STATE_TIME_MAX);
			}
			else
			{
				// Called from walking: the idle that follows lasts 5–7 seconds.
				m_next_action_time = OKUtility.GetRand(WAIT_TIME_MIN, WAIT_TIME_MAX);
			}

			return true;
		}

		return false;
	}

	public void ResetAction()
	{
		if (m_emotion != null)
		{
			GameObject.Destroy(m_emotion);
			m_emotion = null;
		}

		// Re-runs the whole setup: position, state for the motion, emotion, face, facing and
		// collider check.
		SetAction();
	}

	public void RequestTapAction()
	{
		// The touch component exists only after OnLoadEnd, so before loading this does nothing.
		if( m_touch_action != null )
		{
			m_touch_action.OrderTapBuildingAction();
		}
	}

	//==========================================
	// ユニット用OnTouchIcon
	//==========================================
	public bool IsGetMedal()
	{
		return TownUtility.IsGetMedal( unitId, actionId );
	}

	protected float GetMarginZ()
	{
		if( unitType == GameClass.eTownUnitType.PC_UNIT )
		{
			// Player units: index × 80, e.g. index 2 gives 160.
			return m_index * PC_UNIT_Z_INTERVAL;
		}
		else if( this is TownUnitBuilding )
		{
			return 0f;
		}
		else if( unitAction.start_point.IndexOf( "Unit_Position_MB" ) >= 0 )
		{
			return 0f;
		}
		else
		{
			// Other units: 300 + index × 10, e.g. index 3 gives 330.
			return NPC_UNIT_Z_MARGIN + m_index * NPC_UNIT_Z_INTERVAL;
		}
	}

	//==========================================
	// ユニット用OnTouchIcon
	//==========================================
	public override bool IsIconDisp()
	{
		// The icon shows while the medal for this unit and action is still not obtained.
		return !IsGetMedal();
	}

	public override string GetIconSpriteName()
	{
		// medal_type is used directly as an index into the sprite name table.
		return TownUtility.MEDAL_SPRITE_NAME[unitAction.medal_type];
	}

	void StartAnimation( string _animation_name )
	{
		if( string.IsNullOrEmpty( _animation_name ) )
		{
			return;
		}

		if( m_unit_animation != null )
		{
			// Plays on layer 0 from normalized time 0, so asking again for the current animation
			// restarts it.
			m_unit_animation.Play( _animation_name, 0, 0.0f );
		}
	}

	/// <summary>
	/// アニメーションの再生
	/// </summary>
	protected void ChangeAnimOnIdle( GameClass.UserTownUnitAction.MotionId _motion_id )
	{
		//　IDLE状態の時のアニメーション
		string anim_name_idle = string.Empty;

		//　テーブルからアニメーション名を取得
		if( (int)_motion_id < ANIM_NAME_TBL.Length )
		{
			// Ids past the table's end leave the name empty, so nothing is played.
			anim_name_idle = ANIM_NAME_TBL[(int)_motion_id];
		}

		//　移動系は待機用のアニメーションにする
		switch( _motion_id )
		{
		case GameClass.UserTownUnitAction.MotionId.MOVE:
		case GameClass.UserTownUnitAction.MotionId.REPEAT_MOVE:
		case GameClass.UserTownUnitAction.MotionId.RUN:
			// Movement motions stand still with the plain idle, and drunk movement with the drunk
			// idle.
			anim_name_idle = ANIM_NAME_TWN_IDLE;
			break;
		case GameClass.UserTownUnitAction.MotionId.DRUNK_MOVE:
		case GameClass.UserTownUnitAction.MotionId.REPEAT_DRUNK_MOVE:
			anim_name_idle = ANIM_NAME_TWN_DRUNK;
			break;
		}

		StartAnimation( anim_name_idle );
	}

	/// <summary>
	/// 選択されているアクションによって、アニメーションを決める
	/// </summary>
	protected void ChangeAnimOnMove( GameClass.UserTownUnitAction.MotionId _motion_id )
	{
		string anim_name_move = string.Empty;

		//　汎用的なアニメーションか？
		switch( unitAction.motion_id )
		{
		case GameClass.UserTownUnitAction.MotionId.MOVE:
		case GameClass.UserTownUnitAction.MotionId.REPEAT_MOVE:
			anim_name_move = ANIM_NAME_TWN_MOVE;
			break;
		case GameClass.UserTownUnitAction.MotionId.DRUNK_MOVE:
		case GameClass.UserTownUnitAction.MotionId.REPEAT_DRUNK_MOVE:
			anim_name_move = ANIM_NAME_TWN_DRUNK_MOVE;
			break;
		case GameClass.UserTownUnitAction.MotionId.RUN:
			anim_name_move = ANIM_NAME_TWN_RUN;
			break;
		}

		// Only the move, drunk-move and run kinds get a name; any other motion leaves it empty and
		// nothing plays.
		StartAnimation( anim_name_move );
	}

	public void ChangeAnim( int _motion_id, bool _is_force = false )
	{
		if( _motion_id == INVALID_MOTION_ID )
		{
			return;
		}

		//　会話中は更新しない
		if( _is_force == false && state != eState.TOWN_MEDAL_TALKING )
		{
			m_regist_motion_id = _motion_id;
			return;
		}

		ChangeAnimFromOuter( (GameClass.UserTownUnitAction.MotionId)_motion_id );
	}

	protected void ChangeAnimFromOuter( GameClass.UserTownUnitAction.MotionId _motion_id )
	{
		string anim_name = string.Empty;

		if( (int)_motion_id < ANIM_NAME_TBL.Length )
		{
			// Plays the table entry as it is, without the movement-to-idle mapping of
			// ChangeAnimOnIdle.
			anim_name = ANIM_NAME_TBL[(int)_motion_id];
		}

		//　再生
		StartAnimation( anim_name );
	}

	/// <summary>
	/// トーク用のアニメーション
	/// </summary>
	public void PlayTalkAnim()
	{
		StartAnimation( ANIM_NAME_TWN_TALK );
	}

	/// <summary>
	/// リアクション用のアニメーション
	/// </summary>
	public void PlayReactionAnim()
	{
		StartAnimation( ANIM_NAME_TWN_REACTION );
	}

	/// <summary>
	/// リアクションが終わったかどうか
	/// </summary>
	public bool IsEndReactionAnim()
	{
		AnimatorStateInfo current_info = m_unit_animation.GetCurrentAnimatorStateInfo( 0 );
		// False while another animation is current; true once normalizedTime reaches 1, one full
		// play.
		if( !current_info.IsName(ANIM_NAME_TWN_REACTION) )
		{
			return false;
		}

		return current_info.normalizedTime >= 1.0f;
	}

	/// <summary>
	/// アイドル用のアニメーション
	/// </summary>
	public void PlayIdleAnim()
	{
		StartAnimation( ANIM_NAME_TWN_IDLE );
	}

	//==========================================
	// ステートマシン
	//==========================================
	public eState state
	{
		get { return m_sm.stateCur; }
	}

	virtual protected void CreateStateMachine()
	{
		// Subclasses that override this replace every registration unless they call the base
		// version.
		m_sm.Add(eState.IDLE
			, StmIdleUpdate
			);
		m_sm.Add(eState.LOAD
			, StmLoadUpdate
			, null
			, null
			, StmLoadEnter
			);
		m_sm.Add(eState.TOWN_IDLE
			, StmTwnIdleUpdate
			, null
			, null
			, StmTwnIdleEnter
			);
		m_sm.Add(eState.TOWN_MOVE
			, StmMoveUpdate
			, null
			, null
			, StmMoveEnter
			);
		m_sm.Add(eState.TOWN_REACTION
			, StmReactionUpdate
			, null
			, null
			, StmReactionEnter
			);
		m_sm.Add(eState.TOWN_GET_MEDAL_REACTION
			, StmGetMedalReactionUpdate
			, null
			, null
			, StmGetMedalReactionEnter
			);
		m_sm.Add(eState.TOWN_GET_MEDAL_REACTION_WAIT
			, StmGetMedalReactionWaitUpdate
			, null
			, null
			, StmGetMedalReactionWaitEnter
			);
		m_sm.Add(eState.TOWN_MOB_TALK
			, StmMobTalkUpdate
			, null
			, null
			, StmMobTalkEnter
			);

		m_sm.Add(eState.TOWN_MEDAL_TALKING
			, StmMedalTalkingUpdate
			, null
			, null
			, StmMedalTalkingEnter
			);
	}

	void StmIdleUpdate(){}

	void StmLoadEnter()
	{
		// StmLoadUpdate polls isLoaded to leave LOAD once the coroutine has finished.
		StartCoroutine( Load() );
	}

	void StmLoadUpdate()
	{
		if( isLoaded )
		{
			m_sm.ChangeState( eState.TOWN_IDLE );
		}
	}

	IEnumerator Load()
	{
		m_is_loaded = false;

		string abPath = unitAction.PREFAB_AB_PATH;
		string abName = unitAction.PREFAB_AB_NAME;
		AnimationOverride ao = null;

		if( !ResourceManager.IsOpenAB( abPath ) )
		{
			// The bundle is opened only when it is not already open.
			ResourceManager.OpenAB( abPath );
		}
		m_unit_go = ResourceManager.LoadToAB<GameObject>( abPath, abName, true );

		if( m_unit_go != null )
		{
			ao = m_unit_go.GetComponent<AnimationOverride>();
			if( ao != null )
			{
				ao.SetTown();
				// Kept disabled until a town controller is in place for player units.
				ao.enabled = false;
			}
		}

		// Waits one frame before swapping the controller.
		yield return null;

		//　アニメーションを切り替え
		if( m_unit_go != null && m_unit_action.unit_type == GameClass.eTownUnitType.PC_UNIT )
		{
			var _anim		= m_unit_go.GetComponent<Animator>();
			// The town controller is looked up in the same bundle under the current controller's
			// name plus "_Twn"; a copy is instantiated and assigned.
			var _con_name	= _anim.runtimeAnimatorController.name + "_Twn";
			var _con		= ResourceManager.LoadToAB< RuntimeAnimatorController >( abPath, _con_name, true );
			if( _con != null )
			{
				_anim.runtimeAnimatorController = Instantiate( _con ) as RuntimeAnimatorController;
				if( ao != null )
				{
					ao.enabled = true;
					ao.Start();
				}
			}
		}

		// The loaded flag is set only after OnLoadEnd, so LOAD is not left before setup has
		// finished.
		OnLoadEnd();
		m_is_loaded = true;
	}

	//==========================================
	// Core状態：Twn_Idle
	//==========================================
	void StmTwnIdleEnter()
	{
		ChangeAnimOnIdle( unitAction.motion_id );
	}

	void StmTwnIdleUpdate()
	{
		//　待機時間を経過したかどうか
		if( CheckNextActionTime(true) )
		{
			//　ノードが２つ以上あるかどうか
			if( m_dijkstra_node_list.Count <= 1 )
			{
				return;
			}

			//　ユニットアクション変更
			m_sm.ChangeState( eState.TOWN_MOVE );
		}
	}

	//==========================================
	// Core状態：Twn_Move
	//==========================================
	void StmMoveEnter()
	{
		ChangeAnimOnMove( unitAction.motion_id );
	}

	void StmMoveUpdate()
	{
		// Moves first, then leaves walking when the route has one node or fewer or the walking
		// time has run out.
		Move();

		//　時間経過をチェック
		if( m_dijkstra_node_list.Count <= 1 || CheckNextActionTime() )
		{
			m_sm.ChangeState( eState.TOWN_IDLE );
		}
	}

	//==========================================
	// Core状態：Twn_Reaction
	//==========================================
	void StmReactionEnter()
	{
		StartAnimation( ANIM_NAME_TWN_REACTION );
	}

	void StmReactionUpdate()
	{
		AnimatorStateInfo current_info = m_unit_animation.GetCurrentAnimatorStateInfo( 0 );
		// Waits until the Animator actually reports the reaction state, since Play takes effect
		// only on its next update.
		if( !current_info.IsName(ANIM_NAME_TWN_REACTION) )
		{
			//　リアクションアニメじゃなかったら抜ける
			return;
		}

		//　アニメーションが終わったらアイドルに戻る
		if( current_info.normalizedTime >= 1.0f )
		{
			// A medal tap goes on to medal talking instead of returning to idle.
			if( m_is_medal_talking == true )
			{
				m_sm.ChangeState( eState.TOWN_MEDAL_TALKING );
			}
			else
			{
				m_sm.ChangeState( eState.TOWN_IDLE );
			}
		}
	}

	//==========================================
	// Core状態：TOWN_GET_MEDAL_REACTION
	//==========================================
	void StmGetMedalReactionEnter()
	{
		StartAnimation( ANIM_NAME_TWN_REACTION );
	}

	void StmGetMedalReactionUpdate()
	{
		AnimatorStateInfo current_info = m_unit_animation.GetCurrentAnimatorStateInfo( 0 );
		if( !current_info.IsName(ANIM_NAME_TWN_REACTION) )
		{
			//　リアクションアニメじゃなかったら抜ける
			return;
		}

		//　アニメーションが終わったら待機へ
		if( current_info.normalizedTime >= 1.0f )
		{
			// The unit then stays in the wait state, whose update does nothing.
			m_sm.ChangeState( eState.TOWN_GET_MEDAL_REACTION_WAIT );
		}
	}

	//==========================================
	// Core状態：TOWN_GET_MEDAL_REACTION_WAIT
	//==========================================
	void StmGetMedalReactionWaitEnter()
	{
		//　アイドル状態
		StartAnimation( ANIM_NAME_TWN_IDLE );
	}

	/// <summary>
	/// Stays here until another caller changes the state, for example TapGetMedalUnitActionEnd.
	/// </summary>
	void StmGetMedalReactionWaitUpdate()
	{
	}

	//==========================================
	// メダルを取る前の反応
	//==========================================
	void StmMobTalkEnter()
	{
		//　アイドル状態
		StartAnimation( ANIM_NAME_TWN_IDLE );
	}

	void StmMobTalkUpdate()
	{
		//　メニューが消えたら
		if( m_open_menu_instance == null )
		{
			//　タッチ許可
			TownUtility.canTouch = true;
			TownUtility.canMoveCamera = true;

			// Returns to the state saved in _SetupTownSerif, then calls the subclass hook.
			m_sm.ChangeState( m_prev_state );
		
			OnEndMobTalk();
		}
	}

	//==========================================
	// メダル会話中
	//==========================================
	void StmMedalTalkingEnter()
	{
		GameClass.UserTownUnitAction.MotionId _motion_id = unitAction.motion_id;
		// A motion stored through ChangeAnim takes priority once, then is cleared so later entries
		// use the action's own motion.
		if( m_regist_motion_id != INVALID_MOTION_ID )
		{
			_motion_id = (GameClass.UserTownUnitAction.MotionId)m_regist_motion_id;
			m_regist_motion_id = INVALID_MOTION_ID;
		}
		ChangeAnimFromOuter( _motion_id );
	}

	void StmMedalTalkingUpdate(){}

	protected virtual void OnEndMobTalk(){}

}
