/*
 * Deck-editing scene controller, with one instance registered in Awake. It builds the deck list
 * once, wires DeckManager tap and weapon-change callbacks, and fades the whole UI panel to swap
 * between the deck-select and unit-select views. State is shared through ServerCache.deckManager:
 * the selected deck index, the edit state and the edited and valid flags. SceneChange reports
 * through m_scene_change whether the scene may be left. An invalid deck blocks leaving with a
 * caution popup, an unedited deck leaves at once, and an edited deck leaves only after a
 * successful save.
 */
using System.Collections;
using System.Collections.Generic;

public class DeckEditManager : AbstractPartyManager
{
	/// <summary>
	/// Alpha changes by this much per frame, so each fade direction takes about five frames (1 /
	/// 0.2).
	/// </summary>
	private const float ALPHA_OFFSET = 0.2f;
	private static DeckEditManager _instance = null;

	[UnityEngine.SerializeField]
	private UIPanel m_all_ui_panel = null;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_deck_select = null;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_unit_select = null;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_grid_deck = null;
	[UnityEngine.SerializeField]
	private ScrollObject m_scroll_object = null;
	[UnityEngine.SerializeField]
	private UnityEngine.Transform m_page_object = null;
	[UnityEngine.SerializeField]
	protected UILabel m_sort_button = null;
	private PagesIconManager m_pages_icon_manager = null;

	private bool m_animation = false;
	/// <summary>
	/// This guard lets CreateDeck start only on the first LoadWait call.
	/// </summary>
	private bool onetime = true;

	public static DeckEditManager instance
	{
		get { return _instance; }
	}

	public bool started_change_edit
	{
		get { return m_animation; }
	}

	void Awake()
	{
		_instance = this;
	}

	protected override void LoadWait( )
	{
		if( onetime )
		{
			onetime = false;
			// base.LoadWait is not called here; CreateDeck calls it at its end, after the deck
			// list exists.
			StartCoroutine( CreateDeck( ) ); 
		}
	}

	private IEnumerator CreateDeck( )
	{
		IconWeapon.LoadFrame();
		// After a weapon change the hero change is applied first, then the view goes back to deck
		// select.
		ServerCache.deckManager.eventChangeWeaponCallback = new EventDelegate(
			( ) =>
			{
				ServerCache.deckManager.ChangeHero( );
				ReturnDeckSelect( );
			} );

		ServerCache.deckManager.eventTapUnitIconCallback = new EventDelegate( OnPressUnitSelect );
		ServerCache.deckManager.eventLongTapUnitIconCallback = new DeckManager.OnLongPressUnitIcon(
			( DeckManager.eUnitType _unit_type, int _select_unit_id ) =>
			{
				// A long tap is ignored during a fade, a scroll, an open popup or the tutorial.
				if( !CanOpenPopup( ) || UITutorialManager.IsPlaying( ) ) return;
				PopupListManager.instance.Open<PopupHeroInfo>( _select_unit_id ) ;
			});

		yield return null;
		// The deck list is built under m_grid_deck in edit mode, and the rest of setup waits for
		// it to finish.
		yield return ServerCache.deckManager.CreateDeckListCo( m_grid_deck.transform, DeckManager.eDisplay.EDIT_MODE );

		ServerCache.deckManager.ChangeStatus( );
		m_scroll_object.enable = true;
		m_scroll_object.SetDefaultPosition( ServerCache.deckManager.selectDeckDataIdx );

		if( m_sort_button )
		{
			m_sort_button.text = UnitItemReduction.GetParameterShowName( ServerCache.cacheGameData.userConfig.info_deck );
		}

		if ( m_page_object != null )
		{
			// An existing PagesIconManager is reused, or one is added. It gets one icon per deck,
			// and the selected index is marked.
			m_pages_icon_manager = m_page_object.GetComponent<PagesIconManager>( ) ?? m_page_object.gameObject.AddComponent<PagesIconManager>( );
			m_pages_icon_manager.CreateIcons( ServerCache.deckManager.allDeckData.Length, ServerCache.deckManager.selectDeckDataIdx );
		}

		// ChangeID is bound by its name as a string to both scroll start and scroll end, so
		// renaming the method breaks both bindings.
		m_scroll_object.SetScrollStartEvent( new EventDelegate( this, "ChangeID" ) );
		m_scroll_object.SetScrollEndEvent( new EventDelegate( this, "ChangeID" ) );

		base.LoadWait( );
	}

	/// <summary>
	/// The selected deck takes _active_id while the page icons follow _next_id, so at scroll start
	/// the page marker can move ahead of the selection.
	/// </summary>
	private void ChangeID( int _active_id, int _next_id )
	{
		if ( ServerCache.deckManager != null )
		{
			ServerCache.deckManager.selectDeckDataIdx = _active_id;
		}

		if ( m_pages_icon_manager != null )
		{
			m_pages_icon_manager.ChangeId( _next_id );
		}
	}

	public override IEnumerator SceneChange()
	{
		// When the deck is invalid, m_scene_change is set to false so the scene stays, and the
		// caution window falls back to empty title and text if the record is missing.
		if( ServerCache.deckManager.isValid == false )
		{
			m_scene_change = false;
			PopupCommonWindow.CommonWindowParam window_param = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty );
			s_window_text.Record text_data = StaticTextLoader.GetWindowText( "CautionDeckEditInvalid" );

			if( text_data != null )
			{
				window_param.title = text_data.title;
				window_param.comment = text_data.contents;
			}

			PopupListManager.instance.Open<PopupCommonWindow>( window_param );
			yield break;
		}

		if ( ServerCache.deckManager.isEdited == false )
		{
			m_scene_change = true;
			yield break;
		}

		// A save is requested only for an edited deck, and leaving depends on the save's
		// isServerSuccess.
		yield return StartCoroutine( ServerCache.deckManager.RequestDeckSave() );
		m_scene_change = ServerCache.deckManager.isServerSuccess;
	}

	protected override void Update()
	{
		base.Update();

		if( m_sort_button )
		{
			// The label is refreshed every frame, so it follows changes to info_deck made
			// elsewhere, such as in the status popup.
			m_sort_button.text = UnitItemReduction.GetParameterShowName( ServerCache.cacheGameData.userConfig.info_deck );
		}
	}

	private IEnumerator ChangeEditMode( )
	{
		// A call made while a fade is running is ignored, and m_animation also makes CanOpenPopup
		// refuse.
		if( m_animation == false )
		{
			m_animation = true;

			while( 0 < m_all_ui_panel.alpha )
			{
				m_all_ui_panel.alpha -= ALPHA_OFFSET;
				yield return null;
			}

			// The loop can overshoot below zero, so alpha is clamped to exactly 0 (and to 1 at the
			// end).
			m_all_ui_panel.alpha = 0;

			// The views are swapped while the panel is invisible. Which one shows depends on
			// editState at this moment, not on which method started the fade.
			m_deck_select.SetActive( ServerCache.deckManager.editState == DeckManager.eEditState.EDIT_DECK );
			m_unit_select.SetActive( ServerCache.deckManager.editState != DeckManager.eEditState.EDIT_DECK );

			while( 1 > m_all_ui_panel.alpha )
			{
				m_all_ui_panel.alpha += ALPHA_OFFSET;
				yield return null;
			}

			m_all_ui_panel.alpha = 1;
			m_animation = false;
		}
	}

	public bool CanOpenPopup( )
	{
		if( started_change_edit ) return false;
		if( m_scroll_object.IsScroll( ) ) return false;
		if( PopupListManager.instance.isOpen ) return false;
		return true;
	}

	public void OnPressNextDeck( )
	{
		if( m_scroll_object != null && !m_scroll_object.IsScroll() )
		{
			// "Next deck" scrolls left and "back" scrolls right, and neither acts while a scroll
			// is already moving.
			m_scroll_object.SetLeftScroll( );
		}
	}

	public void OnPressBackDeck( )
	{
		if( m_scroll_object != null && !m_scroll_object.IsScroll() )
		{
			m_scroll_object.SetRightScroll( );
		}
	}

	public void OnPressUnitSelect( )
	{
		if ( CanOpenPopup( ) == false ) return;
		// Scrolling stays off while in unit select and is turned back on in ReturnDeckSelect.
		m_scroll_object.enable = false;
		StartCoroutine( ChangeEditMode( ) );
	}

	public void OnPressBack( )
	{
		SoundUtil.PlaySE_NegativeButton();
		BootLoader.SceneBoot( BootLoader.Scenes.SelectContent );
	}

	public void ReturnDeckSelect( )
	{
		// Only the fade is deferred to later frames; the redraw and the re-enabling of scrolling
		// happen immediately.
		StartCoroutine( ChangeEditMode( ) );
		ServerCache.deckManager.Redraw( );	
		m_scroll_object.enable = true;
	}

	public void OnPressChangeStatus( )
	{
		if ( CanOpenPopup( ) == false ) return;
		m_scroll_object.enable = false;
		SoundUtil.PlaySE_PositiveButton();
		
		PopupContentsChange popup = PopupListManager.instance.Open<PopupContentsChange>( null, null );
		// Deck scrolling stays off until the status popup closes.
		popup.SetCloseEvent( new EventDelegate( ( ) =>
			{
				m_scroll_object.enable = true;
			} ) );
	}
}
