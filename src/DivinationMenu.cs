/*
 * Lets the player pick two owned arcana items as exchange sources and one arcana item as the
 * target, then sends the exchange to the server and shows the reward. SetBuilding builds two
 * source slots and one target slot as SelectableIcon objects, plus one ListIcon per arcana item.
 * Tapping a slot marks it selected and opens the item list; tapping an enabled list entry copies
 * that item into the selected slot. m_selected_item_idx is shared by all tap handlers: source
 * slots use 0 and 1, the target slot uses TARGET_ITEM_IDX_OFFSET, and INVALID_ITEM_IDX means no
 * slot is selected. Confirming the change moves the state machine from STAND_BY through
 * REQ_CONNECT and DIRECTION_CHANGE back to STAND_BY, refreshing counts and dropping slot choices
 * that no longer fit.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 占い
/// </summary>
public class DivinationMenu : BaseTownMenu
{
	/// <summary>
	/// UIオブジェクト情報.
	/// </summary>
	private readonly TownUtility.UiObjectInfo[] UI_OBJECT_INFO = {
		new TownUtility.UiObjectInfo("btnClose", typeof(UIButton), "Pop/Close"),
		new TownUtility.UiObjectInfo("btnChange", typeof(UIButton), "Pop/ButtonChange"),
		new TownUtility.UiObjectInfo("btnInfo", typeof(UIButton), "Header/FacilityInfo/InfoButton"),
		new TownUtility.UiObjectInfo("lblCaption", typeof(UILabel), "Header/FacilityInfo/Lbl1_Title"),
		new TownUtility.UiObjectInfo("transItemListBg", typeof(Transform), "Pop/ItemList/BackGround"),
		new TownUtility.UiObjectInfo("gridItemList", typeof(UIGrid), "Pop/ItemList/List/Grid"),
		new TownUtility.UiObjectInfo("maskClose", typeof(UIButton), "Close"),
	};

	/// <summary>
	/// オブジェクト参照用コンテナ.
	/// </summary>
	private TownUtility.UiObjectContainer m_ui_objects = new TownUtility.UiObjectContainer();

	/// <summary>
	/// ステート.
	/// </summary>
	private enum eState
	{
		STAND_BY = 0,   //!< 待機中

		CONFIRMATION,   //!< 確認中

		REQ_CONNECT,    //!< 通信状態に移行
		DIRECTION_CHANGE,   //!< 演出中
	}

	//! ステートマシン.
	private StateMachine<eState> m_sm = new StateMachine<eState>(eState.STAND_BY);

	/// <summary>
	/// 待機中か
	/// </summary>
	private bool isStandBy
	{
		get { return m_sm.stateCur == eState.STAND_BY; }
	}

	/// <summary>
	/// リストアイコン	管理クラス
	/// </summary>
	public class ListIcon
	{
		/// <summary>
		/// Icon created under the list grid and destroyed by Release.
		/// </summary>
		private IconItem m_icon_item;				//!< メインUIアイコン.
		private GameClass.ItemInfo.ItemData m_item_data;	//!< アイテム情報.
		private OnTapFunc m_on_tap_ev;				//!< プッシュ時コールバック登録.

		/// <summary>
		/// Position in m_arcana_list and m_arcana_datas, passed back to the tap callback so the
		/// menu can look the entry up.
		/// </summary>
		private int m_idx = -1;                 //!< 自身のインデックス
		/// <summary>
		/// Zero or negative: minus one for each source slot holding this same item, so the count
		/// check sees what would be left once those slots are spent.
		/// </summary>
		private int m_disp_cnt_ofs = 0;         //!< 消費予定数(表示用)
		/// <summary>
		/// Holding limit for the item's type from TownUtility.GetItemMax; stays 1 until SetItemData
		/// receives non-null data.
		/// </summary>
		private int m_have_max = 1;             //!< 所持上限


		/// <summary>
		/// Kept as fields so SetEnableTap can swap the icon's button action between the select
		/// event and the detail event.
		/// </summary>
		private EventDelegate m_TapEvent;       //!< タップ時のイベント.
		private EventDelegate m_LongTapEvent;   //!< ロングタップ時のイベント.


		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public ListIcon(int _idx, Transform _parent, OnTapFunc _tapFunc)
		{

			// With no parent, the icon, events and callback stay unset, and every method that
			// touches m_icon_item skips its work.
			if (_parent == null) {
				return;
			}

			// ボタンイベント登録.
			m_TapEvent = new EventDelegate(OnTap);

			// 神秘効果ダイアログ表示
			m_LongTapEvent = new EventDelegate( () =>
			{
				// A long press is ignored while any popup list dialog is open, so the detail
				// window never stacks on another dialog.
				if (PopupListManager.instance.isOpen)
				{
					return;
				}

				SoundUtil.PlaySE_PositiveButton();
				//! 効果ウィンドウを生成.
				PopupListManager.instance.Open<PopupItemInfo>(m_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
			});

			// アイコン生成.
			m_idx = _idx;
			m_icon_item = IconItem.Create(_parent, "SelectIcon");
			m_on_tap_ev = _tapFunc;
			// ボタンイベント登録.
			m_icon_item.SetButtonEventSafe(m_TapEvent);
			// The long-press handler reads m_item_data when it fires, so it shows the data from
			// the latest SetItemData call.
			m_icon_item.SetLongPress(m_LongTapEvent);
			// レイヤー設定.
			OKUtility.SetLayerRecursive(m_icon_item.gameObject, "Main2D");
		}

		/// <summary>
		/// アイテムデータ.
		/// </summary>
		public GameClass.ItemInfo.ItemData itemData
		{
			get { return m_item_data; }
		}

		/// <summary>
		/// 開放処理.
		/// </summary>
		public void Release()
		{
			if (m_icon_item != null) {
				Object.Destroy( m_icon_item.gameObject );
				m_icon_item = null;
			}
		}

		/// <summary>
		/// アイテムデータ設定.
		/// </summary>
		public void SetItemData(GameClass.ItemInfo.ItemData _itemData)
		{
			// Null data is ignored, so the previous item and limit stay in place.
			if (_itemData == null){
				return;
			}

			m_item_data = _itemData;
			m_have_max = TownUtility.GetItemMax(m_item_data.item_type);

			if (m_icon_item != null) {
				m_icon_item.SetData(m_item_data);
			}
		}

		/// <summary>
		/// アイテムの数だけ設定
		/// </summary>
		public void SetItemCnt(GameClass.ItemInfo.ItemData _itemData)
		{
			if (_itemData == null){
				return;
			}

			if (m_icon_item != null) {
				// Only the count label changes; m_item_data and m_have_max keep what SetItemData
				// stored.
				m_icon_item.SetActive_Count(true, _itemData.count);
			}
		}

		/// <summary>
		/// タップ操作の設定.
		/// </summary>
		public void SetEnableTap(bool _enable)
		{
			if (m_icon_item != null)
			{
				// Disabling does not remove the button action but replaces it with the long-press
				// event. A tap on a masked icon then opens the item detail instead of calling back
				// into the menu, and the mask overlay gives the disabled look.
				if (_enable)
				{
					m_icon_item.SetButtonEventSafe(m_TapEvent);
				}
				else
				{
					m_icon_item.SetButtonEventSafe(m_LongTapEvent);
				}

				m_icon_item.SetActive_Mask(!_enable);
			}
		}

		/// <summary>
		/// チェックして可否設定
		/// </summary>
		public void SetEnableTapByChecking(List<int> _selectedIds, List<int> _ignoreIds, bool _checkUpper = false)
		{
			// An entry is enabled only when it has data, its count after the offset does not hit
			// the limit being checked, and its id is not in _ignoreIds. Only the count check turns
			// the label red.
			bool enable = true;

			if (m_item_data == null)
			{
				enable = false;
			}

			bool countEnable = true;

			// チェック域
			if (enable)
			{
				// 選択状態のアイコンと同じアイテムの場合、消費予定数を加算
				m_disp_cnt_ofs = 0;
				// Example: the count is 2 and the other source slot holds the same id, giving
				// offset -1 and 1 left, so the entry stays enabled. With a count of 1 the result
				// is 0, and the entry is disabled and red.
				for (int _i = 0, _max = _selectedIds.Count; _i < _max; ++_i)
				{
					if (_selectedIds[_i] == m_item_data.item_id)
					{
						--m_disp_cnt_ofs;
					}
				}

				// 所持数のチェック
				if (CheckHaveOver(_checkUpper, m_disp_cnt_ofs))
				{
					countEnable = false;
					enable = false;
				}
			}

			// 除外域
			if (enable && 0 < _ignoreIds.Count)
			{
				// Excluded ids disable the entry but leave the count white, because countEnable is
				// not touched here.
				if (_ignoreIds.Contains(m_item_data.item_id))
				{
					enable = false;
				}
			}

			// リストアイコン全体のタップ設定
			SetEnableTap(enable);

			// 所持数の文字色
			SetCountColor(countEnable ? Color.white : Color.red);
		}

		/// <summary>
		/// 所持数上限・下限のチェック
		/// </summary>
		public bool CheckHaveOver(bool _checkUpper = false, int _offset = 0)
		{
			// Requires m_item_data to be set. Upper mode is true only when the adjusted count
			// equals m_have_max, and lower mode only when it equals zero. For example, with limit
			// 5, a count of 5 in upper mode returns true and a count of 4 returns false.
			int cnt = m_item_data.count + _offset;
			return (_checkUpper && cnt == m_have_max) || (!_checkUpper && cnt == 0);
		}

		/// <summary>
		/// 所持数の文字色を変更
		/// </summary>
		public void SetCountColor(Color _color)
		{
			if (m_icon_item != null)
			{
				m_icon_item.Set_CountColor(_color);
			}
		}

		/// <summary>
		/// タップ時のコールバック.
		/// </summary>
		private void OnTap()
		{
			if (m_on_tap_ev != null)
			{
				m_on_tap_ev(m_idx);
			}
		}
	}

	/// <summary>
	/// 選択可能アイコン 管理クラス
	/// </summary>
	public class SelectableIcon
	{
		//! UIオブジェクト情報.
		private readonly TownUtility.UiObjectInfo[] UI_OBJECT_INFO = {
			new TownUtility.UiObjectInfo("goAttach", typeof(GameObject), "Attach"),
			new TownUtility.UiObjectInfo("goSelect", typeof(GameObject), "Select"),
			new TownUtility.UiObjectInfo("btnSelect", typeof(UIButton), "ButtonSelect"),
		};

		//! メインUIアイコン.
		private IconItem m_icon_item;
		//! アイテム情報.
		private GameClass.ItemInfo.ItemData m_item_data;
		//! プッシュ時コールバック登録.
		private OnTapFunc m_on_tap_ev;
		//! オブジェクト参照用コンテナ.
		private TownUtility.UiObjectContainer m_ui_objects = new TownUtility.UiObjectContainer();

		//! インデックス
		private int m_idx = -1;
		//! アイテム一覧のインデックス
		private int m_list_idx = -1;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public SelectableIcon(int _idx, GameObject _gobj, OnTapFunc _onTapFunc)
		{
			if (_gobj == null) {
				return;
			}

			// インデックス保存
			m_idx = _idx;
			GameObject root = _gobj;

			// Looks up Attach, Select and ButtonSelect by paths relative to the slot's own root.
			m_ui_objects.Setup(root.transform, UI_OBJECT_INFO);
			// 選択時のコールバック登録
			m_on_tap_ev = _onTapFunc;

			// ボタンイベント登録.
			UIButton btn_select = m_ui_objects.GetObject<UIButton>("btnSelect");
			// Both the slot button and the created icon call OnTap, so a tap on either one selects
			// the slot.
			if (btn_select != null){
				btn_select.onClick.Add(new EventDelegate(OnTap));
			}

			//! アイコン生成
			GameObject attach = m_ui_objects.GetObject<GameObject>("goAttach");
			// The icon lives under Attach, which is hidden here and shown again by SetItemData
			// only while the slot holds data.
			if (attach != null){
				m_icon_item = IconItem.Create(attach.transform, "ArcanaIcon");
				// ボタンイベント登録.
				m_icon_item.SetButtonEventSafe(new EventDelegate(OnTap));

				// ロングプレス
				m_icon_item.SetLongPress(new EventDelegate( () =>
				{
					// Opens the detail for the slot's current m_item_data, read when the press
					// fires.
					SoundUtil.PlaySE_PositiveButton();
					//! 効果ウィンドウを生成.
					PopupListManager.instance.Open<PopupItemInfo>(m_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
				}));

				// レイヤー設定.
				OKUtility.SetLayerRecursive(m_icon_item.gameObject, "Main2D");

				// 制御対象を非表示に
				attach.SetActive(false);
			}
		}

		/// <summary>
		/// 自身のインデックス
		/// </summary>
		public int idx
		{
			get {
				return m_idx;
			}
		}
		/// <summary>
		/// リストのインデックス
		/// </summary>
		public int listIdx
		{
			get {
				return m_list_idx;
			}
		}
		/// <summary>
		/// 有効かどうか(Null じゃない)
		/// </summary>
		public bool isValid
		{
			get {
				// A slot is empty when it was never filled or was cleared by SetItemData(null,
				// -1).
				return (m_item_data != null);
			}
		}
		/// <summary>
		/// アイテムデータ.
		/// </summary>
		public GameClass.ItemInfo.ItemData itemData
		{
			get { return m_item_data; }
		}

		/// <summary>
		/// 開放処理.
		/// </summary>
		public void Release()
		{
			m_ui_objects.Release();
			if (m_icon_item != null) {
				Object.Destroy( m_icon_item.gameObject );
				m_icon_item = null;
			}
		}

		/// <summary>
		/// アイテムデータ設定.
		/// </summary>
		public void SetItemData(GameClass.ItemInfo.ItemData _itemData, int _listIdx)
		{
			// Passing null with list index -1 clears the slot: Attach hides, while the icon keeps
			// its last drawn data because SetData is skipped.
			m_item_data = _itemData;
			m_list_idx = _listIdx;

			if (m_icon_item != null && m_item_data != null) {
				m_icon_item.SetData(m_item_data);
			}

			GameObject attach = m_ui_objects.GetObject<GameObject>("goAttach");
			if (attach != null) {
				attach.SetActive(isValid);
			}
		}

		/// <summary>
		/// 選択中かどうか
		/// </summary>
		public void SetSelect(bool _select)
		{
			GameObject selGobj = m_ui_objects.GetObject<GameObject>("goSelect");
			if (selGobj != null) {
				selGobj.SetActive(_select);
			}
		}

		/// <summary>
		/// インデックスから選択中かどうかを判定
		/// </summary>
		public void ChangeSelectByIdx(int _idx)
		{
			// Source slots have idx 0 or 1 and the target slot has TARGET_ITEM_IDX_OFFSET, so
			// calling this on each slot lights at most the one matching slot; INVALID_ITEM_IDX
			// lights none.
			SetSelect( _idx == idx );
		}

		/// <summary>
		/// タップ時のコールバック.
		/// </summary>
		private void OnTap()
		{
			if (m_on_tap_ev != null) {
				m_on_tap_ev(m_idx);
			}
		}
	}

	/// <summary>
	/// プッシュ時コールバック.
	/// </summary>
	public delegate void OnTapFunc(int _idx);

	/// <summary>
	/// 変換の対象とするアイテム数
	/// </summary>
	private const int SOURCE_ITEM_NUM = 2;
	/// <summary>
	/// 交換目標アイテム用のインデックスとしてリストインデックスに足すオフセット
	/// </summary>
	private const int TARGET_ITEM_IDX_OFFSET = 100;
	/// <summary>
	/// アイテム選択の初期状態
	/// </summary>
	private const int INVALID_ITEM_IDX = -1;

	/// <summary>
	/// 変換目標アイテム
	/// </summary>
	private SelectableIcon m_target_item;

	/// <summary>
	/// 変換可能アイテムのリスト
	/// </summary>
	private List<ListIcon> m_arcana_list = new List<ListIcon>();
	/// <summary>
	/// 変換元アイテム
	/// </summary>
	private SelectableIcon[] m_src_items = new SelectableIcon[SOURCE_ITEM_NUM];
	/// <summary>
	/// 現在選択されているスロットのインデックス
	/// </summary>
	private int m_selected_item_idx = INVALID_ITEM_IDX;

	/// <summary>
	/// アイテム一覧背景の開閉状態
	/// </summary>
	private bool m_is_open_bg = false;

	/// <summary>
	/// サーバー通信制御
	/// </summary>
	private ServerConnectController m_connect_ctrl;

	/// <summary>
	/// アイテム一覧背景のスケールTween
	/// </summary>
	private TweenScale m_bg_scale_twn;

	/// <summary>
	/// アイテム一覧データ
	/// </summary>
	private GameClass.ItemInfo.ItemData[] m_arcana_datas;

	/// <summary>
	/// 演出受け渡し用 獲得アイテムのアイテムID
	/// </summary>
	private int m_received_item_id;

	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void Awake()
	{
		// Registers the four state handlers. REQ_CONNECT and DIRECTION_CHANGE also get enter
		// handlers, which run as the machine enters those states.
		base.Awake();

		m_sm.Add(eState.STAND_BY, StmStandByUpdate);
		m_sm.Add(eState.CONFIRMATION, StmConfirmationUpdate);
		m_sm.Add(eState.REQ_CONNECT, StmConnectUpdate, _enter: StmConnectEnter);
		m_sm.Add(eState.DIRECTION_CHANGE, StmDirectionUpdate, _enter: StmDirectionEnter);

		// UI lookups resolve here, so SetBuilding can later fetch the buttons, grid and
		// background.
		m_ui_objects.Setup(trans, UI_OBJECT_INFO);
	}

	/// <summary>
	/// 建物設定.
	/// </summary>
	public override void SetBuilding( TownBuildingBase _building )
	{
		// Arcana data is fetched once here. List icon i is built from entry i, and
		// UpdateHaveItemCount later relies on that same ordering when it refetches.
		base.SetBuilding( _building );

		// アイテム一覧取得
		m_arcana_datas = TownUtility.GetItemDatasByItemType(GameClass.ItemInfo.eItemType.ARCANA);

		// ボタンイベント登録
		UIButton btn_close = m_ui_objects.GetObject<UIButton>("btnClose");
		if (btn_close != null) {
			btn_close.onClick.Add( new EventDelegate(OnTapClose) );
		}

		// The background mask shares OnTapClose with the close button.
		btn_close = m_ui_objects.GetObject<UIButton>("maskClose");
		if (btn_close != null) {
			btn_close.onClick.Add( new EventDelegate(OnTapClose) );
		}

		btn_close = m_ui_objects.GetObject<UIButton>("btnInfo");
		if (btn_close != null) {
			btn_close.onClick.Add( new EventDelegate( OnTapInfo ) );
		}

		UIButton btn_Change = m_ui_objects.GetObject<UIButton>("btnChange");
		if (btn_Change != null){
			btn_Change.onClick.Add( new EventDelegate( OnTapChange ) );
		}

		// 背景のスケールTween
		Transform trans_itemlist = m_ui_objects.GetObject<Transform>("transItemListBg");
		if (trans_itemlist != null){
			m_bg_scale_twn = trans_itemlist.GetComponent<TweenScale>();
		}

		// アイテム選択
		Transform trans = this.trans.FindChild("Pop/ChangeItem/Before");
		if (trans != null) {
			for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i) {
				// Source slots come from children Item1 and Item2 under Before and get idx 0 and
				// 1. A missing child leaves its array entry null.
				Transform sel_trans = trans.FindChild("Item" + (_i + 1).ToString());
				if (sel_trans != null) {
					m_src_items[_i] = new SelectableIcon(_i, sel_trans.gameObject, OnTapSrcItem);
				}
			}
		}

		trans = this.trans.FindChild("Pop/ChangeItem/After");
		if (trans != null) {
			Transform sel_trans = trans.FindChild("Item1");
			if (sel_trans != null) {
				// The target slot's idx is TARGET_ITEM_IDX_OFFSET, which keeps it apart from the
				// source idx values stored in m_selected_item_idx.
				m_target_item = new SelectableIcon(TARGET_ITEM_IDX_OFFSET, sel_trans.gameObject, OnTapDstItem);
			}
		}

		// アイテム一覧の生成
		UIGrid grid = m_ui_objects.GetObject<UIGrid>("gridItemList");
		if (grid != null) {
			Transform root = grid.transform;
			// One list icon per arcana entry, with the loop index as its list index. Reposition
			// then lays out the new grid children.
			for (int _i = 0, _max = m_arcana_datas.Length; _i < _max; ++_i) {
				// アイテム生成
				ListIcon item = new ListIcon(_i, root, OnTapListItem);
				item.SetItemData(m_arcana_datas[_i]);
				m_arcana_list.Add(item);
			}
			grid.Reposition();
		}

		// 建物名を表示
		UILabel txt_caption = m_ui_objects.GetObject<UILabel>("lblCaption");
		if (txt_caption != null) {
			txt_caption.text = m_building.staticBuilding.name;
		}
	}

	/// <summary>
	/// 更新.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		// 建物が設定されていない.
		if (m_building == null){
			// Until SetBuilding supplies a building, the state machine does not run.
			return;
		}

		//ステート更新.
		m_sm.ExecUpdate();
	}

	/// <summary>
	/// ステート: 待機.
	/// </summary>
	private void StmStandByUpdate()
	{
	}

	/// <summary>
	/// ステート: 確認中.
	/// </summary>
	private void StmConfirmationUpdate()
	{
		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}
	}

	/// <summary>
	/// ステート: 通信開始.
	/// </summary>
	private void StmConnectEnter()
	{
		SetButtonEnable(false);

		// リクエスト生成
		ServerManager.TownExchangeArcana.RequestParam request;
		// Each source slot sends its item with count 1, and the target slot sends its item id. All
		// three slots are read without null checks; the change button that leads here is enabled
		// only when IsEnableChangeBtn finds data in each.
		request = new ServerManager.TownExchangeArcana.RequestParam();
		ServerManager.ItemParam[] itemParams = new ServerManager.ItemParam[SOURCE_ITEM_NUM];
		for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
		{
			itemParams [_i] = new ServerManager.ItemParam (m_src_items [_i].itemData, 1);
		}
		request.src_items = itemParams;
		request.target_item_id = m_target_item.itemData.item_id;

		// 接続
		m_connect_ctrl = ServerManagerSingleton<ServerManager.TownExchangeArcana>.instance.Request(GlobalObject.Instance.user_guid, request);
		// Errors offer a retry. Retry requests a forced change to REQ_CONNECT even though that is
		// already the current state, while the OK callback returns to STAND_BY.
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		m_connect_ctrl.okFunc = () => {
			// 待機状態
			m_sm.ChangeState(eState.STAND_BY);
		};

		m_connect_ctrl.retryFunc = () => {
			// 強制的に接続状態へシフト
			m_sm.ChangeStateForce(eState.REQ_CONNECT);
		};
	}

	/// <summary>
	/// ステート: 通信接続中.
	/// </summary>
	private void StmConnectUpdate()
	{
		// 接続中かどうかの判定.
		m_connect_ctrl.Update();
		// The controller is polled once per frame, and the state holds while it is busy. When it
		// is neither busy nor successful, nothing happens here, and leaving the state rests on the
		// callbacks set in StmConnectEnter.
		if (m_connect_ctrl.isBusy){
			return;
		}

		// 接続成功.
		if (m_connect_ctrl.isEndSuccess){

			// アイテムの情報更新
			m_received_item_id = m_target_item.itemData.item_id;
			// The target id was saved just above because this call may clear the target slot,
			// after which its itemData is null. The reward popup still gets the saved id.
			UpdateHaveItemCount(true);

			// 交換ボタン更新
			UpdateExchangeBtn();

			// 演出状態にシフト
			m_sm.ChangeState(eState.DIRECTION_CHANGE);

			// Released after the change to DIRECTION_CHANGE has been requested.
			ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
		}
	}

	/// <summary>
	/// 演出状態に移動.
	/// </summary>
	private void StmDirectionEnter()
	{
		// 演出時
		PopupCommonRewardRecieve popup = PopupListManager.instance.Open<PopupCommonRewardRecieve>();
		// The reward popup becomes m_open_popup_ctrl, which StmDirectionUpdate watches so it can
		// return to STAND_BY once the popup closes.
		if (popup != null){
			m_open_popup_ctrl = popup;
			popup.SetItemDataId(m_received_item_id);
		}
	}

	/// <summary>
	/// 演出状態の更新.
	/// </summary>
	private void StmDirectionUpdate()
	{
		//! ダイアログが閉じたのを検知して待機状態へシフト
		if ( !PopupControllerUtil.IsClosed(m_open_popup_ctrl) ){
			return;
		}

		m_sm.ChangeState(eState.STAND_BY);
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	public override void Open()
	{
		// The town UI menu is switched off while this menu is open and back on in Close.
		TownManager.instance.EnableUIMenu(false);

		// After opening, the selection is cleared and counts and the change button are refreshed.
		// Slot contents are not cleared, so they carry over from the last time the menu was open.
		base.Open();

		// 選択状態の初期化
		SetSelectedItemIdx(INVALID_ITEM_IDX);
		// --- 所持数の更新
		// 所持数表示を反映
		UpdateHaveItemCount();
		// 交換ボタン更新
		UpdateExchangeBtn();
	}

	/// <summary>
	/// 終了処理.
	/// </summary>
	public override void Close()
	{
		TownManager.instance.EnableUIMenu(true);

		// The list background is folded after base.Close, so OpenListBg can play its tween again
		// next time.
		base.Close();

		// アイテム一覧を畳む
		CloseListBg();
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		// プーリングで使いまわされる前提の参照を解放
		m_bg_scale_twn = null;
		// Slots and list icons destroy the objects they created; m_ui_objects and the base class
		// are released last.
		if (m_target_item != null) {
			m_target_item.Release();
			m_target_item = null;
		}
		for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i) {
			if (m_src_items[_i] != null) {
				m_src_items[_i].Release();
				m_src_items[_i] = null;
			}
		}
		for (int _i = 0, _max = m_arcana_list.Count; _i < _max; ++_i) {
			m_arcana_list[_i].Release();
		}
		m_arcana_list.Clear();

		m_ui_objects.Release();

		base.Release();
	}

	/// <summary>
	/// とじる
	/// </summary>
	private void OnTapClose()
	{
		// Ignored while closing or while any popup list dialog is open.
		if (isClosing){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}

		//すべて開放.
		Close();
	}

	/// <summary>
	/// 効果情報
	/// </summary>
	private void OnTapInfo()
	{

		if (isClosing){
			return;
		}

		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}


		// The info popup is registered as m_open_popup_ctrl, so the other handlers wait until it
		// closes.
		PopupTownBuildingInfoSmall popup = PopupListManager.instance.Open<PopupTownBuildingInfoSmall>();
		if (popup != null){
			//ダイアログ設定.
			popup.buildingId = m_building.staticBuilding.id;
			//ダイアログ制御登録.
			m_open_popup_ctrl = popup;
		}

		SoundUtil.PlaySE_PositiveButton();
	}

	/// <summary>
	/// アイテム変換
	/// </summary>
	private void OnTapChange()
	{

		if (isClosing){
			return;
		}
		// Allowed only from STAND_BY, so a tap during the request or the reward popup does
		// nothing.
		if (m_sm.stateCur != eState.STAND_BY){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}

		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		//確認ウィンドウを開く
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, string.Empty, string.Empty);

		// With no text record, the window opens with an empty title and comment.
		s_window_text.Record record = StaticTextLoader.GetWindowText("TownConfirmChangeArcana");
		if (record != null) {
			param.title = record.title;
			param.comment = record.contents;
		}

		PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>(param);

		// Only OK moves to REQ_CONNECT; cancel just closes the window, and the state stays
		// STAND_BY. The window is registered so that other taps wait for it to close.
		if (popup != null){
			popup.SetOkButtonEvent(new EventDelegate( () => {
				// 通信
				m_sm.ChangeState(eState.REQ_CONNECT);
			}));
			//ダイアログ制御登録.
			m_open_popup_ctrl = popup;
		}
	}

	/// <summary>
	/// 選択時(変換元Icon)
	/// </summary>
	private void OnTapSrcItem(int _idx)
	{
		if (isClosing){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}

		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// The list opens and the selection changes before UpdateSelectableItemList runs, because
		// that method picks its filters from m_selected_item_idx.
		OpenListBg();
		SetSelectedItemIdx(_idx);
		UpdateSelectableItemList();
	}
	/// <summary>
	/// 選択時(交換目標Icon)
	/// </summary>
	private void OnTapDstItem(int _idx)
	{
		if (isClosing){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}

		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// Same steps as OnTapSrcItem. Here _idx is TARGET_ITEM_IDX_OFFSET, so the list is filtered
		// for the target slot.
		OpenListBg();
		SetSelectedItemIdx(_idx);
		UpdateSelectableItemList();
	}

	/// <summary>
	/// 選択時(一覧アイテム)
	/// </summary>
	private void OnTapListItem(int _idx)
	{
		if (isClosing){
			return;
		}

		//ダイアログが全て閉じていなければなにもしない.
		if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)){
			return;
		}

		//ダイアログが開いていたら何もしない.
		if (PopupListManager.instance.isOpen){
			return;
		}

		// List taps do nothing until a slot is selected.
		if (m_selected_item_idx == INVALID_ITEM_IDX) {
			return;
		}

		// Disabled entries never reach this handler, because SetEnableTap puts the long-press
		// event on their button.
		SoundUtil.PlaySE_PositiveButton();

		// 対応するスロットにセットする内容を変更
		if (m_selected_item_idx >= TARGET_ITEM_IDX_OFFSET) {
			// 交換目標
			if (m_target_item != null)
			{
				// _idx is the list index. It is stored in the slot so UpdateHaveItemCount can
				// check the same list entry after an exchange.
				m_target_item.SetItemData(m_arcana_list[_idx].itemData, _idx);
			}
		} else {
			// 変換元
			m_src_items [m_selected_item_idx].SetItemData (m_arcana_list [_idx].itemData, _idx);
		}

		// 交換ボタン更新
		UpdateExchangeBtn();
	}

	/// <summary>
	/// ボタンの操作制御
	/// </summary>
	private void SetButtonEnable( bool _enabled )
	{
	}

	/// <summary>
	/// 交換ボタンの活性状態を取得
	/// </summary>
	private bool IsEnableChangeBtn()
	{
		// The change button is enabled only when the target slot and both source slots hold data;
		// a missing slot object counts as empty.
		if (m_target_item == null || !m_target_item.isValid)
		{
			return false;
		}
		for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
		{
			if (m_src_items[_i] == null || !m_src_items[_i].isValid)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 所持数表示を更新
	/// </summary>
	private void UpdateHaveItemCount(bool _reflectSrc = false)
	{
		// アイテム一覧取得
		m_arcana_datas = TownUtility.GetItemDatasByItemType(GameClass.ItemInfo.eItemType.ARCANA);
		// Refetched entry i goes to list icon i, so the fetch must keep the same order and length
		// as when SetBuilding built the list.
		for (int _i = 0, _max = m_arcana_list.Count; _i < _max; ++_i) {
			m_arcana_list[_i].SetItemCnt(m_arcana_datas[_i]);
		}

		if (_reflectSrc)
		{
			int listIdx = -1;
			// 終わった通信成功前提の処理
			// 交換先の反映
			if (m_target_item != null)
			{
				// アイテムデータの取り直しで合わなくなったものを削除
				listIdx = m_target_item.listIdx;
				// The target slot is cleared when its list entry now sits exactly at the holding
				// limit.
				if (listIdx != -1 && m_arcana_list[listIdx].CheckHaveOver(true))
				{
					m_target_item.SetItemData(null, -1);
				}
			}
			// 変換元の反映
			for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
			{
				if (m_src_items[_i] == null) { continue; }
				// アイテムデータの取り直しで合わなくなったものを削除
				listIdx = m_src_items[_i].listIdx;
				// Counts earlier source slots holding the same list entry, so each repeat needs
				// one more unit. Example: both slots hold A and A now counts 1. Slot 0 checks 1
				// and stays; slot 1 checks 1 - 1 = 0 and is cleared. With a count of 2, both slots
				// stay.
				int minusIfSameId = 0;
				// 同じIDが複数選択されている場合に、計算ずれが発生するのを防ぐ
				if (_i > 0)
				{
					for(int _j = 0; _j < _i; ++_j)
					{
						if (listIdx == m_src_items[_j].listIdx)
						{
							++minusIfSameId;
						}
					}
				}
				// 複数選択回避も行った差分で足りない場合に削除
				if (listIdx != -1 && m_arcana_list[listIdx].CheckHaveOver(false, -minusIfSameId))
				{
					m_src_items[_i].SetItemData(null, -1);
				}
			}
			// 選択可能アイコン更新
			UpdateSelectableItemList();
		}
	}

	/// <summary>
	/// 選択中スロットのインデックスの更新
	/// </summary>
	private void SetSelectedItemIdx(int _idx)
	{
		// The same index returns early, so Open with nothing selected leaves the highlights
		// untouched.
		if (m_selected_item_idx == _idx)
		{
			return;
		}

		m_selected_item_idx = _idx;
		for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
		{
			m_src_items[_i].ChangeSelectByIdx(m_selected_item_idx);
		}
		m_target_item.ChangeSelectByIdx(m_selected_item_idx);
	}

	/// <summary>
	/// 選択可能アイテムのリストの選択可否更新
	/// </summary>
	private void UpdateSelectableItemList()
	{
		// With nothing selected there is nothing to filter, so entries keep their last enable
		// state.
		if (m_selected_item_idx == INVALID_ITEM_IDX)
		{
			return;
		}
		// 交換先と変換元どっちをいじっているか
		bool isTargetIconIndex = false;
		// 変換対象アイテム一覧
		List<int> srcIndexs = new List<int>();
		// 交換先アイテム一覧
		List<int> dstIndexs = new List<int>();
		// 交換先と変換元どっちをいじっているかの判定
		// 交換先
		if (m_selected_item_idx >= TARGET_ITEM_IDX_OFFSET) {
			// 交換先は使わないアイテム一覧の用意
			for(int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
			{
				// Editing the target: items already in a source slot are excluded, no offsets
				// apply, and the upper check disables items held at the limit.
				if(m_src_items[_i] != null && m_src_items[_i].isValid)
				{
					dstIndexs.Add(m_src_items[_i].itemData.item_id);
				}
			}
			isTargetIconIndex = true;
		}
		// 変換元
		else {
			// 変換元で使いたくないアイテムの用意
			for (int _i = 0; _i < SOURCE_ITEM_NUM; ++_i)
			{
				// Editing a source: the other source slot's item feeds the count offset, and the
				// target's item is excluded, so a source never matches the target. Example: slot 1
				// holds A and A counts 1, so editing slot 0 brings A to 0, and it is disabled and
				// red. With a count of 2, A can fill both slots.
				if (m_src_items[_i] != null && m_src_items[_i].isValid && m_src_items[_i].idx != m_selected_item_idx)
				{
					srcIndexs.Add (m_src_items[_i].itemData.item_id);
				}
			}
			// 交換先で使いたくないアイテムの用意
			if (m_target_item != null && m_target_item.isValid)
			{
				dstIndexs.Add(m_target_item.itemData.item_id);
			}
		}
		// リストアイコンに適用
		for(int _i = 0, _max = m_arcana_list.Count; _i < _max; ++_i)
		{
			// srcIndexs is passed as the selected ids and dstIndexs as the ignored ids.
			m_arcana_list[_i].SetEnableTapByChecking(srcIndexs, dstIndexs, isTargetIconIndex);
		}
	}

	/// <summary>
	/// 交換ボタンの表示状態の更新
	/// </summary>
	private void UpdateExchangeBtn()
	{
		// 交換ボタン有効フラグを取得して処理
		UIButton btn_Change = m_ui_objects.GetObject<UIButton>("btnChange");
		if (btn_Change != null)
		{
			btn_Change.isEnabled = IsEnableChangeBtn();
		}
	}

	/// <summary>
	/// アイテム一覧の背景を開く
	/// </summary>
	private void OpenListBg()
	{
		// The flag keeps a repeated open from replaying the tween; it flips even when there is no
		// tween.
		if (m_is_open_bg) { return; }

		m_is_open_bg = true;
		// scale-y :0->1
		if (m_bg_scale_twn != null) {
			// Both directions play forward with from and to swapped, so only the y scale moves
			// between 0 and 1.
			m_bg_scale_twn.from = new Vector3(1, 0, 1);
			m_bg_scale_twn.to = new Vector3(1, 1, 1);
			m_bg_scale_twn.ResetToBeginning();
			m_bg_scale_twn.PlayForward();
		}
	}
	/// <summary>
	/// アイテム一覧の背景を畳む
	/// </summary>
	private void CloseListBg()
	{
		// Mirrors OpenListBg: a repeated close is skipped, and the flag is reset so the next open
		// plays again.
		if (!m_is_open_bg) { return; }

		m_is_open_bg = false;
		// scale-y :1->0
		if (m_bg_scale_twn != null) {
			m_bg_scale_twn.from = new Vector3(1, 1, 1);
			m_bg_scale_twn.to = new Vector3(1, 0, 1);
			m_bg_scale_twn.ResetToBeginning();
			m_bg_scale_twn.PlayForward();
		}
	}
}
