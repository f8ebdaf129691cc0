/*
 * Reward-received popup that lays out one or more reward icons and shows a normal button or an
 * overflow-sale button. SetData chooses an overload of _SetData by the argument's runtime type,
 * and every call sends a RewardReceivedConfirm request. The reward overload sums JEWEL amounts
 * into m_jewel_num; OnClickDone later passes that total to HeaderMenuController.RequestMoveOrb. A
 * login-bonus wrapper changes only which RequestMoveOrb overload is used. SetIcon reads and may
 * move m_item_attach, so a layout overload must set it first.
 */
using System;
using UnityEngine;

/// <summary>
/// 報酬受け取り共通
/// </summary>
public class PopupCommonRewardRecieve : PopupController
{
	//=========================================================================
	// 定数
	//=========================================================================
	/// <summary>宝箱アイテムプレハブのファイルパス</summary>
	private const string PREFAB_JEWELRY_BOX = "Ui/ItemUi/Prefab/ItemJewelryBox";

	/// <summary>カードパックアイテムプレハブのファイルパス</summary>
	private const string PREFAB_CARD_PACK = "Ui/ItemUi/Prefab/ItemCardPack";

	//=========================================================================
	// メンバ変数群
	//=========================================================================
	/// <summary>ガチャ結果表示コンポーネント</summary>
	[SerializeField]
	private UILabel m_contents_label = null;
	/// <summary>シリアル報酬表示オブジェクト</summary>
	[SerializeField]
	private GameObject m_parent_single_obj = null;
	/// <summary>マルチ報酬表示オブジェクト</summary>
	[SerializeField]
	private GameObject m_parent_multi_obj = null;
	/// <summary>シリアル報酬表示グリッド</summary>
	[SerializeField]
	private UIGrid m_single_grid_obj = null;
	/// <summary>マルチ報酬表示グリッド</summary>
	[SerializeField]
	private UIGrid m_multi_grid_obj = null;
	/// <summary>つかうボタン</summary>
	[SerializeField]
	protected GameObject m_normal_btn = null;
	/// <summary>オーバーフロー</summary>
	[SerializeField]
	private GameObject m_overflow_item_btn = null;
	/// <summary>オーバーフローを売る数値</summary>
	[SerializeField]
	private UILabel m_overflow_sale_value = null;
	/// <summary>タイトル</summary>
	[SerializeField]
	private UILabel m_title_label = null;
	/// <summary>項目を表示するコンテンツ親</summary>
	private Transform m_item_attach = null;
	/// <summary>複数報酬か否か</summary>
	private Boolean m_is_multi = false;

	/// <summary>宝石をとる数カウント</summary>
	private int m_jewel_num = 0;

	/// <summary>ログインボーナスの場合 true that もらったものが宝石のとき 飛ばす処理を修正するため</summary>
	private bool m_is_login_bonus = false;

	/// <summary>つかうボタンのゲーム上のオブジェクト</summary>
	public GameObject normal_button{
		get{return m_normal_btn;}
	}
	/// <summary>
	/// オーバーフローボタンを取得
	/// </summary>
	public GameObject overflow_button
	{
		get{return m_overflow_item_btn;}
	}
	/// <summary>オーバーフロー売却額の表示ラベル</summary>
	protected UILabel overflow_sale_value
	{
		get{return m_overflow_sale_value;}
	}


	/// <summary>
	/// Wrapper that marks a ReceiveReward as coming from a login bonus; SetData unwraps it and sets
	/// m_is_login_bonus.
	/// </summary>
	public class ReceiveRewardForLoginBonus
	{
		public GameClass.ReceiveReward receiveReward;
	}

	//=========================================================================
	// CallBack
	//=========================================================================
	public override void SetData(object _arg)
	{
		// 初期化
		m_jewel_num = 0;
		// Both counters are reset here, before dispatch, because the _SetData overloads only add
		// to m_jewel_num.
		m_is_login_bonus = false;


		base.SetData(_arg);

		// ガチャ
		if (_arg is GameClass.ReceiveReward) {
			_SetData(_arg as GameClass.ReceiveReward);
		}
		else if(_arg is GameClass.UserTownExchangeItem)
		{
			_SetData(_arg as GameClass.UserTownExchangeItem);
		}
		else if(_arg is ReceiveRewardForLoginBonus)
		{
			m_is_login_bonus = true;
			var rew = _arg as ReceiveRewardForLoginBonus;
			if( rew != null ) {
				_SetData( rew.receiveReward );
			}
		}
		else if (_arg is GameClass.ItemInfo.ItemData)
		{
			_SetData (_arg as GameClass.ItemInfo.ItemData);
		}

		// 起動時の処理
		ServerManager.RewardReceivedConfirm.Request();
	}

	/// <summary>
	/// Looks the item up in the cached game data and re-enters SetData only when it is found; an
	/// unknown id leaves the popup unchanged.
	/// </summary>
	public void SetItemDataId(int _item_id)
	{
		// item_idからアイテムデータを取得
		GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find (_item_id);
		if (item_data != null)
		{
			SetData (item_data);
		}
	}

	public void _SetData(GameClass.ReceiveReward reward_data)
	{
		// When the reward has no entries, a close is requested here, yet the method carries on to
		// set up the layout.
		if( 0 >= reward_data.getRewardDataCount )

		{
			
			Close(false, null);
		}

        //表示設定調整	
		if( reward_data.present_data.Length > 1 ) {
			m_is_multi = true;
		} else {
			m_is_multi = false;
		}

		Common.GoSetActive( m_parent_single_obj , (!m_is_multi) );
		Common.GoSetActive( m_parent_multi_obj , (m_is_multi) );

		if( m_is_multi ) {
			m_item_attach = m_multi_grid_obj.transform;
			
			//警告(warning)出るから対策 ローカルでPanelを取ってきて深さをいじくる
			UIPanel multi_panel = m_parent_multi_obj.GetComponentInChildren<UIPanel>(true);
			UIPanel popup_pane = this.GetComponent<UIPanel>();
			if(popup_pane != null && multi_panel != null)
			{
				// The multi panel is placed one depth above the popup's own panel; for example,
				// popup depth 5 gives 6.
				multi_panel.depth = (popup_pane.depth + 1);
			}
		}else{
			m_item_attach = m_single_grid_obj.transform;
		}

		m_title_label.text = StaticTextLoader.GetCommonTextByKey("TownExchange_RewardGet");

		m_contents_label.text = string.Empty;

		foreach(GameClass.PresentData data in reward_data.present_data)
		{
			// A single entry takes the reward's original asset type; multiple entries keep their own
			// types.
			if( !m_is_multi ) {
				data.content_type = reward_data.getOrgAssetType;
			}
			// SetIcon attaches under m_item_attach, which was chosen just above.
			SetIcon( data );
		}

		if( m_is_multi ) {
			m_multi_grid_obj.Reposition();
		}

		// オーバーフロー対応
		Common.GoSetActive( m_normal_btn, ( reward_data.getOverFlowValue <= 0 ) );
		Common.GoSetActive( m_overflow_item_btn, ( reward_data.getOverFlowValue > 0 ) );
		if( reward_data.getOverFlowValue > 0 ) {
			m_overflow_sale_value.text = reward_data.getOverFlowValue.ToString("#,0");
		}

		if( reward_data != null && reward_data.present_data != null && reward_data.present_data.Length > 0 ) {
			// JEWEL amounts are summed after the single-entry type override above, so a single
			// reward counts only if its original asset type is JEWEL. Two JEWEL entries of 30 and
			// 20 give 50.
			foreach( GameClass.PresentData setdata in reward_data.present_data ) {
				if( setdata.content_type == GameClass.eAssetType.JEWEL )
				{
					m_jewel_num += setdata.content_value;
				}
			}
		}
	}

	/// <summary>
	/// Town exchange result: always uses the single layout with one item icon looked up by id. A
	/// long press opens the item detail popup.
	/// </summary>
	public virtual void _SetData(GameClass.UserTownExchangeItem item)
	{
		GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find (item.item_id);

		Common.GoSetActive( m_parent_single_obj , true );
		Common.GoSetActive( m_parent_multi_obj , false );

		m_item_attach = m_single_grid_obj.transform;
		
		// The icon name pads the id to two digits; id 7 gives "IconItemTown07".
		IconItem icon_item = IconItem.Create(m_item_attach, "IconItemTown" + item.item_id.ToString("D2"));
		icon_item.SetLongPress(new EventDelegate(()=>{
            SoundUtil.PlaySE_PositiveButton ();
			PopupListManager.instance.Open<PopupItemInfo>((GameClass.ItemInfo.ItemData)item_data).SetView(PopupItemInfo.eViewType.DETAIL);
		}));
		icon_item.SetData(item_data);

		OKUtility.SetLayerRecursive(icon_item.gameObject, "Popup2D");//layerが踏んだり泣いたりだよ
		
		m_title_label.text = StaticTextLoader.GetCommonTextByKey("TownExchange_Finish");

		m_contents_label.text = string.Format(StaticTextLoader.GetCommonTextByKey ("TownExchange_RewardText"), item_data.name); 
	}

	/// <summary>
	/// Same single-icon layout as the town-exchange overload, but for an item passed directly, with
	/// the RewardGet title instead of Finish.
	/// </summary>
	public virtual void _SetData(GameClass.ItemInfo.ItemData _item_data)
	{
		Common.GoSetActive( m_parent_single_obj , true );
		Common.GoSetActive( m_parent_multi_obj , false );
		
		m_item_attach = m_single_grid_obj.transform;
		
		IconItem icon_item = IconItem.Create(m_item_attach, "IconItem" + _item_data.item_id.ToString("D2"));
		icon_item.SetLongPress(new EventDelegate(()=>{
			SoundUtil.PlaySE_PositiveButton ();
			PopupListManager.instance.Open<PopupItemInfo>((GameClass.ItemInfo.ItemData)_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
		}));

		icon_item.SetData(_item_data);

		OKUtility.SetLayerRecursive(icon_item.gameObject, "Popup2D");//layerが踏んだり泣いたりだよ
		
		m_title_label.text = StaticTextLoader.GetCommonTextByKey("TownExchange_RewardGet");
		
		m_contents_label.text = string.Format(StaticTextLoader.GetCommonTextByKey ("TownExchange_RewardText"), _item_data.name);
	}

	/// <summary>
	/// Adds one reward icon under m_item_attach. For JEWELRY_BOX and CARD_PACK, a wrapper prefab is
	/// created first, and m_item_attach is moved to its "Attach" child so the icon sits inside the
	/// wrapper.
	/// </summary>
	private void SetIcon( GameClass.PresentData reward_present ) {
		// パック系
		if( reward_present.content_type == GameClass.eAssetType.JEWELRY_BOX ) {
			// プレハブロード、
			GameObject jeweleryPrefab = ResourceManager.LoadToLocal<GameObject>( PREFAB_JEWELRY_BOX );
			GameObject jewelryPackIcon = Common.GoCreate(m_item_attach.gameObject, jeweleryPrefab);
			// 内部のアイテムを参照
			m_item_attach = Common.GoFindChild(jewelryPackIcon,"Attach").transform;
		} else if( reward_present.content_type == GameClass.eAssetType.CARD_PACK ) {
			GameObject jeweleryPrefab = ResourceManager.LoadToLocal<GameObject>( PREFAB_CARD_PACK );
			GameObject iconCardPack = Common.GoCreate(m_item_attach.gameObject, jeweleryPrefab);
			// 内部のアイテムを参照
			m_item_attach = Common.GoFindChild(iconCardPack,"Attach").transform;
		}

		IconBase categoryIcon = IconBase.Create(m_item_attach, reward_present.content_type , reward_present.content_id );
		// アイテムの場合
		IconItem icon_item = categoryIcon.GetComponent<IconItem>() as IconItem;
		// Countable types show their amount and a long-press detail popup. WEAPON shows the
		// weapon's name when the user's weapon list has a matching id. Any other type leaves the
		// contents label unchanged.
		switch( reward_present.content_type ) {
		// アイテム表記のあるもの
		case GameClass.eAssetType.MONEY:
		case GameClass.eAssetType.CAPSULE:
		case GameClass.eAssetType.JEWEL:
		case GameClass.eAssetType.ITEM:
		case GameClass.eAssetType.JEWELRY_BOX:
		case GameClass.eAssetType.CARD_PACK:
		case GameClass.eAssetType.RUNE_SET:
		case GameClass.eAssetType.ELEMENTAL_SET:
			//	所持数反映
			if( icon_item != null ) {
				icon_item.SetActive_Count(true, reward_present.content_value);
				icon_item.SetLongPress(new EventDelegate(()=>{
	                SoundUtil.PlaySE_PositiveButton ();
					PopupListManager.instance.Open<PopupItemInfo>((GameClass.ItemInfo.ItemData)icon_item.itemData).SetView(PopupItemInfo.eViewType.DETAIL);
				}));
			}
            m_contents_label.text = StaticTextLoader.GetCommonTextByKey("RecieveRewardMessage");
			break;

		case GameClass.eAssetType.WEAPON:
			GameClass.WeaponParams param = System.Array.Find(ServerCache.cacheGameData.userWeapons,w => w.weapon_id == reward_present.content_id);
			if( param != null) {
				m_contents_label.text = string.Format(StaticTextLoader.GetCommonTextByKey("RecieveRewardMessage_SetName"), param.unitData.name);
			}
			break;
		default:
			break;
		}
		// The icon takes the popup's own layer so it renders with the popup.
		OKUtility.SetLayerRecursive(categoryIcon.gameObject, this.gameObject.layer);
	}

	/// <summary>
	/// ポップアップオープン開始
	/// </summary>
	public override void OnPopupOpenBegin()
	{
		SoundUtil.PlaySE(SoundInfo.eSeId.UI_GET_ACHIEVEMENT);
		base.OnPopupOpenBegin();
	}

	///<summary>
	///OKボタン押下
	///</summary>
	public void OnClickDone()
	{
		SoundUtil.PlaySE_PositiveButton();
		// The orb flight below starts right after the close request, from the normal button's
		// position, and only when at least one jewel was received.
		Close(false, null);

		// 宝石受け取りがあったら宝石を上に飛ばす
		if (0 < m_jewel_num)
		{
			// ログインボーナス時も、拾得時も、宝石のロゴがオレンジの機械になっているので、どっちのパターンでも飛ぶように
			if (m_is_login_bonus)
			{
				HeaderMenuController.instance.RequestMoveOrb(m_normal_btn.transform, m_jewel_num, 0.0f);
			}else{
				HeaderMenuController.instance.RequestMoveOrb(m_normal_btn.transform, m_jewel_num);
			}
		}
	}
	/// <summary>
	/// 戻るボタン押下
	/// </summary>
	public override bool OnPushBackButton()
	{
		// Returns false without acting when the popup is not opened; otherwise it behaves like the
		// OK button.
		if(false == IsOpened())
		{
			return false;
		}
		
		OnClickDone();
		return true;
	}

	/// <summary>
	/// クローズ演出終了
	/// </summary>
	public override void OnPopupCloseDone()
	{
		if (state != eState.CLOSE_DONE)
		{
			// Unlike the warning popup, yg runs whenever it is set, and it is then cleared.
			if (yg != null)
			{
				yg.Execute();
			}
			yg = null;
		}
		
		base.OnPopupCloseDone();
	}
}
