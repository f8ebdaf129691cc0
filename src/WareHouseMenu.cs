/*
 * Runs the town warehouse menu. The header shows the building name and an info button. The footer
 * shows two counts with a gauge and a level-up button, and a grid below lists the stored items.
 * Update lets the base menu run first and then ticks a lazily built state machine once m_building
 * is set. INIT wires the buttons, builds everything and moves to WAIT_OPEN; the other states wait
 * on the popup held in m_open_popup_ctrl and go back to WAIT_OPEN when it closes. ResetItemList
 * tears down the item icons and reruns INIT.
 */
using UnityEngine;
using System.Collections.Generic;

public class WareHouseMenu : BaseTownMenu
{
//ボタン=========================================================================
	const string BUTTON_CLOSE = "Close";
	const string BUTTON_CLOSEPOP = "Pop/ItemList/BackGround/Close";
	const string BUTTON_BUILDING_INFO = "Header/FacilityInfo/InfoButton";
	const string LABEL_BUILDING_NAME = "Header/FacilityInfo/Lbl1_Title";
	const string BUTTON_LEVELUP = "Footer/WarehouseCount/LevelupButton";
	const string GO_LEVEL_MAX = "Footer/WarehouseCount/LevelMax";
	
	const string LABEL_RECEIPT_NUM = "Footer/WarehouseCount/Lbl1_Count";
	const string LABEL_RECEIPT_MAX = "Footer/WarehouseCount/Lbl1_Max";
	const string PATH_GAUGE = "Footer/WarehouseCount/Gauge/Back";
	/// <summary>
	/// Marker in the footer that shows when the building can level up. It is looked up in StmInit
	/// and may be null.
	/// </summary>
	Transform m_trans_levelup_true; //レベルアップ可能にあるかの確認
	const string GO_LEVELUP_TRUE = "Footer/WarehouseCount/LvUpTrue";
	const string ATTACH_ITEM_LIST = "Pop/ItemList";
	const string ATTACH_ITEM_GRID = "Pop/ItemList/Grid";
	const string GO_NONE_ITEM = "Pop/ItemList/NoneItem";
	
	const string GO_SCROLL_BAR = "Pop/ItemList/ScrollBar";
	const int PAGE_WAREHOUSE_ITEM_NUM = 8;	//一ページの表示数
	const string COPY_GRID_NAME	= "copy_grid";
	
//====================================================================================	
	//ステートマシン関連
	public enum eState{
		INIT,
		WAIT_OPEN,
		BUILDING_INFO,			//建物情報を開く
		LEVELUP_CONFIRMATION,	//レベルアップ
		LEVELUP_COMPLETE,		//レベルアップ演出
		}
		
	StateMachine<eState> m_sm;

	/// <summary>
	/// Pairs each created icon with the storage record it shows, so that ResetItemList can destroy
	/// every icon it made.
	/// </summary>
	class ItemIconData{
		public GameObject go_icon;
		public GameClass.UserTownStorageItem warehouse_item;
		public ItemIconData(GameObject _go, GameClass.UserTownStorageItem _item)
		{
			go_icon		= _go;
			warehouse_item	= _item;
		}
	}
	
	List<ItemIconData> m_item_icon_data = new List<ItemIconData>(); //アイテム情報
	
	TownUtility.eLevelupType levelupType
	{
		// Fixed value: every level-up query and popup in this menu uses the receipt-count type.
		get { return TownUtility.eLevelupType.RECEIPT_NUM; }
	}

	//--------------------------------------
	//ステートマシン
	StateMachine<eState> stateMachine
	{
		get{
			if(m_sm == null){
				m_sm = new StateMachine<eState>(eState.INIT);
				m_sm.Add(eState.INIT, 		StmInit, null, null, null, null);
				m_sm.Add(eState.WAIT_OPEN, StmWaitOpen, null, null, null, null);
				m_sm.Add(eState.BUILDING_INFO, StmBuildingInfo, null, null, null, null);
				m_sm.Add(eState.LEVELUP_CONFIRMATION, StmLevelupConfirmation, null, null, null, null);
				m_sm.Add(eState.LEVELUP_COMPLETE, StmLevelupComplete, null, null, null, null);
			}
			return m_sm;
		}
	}
	
//===================================================================

	protected override void Update()
	{
		base.Update();
		
		// Nothing runs until a building is set, because StmInit reads the building's static and
		// user data.
		if(m_building == null)
		{
			return;
		}
		
		stateMachine.ExecUpdate();
	}

//=================================================================
	void StmInit()
	{
		UIButton button;
		//×ボタン設定
		button = trans.FindChild(BUTTON_CLOSE).gameObject.GetComponent<UIButton>();
		// Each EventDelegate here calls a method by name on this object. The two close buttons
		// call a method named Close, and the others call TapInfoBuilding and TapButtonLevelup.
		// Renaming any of these methods breaks the wiring without a compile error.
		EventDelegate.Add( button.onClick, new EventDelegate(this, BUTTON_CLOSE) );

		button = trans.FindChild(BUTTON_CLOSEPOP).gameObject.GetComponent<UIButton>();
		EventDelegate.Add( button.onClick, new EventDelegate(this, BUTTON_CLOSE) );

		//情報ボタンの設定
		button = trans.FindChild(BUTTON_BUILDING_INFO).gameObject.GetComponent<UIButton>();
		EventDelegate.Add( button.onClick, new EventDelegate(this, "TapInfoBuilding") );
		
		//レベルアップボタンの設定
		button = trans.FindChild(BUTTON_LEVELUP).gameObject.GetComponent<UIButton>();
		EventDelegate.Add( button.onClick, new EventDelegate(this, "TapButtonLevelup") );
		
		//建物名の設定
		string building_name = m_building.staticBuilding.name;
		UILabel label = trans.FindChild(LABEL_BUILDING_NAME).gameObject.GetComponent<UILabel>();
		label.text = building_name;
		
		// Despite the local names, GetTownItemNum fills Lbl1_Count and GetBuildingReceipt fills
		// Lbl1_Max. The gauge is the first value over the second, so 6 and 24 give 0.25.
		int receipt_max = TownUtility.GetTownItemNum();
		label = trans.FindChild(LABEL_RECEIPT_NUM).gameObject.GetComponent<UILabel>();
		label.text = receipt_max.ToString();
		
		int receipt_num = TownUtility.GetBuildingReceipt(m_building.staticBuilding.id, 0);
		label = trans.FindChild(LABEL_RECEIPT_MAX).gameObject.GetComponent<UILabel>();
		label.text = receipt_num.ToString();
		
		m_trans_levelup_true = trans.Find(GO_LEVELUP_TRUE);
		
		//ゲージの設定
		UISprite sprite_gauge = trans.FindChild(PATH_GAUGE).GetComponent<UISprite>();
		sprite_gauge.fillAmount = (float)receipt_max / (float)receipt_num;
		
		LoadCommonUi();
		
		//アイテムの格納するデータを取得
		List<GameClass.UserTownStorageItem> user_town_storage_items = TownUtility.GetTownItemList();
		
		int itemcount = user_town_storage_items.Count;
		if(itemcount == 0){
		//アイテムが無い場合
			trans.FindChild(GO_NONE_ITEM).gameObject.SetActive(true);
		}else{
		//アイテムがある場合
			IconItem.LoadFrame();
			GameObject grid_child 		= trans.FindChild(ATTACH_ITEM_GRID).gameObject;

			for(int i = 0; i < user_town_storage_items.Count; ++i){
				// For each stored record, the master item data takes this record's count before
				// the icon is built from it. Icon names pad the id to two digits, so 7 gives
				// IconItemTown07.
				GameClass.ItemInfo.ItemData item_master = ServerCache.cacheGameData.itemInfo.Find(user_town_storage_items[i].item_id);
				item_master.count = user_town_storage_items[i].item_count;
				//アイテムの作成
				IconItem icon = IconItem.Create(grid_child.transform, "IconItemTown"+user_town_storage_items[i].item_id.ToString("D2") );
				icon.SetData(item_master);
				icon.SetActive_Count(true, user_town_storage_items[i].item_count);
				// icon and item_master are declared inside the loop, so each closure keeps its own
				// item. A tap opens the sale confirmation and a long press opens the detail view;
				// both are ignored while any popup is open.
				icon.SetButtonEventSafe( new EventDelegate( delegate() {
					if (PopupListManager.instance.isOpen) return;
					SoundUtil.PlaySE_PositiveButton();
					PopupItemSellConfirmation popup = PopupListManager.instance.Open<PopupItemSellConfirmation>(icon);
					popup.InitTownItemSale(this);
				}));
				icon.SetLongPress( new EventDelegate(delegate()
				{
					if (PopupListManager.instance.isOpen) return;
					SoundUtil.PlaySE_PositiveButton();
					var popupItemInfo = PopupListManager.instance.Open<PopupItemInfo>(item_master);
					popupItemInfo.SetView(PopupItemInfo.eViewType.DETAIL);
				}));
			
				m_item_icon_data.Add( new ItemIconData(icon.gameObject, user_town_storage_items[i]) );
				OKUtility.SetLayerRecursive( icon.gameObject, "Main2D" );
			}
			grid_child.GetComponent<UIGrid>().Reposition();
			
			//スクロールを可能にするための設定
			if(user_town_storage_items.Count > 15){
				grid_child.GetComponent<UIScrollView>().enabled = true;
				trans.FindChild(GO_SCROLL_BAR).gameObject.SetActive(true);
			}
			
		}
		
		//建設が可能であるかを見る
		if(false == TownUtility.CheckTownBuildingLevelup(m_building.staticBuilding.id, m_building.userBuilding.level, levelupType))
		{
			trans.FindChild(BUTTON_LEVELUP).gameObject.SetActive(false);
			trans.FindChild(GO_LEVEL_MAX).gameObject.SetActive(true);
		}
		//-LevelUp中-//
		CheckLevelupBuilding();
		
		stateMachine.ChangeState(eState.WAIT_OPEN);
	}
	
	void StmWaitOpen()
	{
		// Repositions the grid on every update. Destroy takes effect at the end of the frame, so
		// icons removed by ResetItemList still count during the reposition in StmInit. Repeating
		// it here lets the grid close those gaps.
		GameObject grid_child 		= trans.FindChild(ATTACH_ITEM_GRID).gameObject;
		grid_child.GetComponent<UIGrid>().Reposition();
		return;
	}
	
	void StmBuildingInfo()
	{
		if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) 
		{
			stateMachine.ChangeState(eState.WAIT_OPEN);
		}
	}
	
	void StmLevelupConfirmation()
	{
		// Stays in this state while the open popup is not a level-up popup or has not reached
		// LEVEL_UP_COMPLETE. Once it has, the completion popup replaces it.
		PopupTownBuildingLevelup confirm_popup = m_open_popup_ctrl as PopupTownBuildingLevelup;
		if(confirm_popup!=null)
		{
			if(confirm_popup.townBuildingLevelupState != PopupTownBuildingLevelup.eTownBuildingLevelup.LEVEL_UP_COMPLETE)
			{
				return;
			}
			//完了ダイアログを開く
			m_open_popup_ctrl = OpenLevelupComplete(levelupType);
			
			stateMachine.ChangeState(eState.LEVELUP_COMPLETE);
		}
	}
	
	void StmLevelupComplete()
	{
		if( PopupControllerUtil.IsClosed(m_open_popup_ctrl) )
		{
			// Refreshes the button, labels and gauge for the new level before returning to
			// WAIT_OPEN.
			CheckLevelupBuilding();
			stateMachine.ChangeState(eState.WAIT_OPEN, false);
		}
	}
	
	public void ResetItemList(){
		//表示している要素を削除し、ロードし直します
		foreach(ItemIconData data in m_item_icon_data)
		{
			Destroy(data.go_icon);
		}
		m_item_icon_data.Clear();
		//アイテムがないという表示を消す
		trans.FindChild(GO_NONE_ITEM).gameObject.SetActive(false);
		
		// StmInit rebuilds every icon from the current storage list and calls EventDelegate.Add on
		// the buttons again, then returns to WAIT_OPEN.
		StmInit();
	}
	
	//========================================================
	//レベルアップ
	void TapInfoBuilding()
	{
		// Taps are ignored once the menu is closing.
		if(isClosing) return;
		SoundUtil.PlaySE_PositiveButton();
		m_open_popup_ctrl = OpenBuildingInfo();
		stateMachine.ChangeState(eState.BUILDING_INFO);
	}
	
	void TapButtonLevelup()
	{
		if(isClosing) return;
		SoundUtil.PlaySE_PositiveButton();
		// The sound plays before this check, so a tap blocked by an open popup still clicks.
		if (PopupListManager.instance.isOpen) return;
		//情報を開く
		m_open_popup_ctrl = OpenLevelup(levelupType);
		
		stateMachine.ChangeState(eState.LEVELUP_CONFIRMATION);
	}
	
	void CheckLevelupBuilding()
	{
		GameObject btn_levelup = trans.FindChild(BUTTON_LEVELUP).gameObject;
		//レベルが最大まで上がっているかどうか調べる
		int level_max = TownUtility.GetBuildingLevelMax(m_building.staticBuilding.id, levelupType);
		
		//レベルが最大の場合
		if(m_building.userBuilding.level == level_max){
			btn_levelup.gameObject.SetActive(false);
			trans.FindChild(GO_LEVEL_MAX).gameObject.SetActive(true);
		}else{
		//レベルがまだ最大でない場合
			btn_levelup.gameObject.SetActive(true);
			trans.FindChild(GO_LEVEL_MAX).gameObject.SetActive(false);
		}
		
		//レベルもしくは価値を文字で表す
		int receipt_max = TownUtility.GetTownItemNum();
		UILabel label = trans.FindChild(LABEL_RECEIPT_NUM).gameObject.GetComponent<UILabel>();
		label.text = receipt_max.ToString();
		
		int receipt_num = TownUtility.GetBuildingReceipt(m_building.staticBuilding.id, 0);
		label = trans.FindChild(LABEL_RECEIPT_MAX).gameObject.GetComponent<UILabel>();
		label.text = receipt_num.ToString();
		
		//受取枚数のゲージを表す
		UISprite sprite_gauge = trans.FindChild(PATH_GAUGE).GetComponent<UISprite>();
		sprite_gauge.fillAmount = (float)receipt_max / (float)receipt_num;
		
		//-LevelUp可能先の確認-//
		if(m_trans_levelup_true != null){
			// This two-argument check takes buildingId, not the static id used in the other
			// queries here.
			m_trans_levelup_true.gameObject.SetActive( TownUtility.CheckTownBuildingLevelup(m_building.buildingId, levelupType) );
		}
	}
	
	class ResultUserBuilding{
		public GameClass.UserTown user_town;
		public GameClass.UserTownBuilding[] user_town_buildings;
		public string result = string.Empty;

		public ResultUserBuilding(){
		}
	}
}
