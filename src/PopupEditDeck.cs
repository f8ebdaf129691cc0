/*
 * Shows the weapon list for the deck unit being edited and hands control back to the deck-edit
 * popup when the player is done. Load picks a cannon or ground list from the edit state held in
 * ServerCache.deckManager, writes the deck number into the title and sets the sort label from the
 * user config. While the popup is opening, Update rebuilds the list every frame, and
 * OnPopupOpenDone rebuilds it once more. Each button handler first checks CanOpenPopup. The
 * handlers that close this popup register a callback that opens PopupEditDeckSelect only after the
 * close has finished.
 */
using UnityEngine;
using System.Collections;

public class PopupEditDeck : PopupController
{
	[SerializeField]
	private GameObject m_weapon_icon_area;
	/// <summary>
	/// Assigned in Load only when the edit state is cannon or ground; OnPopupCloseDone checks it
	/// for null before clearing.
	/// </summary>
	private DeckUnitIconList.IconListBase m_unit_icon_list = null;

	[SerializeField]
	private GameObject m_narrow_check_mark;

	[SerializeField]
	private UILabel m_sort_button_label;

	[SerializeField]
	private UIScrollView m_ui_scroll_view = null;

	/// <summary>
	/// Path under the weapon icon area to the label that shows the deck number.
	/// </summary>
	private const string LABEL_TITLE_COUNT = "Title/Lbl1_Count";
	private const string SCROLL_OBJECT = "ScrollView";
	private const string GRID_OBJECT = "ScrollView/Grid";

	protected override void Load()
	{
		// The area is shown only for the cannon and ground edit states; any other state hides it.
		m_weapon_icon_area.SetActive(
			ServerCache.deckManager.editState == DeckManager.eEditState.EDIT_UNIT_CANNON
			|| ServerCache.deckManager.editState == DeckManager.eEditState.EDIT_UNIT_GROUND);

		Transform select_icon_tab = m_weapon_icon_area.transform;

		switch (ServerCache.deckManager.editState)
		{
			case DeckManager.eEditState.EDIT_UNIT_CANNON:
				{
					this.m_unit_icon_list = new DeckUnitIconList.CannonWeapon(select_icon_tab);
					break;
				}

			case DeckManager.eEditState.EDIT_UNIT_GROUND:
				{
					this.m_unit_icon_list = new DeckUnitIconList.GroundWeapon(select_icon_tab);
					break;
				}
		}

		// Must run after the area is activated, because it looks up the title label under the same
		// transform.
		this.SetSelectUnitListTitle(select_icon_tab);

		Transform grid_panel = this.m_weapon_icon_area.transform.FindChild(GRID_OBJECT);
		// The label shows the name of the weapon sort setting currently saved in the user config.
		this.m_sort_button_label.text = UnitItemReduction.GetParameterName(ServerCache.cacheGameData.userConfig.sort_weapon);
		grid_panel.gameObject.SetActive(true);

		OKUtility.SetLayerRecursive(grid_panel.gameObject, this.gameObject.layer);
		this.m_ui_scroll_view.ResetPosition();
	}

	public override void OnPopupOpenDone()
	{
		// The refresh is skipped when the state is already OPEN_DONE, so a repeated call does not
		// rebuild the list again.
		if (this.state != eState.OPEN_DONE)
		{
			this.m_unit_icon_list.Reduction();
			this.m_ui_scroll_view.ResetPosition();
		}
		base.OnPopupOpenDone();
	}

	public override void Update()
	{
		base.Update();

		// Runs on every frame of the opening state, not once, so the list and scroll position are
		// rebuilt repeatedly until the popup is fully open.
		if (this.state == eState.OPENNNG)
		{
			// ドラフトで作成されたユニットが、ロードの3フレーム目で取得しないと反映されないため、やむなくUpdateでrefresh.
			this.m_unit_icon_list.Reduction();
			this.m_ui_scroll_view.ResetPosition();
		}
	}

	private void SetSelectUnitListTitle(Transform _icon_area)
	{
		UILabel title_label = _icon_area.FindChild(LABEL_TITLE_COUNT).GetComponent<UILabel>();
		// selectDeckDataIdx is zero-based, so index 0 is shown as "1" and index 2 as "3".
		title_label.text = (ServerCache.deckManager.selectDeckDataIdx + 1).ToString();
	}

	public override void OnPopupCloseDone()
	{
		// Returning early when the state is already CLOSE_DONE keeps the base handler and Clear
		// from running a second time.
		if (this.state == eState.CLOSE_DONE)
		{
			return;
		}

		base.OnPopupCloseDone();

		if (this.m_unit_icon_list != null)
		{
			this.m_unit_icon_list.Clear();
		}
	}

	public void OnPressSelectWeaponRemoveButton()
	{
		if (this.CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		// 外し処理.
		ServerCache.deckManager.changeUnitWeapon.after_unit_id = 0;
		ServerCache.deckManager.ChangeHero();

		// The delegate runs only after the close has completed, so PopupEditDeckSelect opens once
		// this popup is gone.
		base.SetCompleteClosedEvent(new EventDelegate(
			delegate()
			{
				PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
			}
		)
		);
		base.Close(false, null);
	}

	public void OpenPopupDeckEdit()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		// Takes the same path as the back button, except that it has no IsOpened check.
		SoundUtil.PlaySE_NegativeButton();

		base.SetCompleteClosedEvent(new EventDelegate(
			delegate()
			{
				PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
			}
		)
		);
		base.Close(false, null);
	}

	public override bool OnPushBackButton()
	{
		if (IsOpened() == false)
		{
			return false;
		}

		// 処理中はBackボタン禁止.
		if (CanOpenPopup() == false)
		{
			return false;
		}

		SoundUtil.PlaySE_NegativeButton();

		base.SetCompleteClosedEvent(new EventDelegate(
			delegate()
			{
				PopupListManager.instance.Open<PopupEditDeckSelect>(null, null);
			}
		)
		);
		base.Close(false, null);
		return true;
	}

	public void OpenSortWeapon()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		// The delegate passed to Open re-sorts the list and refreshes the sort label from the new
		// sort_weapon value; OpenSortBeast below only re-sorts.
		PopupListManager.instance.Open<PopupSortWeapon>(
			new EventDelegate(
				delegate()
				{
					this.m_unit_icon_list.Reduction();
					this.m_sort_button_label.text = UnitItemReduction.GetParameterName(ServerCache.cacheGameData.userConfig.sort_weapon);
				}
			)
		);
	}

	public void OpenSortBeast()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupSortBeast>(
			new EventDelegate(
				delegate()
				{
					this.m_unit_icon_list.Reduction();
				}
			)
		);
	}

	public void OpenDesignationWindow()
	{
		if (CanOpenPopup() == false)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();

		switch (ServerCache.deckManager.editState)
		{
			case DeckManager.eEditState.EDIT_UNIT_GROUND:
				{
					PopupListManager.instance.Open<PopupDesignationGroundHero>(
						new EventDelegate(
							delegate()
							{
								this.m_unit_icon_list.Reduction();
								ScrollViewResetPosition();
								// The check mark is shown whenever the ground narrowing filter is
								// anything other than ALL.
								this.m_narrow_check_mark.SetActive(!(ServerCache.cacheGameData.userConfig.narrow_ground_weapon == UnitItemReduction.eWeaponElement.ALL));
							}
						)
					);
					break;
				}

			case DeckManager.eEditState.EDIT_UNIT_CANNON:
				{
					PopupListManager.instance.Open<PopupDesignationCannonHero>(
						new EventDelegate(
							delegate()
							{
								this.m_unit_icon_list.Reduction();
								ScrollViewResetPosition();
								this.m_narrow_check_mark.SetActive(!(ServerCache.cacheGameData.userConfig.narrow_cannon_weapon == UnitItemReduction.eWeaponElement.ALL));
							}
						)
					);
					break;
				}
		}
	}

	/// <summary>
	/// True only when PopupListManager reports this popup as active and the popup has reached
	/// OPEN_DONE, so input is ignored while it opens, closes or sits under another popup.
	/// </summary>
	private bool CanOpenPopup()
	{
		if (PopupListManager.instance.IsActivePopup(this) == false)
		{
			return false;
		}
		return this.state == eState.OPEN_DONE;
	}

	private void ScrollViewResetPosition()
	{
		if (m_ui_scroll_view == null)
		{
			return;
		}

		// The reset is spread over several frames by a coroutine rather than done in one call.
		StartCoroutine(ResetScrollPositoinCoroutine(m_ui_scroll_view));
	}

	/// <summary>
	/// Resets the position, waits one frame, turns off the spring and refreshes the scrollbars,
	/// waits another frame, then resets again. Doing it twice a frame apart lets the second reset
	/// use the layout that exists after the list has changed.
	/// </summary>
	protected IEnumerator ResetScrollPositoinCoroutine(UIScrollView uiScrollView)
	{
		if (uiScrollView == null)
		{
			yield break;
		}

		uiScrollView.ResetPosition();
		yield return null;
		uiScrollView.DisableSpring();
		uiScrollView.UpdateScrollbars(true);
		yield return null;
		uiScrollView.ResetPosition();
	}
}
