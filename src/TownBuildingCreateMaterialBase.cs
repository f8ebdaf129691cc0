/*
 * Runs the shared production cycle for material-producing buildings. A lazily built state machine
 * moves from INIT to CREATING and counts down to each new item. It goes to TAP_WAIT at capacity. A
 * tap starts REQ_SERVER to collect, then COLLECT_DIRECTION plays the pickup, and the cycle resets
 * to CREATING. The stock count `m_create_ether_num` is shared by every step. It decides how many
 * of up to ATTACH_NUM child objects, each wrapped in an ObjectController, are shown. Subclasses
 * supply the menu prefab, object path, item type and tap sound through virtual properties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 複数の製造物資建物の継承元
/// </summary>
public class TownBuildingCreateMaterialBase : TownBuildingBase
{
	/// <summary>
	/// オブジェクトのコントローラサブクラス
	/// </summary>
	public class ObjectController
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ObjectController( GameObject root )
		{
			// Wraps one stock object and its optional Animator, Body/Flower transform and
			// Grade1..Grade5 children. A null root leaves every lookup unset, so the null-checking
			// members become no-ops.
			m_root = root;
			if( m_root == null ) return;
			m_anim = m_root.GetComponent<Animator>();
			m_trans_flower = m_root.transform.Find( "Body/Flower" );
			if( m_trans_flower != null ) {
				for( int i = 0; i < ATTACH_NUM; i++ ) {
					m_grade_trans_tbl[ i ] = m_trans_flower.FindChild( "Grade" + (i+1) );
					if( m_grade_trans_tbl[ i ] != null ) {
						// Holds the highest grade index found, not the count. With only Grade1 and
						// Grade3 present it ends at 3.
						m_max_grade = i + 1;
					}
				}
			}
		}

		/// <summary>
		/// グレードを設定
		/// </summary>
		public void SetGrade( int grade )
		{
			// Grades outside 1..ATTACH_NUM and repeats of the current grade are ignored. Because
			// m_grade starts at -1, the first valid call always applies.
			if( grade <= 0 || ATTACH_NUM < grade ) return;
			if( m_grade == grade ) return;
			m_grade = grade;
			for( int i = 0; i < ATTACH_NUM; i++ ) {
				// Only the child for the chosen grade stays visible. If that child does not exist,
				// every grade child is hidden.
				if( m_grade_trans_tbl[ i ] != null ) m_grade_trans_tbl[ i ].gameObject.SetActive( i == m_grade -1 );
			}
		}

		/// <summary>
		/// 最大グレードにしてエフェクトを再生
		/// </summary>
		public bool SetMaxGradeWithEffect()
		{
			// Always returns true, whether or not the grade or effect could be applied.
			SetGrade( m_max_grade );
			CreateEffect();
			return true;
		}

		/// <summary>
		/// アクティブ設定
		/// </summary>
		public void SetActivate( bool activate )
		{
			if( m_root != null ) m_root.SetActive( activate );
		}

		/// <summary>
		/// アクティブ化とエフェクトを再生
		/// </summary>
		public bool SetActiveWithEffect()
		{
			// The effect plays only on a real hidden-to-shown switch. The false result lets
			// TimeCrunchDirection skip its wait for objects that were already visible.
			if( m_root != null && m_root.activeSelf == false ) {
				m_root.SetActive( true );
				CreateEffect();
				return true;
			}
			return false;
		}

		/// <summary>
		/// アクティブか
		/// </summary>
		public bool IsActive()
		{
			return m_root != null ? m_root.activeSelf : false;
		}

		/// <summary>
		/// ルートのゲームオブジェクトを取得
		/// </summary>
		public GameObject rootObject
		{
			get { return m_root; }
		}

		/// <summary>
		/// アニメを再生
		/// </summary>
		public void PlayAnim( string anmName )
		{
			if( m_anim != null ) m_anim.Play( anmName );
		}

		/// <summary>
		/// アニメの正規化時間を取得
		/// </summary>
		public float GetAnimNormalizeTime()
		{
			// Reads layer 0. -1 signals that there is no Animator, since real normalized times are
			// never negative.
			return m_anim != null ? m_anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime : -1.0f;
		}

		/// <summary>
		/// エフェクトを生成
		/// </summary>
		private void CreateEffect()
		{
			// Picks where the effect is attached. The Flower transform is used first. Otherwise
			// the root is used at the first child's local position. With no children, the root
			// origin is used. Where possible the effect is moved 30 units toward negative z.
			TownEffect eff = TownEffectManager.instance.CreateEffect<TownEffect>( "occurrence" );
			if( eff != null ) {
				Vector3 offset = Vector3.zero;
				if( m_trans_flower != null ) {
					eff.SetParent( m_trans_flower );
					offset.z -= 30.0f;
				}
				else if( m_root.transform.childCount > 0 ) {
					Transform tr = m_root.transform.GetChild( 0 );
					if( tr != null ) {
						eff.SetParent( m_root.transform );
						offset = tr.localPosition;
						offset.z -= 30.0f;
					}
				}
				else {
					eff.SetParent( m_root.transform );
				}
				eff.SetLocalPos( offset );
				eff.RequestStart();
				SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_FIREWORKS );
			}
		}



		private GameObject m_root = null;
		private Animator m_anim = null;

		private int m_grade = -1;
		/// <summary>
		/// Defaults to 1 so SetMaxGradeWithEffect still has a valid grade when no Grade children
		/// exist.
		/// </summary>
		private int m_max_grade = 1;
		/// <summary>
		/// Index i holds the "Grade(i+1)" child, or null when it is missing.
		/// </summary>
		private Transform[] m_grade_trans_tbl = new Transform[ ATTACH_NUM ];
		private Transform m_trans_flower = null;
	}

	/// <summary>
	/// Format pattern for a tap animation name. Arguments 5 and 2 give "MBuild005_Tap_Grade2".
	/// </summary>
	protected const string	PATH_BUILDING_TAP_ANIME_NAME = "MBuild{0:D3}_Tap_Grade{1:D1}";

	/// <summary>
	/// Seconds between successive object animations in both the collect and the time-cut sequences.
	/// </summary>
	protected const float TAP_ANIME_WAIT	= 0.15f;	// アニメのウェイト

	protected const int ATTACH_NUM			= 5;		// オブジェクトの数

	private const string TOUCH_STACK_KEY	= "collectMat";	// タッチのスタックキー

	protected List<ObjectController> m_create_object_list = new List<ObjectController>();	// クリエイトオブジェクトのリスト

	protected int			m_make_material_num	= 0;	// 作る素材の数

	protected int			m_material_grade	= 1;	// 素材のグレード
	/// <summary>
	/// Seconds until the next item finishes. StmCreating lowers it by real elapsed time and reloads
	/// it from TownUtility after each item.
	/// </summary>
	protected float			m_remain_sec		= 0.0f;
	/// <summary>
	/// Time.realtimeSinceStartup at the last countdown step. Using real time keeps the countdown
	/// independent of Time.timeScale.
	/// </summary>
	protected float			m_realtime_sec		= 0.0f;
	protected int			m_create_time		= 0;		//< 次の一つが作られるまでの生産時間(秒)
	protected int			m_create_ether_num	= 0;		//< 現在の生産数
	protected int			m_create_ether_num_max	= 0;	//< 最大数
	protected bool			m_request_update_disp	= false;

	private StateMachine<eState> m_state_machine = null;
	private MenuMaterialBase m_menu = null;

	protected GetMaterialAction m_get_material_action = null;
	protected GameObject m_go_tap_material = null;
	/// <summary>
	/// Index of the next list entry UpdateGetDirection examines.
	/// </summary>
	protected int	m_tap_anime_id		= 0;
	protected int	m_tap_anime_end		= 0;
	protected float m_tap_anime_wait	= 0.0f;		// アニメのウェイト
	protected bool	m_tap_material_anime_flag = false;

	private ServerConnectController	m_connect_ctrl			= null;	// サーバー通信用のインスタンス
	/// <summary>
	/// Total of this production item held before collecting. It is passed with the new count to the
	/// warehouse gauge.
	/// </summary>
	private int						m_pre_num				= 0;	// 回収前の数

	/// <summary>
	/// True once the time-cut sequence has finished. TIME_CRUNCH_COMPLETE waits on it before going
	/// to TAP_WAIT.
	/// </summary>
	protected bool m_is_time_crunch_dirc	= false;	// 時間短縮演出用のフラグ



	/// <summary>
	/// 状態
	/// </summary>
	public enum eState
	{
		INIT,
		CREATING,
		TAP_WAIT,
		REQ_SERVER,
		COLLECT_DIRECTION,
		TIME_CRUNCH_COMPLETE,
	}

	/// <summary>
	/// ステートマシンクラス
	/// </summary>
	protected StateMachine<eState> stateMachine
	{
		// Built on first access, so Update, UpdateParam or a touch can use it before anything else
		// sets it up. It starts in INIT, whose handler resets the counts and moves to CREATING.
		get {
			if( m_state_machine == null ) {
				m_state_machine = new StateMachine<eState>( eState.INIT );
				m_state_machine.Add( eState.INIT, StmInit );
				m_state_machine.Add( eState.CREATING, StmCreating, _enter: StmCreatingEnter );
				m_state_machine.Add( eState.TAP_WAIT, StmTapWait, _enter: StmTapWaitEnter );
				m_state_machine.Add( eState.REQ_SERVER, StmReqServer, _enter: StmReqServerEnter, _exit: StmReqServerExit );
				m_state_machine.Add( eState.COLLECT_DIRECTION, StmCollectDirection, _enter: StmCollectDirectionEnter );
				m_state_machine.Add( eState.TIME_CRUNCH_COMPLETE, StmTimeCrunchComplete, _enter: StmTimeCrunchCompleteEnter );
			}
			return m_state_machine;
		}
	}

	/// <summary>
	/// 現在の生産数
	/// </summary>
	public int createdNum
	{
		get { return m_create_ether_num; }
	}

	/// <summary>
	/// 生産物の種類
	/// </summary>
	protected virtual GameClass.eProductionItemType productionItemType
	{
		get { return GameClass.eProductionItemType.NONE; }
	}

	/// <summary>
	/// メニューのPrefabPath、生産物のオブジェクトのパス（末尾に1からATTACH_NUM）、タップ時のSE
	/// </summary>
	protected virtual string menuPrefabPath { get { return null; } }
	protected virtual string createObjectPath { get { return null; } }
	protected virtual SoundInfo.eSeId tapSeId { get { return SoundInfo.eSeId.NONE; } }

	protected override bool isSwitchAttach
	{
		get { return false; }
	}

	void Start()
	{
		// The menu may be null when the prefab path fails to load.
		m_menu = CreateMenu();
		m_request_update_disp = true;
	}

	void Update()
	{
		// Nothing runs until the server town user cache exists, including any pending display
		// refresh and the state tick.
		if( GlobalObject.Instance.serverTownUserChache == null ) return;
		// The display is refreshed before the state tick, so objects match the count set during
		// the previous frame.
		if( m_request_update_disp ) UpdateDisplayByCreateNum();
		stateMachine.ExecUpdate();
	}

	/// <summary>
	/// パラメータ更新
	/// </summary>
	public override void UpdateParam( GameClass.UserTownBuilding _user_building, GameClass.TownBuilding _static_building )
	{
		base.UpdateParam( _user_building, _static_building );
		// New parameters change the times, capacity and grade, so all derived state is reloaded.
		ResetDisplayEther();
	}

	/// <summary>
	/// タッチした際の処理
	/// </summary>
	public override void OnTouch( TouchController child, bool _isPlayAnim )
	{
		// The base always receives false, so it plays no animation of its own. This class plays
		// TappedAnimation itself below, or skips it when a collection starts.
		base.OnTouch( child, false );
		_OnTouch( child );
	}

	/// <summary>
	/// タッチした際の処理
	/// </summary>
	private void _OnTouch( TouchController _targetTc )
	{
		// Taps count only in CREATING with the menu closed, or in TAP_WAIT. Taps during the server
		// request or the animation sequences are ignored.
		if( stateMachine.stateCur == eState.CREATING ) {
			if( m_menu.isOpened == true ) return;
		}
		else if( stateMachine.stateCur != eState.TAP_WAIT ) return;

		CheckTouchTarget( _targetTc );

		bool is_play_anime = true;

		// If the warehouse has room and items are stocked, the tap collects them. If it has room
		// but nothing is stocked, the menu opens. If the warehouse is full, an overflow gauge is
		// shown and the menu opens from its callback.
		if( IsMaxWarehouse() == false ) {
			if( m_create_ether_num != 0 ) {
				// Blocks further touches under this key. StmReqServerExit pops it, so the block
				// lasts exactly as long as REQ_SERVER.
				TownUtility.PushCantTouchStack( TOUCH_STACK_KEY );
				stateMachine.ChangeState( eState.REQ_SERVER, false );
				is_play_anime = false;
			}
			else {
				OpenMenu();
			}
		}
		else {
			if( TownPopupManager.instance.warehouse_gauge != null ) {
				TownPopupManager.instance.warehouse_gauge.InitCountOver( WareHouseGauge.eType.WindMill, () => OpenMenu() );
			}
		}

		if( is_play_anime == true ) {
			TappedAnimation();
		}
	}

	/// <summary>
	/// メニューを開く
	/// </summary>
	private void OpenMenu()
	{
		int remain_sec_all = TownUtility.GetRemainCreatingTimeAll( buildingId );
		// At capacity nothing is being produced, so the total remaining time is shown as 0.
		if( m_create_ether_num == m_create_ether_num_max ) remain_sec_all = 0;
		m_menu.Init( m_static_building.name, remain_sec_all, m_create_ether_num, m_create_ether_num_max, m_create_time, TownUtility.GetDisplayCreatingNum( buildingId ) );
		m_menu.SetBuilding( this );
		SetMenuLabel( m_remain_sec, remain_sec_all, remain_sec_all );
	}

	/// <summary>
	/// タップ対象をチェックする
	/// </summary>
	protected virtual void CheckTouchTarget( TouchController _target ) {}	

	/// <summary>
	/// レベルアップ要求なのでリセットして状態を作る直す
	/// </summary>
	public void RequestLevelup()
	{
		Setup( false );
		ResetDisplayEther();
	}

	/// <summary>
	/// 生成した数をリセットする
	/// </summary>
	protected virtual void ResetDisplayEther()
	{
		// Reloads the timer, production time, capacity and count from TownUtility. It then picks
		// CREATING or TAP_WAIT, rebuilds the stock objects and shows the current count on them.
		m_remain_sec = TownUtility.GetRemainCreatingTime( buildingId );
		m_realtime_sec = Time.realtimeSinceStartup;
		m_create_time = TownUtility.GetCreateTownItemTime( buildingId );
		m_create_ether_num_max = TownUtility.GetCreateTownItemNum( buildingId );
		SetCreateNum( TownUtility.GetCreatedCount( buildingId ) );
		SetNextStateCreatingOrTapWait();
		CreateAssetMaterial();	// 表示資産の再構築
		UpdateDisplayByCreateNum();
	}

	/// <summary>
	/// CREATINGかTAPWAITにステートチェンジ
	/// </summary>
	private void SetNextStateCreatingOrTapWait()
	{
		// With capacity 5, a count of 5 selects TAP_WAIT and a count of 3 selects CREATING.
		if( m_create_ether_num >= m_create_ether_num_max ) {
			// 最大数
			stateMachine.ChangeState( eState.TAP_WAIT, false );
		}
		else {
			stateMachine.ChangeState( eState.CREATING, false );
		}
	}

	/// <summary>
	/// メニューの生成
	/// この建物に対応したメニューの生成
	/// </summary>
	protected virtual MenuMaterialBase CreateMenu()
	{
		GameObject prefab = ResourceManager.LoadToLocal<GameObject>( menuPrefabPath );
		if( prefab == null ) return null;
		GameObject go = OKUtility.SetupGameObject( Instantiate( prefab ), TownManager.instance.facilityUI );
		MenuMaterialBase menu = go.GetComponent<MenuMaterialBase>();
		if( menu != null ) {
			menu.SetBuilding( this );
		}
		return menu;
	}

	/// <summary>
	/// 生成数による表示のアップデート
	/// </summary>
	protected virtual void UpdateDisplayByCreateNum()
	{
		m_request_update_disp = false;
		// Shows the first N objects and hides the rest. With 5 objects and a count of 3, entries
		// 0–2 are shown and 3–4 are hidden.
		for( int i = 0; i < m_create_object_list.Count; i++ ) {
			m_create_object_list[i].SetActivate( i < m_create_ether_num );
		}
	}

	/// <summary>
	/// ウェアハウスゲージの表示
	/// </summary>
	protected void ShowWarehouseGauge()
	{
		if( TownPopupManager.instance.warehouse_gauge != null ) {
			TownPopupManager.instance.warehouse_gauge.Init( productionItemType, m_pre_num, m_create_ether_num, null, false );
		}
	}

	/// <summary>
	/// 表示資産の作成
	/// </summary>
	protected virtual void CreateAssetMaterial()
	{
		// The list is built only once. Missing children are skipped, so a list index can differ
		// from its name's numeric suffix. Later calls only reapply the grade.
		if( m_create_object_list.Count == 0 ) {
			for( int i = 1; i <= ATTACH_NUM; i++ ) {
				Transform trans = transform.Find( createObjectPath + i );
				if( trans != null ) {
					m_create_object_list.Add( new ObjectController( trans.gameObject ) );
				}
			}
		}
		// Grades below 1 are raised to 1 because SetGrade ignores them.
		m_material_grade = Mathf.Max( buildingGrade, 1 );
		foreach( ObjectController obj in m_create_object_list ) {
			obj.SetGrade( m_material_grade );
		}
	}

	/// <summary>
	/// 最大数に達している
	/// 倉庫
	/// </summary>
	protected bool IsMaxWarehouse()
	{
		// True when the held amount of this building's production item reaches the value from the
		// ITEMBOX_JUNIOR building's receipt.
		int box_bid = TownUtility.GetReceiptBuildingID( GameClass.eBuildingType.ITEMBOX_JUNIOR );
		int item_id = TownUtility.GetProductionItemId( buildingId );
		int item_num = TownUtility.GetItemNum( item_id );
		int max = TownUtility.GetBuildingReceipt( box_bid );
		return ( item_num >= max );
	}

	/// <summary>
	/// 素材回収演出用アップデート
	/// 終了しているとき true 終了判定は各建物の実装にまかせているで
	/// 総合的な演出として呼んでいるので、演出アニメが無くても終了させるように実装してください
	/// </summary>
	protected virtual bool UpdateGetDirection()
	{
		// Returns true immediately when no sequence is running, so the collect state never stalls.
		if( m_tap_material_anime_flag == false ) return true;

		// With three shown objects, "Get" plays at about 0.15, 0.30 and 0.45 seconds. The call
		// that finds no more shown objects, at about 0.60 seconds, ends the sequence.
		m_tap_anime_wait -= Time.deltaTime;
		if( m_tap_anime_wait > 0.0f ) return false;
		m_tap_anime_wait = TAP_ANIME_WAIT;

		// The shown objects play their get animation one after another, TAP_ANIME_WAIT apart.
		while( m_tap_anime_id < m_create_object_list.Count ) {
			ObjectController obj = m_create_object_list[m_tap_anime_id++];
			if( obj.IsActive() ) {
				obj.PlayAnim( "Get" );
				SoundUtil.PlaySE( tapSeId );
				m_tap_anime_end++;
				return false;
			}
		}

		m_tap_material_anime_flag = false;
		return true;
	}

	/// <summary>
	/// メニューのラベルを設定
	/// </summary>
	private void SetMenuLabel( float left, float leftFull, float fundItemValue )
	{
		m_menu.SetTimeLeft( left );
		m_menu.SetTimeLeftFull( leftFull );
		m_menu.SetStockNum( m_create_ether_num, m_create_ether_num_max );
		m_menu.SetFundItemValue( fundItemValue );
	}

	/// <summary>
	/// 時間短縮で完了状態
	/// </summary>
	public void RequestTimeCut()
	{
		// Lets code outside this class jump straight to the time-cut completion, whatever the
		// current state.
		stateMachine.ChangeState( eState.TIME_CRUNCH_COMPLETE, false );
	}

	/// <summary>
	/// 更新表示の作成数をセット　
	/// </summary>
	private void SetCreateNum( int num )
	{
		// A redraw is requested only when the value changes, so setting the same count is free.
		if( m_create_ether_num != num ) {
			m_create_ether_num = num;
			m_request_update_disp = true;
		}
	}

	/// <summary>
	/// 倉庫に溜まった数を参照してCreateNumをセット
	/// </summary>
	protected void SetCreateNum()
	{
		SetCreateNum( TownUtility.GetCreatedCount( buildingId ) );
	}

	/// <summary>
	/// Stmハンドラ Init
	/// </summary>
	protected void StmInit()
	{
		ResetDisplayEther();
		stateMachine.ChangeState( eState.CREATING, false );
	}

	/// <summary>
	/// Stmハンドラ Creating
	/// </summary>
	protected void StmCreatingEnter()
	{
		SetBadge( false );
	}

	/// <summary>
	/// Stmハンドラ Creating
	/// </summary>
	protected void StmCreating()
	{
		// Subtracts the real time passed since the previous frame.
		m_remain_sec -= Time.realtimeSinceStartup - m_realtime_sec;
		m_realtime_sec = Time.realtimeSinceStartup;
		if( m_remain_sec < 0.0f ) {
			int create_num_val = TownUtility.GetCreatedCount( buildingId );
			// A new item is accepted only if the server count is ahead of the local one, or the
			// local count is already at capacity. Otherwise the countdown stays negative and this
			// check repeats every frame until the server count catches up.
			if( m_create_ether_num < create_num_val
			||	m_create_ether_num == m_create_ether_num_max ) {
				SetCreateNum( m_create_ether_num + 1 );
				// Capacity 5 and count 4 give 5 here. That clamps, zeroes the menu labels and
				// moves to TAP_WAIT. If the count was already 5 it briefly becomes 6 and is
				// clamped back.
				if( m_create_ether_num >= m_create_ether_num_max ) {
					SetCreateNum( m_create_ether_num_max );
					m_create_ether_num = m_create_ether_num_max;
					SetMenuLabel( 0.0f, 0.0f, 0.0f );
					stateMachine.ChangeState( eState.TAP_WAIT, false );
				}
				// The early return skips the menu label update for this frame.
				m_remain_sec = TownUtility.GetRemainCreatingTime( buildingId );
				return;
			}
		}

		if( m_menu.isOpened == true ) {
			int remain_sec_all = TownUtility.GetRemainCreatingTimeAll( buildingId );
			SetMenuLabel( m_remain_sec, remain_sec_all, remain_sec_all );
		}
	}

	/// <summary>
	/// Stmハンドラ TapWaitEnter
	/// </summary>
	protected void StmTapWaitEnter()
	{
		SetBadge( true );
	}

	/// <summary>
	/// Stmハンドラ TapWait
	/// </summary>
	protected void StmTapWait()
	{
	}

	/// <summary>
	/// Stmハンドラ TimeCrunchComplete
	/// </summary>
	protected void StmTimeCrunchCompleteEnter()
	{

		SetMenuLabel( 0.0f, 0.0f, 0.0f );
		// Raises the count to capacity. The object display is left to TimeCrunchDirection.
		SetCreateNum( m_create_ether_num_max );

		// Cancels the redraw that SetCreateNum just requested. Otherwise Update would show every
		// object at once, and SetActiveWithEffect would then find them active and play no effects.
		m_request_update_disp = false;
		m_is_time_crunch_dirc = true;

		// The coroutine clears the flag before its first yield, overriding the true set above.
		// TIME_CRUNCH_COMPLETE therefore waits until the sequence ends, unless an override never
		// clears it.
		StartCoroutine( TimeCrunchDirection() );
	}

	/// <summary>
	/// Stmハンドラ TimeCrunchComplete
	/// </summary>
	protected void StmTimeCrunchComplete()
	{
		if( m_is_time_crunch_dirc == true ) {
			stateMachine.ChangeState( eState.TAP_WAIT, false );
		}
	}

	/// <summary>
	/// 時間短縮の演出用コルーチン
	/// </summary>
	protected virtual IEnumerator TimeCrunchDirection()
	{
		m_is_time_crunch_dirc = false;
		// Only objects that were hidden get an effect and a TAP_ANIME_WAIT pause. Objects already
		// shown are passed without delay.
		for( int i = 0; i < m_create_object_list.Count && i < m_create_ether_num; i++ ) {
			if( m_create_object_list[i].SetActiveWithEffect() ) {
				yield return new WaitForSeconds( TAP_ANIME_WAIT );
			}
		}
		m_is_time_crunch_dirc = true;
	}

	/// <summary>
	/// サーバー通信
	/// </summary>
	protected void StmReqServerEnter()
	{
		m_pre_num = TownUtility.GetTownItemTotalNum( productionItemType );

		// The request's result is read each frame in StmReqServer.
		m_connect_ctrl = ServerManagerSingleton<ServerManager.TownCollectCreatedMaterial>.instance.Request( GlobalObject.Instance.user_guid, buildingId.ToString() );
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		// okFunc returns to CREATING or TAP_WAIT based on the current count.
		m_connect_ctrl.okFunc = () => {
			SetNextStateCreatingOrTapWait();
		};
		m_connect_ctrl.retryFunc = () => {
			// Retry targets REQ_SERVER, the state the machine is already in, using
			// ChangeStateForce instead of ChangeState.
			stateMachine.ChangeStateForce( eState.REQ_SERVER, false );
		};
	}

	/// <summary>
	/// サーバー通信
	/// </summary>
	protected void StmReqServer()
	{
		m_connect_ctrl.Update();

		// While the request is busy the state waits. A finished request that was not a success
		// does not advance here.
		if( m_connect_ctrl.isBusy == true ) return;

		if( m_connect_ctrl.isEndSuccess ) {

			TownUtility.RegisterCurrentTownExp( );

			// レベルアップしていたらクエストを再判定
			var result = ServerManagerSingleton<ServerManager.TownCollectCreatedMaterial>.instance.Reflection();
			if( result != null && result.levelup_info != null ) {
				TownUtility.CheckAddQuest( result.levelup_info.user_town_quests );
				GlobalObject.Instance.serverTownUserChache.user_town_quests = result.levelup_info.user_town_quests;
			}

			// The state changes before the controller is released. The exit handler runs on
			// leaving and lifts the touch block.
			stateMachine.ChangeState( eState.COLLECT_DIRECTION, false );
			ServerConnectControllerUtil.ReleaseSafe( m_connect_ctrl );
		}
	}

	/// <summary>
	/// サーバー通信
	/// </summary>
	protected void StmReqServerExit()
	{
		TownUtility.PopCantTouchStack( TOUCH_STACK_KEY );
	}

	/// <summary>
	/// 回収演出
	/// </summary>
	protected void StmCollectDirectionEnter()
	{
		// The gauge compares m_pre_num, taken before the request, with the stock count.
		ShowWarehouseGauge();

		m_tap_material_anime_flag	= true;
		m_tap_anime_id				= 0;
		m_tap_anime_end				= 0;
		m_tap_anime_wait			= TAP_ANIME_WAIT;
	}

	/// <summary>
	/// 回収演出
	/// </summary>
	protected void StmCollectDirection()
	{
		if( UpdateGetDirection() == true ) {
			// Reloads counts after collection, then targets CREATING regardless of the state
			// ResetDisplayEther already chose.
			ResetDisplayEther();
			stateMachine.ChangeState( eState.CREATING, false );
		}
	}
}
