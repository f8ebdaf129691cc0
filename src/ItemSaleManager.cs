/*
 * Shows the owned items of one item group as icons in a grid, and opens the sell-confirmation,
 * item-info and sort popups from them. Load waits for global standby, loads the icon frame and
 * sets LOAD_WAIT, where LoadWait builds the list through DrawItemLsit. DrawItemLsit rebuilds every
 * icon from the server cache, filtered by m_ViewItemGroup, and then calls Sort. Tab presses change
 * the group and rebuild, and the static ResetItemIcon lets other code rebuild through the instance
 * stored in Awake. Every handler that opens a popup first checks CanOpenPopup against the parent
 * popup found in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アイテム売却管理クラス
/// </summary>
public class ItemSaleManager : AbstractPartyManager
{
	/// <summary>
	/// These must equal the GameObject names of the tab buttons, because OnSelectTab switches on
	/// UIButton.current.name.
	/// </summary>
	private const string TAB_GROWTH_NAME = "PowerUp";
	private const string TAB_SOUL_NAME = "Soul";
	private const string TAB_TOWN_NAME = "Town";
	private const string TAB_OTHER_NAME = "Other";

	/** シングルトンインスタンス */
	private	static ItemSaleManager _instance = null;

	/** アイテムグリッド */
	[SerializeField] private UIGrid m_grid = null;
	
	/** アイテムなしオブジェクト */
	[SerializeField] private GameObject m_none_item_obj = null;

	/** 売却ボタン当たり判定 */
	[SerializeField] private BoxCollider m_sale_button_collider = null;

	/** リセットボタン当たり判定 */
	[SerializeField] private BoxCollider m_reset_button_collider = null;

	/** 合計売却金額 */
	[SerializeField] private UILabel m_total_selling_price = null;

	/** 合計売却数 */
	[SerializeField] private UILabel m_total_selling_num = null;

	/** ソートボタンラベル */
	[SerializeField] private UILabel m_sort_button_label = null;
	/** 表示しているアイテムグループ */
	private GameClass.ItemInfo.eITEM_GROUP m_ViewItemGroup = GameClass.ItemInfo.eITEM_GROUP.GROWTH;

	/// <summary>
	/// Parent of the tab buttons; OnSelectTab walks its children and shows the "Select" child only
	/// on the child whose name matches the pressed button.
	/// </summary>
	[SerializeField] private GameObject m_group_type_btn_obj = null;

	/** アイコンアイテムリスト */
	private List<IconItem> m_icon_item_list = new List<IconItem>();

	/// <summary>
	/// The popup that contains this screen, found once in Awake and passed on by CanOpenPopup.
	/// </summary>
	private PopupController m_parent_popup = null;

	//==============================================================
	/**
	 * MonoBehaviour Function
	 */
	private void Awake()
	{
		// Stored for the static ResetItemIcon; OnDestroy clears it again, so ResetItemIcon then
		// does nothing.
		_instance = this;

		m_parent_popup = PopupListManager.FindParentPopup( transform );
	}

	/**
	 * デストラクタ相当.
	 */
	void OnDestroy()
	{
		// Releases the frame that Load loaded.
		IconItem.UnloadFrame();
		IconItemCount.Unload();

		_instance = null;

		GlobalObject.RequestGC();
	}

	/**
	 * Updateは1フレーム毎に1回呼び出されます.
	 */
	protected override void Update ()
	{
		base.Update ();
	}

	/** 
	 * 通信開始.
	 */
	protected override void Load()
	{
		//各類ロード待ち.
		if(GlobalObject.Instance.isStandby == false){
			// Returns before base.Load and before the state change, so LOAD_WAIT is only reached
			// once isStandby is true.
			return;
		}

		base.Load();

		// フレームの読み込み
		IconItem.LoadFrame();

		m_state = eState.LOAD_WAIT;
	}


	/**
	 * ロード待機.
	 */
	protected override void LoadWait()
	{
		base.LoadWait();

		//アイテムの表示を行う.
		DrawItemLsit();
	}

	/**
	 * アイテムリストの表示を行う.
	 * タブを切り替えるボタンから呼ばれることもあるので、
	 * 細心の注意を払いながらメモリリークを引き起こさないこと！
	 */
	public void DrawItemLsit(){

		// Both the list and the grid children are emptied before the rebuild, so a repeated call
		// from a tab change or ResetItemIcon keeps no icons from the earlier build.
		m_icon_item_list.Clear();

		NGUITools.DestroyChildren(m_grid.transform);

		for(int ii = 0 ; ii < ServerCache.cacheGameData.itemInfo.userItems.Length; ii++){

			GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.userItems[ii];

			if( item_data.count <= 0 ) {//持ってないアイテムは対象外.
				continue;
			}

			if( m_ViewItemGroup != item_data.item_group ) {//表示中のアイテムグループ以外は対象外.
				continue;
			}

			//アイコンアイテム作成.
			IconItem icon_item = IconItem.Create( m_grid.transform, "ItemIcon" );

			//アイテムセット.
			icon_item.SetData( item_data );

			//レアリティの表示.
			icon_item.SetActive_Rarity( true, 0 );
			//所持数の表示.
			icon_item.SetActive_Count( true, null );

			if (icon_item.itemData.item_group == GameClass.ItemInfo.eITEM_GROUP.SOUL) {
				//魂アイテムならレアリティを表す魂アイコンをつける
				icon_item.SetActive_RaritySoulIcon ( true, 0 );
			}
			//売却価格が０以上ならボタンのイベントをつける.
			if ( item_data.sale_price > 0 ) {
				// Only icons with a positive sale price react to a tap; icons priced at zero or
				// below get a mask and no tap event.
				icon_item.SetButtonEvent( new EventDelegate( new EventDelegate.Callback(OnClickSelectItem) ) );
			}
			else {
				icon_item.SetActive_Mask( true );
			}

			//ロングプレスイベントの登録.
			EventDelegate ed = new EventDelegate( this, "IconLongPressEvent" );
			// The long-press delegate is bound by method name, so its first parameter is filled
			// here with this icon's item data, which IconLongPressEvent later receives.
			ed.parameters[0].value = icon_item.itemData;
			icon_item.SetLongPress( ed );

			// Puts the new icon and all its children on the grid's layer.
			OKUtility.SetLayerRecursive( icon_item.gameObject, m_grid.gameObject.layer );

			//リストに登録.
			m_icon_item_list.Add( icon_item );
		}

		// Reorders the grid children to the user's saved sort setting and lays them out before the
		// scroll position is reset.
		Sort();

		//スクロール位置を最上位に.
		m_grid.transform.parent.GetComponent<UIScrollView>().ResetPosition();

		//アイテムが無かったら表示を切り替える.
		m_none_item_obj.SetActive( 0 >= m_icon_item_list.Count );
	}

	/**
	 * 'アイテム選択' ボタンを押した時に呼ばれます.
	 */
	public void OnClickSelectItem(){

		//現在開けるか確認.
		if(CanOpenPopup() == false){
			return;
		}

		//SE:ポジティブボタン.
		SoundUtil.PlaySE_PositiveButton();
		
		// The IconItem is read from the pressed button's GameObject; without a current button or
		// an IconItem on it, nothing opens, though the sound has already played.
		if( UIButton.current == null ) {
			return;
		}

		//MEMO:売却ボタンにアタッチしてあるのでGetから始める.
		IconItem icon_item = UIButton.current.GetComponent<IconItem>();

		if( icon_item == null ) {
			return;
		}

		//売却確認ポップアップを開く.
		PopupListManager.instance.Open<PopupItemSellConfirmation>( icon_item );
	}

	/**
	 * アイテム長押しイベント
	 * @param	_item_data	アイテムのデータ
	 */
	private void IconLongPressEvent( GameClass.ItemInfo.ItemData _item_data ){

		//現在開けるか確認.
		if(CanOpenPopup() == false){
			return;
		}

		//SE:ポジティブボタン.
		SoundUtil.PlaySE_PositiveButton();

		//アイテム情報ポップアップを開く.
		PopupListManager.instance.Open<PopupItemInfo>( _item_data ).SetView(PopupItemInfo.eViewType.DETAIL);
	}

	/**
	 * アイテムを並び替え
	 */
	private void Sort(){

		//ソートと再配置を行う.
		foreach ( IconItem icon in UnitItemReduction.SortItem( m_icon_item_list, ServerCache.cacheGameData.userConfig.sort_item ) ) {
			// Moving each sorted icon to the last sibling slot in turn leaves the children in sort
			// order: for sorted C, A, B, first C goes last, then A after it, then B, giving C, A,
			// B.
			icon.transform.SetSiblingIndex( m_grid.transform.childCount - 1 );
		}
		// Lays out the grid by the new sibling order.
		m_grid.Reposition();

		// The label is optional; when it is unassigned, only the reorder happens.
		if(m_sort_button_label)
		{
			m_sort_button_label.text = UnitItemReduction.GetParameterName( ServerCache.cacheGameData.userConfig.sort_item );
		}
	}

	/**
	 *' × ' ボタンを押した時に呼ばれます
	 */
	public void OnPressClose()
	{
		//SE:ネガティブボタン.
		SoundUtil.PlaySE_NegativeButton();

		// コンテンツ選択シーンへ
		BootLoader.SceneBoot( BootLoader.Scenes.SelectContent );
	}

	/**
	 * 'ソート' ボタンを押した時に呼ばれます.
	 */
	public void OnPressContentsChangeButton(){

		//現在開けるか確認.
		if(CanOpenPopup() == false){
			return;
		}

		//SE:ポジティブボタン.
		SoundUtil.PlaySE_PositiveButton();

		//ソートポップアップオープン&コールバック接続.
		PopupListManager.instance.Open<PopupSortItem>( null, new EventDelegate( Sort ) );
	}

	/**
	 * アイテムの表示をリセットする
	 * 静的version
	 */
	public static void ResetItemIcon(){
		// Null when no ItemSaleManager is alive, and the call then does nothing.
		if( _instance == null ) {
			return;
		}

		_instance.DrawItemLsit();
	}

	/**
	 * 各タブボタンを押した時に呼ばれます.
	 */
	public void OnSelectTab()
	{
		//現在開けるか確認.
		if(CanOpenPopup() == false){
			return;
		}

		//SE:ポジティブボタン.
		SoundUtil.PlaySE_PositiveButton();

		if( UIButton.current == null ) {
			return;
		}

		// A button name that matches no case leaves the group unchanged, which ends in the early
		// return below.
		GameClass.ItemInfo.eITEM_GROUP old_group = m_ViewItemGroup;

		switch(UIButton.current.name)
		{
			case TAB_GROWTH_NAME:
				if( m_ViewItemGroup != GameClass.ItemInfo.eITEM_GROUP.GROWTH ) m_ViewItemGroup = GameClass.ItemInfo.eITEM_GROUP.GROWTH;
				break;
			case TAB_SOUL_NAME:
				if( m_ViewItemGroup != GameClass.ItemInfo.eITEM_GROUP.SOUL ) m_ViewItemGroup = GameClass.ItemInfo.eITEM_GROUP.SOUL;
				break;
			case TAB_TOWN_NAME:
				if( m_ViewItemGroup != GameClass.ItemInfo.eITEM_GROUP.TOWN ) m_ViewItemGroup = GameClass.ItemInfo.eITEM_GROUP.TOWN;
				break;
			case TAB_OTHER_NAME:
				if( m_ViewItemGroup != GameClass.ItemInfo.eITEM_GROUP.OTHER ) m_ViewItemGroup = GameClass.ItemInfo.eITEM_GROUP.OTHER;
				break;
		}

		//変更が無かったら何もしない
		if( old_group == m_ViewItemGroup ) {
			return;
		}

		// The list is rebuilt for the new group before the tab markers are updated.
		DrawItemLsit();

		//各ボタンのセレクトフラグを管理.
		for(int ii = 0 ; ii < m_group_type_btn_obj.transform.childCount ;  ii++){

			Transform tgt = m_group_type_btn_obj.transform.GetChild(ii);

			// Matching is by name, so exactly the tab whose name equals the pressed button's name
			// gets its "Select" child shown, and every other tab has it hidden.
			if( tgt.name == UIButton.current.name ) {
				Common.GoSetActive( Common.GoFindChild( tgt.gameObject, "Select"), true );
			}
			else {
				Common.GoSetActive( Common.GoFindChild( tgt.gameObject, "Select"), false );
			}

		}
	}

	/**
	 * 現在ポップアップを開けるか.
	 * MEMO:ローカルじゃなくて親PopupからactiveかnullならOK.
	 * @return	ポップアップを開けるならtrue
	 */
	private bool CanOpenPopup(){

		// The decision is left to PopupListManager, given this screen's parent popup; every
		// popup-opening handler here returns early when the result is false.
		return PopupListManager.instance.IsActivePopupORNothingActivePopup(m_parent_popup);
	}
}
