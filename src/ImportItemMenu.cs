/*
 * Shows a town building's import-item list: each entry in the server town cache becomes a cloned
 * grid icon, sorted by order_num, with held, needed and remaining-purchase counts and a sold-out
 * state. Update drives a state machine through initial build, refresh, standby, a
 * confirmation-popup wait, a list update request and a no-item error screen. In standby the cached
 * next update time is checked against TownUtility's schedule and the server clock. A pending
 * request starts only while the menu is open; success rebuilds the grid, and the error path shows
 * a panel with a retry button.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class ImportItemMenu : BaseTownMenu {
	/// <summary>
	/// Receives the order_num of the tapped entry; each IconButton calls it from its tap handler.
	/// </summary>
	public delegate void TapDelegate( int _order_num );
	//-------------------------------------------------------.
	private const string BUTTON_CLOSE					= "Close";
	private const string BUTTON_BUILDING_INFO 			= "Header/FacilityInfo/InfoButton";
	private const string BUTTON_UPDATE_ORB 				= "Footer/NextListTime/UpdateButton";
	private const string LABEL_BUILDING_NAME			= "Header/FacilityInfo/Lbl1_Title";
	private const string LABEL_NEXT_TIME 				= "Footer/NextListTime/Time/Lbl1_Time";
	private const string LABEL_UPDATE_LIST_FUNDITEM_COUNT 	= "Footer/NextListTime/UpdateButton/Lbl1_Count";
	private const string ATTACH_GRID					= "Pop/ItemList/Grid";
	/// <summary>
	/// Template item under the grid; it is cloned once per missing entry and kept inactive, so only
	/// the clones are visible.
	/// </summary>
	private const string COPY_GO_ITEM					= "Pop/ItemList/Grid/Item1";
	private const string ATTACH_NO_ITEM					= "Pop/ItemList/NoItem";
	private const string COPY_GRID_NAME 				= "copy_grid";

	// All child Object
	private GameObject 		m_go_original_item 			= null;
	private GameObject 	m_go_no_item 				= null;

	// All child Button
	private UIButton 	m_btn_close 					= null;
	private UIButton 	m_btn_info 					= null;
	private UIButton 	m_btn_update_orb 				= null;
	private UIButton	m_btn_retry						= null;
	//-------------------------------------------------------.

	//-------------------------------------------------------.
	// Use internal
	private List<IconButton>	m_item_icon_button_list	= new List<IconButton>();
	/// <summary>
	/// order_num of the last tapped icon, stored before the confirmation popup is opened and
	/// exposed through selectOrderNum.
	/// </summary>
	private int					m_select_order_num		= 0;
	/// <summary>
	/// Written only after a successful list request, so it stays zero until then and the first
	/// standby tick always flags an update.
	/// </summary>
	private long				m_cache_next_update_time= 0;
	/// <summary>
	/// Pending-update flag: set in standby when the schedule changed or has passed, cleared on
	/// success or when the error path is taken, and set again when the menu closes in the error
	/// state.
	/// </summary>
	private bool 			   	m_is_request_update 		= false;
	private UIGrid				m_grid;

	// StateMachine
	private enum eState {
		INIT,
		REFRESH,
		STAND_BY,
		IMPORT_CONFIRMATION,
		REQ_UPDATE_IMPORT_LIST,
		NO_ITEM_ON_CONNECT_ERROR,
	}
	/// <summary>
	/// Only REQ_UPDATE_IMPORT_LIST and NO_ITEM_ON_CONNECT_ERROR register an enter callback besides
	/// their per-frame update.
	/// </summary>
	private StateMachine<eState> m_sm;

	/// <summary>
	/// Created by the request state's enter handler, pumped every frame by its update handler and
	/// released after a successful response.
	/// </summary>
	private ServerConnectController m_connect_ctrl;
	private UILabel 	m_list_remain_time_label;
	/// <summary>
	/// Looked up on first use; a missing child makes Find return null and the GetComponent call
	/// throw.
	/// </summary>
	private UILabel listRemainTimeLabel {
		get {
			if( m_list_remain_time_label == null )
			{
				m_list_remain_time_label = trans.Find( LABEL_NEXT_TIME ).GetComponent<UILabel>();
			}
			return m_list_remain_time_label;
		}
	}
	public int selectOrderNum {
		get { return m_select_order_num; }
	}

	/// <summary>
	/// The menu refuses to open while a list update is pending.
	/// </summary>
	protected override bool isEnableOpen {	// 親クラスから呼ばれる
        get { return !m_is_request_update; }
    }
	//--------------------------------------------------------

	protected override void Awake () {
		base.Awake();

		// status
		m_sm = new StateMachine<eState>( eState.INIT );
		// The machine starts in INIT, so StmInitUpdate runs on the first frame that has a
		// building.
		m_sm.Add( eState.INIT, StmInitUpdate, null, null, null, null );
		m_sm.Add( eState.REFRESH, StmRefreshUpdate, null, null, null, null );
		m_sm.Add( eState.STAND_BY, StmStandByUpdate, null, null, null, null );
		m_sm.Add( eState.IMPORT_CONFIRMATION, StmImportConfirmationUpdate, null, null, null, null );
		m_sm.Add( eState.REQ_UPDATE_IMPORT_LIST, StmReqUpdateItemListUpdate, null, null, StmReqUpdateItemListEnter, null );
		m_sm.Add( eState.NO_ITEM_ON_CONNECT_ERROR, StmNoItemOnConnectErrorUpdate, null, null, StmNoItemOnConnectErrorEnter, null );

		// These lookups are used without null checks except the no-item panel; the layout must
		// contain every path listed above.
		m_go_original_item = trans.FindChild( COPY_GO_ITEM ).gameObject;
		m_grid = trans.FindChild( ATTACH_GRID ).GetComponent<UIGrid>();
		m_go_no_item = trans.FindChild( ATTACH_NO_ITEM ).gameObject;
		// The retry button lives inside the no-item panel, which stays hidden until the error
		// state's enter handler shows it.
		if( m_go_no_item != null )
		{
			m_btn_retry = m_go_no_item.GetComponentInChildren<UIButton>();
			if( m_btn_retry != null )
			{
				m_btn_retry.onClick.Add( new EventDelegate( OnTapRetry ) );
			}
			m_go_no_item.SetActive(false);
		}

		// get ButtonObject
		m_btn_close 		= trans.FindChild( BUTTON_CLOSE ).GetComponent<UIButton>();
		m_btn_info 			= trans.FindChild( BUTTON_BUILDING_INFO ).GetComponent<UIButton>();
		m_btn_update_orb 	= trans.FindChild( BUTTON_UPDATE_ORB ).GetComponent<UIButton>();
	}
	
	// Update is called once per frame
	protected override void Update () {
		base.Update();
		// リストのリフレッシュ時間を表示するテキスト更新
		UpdateListTime();

		// The remaining-time label is refreshed even with no building, but no state runs until
		// m_building is set.
		if( m_building == null ){
			return;
		}
		m_sm.ExecUpdate();
	}

	// Action
	private void StmInitUpdate() {
		// Runs once: sets the building name, sets the update-count label to "1", loads the icon
		// frame, builds the list and moves to standby.
		string name_building = m_building.staticBuilding.name;
		UILabel label_building_name = trans.Find( LABEL_BUILDING_NAME ).gameObject.GetComponent<UILabel>();
		if( label_building_name != null )
		{
			label_building_name.text = name_building;
		}
		label_building_name = trans.Find( LABEL_UPDATE_LIST_FUNDITEM_COUNT ).GetComponent<UILabel>();
		if( label_building_name != null )
		{
			label_building_name.text = "1";
		}
		IconItem.LoadFrame();

		_RefleshItemList();

		m_sm.ChangeState( eState.STAND_BY );
	}

	private void StmRefreshUpdate() {
		_RefleshItemList();
		m_sm.ChangeState( eState.STAND_BY );
	}

	/// <summary>
	/// Rebuilds the grid from a copy of the cached import items, so sorting never reorders the
	/// cache itself.
	/// </summary>
	private void _RefleshItemList() {
		if( m_grid != null ) m_grid.gameObject.SetActive( true );
		if( m_go_no_item != null ) m_go_no_item.SetActive( false );

		List<UserTownImportItem> datalist = new List<UserTownImportItem>();
		datalist.AddRange( GlobalObject.Instance.serverTownUserChache.user_town_import_items );
		if(datalist.Count > 1){
			// Ascending by order_num: for a=3, b=1 the result is 2, so the entry with order 1
			// comes first.
			datalist.Sort((UserTownImportItem a, UserTownImportItem b)=>{
				return a.order_num - b.order_num;
			});
		}
			
		// Missing icon buttons are cloned, and extra ones are released. With 5 icons and 3 items,
		// the difference is -2, so the last 2 icons are removed and the loop below fills the rest.
		int difference_num = datalist.Count - m_item_icon_button_list.Count;
		if( difference_num > 0 )
		{
			// 複製数アイテムアイコンと足りない数のアイテムアイコンの表示数の差を求めて、足りない数のアイテムアイコンを複製する
			m_go_original_item.SetActive( true );
			// The template is active during this loop, so each clone starts active; it is switched
			// off again afterwards.
			for( int i = 0; i < difference_num; i++ )
			{
				// worldPositionStays false keeps the template's local layout under the grid.
				GameObject go_item = GameObject.Instantiate( m_go_original_item ) as GameObject;
                go_item.transform.SetParent(m_grid.transform, false);
				IconButton icon_button = new IconButton( go_item, OnTapItemIcon );
				m_item_icon_button_list.Add( icon_button ); // IconButtonリストに追加
			}
			m_go_original_item.SetActive( false );
		}
		else if( difference_num < 0 )
		{
			// Removing from the end keeps the lower indices valid while the list shrinks.
			for( int i = m_item_icon_button_list.Count - 1; i >= datalist.Count; i-- )
			{
				m_item_icon_button_list[i].Release();
				m_item_icon_button_list.RemoveAt( i );
			}
		}
		// Icon i now always exists and shows the i-th sorted entry; reused icons get new data in
		// place.
		for( int i = 0, max = datalist.Count; i < max; i++ )
		{
			m_item_icon_button_list[i].SetItemData( datalist[i] );	// アイテム情報を表示
		}

		if( m_grid != null ){
			// Repositions the children; the scroll view is then reset so the shown list lines up
			// with the moved icons.
			m_grid.Reposition();
			m_grid.enabled = true;
			// スクロールビューのポジションリセットかけないと
			// グリットのアイコンが移動する処理が入ると
			// スクロールビューとずれて表示される
			m_grid.GetComponent<UIScrollView>().ResetPosition();
		}

		// 初回時にリスト時間だけリフレッシュできないので明示的に呼ぶ
		UpdateListTime();
	}

	private void StmStandByUpdate() {
		// Flags an update when nothing has been cached, when the schedule moved, or when the
		// server time reaches it; for example a cached 1000 and a next time of 1000 with server
		// time 1000 sets the flag.
		long next_time = TownUtility.GetNextShopRegisterTimeMilliSec();
		if( m_cache_next_update_time <= 0
			|| m_cache_next_update_time != next_time )
		{
			m_is_request_update = true;
		}else if( TownUtility.GetServerTimeMilliSec() >= next_time )
		{
			m_is_request_update = true;
		}

		// While closed the flag only stays set; Open picks it up and starts the request.
		if( isOpened )
		{
			if( m_is_request_update )
			{	// リスト更新リクエスト
				m_sm.ChangeState( eState.REQ_UPDATE_IMPORT_LIST );
			}
		}

		// 道具屋生成物リスト数が変更された
		if( GlobalObject.Instance.serverTownUserChache.user_town_import_items.Count != m_item_icon_button_list.Count )
		{
			// A changed entry count in the cache, whatever the cause, switches to REFRESH so the
			// grid is rebuilt on the next frame.
			UpdateMaterialShop();
		}
	}

	private void StmImportConfirmationUpdate() {
		// Only a cancelled confirmation popup is handled here: it is closed, buttons come back and
		// the state returns to standby.
		if( !PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
            PopupTownImportConfirmation popup = m_open_popup_ctrl as PopupTownImportConfirmation;
            if( popup.isCancel ) {
                popup.Close();
				SetButtonEnable( true );

                m_sm.ChangeState( eState.STAND_BY );
            }
        }
	}

	/// <summary>
	/// Buttons stay disabled until success or the error state. okFunc clears the pending flag and
	/// shows the no-item state; retryFunc forces a change to this same state so the enter handler
	/// sends a new request.
	/// </summary>
	private void StmReqUpdateItemListEnter() {
		// ServerConnectControllerはスペース押してもコネクト中にリターンするので基本入らない
		SetButtonEnable( false );
		m_connect_ctrl = ServerManagerSingleton<ServerManager.TownShopUpdateList>.instance.Request( GlobalObject.Instance.user_guid );
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		m_connect_ctrl.okFunc = delegate(){
			m_is_request_update = false;
			m_sm.ChangeState( eState.NO_ITEM_ON_CONNECT_ERROR );
		};
		m_connect_ctrl.retryFunc = delegate(){
			m_sm.ChangeStateForce( eState.REQ_UPDATE_IMPORT_LIST );
		};
	}

	/// <summary>
	/// While the controller is busy nothing happens. On success the new schedule is cached, a
	/// rebuild is queued through REFRESH, the existing icons' labels are updated, the flag is
	/// cleared and the controller is released.
	/// </summary>
	private void StmReqUpdateItemListUpdate() {
		m_connect_ctrl.Update();
		if( m_connect_ctrl.isBusy )
		{
			return;
		}

		if( m_connect_ctrl.isEndSuccess )
		{
			long next_time = TownUtility.GetNextShopRegisterTimeMilliSec();
			if( m_cache_next_update_time != next_time )
			{
				m_cache_next_update_time = next_time;
			}

			UpdateMaterialShop();

			_UpdateItemIcon(); // アイテム所持数、必要数、購入数を更新

			// リクエストが終わったのでフラグを消す
			m_is_request_update = false;
			ServerConnectControllerUtil.ReleaseSafe( m_connect_ctrl );
		}
	}

	/// <summary>
	/// Hides the grid, shows the no-item panel with an enabled retry button, and re-enables every
	/// button except the list update one.
	/// </summary>
	private void StmNoItemOnConnectErrorEnter() {
		// リストに何もない用のオブジェクトを出す
		if( m_grid != null ) m_grid.gameObject.SetActive( false );
		if( m_go_no_item != null ) m_go_no_item.SetActive( true );
		if( m_btn_retry != null ) m_btn_retry.isEnabled = true;

		SetButtonEnable( true );		// ボタンはちゃんと押せるようにしておく
		// 更新箇所は押せないように
		if( m_btn_update_orb != null ) m_btn_update_orb.isEnabled = false;
		// 戻るのはボタン操作できるようにしておく
	}

	private void StmNoItemOnConnectErrorUpdate() {
	}

	/// <summary>
	/// A pending update is requested now; otherwise only the labels of the existing icons are
	/// refreshed.
	/// </summary>
	public override void Open() {
		base.Open();

		if( m_is_request_update )
		{
			// Openのタイミングでリクエストすると結果で表示が変わるので何も表示しない仕様にして不都合無くなった
            m_sm.ChangeState( eState.REQ_UPDATE_IMPORT_LIST );
        }else{
			_UpdateItemIcon(); // アイテム所持数、必要数、購入数を更新
		}
	}

	private void _UpdateItemIcon(){
		// アイテム所持数、必要数、購入数を更新
		if( m_item_icon_button_list.Count > 0)
		{
			for( int i = 0, max = m_item_icon_button_list.Count; i < max; i++ )
			{
				m_item_icon_button_list[i].UpdateLabel();
			}
		}
	}

	/// <summary>
	/// Assumes the building is a TownBuildingImportItem; the casts throw otherwise.
	/// </summary>
	public override void Close() {
		base.Close();
		((TownBuildingImportItem)m_building).CloseBadge();
		((TownBuildingImportItem)m_building).ChangeCharaIcon( false );
		// エラー時はポップアップが閉じた時に立っている状態にする
		if( m_sm.stateCur == eState.NO_ITEM_ON_CONNECT_ERROR ) 
		{
			// Closing from the error screen marks an update as pending and returns to standby once
			// closing finishes, so the next Open requests the list again.
			m_is_request_update = true;

			onClosedFunc = delegate()
			{
				m_sm.ChangeState( eState.STAND_BY );
			};
		}
	}

	/// <summary>
	/// Refreshes every non-null icon's labels from the cache, each found by its own order_num.
	/// </summary>
	public void SetItemParam( int _order_num ) {
		if( m_item_icon_button_list != null && m_item_icon_button_list.Count > 0 ) {
			for( int i = 0, max = m_item_icon_button_list.Count; i < max; i++ )
			{
				if( m_item_icon_button_list[i] != null ) {
					m_item_icon_button_list[i].UpdateLabel();
				}
			}
		}
	}

	/// <summary>
	/// Re-enables buttons and updates the time label at once; the grid itself is rebuilt on the
	/// next Update in REFRESH.
	/// </summary>
	public void UpdateMaterialShop() {
		// リスト更新を許可
		SetButtonEnable( true );
		// 奨励額等更新
		UpdateListTime();
		// アイテムリフレッシュ
		m_sm.ChangeState( eState.REFRESH );
	}

	// List Button/////////////////////////
	// 建物情報ボタンを押したとき
	public void OnTapInfo() {
		// Ignored while closing or while another popup tracked by this menu is open.
		if( isClosing ){
			return;
		}
		if( !PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
			//すでに開いているのでリターン
			return;
		}

		//建物情報ポップアップ表示
		PopupTownBuildingInfoSmall popup = PopupListManager.instance.Open<PopupTownBuildingInfoSmall>();
		if( popup != null )
		{
			popup.buildingId = m_building.staticBuilding.id;
			m_open_popup_ctrl = popup;
		}
		//ボタンを押したときのSEを再生
		SoundUtil.PlaySE_PositiveButton();

	}

	// リスト更新ボタンを押したとき
	public void OnTapTimeCrunch() {
		// Hands this menu to the list-change popup and tracks it, so the other tap handlers ignore
		// taps while it is open.
		if( isClosing ){
			return;
		}
		if( !PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
			//すでに開いているのでリターン
			return;
		}

		// 更新金額ポップアップ表示
      	PopupTownImportChangeItem popup = PopupListManager.instance.Open<PopupTownImportChangeItem>();
        if( popup != null ) {
            popup.Init( this );
            m_open_popup_ctrl = popup;
        }
		//ボタンを押したときのSEを再生
		SoundUtil.PlaySE_PositiveButton();
	}

	// List Icon/////////////////////////
	// アイテムのアイコンを押したとき
	private void OnTapItemIcon( int _order_num ) {
		// Ignored while closing or while a popup tracked by this menu is open.
		if( isClosing ){
			return;
		}
		if( !PopupControllerUtil.IsClosed( m_open_popup_ctrl ) ) {
			//すでに開いているのでリターン
			return;
		}


		// ボタンを押したときのSEを再生
		SoundUtil.PlaySE_PositiveButton();
		// Set before SetImportMenu passes this menu to the popup.
		m_select_order_num = _order_num;

		// 交換確認ポップアップ表示
		PopupTownImportConfirmation popup = PopupListManager.instance.Open<PopupTownImportConfirmation>();
		if( popup != null )
		{
			popup.SetImportMenu( this );
			m_open_popup_ctrl = popup;

		}
		// 時間がかかっているため同時に入力を受け付けてしまうケースがあるので
		// リストアイテム押下時点でステートを変更する
		m_sm.ChangeState( eState.IMPORT_CONFIRMATION );
	}

	/// <summary>
	/// Valid only on the error screen; the button is disabled until the next error enter enables it
	/// again, which blocks double taps.
	/// </summary>
	private void OnTapRetry() {
		if( isClosing ){
			return;
		}
		if( m_sm.stateCur != eState.NO_ITEM_ON_CONNECT_ERROR ) {
			return;
		}
		SoundUtil.PlaySE_PositiveButton();
		m_sm.ChangeState( eState.REQ_UPDATE_IMPORT_LIST );
		if( m_btn_retry != null ) m_btn_retry.isEnabled = false;
	}

	private void UpdateListTime() {
		listRemainTimeLabel.text = GetRemainTimeString();
	}

	// Util AND other States////////////////////////////
	// 次のリスト更新時間文字
	private string GetRemainTimeString() {
		// The error screen shows a fixed placeholder instead of a countdown.
		if( m_sm.stateCur == eState.NO_ITEM_ON_CONNECT_ERROR ) {
			return "-------";
		}
		return TownUtility.ConvTimeStringMilliSec(TownUtility.GetImportItemListRemainTimeMilliSec());
	}

	// ボタンの押下可能制御
	private void SetButtonEnable(bool _enabled) {
		// Affects close, info, list update and every icon's mask button together.
		if( m_btn_close != null ) m_btn_close.isEnabled = _enabled;
		if( m_btn_info != null ) m_btn_info.isEnabled = _enabled;
		if( m_btn_update_orb != null ) m_btn_update_orb.isEnabled = _enabled;
		m_item_icon_button_list.ForEach( (ibtn)=>ibtn.SetButtonEnable(_enabled) );
	}


	// 内部クラス ////////////////////////////
	public class IconButton
	{
		/// <summary>
		/// IconButton owns one cloned grid item: its IconItem, labels, sold-out marker and tap
		/// handlers, keyed by the entry's order_num.
		/// </summary>
		private const string LABEL_POSSENSSION = "Possession/Lbl1_Count";
		private const string LABEL_CONSUMPTION = "Consumption/Lbl1_Count";
		private GameObject m_go_item = null;
		private int m_import_item_id = 0;
		/// <summary>
		/// Used by UpdateLabel() to find this entry again in the cache after it changes.
		/// </summary>
		private int m_order_num = 0;

		// Button
		private UIButton 	m_mask_button = null;

		// Use IconItem
		private IconItem	m_icon = null;
		private GameClass.ItemInfo.ItemData m_item_data;

		// Label
		private UILabel m_label_possenssion = null;
		private UILabel m_label_consumption = null;
		private UILabel m_label_purchase_cnt = null;

		// SoldOut
		private GameObject m_go_soldout = null;
		/// <summary>
		/// Set by UpdateLabel; when true, a tap shows item info instead of calling the tap
		/// delegate.
		/// </summary>
		private bool m_is_soldout = false;

		// event
		private EventDelegate m_long_tap_event;
		private EventDelegate m_tap_delegate;
		private TapDelegate	m_tap_func = null;

		/// <summary>
		/// The item must contain these child paths; a missing one makes Find return null and the
		/// call throw.
		/// </summary>
		public IconButton( GameObject _go_item, TapDelegate _tap_func ) {
			m_go_item = _go_item;
			if( m_go_item != null ) {
				Transform item_trans = m_go_item.transform;
				m_label_possenssion = item_trans.Find( LABEL_POSSENSSION ).GetComponent<UILabel>();
				m_label_consumption = item_trans.Find( LABEL_CONSUMPTION ).GetComponent<UILabel>();
				m_label_purchase_cnt= item_trans.Find( "PurchaseCount/Lbl1_Count" ).GetComponent<UILabel>();
				m_go_soldout		= item_trans.Find( "Soldout" ).gameObject;
				m_mask_button		= item_trans.Find( "Mask" ).GetComponent<UIButton>();
			}
			m_tap_func = _tap_func;
			m_tap_delegate = new EventDelegate( OnTap );

			// Long press opens the detail view of the current item data unless any popup is
			// already open.
			m_long_tap_event = new EventDelegate( ()=>{
				if( PopupListManager.instance.isOpen )
				{
					return;
				}
		        // se再生、ポップアップ表示
		        SoundUtil.PlaySE_PositiveButton();
		        PopupItemInfo p = PopupListManager.instance.Open<PopupItemInfo>( m_item_data );
		        p.SetView(PopupItemInfo.eViewType.DETAIL);
			});
		}

		// properties
		public int order_num {get{return m_order_num;}}
		
		// Destroy
		public void Release() {
			// Destroys the icon and the cloned item and drops the handlers; the owner removes this
			// entry from its list.
			if( m_icon != null ) {
				GameObject.Destroy( m_icon );
				m_icon = null;
			}
			
			if( m_go_item != null ) {
				GameObject.Destroy( m_go_item );
				m_go_item = null;
			}

			m_tap_delegate = null;
			m_tap_func = null;
		}

		// Refresh
		public void SetItemData( UserTownImportItem _item ) {
			if( _item == null ){
				return;
			}
			if( m_go_item == null ) {
				return;
			}

			// Ignored for null data or after Release.
			m_import_item_id = _item.item_id;
			m_order_num = _item.order_num;

			// Icon作成
			if( m_icon == null ) {
				// The icon is created only on the first call; the item id is padded to two digits
				// in the name, so 7 gives "IconItemTown07".
				m_icon = IconItem.Create( m_go_item.transform.Find("Attach"), "IconItemTown" + m_import_item_id.ToString("D2") );
				if( m_icon != null )
				{
					UIButton ib = m_icon.GetComponent<UIButton>();
					if( ib != null )
					{
						// Giving hover and disabled the default colour keeps the icon's look
						// unchanged when hovered or disabled.
						ib.hover = ib.disabledColor = ib.defaultColor;
					}
				}
				OKUtility.SetLayerRecursive( m_icon.gameObject, "Main2D" );
			}

			// The item data's count is overwritten with the town stock before the icon displays
			// it.
			m_item_data = ServerCache.cacheGameData.itemInfo.Find( m_import_item_id );
			if( m_item_data != null )
			{
				m_item_data.count = TownUtility.GetItemNum( m_import_item_id );
				m_icon.SetData( m_item_data );
				m_icon.SetActive_Count( true, 1 );
				m_icon.SetLongPress( m_long_tap_event );
			}

			// Button
			if( m_icon != null )
			{
				m_icon.SetButtonEventSafe(m_tap_delegate);
				UIButton btn = m_icon.gameObject.GetComponent<UIButton>();
				// Both clickable objects are named after the order number, e.g. "4".
				btn.name = m_order_num.ToString();
			}

			if( m_mask_button != null ) {
				m_mask_button.name = m_order_num.ToString();
				EventDelegate.Add( m_mask_button.onClick, m_tap_delegate );
			}

			UpdateLabel( _item );
		}

		/// <summary>
		/// A sold-out entry opens its info popup; any other reports its order number to the menu.
		/// </summary>
		void OnTap() {
			if( m_is_soldout ) {
				m_long_tap_event.Execute();
				return;
			}

			if( m_tap_func != null ) {
				m_tap_func(m_order_num);
			}
		}

		public void UpdateLabel() {
			// 更新されたオブジェクトを探して、あったらラベルを更新
			UserTownImportItem target = GlobalObject.Instance.serverTownUserChache.user_town_import_items.Find( ( UserTownImportItem item ) => {
				return item.order_num == order_num;
			} );
			if( target != null ) {
				UpdateLabel( target );
			}
		}

		// Refresh label
		public void UpdateLabel( UserTownImportItem _item ) {
			if( _item == null ){
				return;
			}

			// 所持数
			if( m_label_possenssion != null ) {
				// Held count of the imported item itself.
				m_label_possenssion.text = TownUtility.GetItemNum( _item.item_id ).ToString();
			}

			// 必要数 
			if( m_label_consumption != null ) {
				// どんな数値になってもいいように文字列化してから代入
				int consumption = _item.need_item_count;
				m_label_consumption.text = consumption.ToString();
				// 必要数が足りていない場合は文字を赤で表示
				// 必要アイテムはRuckに入ってるから、Ruckの所持数から必要数確認
				int now = TownUtility.GetItemNum( _item.need_item_id );
				if( now < consumption ){
					m_label_consumption.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
				}else{
					// expからのデフォルトは白
					m_label_consumption.color = Color.white;
				}
			}

			// 購入残数
			int buyableNum = TownUtility.GetBuyRemainCount(_item.order_num);
			// Remaining purchases decide both outputs: above zero enables the mask button, exactly
			// zero shows the sold-out marker.
			if( m_label_purchase_cnt != null ) {
				m_label_purchase_cnt.text = buyableNum.ToString();
			}

			// マスクはタップ可能な時だけ出す
			if( m_mask_button != null ) {
				m_mask_button.enabled = (buyableNum>0);
			}

			// SoldOut
			m_is_soldout = ( TownUtility.GetBuyRemainCount( _item.order_num ) == 0 );
			// Sold-out state is recomputed on every label update.
			if( m_go_soldout != null ) {
				m_go_soldout.SetActive( m_is_soldout );
			}
		}

		// buttonの押下可能制御
		public void SetButtonEnable(bool _enabled) {
			// Only the mask button is toggled; the IconItem's own button is not touched here.
			if( m_mask_button != null ) m_mask_button.isEnabled = _enabled;
		}
	}

}
