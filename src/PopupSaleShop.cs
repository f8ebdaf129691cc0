/*
 * Popup that offers the current special-sale jewel pack, counts down to the sale's end and runs
 * the purchase through the base class. Load reads the sale info, collects the label groups and
 * buttons, and fills the labels from the first shop entry with a positive sale_id. Update
 * refreshes the countdown and closes the popup once the sale time has passed. After a purchase,
 * PurchaseComplete clears the sale, opens a completion window and stacks a header orb move.
 * Tapping OK there starts the move, and Update closes the popup when it ends.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class PopupSaleShop : PopupPurchaseBase 
{
	private GlobalObject.SaleInfo m_sale_info;
	private ShopJewel m_shop_jewel = null;
	private List<UILabel> item_value = new List<UILabel>();
	private List<UILabel> base_price = new List<UILabel>();
	private List<UILabel> special_price = new List<UILabel>();
	private List<UILabel> time_label = new List<UILabel>();

	/// <summary>
	/// OnBuy sets this even when the purchase is refused, and from then on the expired-sale
	/// auto-close no longer fires.
	/// </summary>
	private bool closing = false;

	/// <summary>
	/// The phase advances Idle → OrbMove (in CloseCompletePop) → Closed (in Update once the orbs
	/// land), so Close(false) runs only once on that path.
	/// </summary>
	private ClosePhase m_close_phase = ClosePhase.Idle;
	private UIButton m_btn_close = null;
	private UIButton m_btn_ok = null;
	private UIButton m_btn_mask = null;

	enum ClosePhase
	{
		Idle,
		OrbMove,
		Closed
	}

	protected override void Load()
	{
		base.Load ();

		Transform parent = transform;

		//データ取得
		m_sale_info = GlobalObject.Instance.GetSaleInfo();

		//セット
		item_value.AddRange(parent.Find("TransformObject/Item/Lbl1_Count").GetComponentsInChildren<UILabel>(true));
		base_price.AddRange(parent.Find("TransformObject/Price/Lbl1_Before").GetComponentsInChildren<UILabel>(true));
		special_price.AddRange(parent.FindChild("TransformObject/Price/Lbl1_After").GetComponentsInChildren<UILabel>(true));
		time_label.AddRange(parent.FindChild("TransformObject/TimeCount/Lbl1_Count").GetComponentsInChildren<UILabel>(true));

		Transform obj = parent.Find("TransformObject/Buttons/Ok");
		if(obj != null)
		{
			m_btn_ok = obj.GetComponent<UIButton>();
		}

		obj = parent.Find("TransformObject/Buttons/Close");
		if(obj != null)
		{
			m_btn_close = obj.GetComponent<UIButton>();
		}

		obj = parent.Find("0mask");
		if(obj != null)
		{
			m_btn_mask = obj.GetComponent<UIButton>();
		}

		// If the sale info is null or its Id is 0 or less, the labels stay untouched and
		// m_shop_jewel stays null.
		if(m_sale_info != null && m_sale_info.Id > 0)
		{
			ShopJewel[] shop_data = ServerCache.cacheGameData.shopJewels;
			ShopJewel sale_data = null;
			// The first entry with a positive sale_id is used; it is not matched against
			// m_sale_info.Id.
			foreach(ShopJewel s in shop_data)
			{
				if(s.sale_id > 0)
				{
					sale_data = s;
					break;
				}
			}

			if(sale_data != null)
			{
				foreach(UILabel l in item_value)
				{
					// The label shows total jewels, for example 50 base plus 10 bonus shows "60".
					l.text = "" + (sale_data.bonus_jewel_num + sale_data.jewel_num);
				}

				foreach(UILabel l in base_price)
				{
					// The entry's desc text fills the "before" price label.
					l.text = "" + sale_data.desc;
				}

				foreach(UILabel l in special_price)
				{
					l.text = "" + sale_data.price;
				}

				m_shop_jewel = sale_data;
			}
		}

	}

	// Update is called once per frame
	public override void Update () 
	{
		base.Update ();

		//時間計算
		System.TimeSpan span = m_sale_info.Time - GlobalObject.Instance.serverTime.serverDateTime;

		//時間が過ぎていたら
		if(span < System.TimeSpan.Zero)
		{
			// The popup closes only when the popup manager allows this type and no purchase has
			// begun. The return keeps the countdown from showing a negative time.
			if(PopupListManager.instance.canAllowPopup(this.GetType()) 
			   && closing == false)
			{
				//宿屋のシーンで何もせず時間を過ぎると残ったままになってしまうので閉じる。
				Close();
			}
			return;
		}

		foreach(UILabel l in time_label)
		{
			// Hours are folded into minutes, so 1h05m07s shows "65:07"; days are not counted.
			l.text = "" + (span.Hours * 60 + span.Minutes) + ":" + span.Seconds.ToString("D2");
		}

		if(m_close_phase == ClosePhase.OrbMove && HeaderMenuController.instance.IsEndMovingOrb() == true)
		{
			m_close_phase = ClosePhase.Closed;
			Close(false);
		}
	}

	public void OnTapClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false);

	}

	public void OnBuy()
	{
		closing = true;

		// Only the base class's IDEL state lets a purchase start, so repeated taps during a
		// purchase do nothing.
		if(m_eSatte != e_State.IDEL)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PurchaseJewelBefore(m_shop_jewel);
	}
	
	protected override void PurchaseComplete()
	{
		base.PurchaseComplete ();

		GlobalObject.Instance.ClearSaleInfo();

		// If a common window is already open, no orb move is stacked, the buttons stay enabled and
		// the close phase stays Idle.
		if(PopupListManager.instance.hasOpenedPopup<PopupCommonWindow>() == false)
		{
			SoundUtil.PlaySE(SoundInfo.eSeId.UI_BUY_BOOKMARK);
			//ポップ更新終了
			PopupCommonWindow comp = PopupListManager.instance.Open<PopupCommonWindow>
				(new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY,
				                                         StaticTextLoader.GetCommonTextByKey("PurchseCompleteTitle"),
				                                         StaticTextLoader.GetCommonTextByKey("PurchseCompleteDesc")),
				 new EventDelegate(CloseCompletePop));

			//ボタンを押せなくする
			if(m_btn_ok != null)
			{
				m_btn_ok.isEnabled = false;
			}

			if(m_btn_close != null)
			{
				m_btn_close.isEnabled = false;
			}

			if(m_btn_mask != null)
			{
				m_btn_mask.isEnabled = false;
			}

			if(m_shop_jewel != null)
			{
				// The orbs fly from the completion window's OK button, and their count is the
				// pack's total jewels.
				HeaderMenuController.instance.StackMoveOrb(comp.transOkButton, Vector2.zero, m_shop_jewel.bonus_jewel_num + m_shop_jewel.jewel_num);
			}

		}
	}

	public void CloseCompletePop()
	{
		SoundUtil.PlaySE_PositiveButton();
		HeaderMenuController.instance.StartStackedMove();
		// Update checks this phase each frame and closes the popup on the first frame
		// IsEndMovingOrb is true.
		m_close_phase = ClosePhase.OrbMove;

	}

	public void OpenTransactionInfo()
	{
		if(PopupListManager.instance.hasOpenedPopup<PopupCommonScrollWindow>() == false)
		{
			SoundUtil.PlaySE_PositiveButton();
			PopupCommonScrollWindow comp = PopupListManager.instance.Open<PopupCommonScrollWindow>();
			comp.Title = StaticTextLoader.GetSystemTextByKey("TOKU_SHOU_HOU_Title");
			comp.Comment = StaticTextLoader.GetSystemTextByKey("TOKU_SHOU_HOU_Desc");
		}
	}

	public void OpenFundsInfo()
	{
		if(PopupListManager.instance.hasOpenedPopup<PopupCommonScrollWindow>() == false)
		{
			SoundUtil.PlaySE_PositiveButton();
			PopupCommonScrollWindow comp = PopupListManager.instance.Open<PopupCommonScrollWindow>();
			comp.Title = StaticTextLoader.GetSystemTextByKey("SHIKIN_KESSAI_Title");
			comp.Comment = StaticTextLoader.GetSystemTextByKey("SHIKIN_KESSAI_Desc");
		}
	}
}
