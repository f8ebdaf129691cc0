/*
 * Runs the town exchange-board menu. It shows up to eight exchange slots, taken from the
 * Item1..Item8 children of a grid and each wrapped in an ExchangeItemData that switches between an
 * On view (item icon and owned count) and an Off view (countdown and update button). Selecting a
 * slot fills a pool of need-item rows cloned from a template and sets whether the trade and
 * garbage buttons are enabled. A lazily built StateMachine moves from INIT to IDLE, and taps act
 * only in IDLE and while not closing. Trade and trash taps enter server states: the enter handler
 * sends the request and the update handler polls it before going back to IDLE. Every frame, each
 * slot's countdown is ticked first, and a slot whose countdown runs out goes back to On with a
 * Replace animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExchangeBoard : BaseTownMenu
{
	//! 交換台の状態
	public enum eState
	{
		INIT = 0,			//!< 初期化待ち
		IDLE,				//!< アイドル中
		POPUP_CLOSE_WAIT,	//!< ポップアップ終了待ち

		SERVER_TRADE_RESERVE,			//!< アイテム交換予約
		SERVER_SET_EXCHANGE_FLAG,		//!< アイテム交換破棄
	}

	//! 交換アイテム描画情報
	public class ExchangeItemData
	{
		/// <summary>
		/// Per-slot view state. On shows the item, ToOff waits for the Get animation to finish, and
		/// Off shows the countdown. None is the default until SetOn or SetOff runs, and Update does
		/// nothing in None or On.
		/// </summary>
		private enum eState
		{
			None = 0,
			On,
			ToOff,
			Off,
		}

		// 現在の状態
		private eState m_state;
		/// <summary>
		/// One-based slot number matching the ItemN child it was built from. The board compares it
		/// with server order_num values.
		/// </summary>
		public int index { get { return m_index; } }
		
		private int m_index;

		// ルートトランスフォーム
		private Transform m_root_trans;

		// 現在のアイテムアイコン
		private UIButton m_icon_button;
		public GameObject   go_item_icon;

		// 交換チェックボックス
		private GameObject m_check_box_object;

		// 選択オブジェクト
		private GameObject m_select_object;

		// 「未交換」状態トランスフォーム
		private Transform m_cache_on_trans;

		// 次のアイテムについてのアニメーション
		private Animator m_animator_at_on;

		// 「交換済み」状態トランスフォーム
		private Transform m_cache_off_trans;
		// 交換可能までの残り時間
		private UILabel m_label_time_off;
		// 交換ボタン
		private UIButton m_button_update_off;
		public UIButton btnUpdateOff {  get { return m_button_update_off;  } }




		// 描画用アイテムデータ
		private IconItem m_icon_item;

		// 所持アイテム数
		private UILabel m_label_count_on;



		// 交換まで残り時間
		private int m_remain_time;
		// 交換可能時間
		private int m_enable_exchange_time;
		// 変更することが決まっているアイテムデータ
		private GameClass.UserTownExchangeItem m_cache_data;

		// コンストラクタ
		public ExchangeItemData(int _index, Transform _root_trans, EventDelegate icon_tap, EventDelegate off_update)
		{
			m_index = _index;

			m_root_trans = _root_trans;

			// With no root only the index is kept, and every view reference stays null.
			if (m_root_trans == null) { return; }

			// ON状態
			m_cache_on_trans = m_root_trans.Find("On");
			if (m_cache_on_trans != null) 
			{
				m_animator_at_on = m_cache_on_trans.GetComponent<Animator>();

				m_icon_item = IconItem.Create(m_cache_on_trans.FindChild("Attach"), "IconItemTown");
				OKUtility.SetLayerRecursive(m_icon_item.gameObject, "Main2D");

				go_item_icon = m_icon_item.gameObject;

				m_icon_button = m_icon_item.GetComponent<UIButton>();
				if (m_icon_button != null)
				{
					// TapItemIcon reads UIButton.current's name to know which slot was tapped, and
					// SetOn sets that name to the order number.
					EventDelegate.Add(m_icon_button.onClick, icon_tap);
				}

				m_label_count_on = m_cache_on_trans.FindChild("Count/Lbl1_Count").GetComponent<UILabel>();
			}

			// OFF状態
			m_cache_off_trans = m_root_trans.Find("Off");
			if (m_cache_off_trans != null) 
			{
				m_label_time_off			= m_cache_off_trans.FindChild("Time/Lbl1_Time").GetComponent<UILabel>();
				m_button_update_off			= m_cache_off_trans.FindChild("UpdateButton").GetComponent<UIButton>();

				if (m_button_update_off != null)
				{
					EventDelegate.Add(m_button_update_off.onClick, off_update);
				}
			}

            if (go_item_icon != null) 
            {
                Transform tra = go_item_icon.transform;

                // CheckBox is searched for two levels above the icon object, not under the root. A
                // missing object leaves the field null, so SetCheckBoxActivate does nothing.
                Transform check = tra.parent.parent.FindChild("CheckBox");
                if(check != null)
                {
                    m_check_box_object = check.gameObject;
                }

                Transform select = tra.Find("Pivot/Select");
                if( select != null)
                {
                    m_select_object = select.gameObject;
                }
            }
		}

		// 交換ボタンが押下可能
		public bool isEnableTradeButton								
		{												
			get														
			{ 
				// Same TownUtility check that SetCheckBox uses for the checkbox. ChangeSelectItem
				// consults it only after the time and trading checks pass.
				return TownUtility.CheckNeedItem(index); 
			} 
		}

		// 所持数が上限を超えている
		public bool isItemHaveMax									
		{												
			get														
			{ 
				return TownUtility.CheckHaveMax(index); 
			} 
		}






		// 更新
		public bool Update()
		{
			// 次のアイテム
			if (m_state == eState.Off)
			{
				return UpdateRemainTime();
			}
			// 次のアイテムに置き換え中
			else if (m_state == eState.ToOff)
			{
				// Reads layer 0, the layer PlayAnim starts clips on.
				AnimatorStateInfo state_info = m_animator_at_on.GetCurrentAnimatorStateInfo(0);
				// 「Get」アニメーションが正しく再生されていない状態だった場合、何もしない
				if (!state_info.IsName("Get")) { return false; }
				// normalizedTime reaches 1.0 when the clip's first pass ends. For example, 0.6
				// means 60% played, so the slot keeps waiting in ToOff.
				if (state_info.normalizedTime < 1.0f) { return false; }

				// 「アイテムGET」アニメーションが終了していたら、状態を遷移させる
				SetOff(m_cache_data);
				// SetOff has already copied exchangeTimeSec, so the cached item is no longer
				// needed.
				m_cache_data = null;
			}

			return false;
		}


		// 残り時間更新
		private bool UpdateRemainTime()
		{
			// Subtracts one from TownUtility's remaining seconds. If it reports 1, m_remain_time
			// becomes 0, the label shows that, and true is returned so the board unlocks the slot.
			m_remain_time = TownUtility.GetRemainTimeSec(m_enable_exchange_time) - 1;
			if (m_label_time_off != null) 
			{
				m_label_time_off.text = TownUtility.ConvTimeString( m_remain_time );
			}

			if (m_remain_time <= 0) 
			{
				return true;
			}

			return false;
		}

		// 日付けが変わった時
		public void Release()
		{
			// Destroys only the item icon. The slot root and its On and Off views stay.
			UnityEngine.GameObject.Destroy(go_item_icon);
			go_item_icon = null;
		}


		// AT_ON状態設定
		public void SetOnSelf()
		{
			// Reloads this slot's data from TownUtility by index rather than using a caller's
			// copy.
			SetOn(TownUtility.GetExchangeItem(index));
		}

		// AT_ON状態設定
		public void SetOn(GameClass.UserTownExchangeItem _item_data)
		{	
			// Besides swapping views, this reactivates the root, because UpdateExchangeItemData or
			// SetActivate may have hidden it.
			m_state = eState.On;
            
			// ON状態アクティブ
			if (m_cache_on_trans != null)
			{
				m_cache_on_trans.gameObject.SetActive(true);
			}
			// OFF状態非アクティブ
			if (m_cache_off_trans != null)
			{
				m_cache_off_trans.gameObject.SetActive(false);
			}

			// ルートをアクティブにする
			if (m_root_trans != null)
			{
				m_root_trans.gameObject.SetActive(true);
			}
			// 更新ボタンの非活性化
			if (m_button_update_off != null)
			{
				m_button_update_off.isEnabled = false;
			}
            
			// マスターデータを参照し、描画を更新する
			GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(_item_data.item_id);

			if (m_icon_item != null)
			{
				m_icon_item.SetData(item_data);
				// The lambda reads m_icon_item.itemData when pressed, so the popup shows whatever
				// item SetData assigned last.
				m_icon_item.SetLongPress( new EventDelegate( () => {
					SoundUtil.PlaySE_PositiveButton();
					PopupItemInfo popup = PopupListManager.instance.Open<PopupItemInfo>(m_icon_item.itemData, null);
					popup.SetView(	PopupItemInfo.eViewType.DETAIL	);
				}));

				// The icon badge shows item_count from the exchange entry, while m_label_count_on
				// below shows how many the user owns.
				m_icon_item.SetActive_Count( true, _item_data.item_count );
			}

			if (m_icon_button != null)
			{
				// The button's name carries the order number as text, and TapItemIcon parses it
				// back into the selection.
				m_icon_button.name = _item_data.order_num.ToString();
			}

			if (m_label_count_on != null)
			{
				m_label_count_on.text = TownUtility.GetItemNum(_item_data.item_id).ToString();
			}

			// Idle状態でアニメーション再生
			PlayAnim("ItemIdle");
		}

		// OFF状態設定
		public void SetOff(GameClass.UserTownExchangeItem _item_data)
		{
			// Entered directly when the server reports the slot as exchanged, or from Update once
			// the Get animation ends.
			m_state = eState.Off;

			// ON状態非アクティブ
			if (m_cache_on_trans != null)
			{
				m_cache_on_trans.gameObject.SetActive(false);
			}
			// OFF状態アクティブ
			if (m_cache_off_trans != null)
			{
				m_cache_off_trans.gameObject.SetActive(true);
			}
			// 更新ボタンの活性化
			if (m_button_update_off != null)
			{
				m_button_update_off.isEnabled = true;
			}

			m_enable_exchange_time = _item_data.exchangeTimeSec;

			// Refreshes the label right away so the countdown is visible before the next frame's
			// Update.
			UpdateRemainTime();
		}

		// OFFへの遷移状態設定
		private void SetToOff(GameClass.UserTownExchangeItem _item_data)
		{
			// The On view stays visible until Update sees the Get animation finish, then SetOff
			// uses this cached data.
			m_state = eState.ToOff;

			m_cache_data = _item_data;

			// 更新ボタンの活性化
			if (m_button_update_off != null)
			{
				m_button_update_off.isEnabled = true;
			}
		}

		// 交換実行をリクエスト
		public void RequestExchange()
		{
			// Only starts the animation. The slot's state is not changed here.
			PlayAnim("Get");
		}

		// 破棄実行をリクエスト
		public void RequestTrash()
		{
			PlayAnim("Get");
			// Data is fetched after the trash request succeeds, so it carries the entry's new
			// exchange time.
			SetToOff(TownUtility.GetExchangeItem(index));
		}

		// 交換アイテム変更リクエスト「Replace」
		public void RequestReplace()
		{
			PlayAnim("Replace");
		}

		// アニメーション再生
		private void PlayAnim(string key)
		{
			if (m_animator_at_on != null)
			{
				// Restarts the named state from its beginning on layer 0, even if that state is
				// already playing.
				m_animator_at_on.Play(key, 0, 0.0f);
			}
		}

		// アクティベート
		public void SetActivate(bool activate)
		{
			if (m_root_trans != null)
			{
				m_root_trans.gameObject.SetActive(activate);
			}
		}

		// チェックボックスのアクティベート
		public void SetCheckBoxActivate( bool activate )
		{
			if( m_check_box_object != null )
			{
                m_check_box_object.SetActive(activate);
			}
		}

		// 選択オブジェクトのアクティベート
        public void SetSelectActivate( bool activate )
        {
            if( m_select_object != null )
            {
                m_select_object.SetActive(activate);
            }
        }
	}

	// 交換必要アイテム描画情報
	private class NeedItemData
	{
		private GameObject m_go_root;
		private GameClass.ItemInfo.ItemData m_item_data;
		private IconItem m_icon;

		// アイコンの取り付け先
		private Transform m_cache_attach_trans;
		/// <summary>
		/// Despite its name, SetTargetItemData writes the user's owned count of the need item into
		/// this label.
		/// </summary>
		private UILabel m_label_count_consumption;

		// 必要数
		private UILabel m_label_count_count;

		// コンストラクタ
		public NeedItemData(GameObject _go_need_item)
		{
			m_go_root = _go_need_item;
		}

		public void SetActivate(bool activate)
		{
			if (m_go_root != null)
			{
				m_go_root.SetActive(activate);
			}
		}

		public void SetTargetItemData( GameClass.UserTownExchangeItem _target_item_data )
		{
			// Without a root or target entry the row keeps its previous icon and labels.
			if (m_go_root == null || _target_item_data == null) { return; }

			// A need item missing from the master item list also leaves the row unchanged.
			m_item_data = ServerCache.cacheGameData.itemInfo.Find(_target_item_data.need_item_id);
			if (m_item_data == null) { return; }

			Transform tra = m_go_root.transform;

			// The icon and its long-press handler are created on first use only, then reused on
			// later calls.
			if (m_icon == null) 
			{
				if(m_cache_attach_trans == null)
				{
					m_cache_attach_trans = tra.FindChild("Attach");
				}

				m_icon = IconItem.Create(m_cache_attach_trans, "IconItemTown");
				// Reads the m_item_data field when pressed, so a reused row opens details for the
				// latest assigned item.
				m_icon.SetLongPress( new EventDelegate( () => {
					SoundUtil.PlaySE_PositiveButton();
					PopupItemInfo popup = PopupListManager.instance.Open<PopupItemInfo>(m_item_data, null);
					popup.SetView(	PopupItemInfo.eViewType.DETAIL	);
				}));

				OKUtility.SetLayerRecursive(m_icon.gameObject, "Main2D");
			}

			if (m_icon != null)
			{
				m_icon.SetData(m_item_data);
			}

			// need_item_cnt is the owned amount and now_consumption_cnt is the amount the exchange
			// requires.
			int need_item_cnt = TownUtility.GetItemNum(_target_item_data.need_item_id);
			int now_consumption_cnt = _target_item_data.need_item_count;

			if(m_label_count_consumption == null)
			{
				m_label_count_consumption = tra.FindChild("Count/Lbl1_Consumption").GetComponent<UILabel>();
			}

			if( m_label_count_consumption != null	)
			{
				m_label_count_consumption.text = need_item_cnt.ToString();
				
				// White unless the user owns fewer than required. Owning 2 of a required 5 uses
				// TEXT_COLOR_ON_RUCK_MATERIAL, and owning 5 of 5 stays white.
				Color text_color = Color.white;
				
				// 色の決定
				if( need_item_cnt < now_consumption_cnt )
				{
					text_color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
				}

				m_label_count_consumption.color = text_color;
			}

			if(m_label_count_count == null)
			{
				m_label_count_count = tra.FindChild("Count/Lbl1_Count").GetComponent<UILabel>();
			}

			if(m_label_count_count != null)
			{
				m_label_count_count.text = now_consumption_cnt.ToString();
			}
		}

		// 日付けが変わった時
		public void Release()
		{
			// Destroys both the row root and the icon, clearing each reference so a second call
			// does nothing.
			if (m_go_root != null)
			{
				GameObject.Destroy(m_go_root);
				m_go_root = null;
			}

			if(m_icon != null)
			{
				GameObject.Destroy(m_icon.gameObject);
				m_icon = null;
			}
		}
	}

	/// <summary>
	/// CreateExchangeItemData searches Item1..Item8 up to this limit, and UpdateExchangeItemData
	/// hides list entries from loop_cnt up to it.
	/// </summary>
	private const int EXCHANGE_ITEM_NUM_MAX	= 8;	//!< レベルに関係なく交換台が取り扱える最大数
	
	[SerializeField]
	private UIButton m_garbage_button;				//!< ゴミ箱ボタン

	[SerializeField]
	private UIButton m_trade_button;				//!< 交換ボタン
	
	[SerializeField]
	private GameObject m_go_exchange_item_grid;			//!< 交換アイテムルート

	[SerializeField]
	private GameObject m_go_need_item_grid;			//!< 必要アイテムのグリッド

	/// <summary>
	/// Slot indices start at 1, so 0 highlights no slot. Open restores this value when the menu
	/// reopens.
	/// </summary>
	private int m_selected_order_num;				//!< 選択している交換アイテム順

	private StateMachine<eState> m_sm;				//!< ステートマシン

	private Transform m_cache_trans_need_item;
	private UIGrid m_grid_need_item;				//!< ここに必要アイテムを入れる
	private GameObject m_go_need_item_original;		//!< アイテムオリジナル

	/// <summary>
	/// UpdateExchangeItemData indexes this list by order_num - 1, which matches slot numbers only
	/// when every ItemN child was found.
	/// </summary>
	private List<ExchangeItemData> m_exchange_item_data_list = new List<ExchangeItemData>();	//!< アイテム交換ボードで表示する番重の描画データ
	private List<NeedItemData> m_need_item_data_list = new List<NeedItemData>();	//!< アイテム交換ボードで表示する必要アイテムの描画データ

	private TownBuildingExchangeItem m_exchange_building;

	private ServerConnectController m_connect_ctrl;
	
	// ステートマシーン
	private StateMachine<eState> stateMachine	
	{
		get
		{
			// Built on first access, so the machine starts in INIT the first time Update reaches
			// ExecUpdate.
			if( m_sm == null )
			{
				m_sm = new StateMachine<eState>( eState.INIT );
				m_sm.Add( eState.INIT,					StmInitUpdate);
				m_sm.Add( eState.IDLE,					StmIdleUpdate );
				m_sm.Add( eState.POPUP_CLOSE_WAIT,		StmPopupCloseWaitUpdate );

				// The two nulls skip the middle handlers. The last argument is the enter handler
				// that sends each server request.
				m_sm.Add( eState.SERVER_TRADE_RESERVE,		StmServerTradeReserveUpdate, null, null, StmServerTradeReserveEnter );
				m_sm.Add( eState.SERVER_SET_EXCHANGE_FLAG,	StmServerSetExchangeFlagUpdate, null, null, StmServerSetExchangeFlagEnter );
			}

			return m_sm;
		}
	}

	// 開けれるかどうか
	protected override bool isEnableOpen
	{
		get
		{
			// True only after INIT has finished and no popup or server request is pending.
			return m_sm.stateCur == eState.IDLE;
		}
	}

	//----------------------------------------------

	// Update
	protected override void Update()
	{
		// Countdowns tick before the building check, so slot timers run even before a building is
		// set.
		base.Update();

		// 残り時間更新
		UpdateRemainTime();

		// BuildingIDが無い場合は更新をスキップ
		if (m_building == null) { return; }

		stateMachine.ExecUpdate();
	}

	// ステートアップデート
	private void StmInitUpdate()
	{
		// Item1 under the need-item grid is kept as the template that ChangeSelectItem clones rows
		// from.
		if( m_go_need_item_grid != null )
		{
			m_cache_trans_need_item			= m_go_need_item_grid.transform;
			m_go_need_item_original		= m_cache_trans_need_item.Find("Item1").gameObject;
			m_grid_need_item			= m_go_need_item_grid.GetComponent<UIGrid>();
		}

		// Slot wrappers are created once, on the first frame that has a building.
		CreateExchangeItemData();

		// 描画初期化
		stateMachine.ChangeState( eState.IDLE );
	}

	// アイドル状態
	private void StmIdleUpdate()
	{

	}

	// ポップアップ終了待ち
	private void StmPopupCloseWaitUpdate()
	{
		if( PopupControllerUtil.IsClosed( m_open_popup_ctrl ) )
		{
			stateMachine.ChangeState( eState.IDLE );
		}
	}
	
	// ステートエンター
	private void StmServerTradeReserveEnter()
	{
		// Sends the reserve request for the selected order number. From the error dialog, OK
		// returns to IDLE, and Retry forces this state again so this handler sends a new request.
		m_connect_ctrl = ServerManager.SetTownExchangeItemReserved.instance.Request(GlobalObject.Instance.user_guid, m_selected_order_num);
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		m_connect_ctrl.okFunc = ( () => { 
			stateMachine.ChangeState( eState.IDLE );
		});
		m_connect_ctrl.retryFunc = ( () => {
			stateMachine.ChangeStateForce( eState.SERVER_TRADE_RESERVE );
		});
	}

	// サーバーへのアイテム交換予約リクエストの結果待ち
	private void StmServerTradeReserveUpdate()
	{
		// The controller is polled each frame. Nothing happens until it stops being busy and
		// reports success.
		m_connect_ctrl.Update();

		// 通信中
		if(m_connect_ctrl.isBusy){ return; }

		// 通信成功時
		if(m_connect_ctrl.isEndSuccess)
        {
			// アイテム交換ボード描画の更新
			ExchangeItemData data = m_exchange_item_data_list.Find(p => p.index == m_selected_order_num );
			if (data != null)
			{
				// アイテム交換リクエストを出す
				data.RequestExchange();
			}

            // On success the slot plays Get, the menu closes, and the building starts the exchange
            // for the same order number before the controller is released.
            SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_EXCHANGE_COMPLETE );

			// 交易メニューを閉じる
			_Close();

			m_exchange_building.StartExchange(m_selected_order_num);

			ServerConnectControllerUtil.ReleaseSafe( m_connect_ctrl );

			stateMachine.ChangeState( eState.IDLE );
        }
	}


	// ステートエンター
	private void StmServerSetExchangeFlagEnter()
	{
		// Same pattern as the trade request, but sets the exchange flag used for discarding the
		// selected slot's item.
		m_connect_ctrl = ServerManager.SetExchangeItemFlag.instance.Request(GlobalObject.Instance.user_guid, m_selected_order_num);
		m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
		m_connect_ctrl.okFunc = ( () => { 
			stateMachine.ChangeState( eState.IDLE );
		});
		m_connect_ctrl.retryFunc = ( () => {
			stateMachine.ChangeStateForce( eState.SERVER_SET_EXCHANGE_FLAG );
		});
	}


	// サーバーへ破棄のリクエストを送る
	private void StmServerSetExchangeFlagUpdate()
	{
		// Unlike the trade state there is no busy check. Only isEndSuccess is tested each frame.
		m_connect_ctrl.Update();

		// 通信成功時
		if(m_connect_ctrl.isEndSuccess)
        {
            // アイテム交換ボード描画の更新
            ExchangeItemData data = m_exchange_item_data_list.Find(p => p.index == m_selected_order_num );
			if (data != null)
			{
				// Success plays two effects, then RequestTrash moves the slot through Get into
				// ToOff, and selection resets to 0.
				SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_DUMP_EXCHANGE );
                SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_THROW_AWAY );

				// アイテム破棄リクエストを出す
				data.RequestTrash();
            }

            // 捨てたら一番左を選択する
            ChangeSelectItem(0);

            stateMachine.ChangeState( eState.IDLE );


			ServerConnectControllerUtil.ReleaseSafe( m_connect_ctrl );
        }
	}
	
	// 表示開始
	public override void Open()
	{
		// 他のメニュが開かれていても閉じておく
		TownManager.instance.EnableUIMenu(false);

		// Refreshing the slots disables both buttons. The ChangeSelectItem call at the end
		// re-enables them for the previous selection.
		base.Open();
		UpdateExchangeItemData();

		// 開く音再生
		SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_TAP_EXCHANGE );

		SetCheckBox();

		ChangeSelectItem(m_selected_order_num);
	}

	// 交換台設定
	public override void SetBuilding( TownBuildingBase _building )
	{	
		base.SetBuilding( _building );

		// The as-cast yields null for other building types, and ChangeSelectItem and the trade
		// success path call methods on this field.
		m_exchange_building = _building as TownBuildingExchangeItem;
	}

	// アイテム交換の入れ替え
	public void ReplaceItem(int _order_num)
	{
		// 一応更新しておくか
		UpdateExchangeItemData();

		// Data is refreshed first so the slot already shows its new item when the Replace
		// animation plays.
		ExchangeItemData data = m_exchange_item_data_list.Find(p => p.index == _order_num );
		if (data != null)
		{
			// 入れ替えアニメーションをリクエスト
			data.RequestReplace();
		}
	}

	// アイテム交換の入れ替え管理処理
	public void RequestUpdateDisplay()
	{
		// Resets the selection to 0, which clears every highlight and recomputes both buttons.
		ChangeSelectItem( 0 );
	}


	////////////////////////////////////


	// 現在所持できるアイテムの最大数を描画する
	private void CreateExchangeItemData()
	{
		if (m_exchange_item_data_list.Count == 0)
		{
			// Runs only while the list is empty. Tap handlers are bound by method name through
			// EventDelegate.
			for (int i = 1; i <= EXCHANGE_ITEM_NUM_MAX; ++i) 
			{
				Transform item_tra = m_go_exchange_item_grid.transform.FindChild("Item"+ i);

				if(item_tra != null)
				{
					m_exchange_item_data_list.Add(
						new ExchangeItemData( i, item_tra, new EventDelegate(this, "TapItemIcon"), new EventDelegate(this, "TapNextExchangeItem")));
				}
			}
		}
	}

	// 交換リストを描画更新する
	private void UpdateExchangeItemData()
	{
		// いったん非アクティブにしておく
		foreach(var needitemdata in m_need_item_data_list)
		{
			needitemdata.SetActivate(false);
		}

		// 交換アイテムリストをコピー
		List<GameClass.UserTownExchangeItem> exchange_list = new List<GameClass.UserTownExchangeItem>();
		// Copies the cached server list so the sort below leaves the cache's order unchanged.
		exchange_list.AddRange(GlobalObject.Instance.serverTownUserChache.user_town_exchange_items);

		// 念のためソートしておく
		exchange_list.Sort((a, b) =>
		{
			// Ascending by order_num, so entries for one slot sit next to each other.
			return a.order_num - b.order_num;
		});

		// 基本的なデータ表示			
		// アクティブになる回数
		int loop_cnt = 0;
		// Several entries can share an order_num, one per need item, and only the first drives the
		// slot. With orders 1, 1, 2, slots 1 and 2 are set once each and loop_cnt ends at 2.
		for (int i = 0, max = exchange_list.Count; i < max; ++i)
		{
			GameClass.UserTownExchangeItem exchange_info = exchange_list[i];
			if( exchange_info == null ){ continue; }

			// 既にアクティブがされている。何もしない
			if( loop_cnt >= exchange_info.order_num ){ continue; }

			// アクティブになる回数を記録
			loop_cnt = exchange_info.order_num;
					
			// 交換アイテムボードで表示するアイテムデータ
			ExchangeItemData item_data = m_exchange_item_data_list[loop_cnt - 1];

			if( item_data == null ){ continue; }

			// 一度はアクティブになる
			item_data.SetActivate( true );

			// 現在交換中ならOff状態にする
			if( TownUtility.isExchanged( exchange_info ) ) 
			{
				// Entries TownUtility reports as exchanged show the countdown, and all others show
				// the item.
				item_data.SetOff(exchange_info);
			}
			// 未交換ならON状態にする
			else											{ 
				item_data.SetOn(exchange_info);
			}
		}

		// 一番最初がOrder「1」でなかったら、その前は非アクティブにしておく。順番をしっかり表示させる。
		int first_order = exchange_list[0].order_num;
		// Hides slots before the first order. For example, a first_order of 3 hides list indices 0
		// and 1, which are slots 1 and 2.
		if (first_order > 1)
		{
			for (int nonactive = 0; nonactive < first_order-1; ++nonactive)
			{
				ExchangeItemData item_data = m_exchange_item_data_list[nonactive];

				if( item_data != null )
				{
					item_data.SetActivate( false );
				}
			}
		}

		// 次のアイテムからは非表示にしていく
		for (int i = loop_cnt; i < EXCHANGE_ITEM_NUM_MAX; ++i)
		{
			// Hides slots after the last order seen. With loop_cnt 5, list indices 5 to 7 (slots 6
			// to 8) are hidden.
			ExchangeItemData exchange_item_data = m_exchange_item_data_list[i];
			if( exchange_item_data != null )
			{
				exchange_item_data.SetActivate( false );
			}			
		}

		// OFF状態ののみチェックボックスを表示する仕様
		SetCheckBox();

		// Both buttons stay off until ChangeSelectItem sets them from the selection.
		m_garbage_button.isEnabled = false;
		m_trade_button.isEnabled = false;

	}

	// 交換アイテム描画でのチェックボックス設定
	private void SetCheckBox()
	{
		foreach(var exchangeItem in m_exchange_item_data_list)
		{
			// 交換リストにある材料アイテムを持っているかどうかを入れる
			exchangeItem.SetCheckBoxActivate(TownUtility.CheckNeedItem(exchangeItem.index));
		}
	}

	// インデックスの変更
	private void ChangeSelectItem( int index )
	{
		// Highlights only the slot whose index equals the new selection.
		m_selected_order_num = index;

		foreach(var exchangeItem in m_exchange_item_data_list)
		{
			exchangeItem.SetSelectActivate(exchangeItem.index == m_selected_order_num);
		}

		bool isEnableTrade = false;
		bool isEnableTrash = false;

		// 必要アイテム描画
		List<GameClass.UserTownExchangeItem> cache_item = GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.FindAll(itm => itm.order_num == index);

		if( cache_item != null && cache_item.Count > 0 )
		{
			// アイテムの描画数が足りていない時は作る
			if(m_need_item_data_list.Count < cache_item.Count)
			{
				// The pool grows by the shortfall. With 1 row and 3 entries, 2 clones are made,
				// and rows are never removed, only hidden.
				for(int i = 0, max = cache_item.Count - m_need_item_data_list.Count; i < max; ++i)
				{
                    GameObject cache_go = GameObject.Instantiate( m_go_need_item_original ) as GameObject;
                    cache_go.SetActive(true);
                    Common.GoSetParent( cache_go, m_cache_trans_need_item.gameObject );
                    m_need_item_data_list.Add( new NeedItemData( cache_go ) );
				}
			}

			for(int j = 0, max = m_need_item_data_list.Count; j < max; ++j)
			{
					// 対象の交換アイテム情報
					if(j < cache_item.Count)
					{
						m_need_item_data_list[j].SetActivate(true);
						m_need_item_data_list[j].SetTargetItemData( cache_item[j] );
					}
					// 対象ではない渋ったアイテム情報
					else
					{
						m_need_item_data_list[j].SetActivate(false);
					}
			}

			// 交換して良い時間なら押せる
			isEnableTrash = TownUtility.isReserveWait(cache_item[0]);

			// 表示させている交換アイテムの描画
			ExchangeItemData data = m_exchange_item_data_list.Find(o => o.index == m_selected_order_num );
			// Trade needs the reserve-wait check, no exchange already running on the building, and
			// the need-item check, in that order. During a tutorial it is forced on.
			if (data != null)
			{
				// チュートリアル中以外はアクティブか確認する
				isEnableTrade = TownUtility.isReserveWait(cache_item[0]) && !m_exchange_building.IsTrading();
				if (isEnableTrade) 
				{
					isEnableTrade = data.isEnableTradeButton;
				}
				
				if( UITutorialManager.IsPlaying())
				{
					isEnableTrade = true;
				}
			}
			
		}
		// アイテム描画
		else
		{
			for(int j = 0, max = m_need_item_data_list.Count; j < max; ++j)
			{
				m_need_item_data_list[j].SetActivate(false);
			}
		}

		if(m_grid_need_item != null)
		{
			// Lays out the grid again after rows were shown or hidden, so visible rows have no
			// gaps.
			m_grid_need_item.Reposition();
		}

		if( m_garbage_button != null)
		{
			m_garbage_button.isEnabled = isEnableTrash;
		}

		if( m_trade_button != null)
		{
			m_trade_button.isEnabled = isEnableTrade;
		}
	}

	// OFFで時間表示を更新する
	private void UpdateRemainTime()
	{
		// 交換アイテムで、OFF状態なら残り時間表示の更新を行う
		for (int i = 0, max = m_exchange_item_data_list.Count; i < max; ++i)
		{
			// 交換可能に戻ったら、解除扱いにする
			if (m_exchange_item_data_list[i].Update() == false) { continue; }

			// 交換アイテム変更のポップアップを強制的に閉じる
			if (!PopupControllerUtil.IsClosed(m_open_popup_ctrl)) 
			{
				// Reached only when a slot's countdown hit zero. A change-item popup open for that
				// same slot is closed, because the slot goes back to On below.
				PopupTownBoardChangeItem popup = m_open_popup_ctrl as PopupTownBoardChangeItem;
				if (popup != null)
				{
					if (popup.order_num == m_exchange_item_data_list[i].index) 
					{
						popup.Close();
						m_open_popup_ctrl = null;
					}
				}
			}

			// アイテム交換ボード描画の更新
			m_exchange_item_data_list[i].SetOnSelf();
			// 入れ替えアニメーションをリクエスト
			m_exchange_item_data_list[i].RequestReplace();
		}
	}

	// 閉じる
	public void TapClose()
	{
		_Close();
	}

	// 閉じる
	private void _Close()
	{
		// 町のメニューを有効にする
		TownManager.instance.EnableUIMenu(true);
		
		// 閉じる
		Close();
	}

	// 戻るボタン
	public override bool OnPushBackButton()
	{
		// Returns false when the menu is not open, leaving the back press unhandled here.
		if( !isOpened )
		{
			return false;
		}
		
		_Close();
		
		return true;
	}

	// アイテム交換リクエストを出す
	public void TapExchangeItem()
	{
		// 閉じる最中はタップを蹴る処理を普遍的に入れておく
		if( isClosing ){ return; }

		// アイドル状態以外は処理を受け付けない
		if( m_sm.stateCur != eState.IDLE ){ return; }

		// The reserve request is the default. During a tutorial the capacity check below is
		// skipped.
		eState eNext = eState.SERVER_TRADE_RESERVE;

		if(!UITutorialManager.IsPlaying())
		{
			// 所持数が上限を超えている場合、ポップアップを表示させる
			ExchangeItemData exchange_item_data = m_exchange_item_data_list.Find( p => p.index == m_selected_order_num );
			// At capacity an OK-only warning opens and the next state becomes POPUP_CLOSE_WAIT, so
			// no reserve request is sent and the board returns to IDLE once the popup closes.
			if (exchange_item_data != null && exchange_item_data.isItemHaveMax)
			{		
				// アイテムデータの取得
				GameClass.UserTownExchangeItem exchange_item = GlobalObject.Instance.serverTownUserChache.user_town_exchange_items.Find( itm => itm.order_num == m_selected_order_num);

				// ステートを変更する
				eNext = eState.POPUP_CLOSE_WAIT;
				
				// 警告画面描画
				PopupCommonWindow.CommonWindowParam param_item_have_max = new PopupCommonWindow.CommonWindowParam(
					PopupCommonWindow.eButtonType.OK_ONLY,
					string.Empty,
					string.Empty);

				param_item_have_max.title = StaticTextLoader.GetCommonTextByKey("TownExchange_ItemMaxTitle");

				// メッセージを取ってくる
				string message = StaticTextLoader.GetCommonTextByKey("TownExchange_ItemMaxMsg");

				// アイテムデータがある場合はアイテム名を埋め込む
				if (exchange_item != null) 
				{
					// The item's name is inserted into the message through string.Format.
					message = string.Format(message , exchange_item.item_name);
				}				

				param_item_have_max.comment = message;

				// ポップアップ表示
				m_open_popup_ctrl = PopupListManager.instance.Open<PopupCommonWindow >(param_item_have_max, null);
			}
		}

		SoundUtil.PlaySE_PositiveButton();

		m_sm.ChangeState( eNext );
	}

	// ゴミ箱ボタンがタップされた
	public void TapGarbage()
	{
		// 閉じる最中はタップを蹴る処理を普遍的に入れておく
		if( isClosing ){ return; }
		
		// アイドル状態以外は処理を受け付けない
		if( m_sm.stateCur != eState.IDLE ){ return; }
		
		// Sends the discard request for the slot selected now, which may be 0 if nothing is
		// selected.
		SoundUtil.PlaySE_PositiveButton();

		// サーバーへアイテム破棄リクエストを送る
		stateMachine.ChangeState( eState.SERVER_SET_EXCHANGE_FLAG );
	}

	// 建物情報タップ
	public void TapBuildingInfo()
	{
		// 閉じる最中はタップを蹴る処理を普遍的に入れておく
		if( isClosing ){ return; }
		
		// アイドル状態以外は処理を受け付けない
		if( m_sm.stateCur != eState.IDLE ){ return; }

		SoundUtil.PlaySE_PositiveButton();

		// The popup's controller is awaited in POPUP_CLOSE_WAIT before taps are accepted again.
		OpenBuildingInfo();
		
		stateMachine.ChangeState( eState.POPUP_CLOSE_WAIT );
	}

	// 交換アイテム情報表示のタップ
	public void TapItemIcon()
	{
		// 閉じる最中はタップを蹴る処理を普遍的に入れておく
		if( isClosing ){ return; }
		
		// アイドル状態以外は処理を受け付けない
		if( m_sm.stateCur != eState.IDLE ){ return; }
		
		// Parsing the button name, which SetOn set to the order number, throws a FormatException
		// if the name is not numeric.
		SoundUtil.PlaySE_PositiveButton();

		// アイテムを押した時にインデックスの変更
		int index = System.Int32.Parse(UIButton.current.gameObject.name);
		ChangeSelectItem( index );
	}

	// 次の交換アイテムへの変更ボタンのタップ
	public void TapNextExchangeItem()
	{
		// 閉じる最中はタップを蹴る処理を普遍的に入れておく
		if( isClosing ){ return; }
		
		// アイドル状態以外は処理を受け付けない
		if( m_sm.stateCur != eState.IDLE ){ return; }
		
		// 対象のデータを取得
		ExchangeItemData data = m_exchange_item_data_list.Find(p => p.btnUpdateOff == UIButton.current);
		// Finds the slot by matching the pressed button against each slot's Off-view update
		// button.
		if(data == null) { return; }

		SoundUtil.PlaySE_PositiveButton();

		// デフォルトで番重に答えられるように描画する
		PopupTownBoardChangeItem popup = PopupListManager.instance.Open<PopupTownBoardChangeItem>();
		if( popup != null )
		{
			// The popup is stored so the countdown loop can close it if this slot unlocks while it
			// is open.
			popup.Init( this, data.index );
			m_open_popup_ctrl = popup;
		}
		
		// Popup閉じ待ちとする
		stateMachine.ChangeState( eState.POPUP_CLOSE_WAIT );
	}
}
