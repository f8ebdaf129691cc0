/*
 * Confirms spending jewels to unlock a cannon-ship slot, either the aerial (cannon) kind or the
 * ground kind, as chosen by the category passed to SetData. Load shows the jewels held and the
 * jewels required, and turns the price red when the user cannot afford it. OnClickPurchase either
 * sends a short user towards the orb shop, refreshing the counts when the shop closes, or starts
 * the PurchaseLockSlot coroutine. That coroutine sends the slot request, polls until it finishes,
 * plays the optional lock icon animation and shows a completion window. The m_can_reqest flag
 * blocks a second purchase while one is in flight.
 */
using System.Collections;
using UnityEngine;

public class PopupCannonSlotConfirmation : PopupController
{
	/// <summary>
	/// Values start at 1, so ground is 2. The int value is sent as the slot category in the server
	/// request, so renumbering changes what is requested.
	/// </summary>
	public enum eCategory
	{
		cannon = 1,
		ground
	}

	[SerializeField]
	private UILabel m_having_jewel_label;

	[SerializeField]
	private UILabel m_need_jewel_label;

	[SerializeField]
	private BoxCollider m_purchase_button_collider;

	/// <summary>
	/// Stays false until Load finishes, and is false again while a purchase coroutine runs.
	/// OnClickPurchase does nothing while it is false.
	/// </summary>
	private bool m_can_reqest;

	private int m_need_jewel;

	/// <summary>
	/// Optional and set from outside through SetLockIconController. When it is null, the purchase
	/// skips the close and unlock animations.
	/// </summary>
	private LockIconController m_lockIconController;

	private PopupCannonSlotConfirmation.eCategory m_category = PopupCannonSlotConfirmation.eCategory.cannon;

	public override void SetData(object _arg)
	{
		base.SetData(_arg);
		// _arg must be a boxed eCategory or a boxed int. Any other type throws on this cast.
		this.m_category = (PopupCannonSlotConfirmation.eCategory)_arg;
	}

	protected override void Load()
	{
		base.Load();
		this.UpdateJewel();
		this.m_can_reqest = true;
	}

	public void UpdateJewel()
	{
		// Reset first so that a category outside both cases shows a price of 0.
		this.m_need_jewel = 0;
		switch (this.m_category)
		{
		case PopupCannonSlotConfirmation.eCategory.cannon:
			this.m_need_jewel = ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_aerial_slot_price;
			break;
		case PopupCannonSlotConfirmation.eCategory.ground:
			this.m_need_jewel = ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot_price;
			break;
		}
		this.m_having_jewel_label.text = ServerCache.cacheUserData.jewel.ToString();
		this.m_need_jewel_label.text = this.m_need_jewel.ToString();
		// For example, 120 jewels held against a price of 150 turns the price red, while equal
		// amounts stay white.
		if (ServerCache.cacheUserData.jewel < this.m_need_jewel)
		{
			this.m_need_jewel_label.color = Color.red;
		}
		else
		{
			this.m_need_jewel_label.color = Color.white;
		}
	}

	public void OnClickPurchase()
	{
		if (!this.m_can_reqest)
		{
			return;
		}
		// Ignores clicks while another popup is in front, or while this one is not fully open.
		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != PopupController.eState.OPEN_DONE)
		{
			return;
		}
		SoundUtil.PlaySE_PositiveButton();
		if (this.m_need_jewel > ServerCache.cacheUserData.jewel)
		{
			// With too few jewels, an OK/Cancel window is offered. OK opens the orb shop unless
			// one is already open, and closing the shop re-runs UpdateJewel so the labels and
			// price colour reflect the new balance.
			PopupCommonWindow popupCommonWindow = PopupListManager.instance.Open<PopupCommonWindow>(new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupTitle"), StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupContents")), null);
			popupCommonWindow.SetOkButtonEvent(new EventDelegate(delegate()
			{
				if (!PopupListManager.instance.hasOpenedPopup<PopupOrbShop>())
				{
					PopupListManager.instance.Open<PopupOrbShop>(null, new EventDelegate(delegate()
					{
						this.UpdateJewel();
					}));
				}
			}));
		}
		else
		{
			// Cleared before the coroutine starts so that repeated taps cannot send a second
			// request. PurchaseLockSlot sets it back at its end.
			this.m_can_reqest = false;
			base.StartCoroutine(this.PurchaseLockSlot());
		}
	}

	private IEnumerator PurchaseLockSlot()
	{
		ServerManager.CannonShipSlotEdit instance = ServerManagerSingleton<ServerManager.CannonShipSlotEdit>.instance;
		int cannon_id = ServerCache.cacheGameData.userCannonList.selectCannonShip.cannon_id;
		// The enum value, 1 or 2, is sent as the slot category.
		int cannon_category = (int)this.m_category;
		instance.Request(cannon_id, cannon_category);
		// Polls once per frame until the request completes.
		while (!ServerManagerSingleton<ServerManager.CannonShipSlotEdit>.instance.IsFinished())
		{
			yield return null;
		}
		if (ServerManagerSingleton<ServerManager.CannonShipSlotEdit>.instance.isSuccess)
		{
			// Applies the server result, then asks the header to refresh the jewel count.
			ServerManagerSingleton<ServerManager.CannonShipSlotEdit>.instance.Reflection();
			HeaderMenuController.instance.RequestUpdate(StatusMenu.eUpdateMask.Jewel);
			if (this.m_lockIconController != null)
			{
				Animator animator = base.GetComponent<Animator>();
				if (animator != null)
				{
					animator.Play("TransformClose");
				}
				this.m_lockIconController.PlayUnlockAnimation();
				SoundUtil.PlaySE(SoundInfo.eSeId.UI_RELEASE_LOCK, false, 0f);
				// Waits for the lock icon's unlock animation to end before the completion sound
				// and window.
				while (!this.m_lockIconController.HasFinishedUnlockAnimation())
				{
					yield return null;
				}
			}
			SoundUtil.PlaySE(SoundInfo.eSeId.UI_COMPLETE_RELEASE_LOCK, false, 0f);
			s_window_text.Record w = StaticTextLoader.GetWindowText("Ship_UnitSlotUnLocked");
			PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, w.title, w.contents);
			PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>(param, null);
			popup.SetOkButtonLabel(w.ok);
			popup.SetOkButtonEvent(new EventDelegate(delegate
			{
				popup.Close(false, null);
				this.Close(false, null);
				// The matching slot count minus 1 is passed as the icon index. For example, an
				// unlock_ground_slot of 3 animates ground icon 2.
				PopupCannonSlotConfirmation.eCategory category = this.m_category;
				if (category != PopupCannonSlotConfirmation.eCategory.cannon)
				{
					if (category == PopupCannonSlotConfirmation.eCategory.ground)
					{
						LockIconControllerManager.StartDisappearAnimation(LockIconController.EHeroType.GroundHero, ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_ground_slot - 1);
					}
				}
				else
				{
					LockIconControllerManager.StartDisappearAnimation(LockIconController.EHeroType.CannnonHero, ServerCache.cacheGameData.userCannonList.selectCannonShip.unlock_aerial_slot - 1);
				}
			}));
		}
		else
		{
			// On failure, the error dialog's retry runs this whole coroutine again.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.CannonShipSlotEdit>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, delegate
			{
				base.StartCoroutine(this.PurchaseLockSlot());
			}, null);
		}
		// Reached on both success and failure, once the completion window or error dialog is open,
		// so purchases are accepted again.
		this.m_can_reqest = true;
		yield break;
	}

	public void OnClickNo()
	{
		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this) || this.state != PopupController.eState.OPEN_DONE)
		{
			return;
		}
		SoundUtil.PlaySE_NegativeButton();
		this.Close(false, null);
	}

	/// <summary>
	/// Must be set before a purchase succeeds for the close and unlock animations to play.
	/// </summary>
	public void SetLockIconController(LockIconController _lockIconController)
	{
		this.m_lockIconController = _lockIconController;
	}
}
