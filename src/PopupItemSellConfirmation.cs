/*
 * Item sell dialog. SetData builds an icon and labels from the passed IconItem, and a slider plus
 * +/- buttons keep m_sale_select_count between 0 and the owned count. Selling goes through an
 * optional rarity warning, then a money-cap check against the LimitMoney text, then a coroutine
 * that polls the SaleItem request. A small state field lets only one sale request run at a time;
 * after an error it reopens the sale for a retry.
 */
using UnityEngine;
using System.Collections;

public class PopupItemSellConfirmation : PopupController
{
	[SerializeField]
	private GameObject	m_icon_attach;
	[SerializeField]
	private UILabel		m_item_name;
	[SerializeField]
	private UILabel		m_item_type;
	[SerializeField]
	private UILabel		m_item_rarity;
	[SerializeField]
	private UILabel		m_item_rarity_sub;
	[SerializeField]
	private UILabel		m_have_count;			// 所持数
	[SerializeField]
	private UILabel		m_have_max;				// 所持上限
	[SerializeField]
	private UILabel		m_sel_sale_count_tx;	// 選択個数
	[SerializeField]
	private UILabel		m_slider_have_count;	// Sliderの端の所持数
	[SerializeField]
	private UILabel		m_sale_money;			// 売却所持金
	[SerializeField]
	private UISlider	m_slider;				// sliderのバー
	[SerializeField]
	private UILabel		m_having_money;			// 所持しているコイン

	/// <summary>
	/// The IconItem passed to SetData; its itemData supplies the count, price, rarity and id used
	/// everywhere below.
	/// </summary>
	private IconItem	m_icon_item;			// IconItemの選択したアイテム
	private int			m_sale_select_count;	// 売却選択個数

	private UIButton	m_sell_button;	// 売る
	private UIButton	m_plus_button;	// 増やす
	private UIButton	m_minus_button;	// 減らす

	private WareHouseMenu m_wareHouseMenu;	//こんな情報もたせたくなかった
	
	/// <summary>
	/// Parsed in Awake from the LimitMoney text; it is 0 when the text is not an integer, so any
	/// positive balance plus sale total triggers the warning.
	/// </summary>
	private int m_limit_money;	//売却で超えるかいなか
	// =============================================================
	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		//	アイコン取得
		m_icon_item = (IconItem)_arg;

		//	ゼロに初期化
		m_slider.thumb.gameObject.SetActive(false);					// スライダー停止
		m_slider.value = 0.000001f;									// Slider.valueで0を代入すると、Thumb Damp Edgeの動作に不具合が生じる

		// アイコンの作成
		IconItem icon_item = IconItem.Create(m_icon_attach.transform,"ItemIcon");
		icon_item.SetData(m_icon_item.itemData);
		icon_item.SetActive_Rarity(true, 0);                // レアリティ表示
		icon_item.buttonCollider = false;					// ColliderButtonの機能をOff
		// Assumes the icon prefab has this child path; FindChild returns null when it is missing.
		Transform item_info = icon_item.transform.FindChild("Pivot/ItemInfo/Mask");
		item_info.gameObject.SetActive(false);				// アイテムのCount非表示
		OKUtility.SetLayerRecursive(m_icon_attach, m_icon_attach.layer);

		// 下に並んだアイテム情報
		m_item_name.text = m_icon_item.itemData.name;				// アイテム名
		m_have_count.text = m_icon_item.itemData.count.ToString();	// 所持数
		m_have_max.text = ServerCache.cacheGameData.itemMaxData.getItemTypeMax(m_icon_item.itemData.item_type).ToString();		// 所持上限数
		m_sale_money.text = "0";									// 売却金額(初期値)

		m_item_rarity.text = m_icon_item.itemData.rarity.ToString();						// レアリティ
		m_item_rarity.color = UIItemRarity.GetRarityColor(m_icon_item.itemData.rarity);
		m_item_rarity_sub.color = UIItemRarity.GetRarityColor(m_icon_item.itemData.rarity);
		m_item_type.text = ParameterTextLoader.GetParameterText_ItemType(m_icon_item.itemData.item_type);	// アイテム種別

		// 街アイテムの場合は、アイテム獲得上限表示を消す
		if (m_icon_item.itemData.item_group == GameClass.ItemInfo.eITEM_GROUP.TOWN)
		{
			// Hides the whole parent of the cap label, not just the number.
			m_have_max.transform.parent.gameObject.SetActive(false);
		}

		// スライダーの数値テキスト
		m_sel_sale_count_tx.text = "0";						// 上のスライダーの数値	(初期値)
		m_slider_have_count.text = m_icon_item.itemData.count.ToString();	// スライダーの右端の数値
	}

	/// <summary>
	/// 街売却アイテムの情報を挿入
	/// </summary>
	public void InitTownItemSale(WareHouseMenu _wareHouseMenu)
	{
		m_wareHouseMenu = _wareHouseMenu;
	}
	
	protected override void Awake()
	{
		base.Awake ();

		// ボタンの探索
		m_sell_button = base.transform.FindChild("TransformObject/Buttons/Sell").GetComponentsInChildren<UIButton>(true)[0];
		m_sell_button.isEnabled = false;
		m_plus_button = base.transform.FindChild("TransformObject/CountScroll/Button/PlusCount").GetComponentInChildren<UIButton>();
		m_sell_button.isEnabled = false;
		m_minus_button = base.transform.FindChild("TransformObject/CountScroll/Button/MinusCount").GetComponentInChildren<UIButton>();
		m_minus_button.isEnabled = false;

		// 持ってる値段
		if (m_having_money != null)
		{
			m_having_money.text = ServerCache.cacheUserData.money.ToString("#,0");
		}
		
		//売却したときに超えるか超えないか判定	売却上限はButtonProcessとかとは関係ない
		if (!int.TryParse(StaticTextLoader.GetCommonTextByKey("LimitMoney"), out m_limit_money))
		{
			m_limit_money = 0;
		}
	}

	private void UpdateSellButtonActive()
	{
		if ( m_sell_button != null )
		{
			m_sell_button.isEnabled = (m_sale_select_count > 0);
		}
	}

	private void UpdateAddButtonActive()
	{
		if (m_plus_button != null)
		{
			// + stays enabled while the selection is below the owned count; with 5 owned it turns
			// off at 5.
			m_plus_button.isEnabled = (m_sale_select_count < m_icon_item.itemData.count);
		}
	}

	private void UpdateMinusButtonActive()
	{
		if (m_minus_button != null)
		{
			m_minus_button.isEnabled = (m_sale_select_count > 0);
		}
	}

	private void UpdateButtonsActive()
	{
		UpdateSellButtonActive();
		UpdateAddButtonActive();
		UpdateMinusButtonActive();
	}
	
	/// <summary>
	/// オープン演出終了
	/// </summary>
	public override void OnPopupOpenDone()
	{
		// Runs only on the first open-done; the slider stays hidden until here, and the selection
		// starts at 1 when at least one item is owned.
		if (state != eState.OPEN_DONE)	//openされたとき。closeしたら使えない
		{
			if (m_icon_item.itemData.count > 0)
			{
				m_sale_select_count = 1;	//スライダーの画面が開いたとき、もしその種類のアイテムを１以上持っていたら１に設定する
			}
			// With 4 owned and 1 selected, the slider is set to 0.25.
			m_slider.value = ((float)m_sale_select_count / m_icon_item.itemData.count);	//スライダーの値を上の１の時に強制する
			m_slider.thumb.gameObject.SetActive(true);		// スライダー再開
			UpdateButtonsActive();
		}
		
		base.OnPopupOpenDone();
	}

	/// <summary>
	/// Slider値の変更通知
	/// </summary>
	public void OnSliderChangeValue()
	{
		// sliderのmaxが持っている数、minが0で、それに対しソートしたものが入る
		if (m_slider == null
			|| m_icon_item.itemData.sale_price <= 0)
		{	//Slider値は常に0 ～ 1の間	そして、Max値は仮設定なので変更を通知させる
			return;
		}
		//所持数とスライダー値(0〜1)から選択個数を算出し、四捨五入する
		m_sale_select_count = (int)System.Math.Round(m_icon_item.itemData.count * m_slider.value);
		//選択個数
		m_sel_sale_count_tx.text = m_sale_select_count.ToString();
		//売却される金額
		m_sale_money.text = (m_sale_select_count * m_icon_item.itemData.sale_price).ToString("#,0");
		UpdateButtonsActive();
	}
	
	/// <summary>
	/// 増やすボタン押下
	/// </summary>
	public void OnClickAdd()
	{
		SoundUtil.PlaySE_PositiveButton();

		// The selection is clamped to the owned count before the slider is moved. For example, 3
		// owned and 3 selected stays at 3 and sets the slider to 1.
		m_sale_select_count++;
		//値の調整
		if (m_sale_select_count > m_icon_item.itemData.count)
		{
			m_sale_select_count = m_icon_item.itemData.count;
		}
		UpdateButtonsActive();

		//scrollValueの調整
		float scroll_value = ((float)m_sale_select_count / m_icon_item.itemData.count);	//持っている数に対しての＋したフレームでの１の割合
		m_slider.value = System.Math.Min(1f, scroll_value);									//１を超えると１にする
	}

	/// <summary>
	/// 減らすボタン押下
	/// </summary>
	public void OnClickSub()
	{
		SoundUtil.PlaySE_NegativeButton();

		m_sale_select_count--;
		//値の調整
		if (m_sale_select_count < 0)
		{
			m_sale_select_count = 0;
		}

		UpdateButtonsActive();
		
		//scrollValueの調整
		float scroll_value = ((float)m_sale_select_count / m_icon_item.itemData.count);		//持っている数に対しての－したフレームでの１の割合
		m_slider.value = System.Math.Max(0f, scroll_value);									//０未満にならないように
	}

	/// <summary>
	/// 売却処理
	/// </summary>
	public void OnclickSaleExecute()
	{
		// Also checks that this is the active popup, so presses while a warning window is on top
		// are ignored.
		if (m_sale_select_count <= 0)
		{
			return;
		}
		
		if (!PopupListManager.instance.IsActivePopup(this))
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		//アイテムレアリティによる処理分岐
		if (1 < m_icon_item.itemData.rarity)
		{
			PopupListManager.instance.Open<PopupItemWarning>(m_icon_item,new EventDelegate(CheckOverMoney));
		}
		else
		{
			CheckOverMoney();
		}
	}
	
	//売却額を所持金に足して比べる処理
	private void CheckOverMoney()
	{
		// Example: owned money 900, a limit of 1000, and selling 3 at 50 gives 150. Since 1050 >
		// 1000, the window shows "150" and "50" as the amount over the limit.
		int sale_money = m_sale_select_count * m_icon_item.itemData.sale_price;
		//売却額が所持金額に足して売却フラグを超えるか？
		if (ServerCache.cacheUserData.money + sale_money > m_limit_money)
		{
			s_window_text.Record stext = StaticTextLoader.GetWindowText( "ItemSellLimitCheck" );
			//	テキストがロードできない
			if (stext == null)
			{
				stext = new s_window_text.Record()
				{ 
					title = "警告",	
					contents = "テキストロード読み込み失敗\n売却額{0}コイン\n{1}コインは獲得できません。\n本当に売却してもよろしいですか？"
				};
			}
			
			string comment = string.Format(stext.contents,
			                               sale_money.ToString("#,0"),
			                               (ServerCache.cacheUserData.money + sale_money - m_limit_money).ToString("#,0"));
			
		    PopupCommonWindow.CommonWindowParam arg = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, stext.title, comment);
			PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>(arg);
			// The sale starts only from the OK button of this window; cancel leaves the dialog
			// open in its current state.
			popup.SetOkButtonEvent(new EventDelegate(Sale));
		}
		else
		{	//超えてねー 普通にするよ
			Sale();
		}
	}

	public void OnClose()
	{
		// Acts only while idle, so it does nothing once a sale request has started.
		if (m_eState != e_State.IDLE)
		{
			return;
		}

		m_eState = e_State.CLOSE;
        if (yg != null) yg.Execute();
	}

	public void OnClickBack()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false, null);
	}

	/// <summary>ステート</summary>
	private enum e_State
	{
		/// <summary>
		/// The default value, so a new dialog starts idle.
		/// </summary>
		IDLE,			// 待機
		REQ_SALE,		// アイテム売却リクエスト中
		CLOSE,
	}
	e_State m_eState;


	//=========================================================================
	// 状態管理
	//=========================================================================
	/// <summary>
	/// 売却処理
	/// </summary>
	public void Sale()
	{
		// Guards against a second request while one is running; the state goes back to IDLE only
		// on a server error.
		if (m_eState != e_State.IDLE)
		{
			return;
		}

		m_eState = e_State.REQ_SALE;
		StartCoroutine(ServerAccess());
	}

	private IEnumerator ServerAccess()
	{
		// サーバ要求
		ServerManagerSingleton<ServerManager.SaleItem>.instance.Request(m_icon_item.itemData.item_id, m_sale_select_count, m_icon_item.itemData.count);
		// Polls once per frame until the request reports that it has finished.
		while (!ServerManagerSingleton<ServerManager.SaleItem>.instance.IsFinished())
		{
			yield return null;
		}

		// 正常処理完了
		if (ServerManagerSingleton<ServerManager.SaleItem>.instance.isSuccess)
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_SELL_ITEM);
			// データの反映
			ServerManagerSingleton<ServerManager.SaleItem>.instance.Reflection();
			
			ItemSaleManager.ResetItemIcon();
			if (m_wareHouseMenu != null)
			{
				m_wareHouseMenu.ResetItemList();
			}
			
			if (PopupListManager.instance.isOpen)
			{
				// After a successful sale the state stays REQ_SALE, and the active popup closes
				// everything instead of this dialog closing itself.
				PopupListManager.instance.activePopup.CloseAll();
			}
		}
		// エラー
		else
		{
			m_eState = e_State.IDLE;
			// Returns to idle first so the retry callback, which calls Sale again, passes its
			// state guard.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.SaleItem>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, Sale, null);
		}
	}
}
