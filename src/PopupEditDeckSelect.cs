/*
 * Lets the player page through decks in edit mode and leave with the chosen deck, saving it first
 * if it was edited. IsFinishLoad builds the deck list through ServerCache.deckManager, starts the
 * scroll on selectDeckDataIdx, creates page icons and hooks the scroll events to ChangeDeckID,
 * which writes the index back. OpenSelectDeck, which the back button also calls, sets m_is_saving
 * and starts ServerRequest. ServerRequest shows a caution window for an invalid deck, saves an
 * edited deck, and on success stores the deck id and closes this popup so that PopupSelectDeck
 * opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupEditDeckSelect : PopupController
{
	[SerializeField]
	private GameObject m_grid_deck;

	[SerializeField]
	private ScrollObject m_scroll_object;

	[SerializeField]
	private Transform m_page_object;

	[SerializeField]
	protected UILabel m_sort_button;

	private PagesIconManager m_pages_icon_manager;
	/// <summary>
	/// Set when OpenSelectDeck starts ServerRequest. While it is true, OpenSelectDeck, the back
	/// button and OpenChangeStatus do nothing. ServerRequest clears it when it shows the
	/// invalid-deck window.
	/// </summary>
	private bool m_is_saving;

	public bool is_saving
	{
		get { return m_is_saving; }
	}

	protected override bool IsFinishLoad()
	{
		// Returning false while the popup is closing means the deck list is not built.
		if (IsClosingPopup())
		{
			return false;
		}

		ServerCache.deckManager.CreateDeckList(m_grid_deck.transform, DeckManager.eDisplay.EDIT_MODE);
		ServerCache.deckManager.ChangeStatus();

		HeaderMenuController.instance.SetActive(true);

		GameObject paint = base.transform.GetChild(0).gameObject;
		paint.SetActive(true);
		paint.SetActive(false);

		m_scroll_object.enable = true;
		m_scroll_object.SetDefaultPosition(ServerCache.deckManager.selectDeckDataIdx);

		if (m_sort_button)
		{
			m_sort_button.text = (UnitItemReduction.GetParameterShowName(ServerCache.cacheGameData.userConfig.info_deck));
		}

		if (m_page_object != null)
		{
			// Reuses a PagesIconManager already on the object, or adds one. It gets one icon per
			// deck, with the selected index highlighted.
			m_pages_icon_manager = m_page_object.transform.GetComponent<PagesIconManager>() ?? m_page_object.gameObject.AddComponent<PagesIconManager>();
			m_pages_icon_manager.CreateIcons(ServerCache.deckManager.allDeckData.Length, ServerCache.deckManager.selectDeckDataIdx);
		}

		// The delegates look up the method by the string "ChangeDeckID", so renaming that method
		// breaks both hooks.
		m_scroll_object.SetScrollStartEvent(new EventDelegate(this, "ChangeDeckID"));
		m_scroll_object.SetScrollEndEvent(new EventDelegate(this, "ChangeDeckID"));
		return true;
	}

	private void OnDestroy()
	{
		// Clears the deck list built in IsFinishLoad; it is skipped when the deck manager no
		// longer exists.
		if (ServerCache.deckManager != null) ServerCache.deckManager.ClearList();
		GlobalObject.RequestGC();
	}

	public override void Update()
	{
		base.Update();

		if (this.state != eState.OPEN_DONE)
		{
			return;
		}

		// The label is refreshed every frame while the popup is open, so changes to info_deck made
		// elsewhere appear without reopening it.
		if (m_sort_button)
		{
			m_sort_button.text = (UnitItemReduction.GetParameterShowName(ServerCache.cacheGameData.userConfig.info_deck));
		}
	}

	private IEnumerator ServerRequest()
	{
		if (ServerCache.deckManager.isValid == false)
		{
			// Title and comment start empty and are filled only if the text record is found.
			PopupCommonWindow.CommonWindowParam window_param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);
			s_window_text.Record text_data = StaticTextLoader.GetWindowText("CautionDeckEditInvalid");
			if (text_data != null)
			{
				window_param.title = text_data.title;
				window_param.comment = text_data.contents;
			}

			PopupListManager.instance.Open<PopupCommonWindow>(window_param);
			m_is_saving = false;
			yield break;
		}

		if (ServerCache.deckManager.isEdited == true)
		{
			// Waits for the save coroutine to finish so that isServerSuccess is current for the
			// check below.
			yield return StartCoroutine(ServerCache.deckManager.RequestDeckSave());
		}

		// 編集されていないか、編集に成功した場合は次へ
		if (!ServerCache.deckManager.isEdited || ServerCache.deckManager.isServerSuccess)
		{
			// Converts the zero-based index to the deck id; for example, index 2 gives deck_id 3.
			ServerCache.battleStartData.deck_id = ServerCache.deckManager.selectDeckDataIdx + 1;

			base.SetCompleteClosedEvent(
				new EventDelegate(
					delegate()
					{
						PopupListManager.instance.Open<PopupSelectDeck>();
					}
				)
			);
			base.Close(false, null);
		}
	}

	private void ChangeDeckID(int _id, int _next_id)
	{
		// _id becomes the selected deck, while the page icons follow _next_id.
		ServerCache.deckManager.selectDeckDataIdx = _id;

		if (m_pages_icon_manager != null)
		{
			m_pages_icon_manager.ChangeId(_next_id);
		}
	}

	public void OpenSelectDeck()
	{
		// 出撃準備 for Server
		if (PopupListManager.instance.IsActivePopup(this) == false)
		{
			return;
		}

		if (m_is_saving)
		{
			return;
		}

		m_is_saving = true;
		SoundUtil.PlaySE_PositiveButton();

		StartCoroutine(ServerRequest());
	}

	public override bool OnPushBackButton()
	{
		if (IsOpened() == false)
		{
			return false;
		}

		if (PopupListManager.instance.IsActivePopup(this) == false)
		{
			return false;
		}

		if (m_is_saving)
		{
			return false;
		}

		// The back button confirms instead of cancelling: it goes through the same
		// save-and-advance path as OpenSelectDeck.
		OpenSelectDeck();
		return true;
	}

	public void OnPressNextDeck()
	{
		// Presses are ignored while a scroll is still moving.
		if (m_scroll_object.IsScroll() == false)
		{
			SoundUtil.PlaySE_PositiveButton();
			m_scroll_object.SetLeftScroll();
		}
	}

	public void OnPressBackDeck()
	{
		if (m_scroll_object.IsScroll() == false)
		{
			SoundUtil.PlaySE_PositiveButton();
			m_scroll_object.SetRightScroll();
		}
	}

	public void OpenChangeStatus()
	{
		if (PopupListManager.instance.IsActivePopup(this) == false)
		{
			return;
		}

		if (this.state != eState.OPEN_DONE)
		{
			return;
		}

		if (m_is_saving)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupContentsChange>();
	}
}
