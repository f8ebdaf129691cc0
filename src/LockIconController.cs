/*
 * Drives a locked slot icon in the deck screens. Awake registers it with
 * LockIconControllerManager, caches the nearest popup, scroll, deck and deck-edit manager, records
 * the parent's sibling index, and works out from ancestor names whether it belongs to a ground or
 * a cannon hero slot. A tap on the Frame child opens a confirmation popup of the matching category
 * when CanPress allows it and hands this controller to the popup; the unlock animation can then be
 * played and polled.
 */
using System.Linq;
using UnityEngine;

public class LockIconController : MonoBehaviour
{
	public enum EHeroType
	{
		/// <summary>
		/// The fallback when no ancestor name matches; it is also the property's default value.
		/// </summary>
		Error,
		GroundHero,
		CannnonHero,
	}

	public EHeroType HeroType { get; private set; }

	/// <summary>
	/// This is the parent's index, not this object's; StartDisappearAnimation matches on it
	/// together with HeroType.
	/// </summary>
	public int SiblingIndex { get; private set; }

	private UIButtonMessage m_press_message;
	private UIButton m_button;

	private PopupController m_parent_popup;
	private ScrollObject m_parent_scroll;
	private Deck m_parent_deck;
	private DeckEditManager m_parent_deck_edit_manager;

	private Animator m_unlockAnime;

	void Awake()
	{
		LockIconControllerManager.Add(this);
		this.m_parent_popup = PopupListManager.FindParentPopup(this.transform);
		m_parent_scroll = this.FindParent<ScrollObject>();
		m_parent_deck = this.FindParent<Deck>();
		m_parent_deck_edit_manager = this.FindParent<DeckEditManager>();

		SiblingIndex = this.transform.parent.GetSiblingIndex();

		var frame = this.transform.FindChild("Frame");
		// Without a Frame child no click handler is added, HeroType stays Error and no Animator is
		// cached.
		if (frame == null)
		{
			return;
		}

		this.m_button = frame.gameObject.GetComponent<UIButton>();
		this.m_button.onClick.Add(new EventDelegate(this.OnTapLockSlot));
		Debug.Log(m_button.name + "にイベントを追加 LockIconColtroller");
		HeroType = GetMyType();

		m_unlockAnime = this.GetComponent<Animator>();
	}

	private EHeroType GetMyType()
	{
		// Includes inactive ancestors and this object itself, and names must match exactly.
		// GroundHero wins when both names are present, and the ancestor name searched for is
		// "CannonHero".
		var parentNameList = this.transform.GetComponentsInParent<Transform>(true).Select(element => element.gameObject.name);

		EHeroType type = EHeroType.Error;
		if (parentNameList.Contains("GroundHero"))
		{
			type = EHeroType.GroundHero;
		}
		else if (parentNameList.Contains("CannonHero"))
		{
			type = EHeroType.CannnonHero;
		}

		return type;
	}

	public void OnTapLockSlot()
	{
		if (!this.CanPress())
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		PopupCannonSlotConfirmation confirmation = null;

		// For Error no popup opens, so the null check below skips the hand-off.
		switch (HeroType)
		{
			case EHeroType.CannnonHero:
				confirmation = PopupListManager.instance.Open<PopupCannonSlotConfirmation>(PopupCannonSlotConfirmation.eCategory.cannon);
				break;
			case EHeroType.GroundHero:
				confirmation = PopupListManager.instance.Open<PopupCannonSlotConfirmation>(PopupCannonSlotConfirmation.eCategory.ground);
				break;
		}

		if (confirmation != null)
		{
			confirmation.SetLockIconController(this);
		}
	}

	public void PlayUnlockAnimation()
	{
		if (m_unlockAnime != null)
		{
			m_unlockAnime.Play("UnLock");
		}
	}

	/// <summary>
	/// Returns true at once when there is no Animator. It returns false while any other state is
	/// current, for instance before Play takes effect, and true once normalizedTime reaches 1,
	/// meaning one full run of the clip.
	/// </summary>
	public bool HasFinishedUnlockAnimation()
	{
		if (m_unlockAnime == null)
		{
			return true;
		}

		var stateInfo = m_unlockAnime.GetCurrentAnimatorStateInfo(0);
		if (!stateInfo.IsName("UnLock"))
		{
			return false;
		}
		if (stateInfo.normalizedTime >= 1f)
		{
			return true;
		}

		return false;
	}

	private bool CanPress()
	{
		// Inside a scroll, only the deck that is the child at the selected deck index of its
		// parent accepts taps.
		if (m_parent_scroll != null && m_parent_deck != null && m_parent_deck.transform != m_parent_deck.transform.parent.GetChild(ServerCache.deckManager.selectDeckDataIdx))
		{
			return false;
		}
		if (m_parent_popup != null)
		{
			if (m_parent_popup.state != PopupController.eState.OPEN_DONE)
			{
				return false;
			}
			PopupEditDeckSelect popupEditDeckSelect = m_parent_popup as PopupEditDeckSelect;
			if (popupEditDeckSelect != null && popupEditDeckSelect.is_saving)
			{
				return false;
			}
		}
		if (this.m_parent_deck_edit_manager != null && this.m_parent_deck_edit_manager.started_change_edit)
		{
			return false;
		}
		// After the local checks, the popup manager decides based on which popup is active.
		return PopupListManager.instance.IsActivePopupORNothingActivePopup(this.m_parent_popup);
	}

	/// <summary>
	/// Returns the nearest match, starting with this object itself, or the default value when none
	/// is found.
	/// </summary>
	private T FindParent<T>()
	{
		var cmpHit = this.transform.GetComponentsInParent<T>();
		if (cmpHit == null)
		{
			return default(T);
		}
		
		if (cmpHit.Length <= 0)
		{
			return default(T);
		}

		return cmpHit[0];
	}

	void OnDestroy()
	{
		LockIconControllerManager.Remove(this);
	}
}
