/*
 * Weapon picker shown in the deck editor when DeckManager's editState is EDIT_UNIT_CANNON or
 * EDIT_UNIT_GROUND. Each OnEnable builds a fresh icon list for that state, applies filter and sort
 * through Reduction, updates labels and layer, then resets the scroll over two frames and locks
 * scrolling when all icons fit in the panel. Return and remove hand control back through
 * DeckEditManager.ReturnDeckSelect. The sort and designation popups re-run Reduction in their
 * close callbacks. Button handlers act only when this object's parent popup is the active popup or
 * no popup is active.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class DeckEditUnitSelect : GMonoBehaviour {
    private const string LABEL_TITLE_COUNT = "Title/Lbl1_Count";
    private const string SCROLL_OBJECT = "ScrollView";
	public const string GRID_OBJECT = "ScrollView/Grid";

    [SerializeField]
    private GameObject m_hero_icon_area = null;
    [SerializeField]
    private UIButton m_hero_remove_button = null;
    [SerializeField]
    private GameObject m_narrow_check_mark = null;
    [SerializeField]
    private UILabel m_sort_button_label = null;

	private DeckUnitIconList.IconListBase m_unit_icon_list = null;
    private PopupController m_parent_popup = null;

    // 変更で編集不能にする当たり判定
    private BoxCollider m_remove_button_collider = null;

    void Awake( )
    {
        // The parent popup is found once, and every IsActivePopupORNothingActivePopup check uses
        // it.
        m_parent_popup = PopupListManager.FindParentPopup( this.transform );

        if( m_hero_remove_button != null )
        {
            m_remove_button_collider = m_hero_remove_button.GetComponent<BoxCollider>( );
        }
    }

    void OnEnable( )
    {
        // The hero icon area is shown only in the two unit-edit states.
        m_hero_icon_area.SetActive( ServerCache.deckManager.editState == DeckManager.eEditState.EDIT_UNIT_CANNON || ServerCache.deckManager.editState == DeckManager.eEditState.EDIT_UNIT_GROUND );

		if( m_unit_icon_list != null )
		{
			// Icons of any earlier list are unparented before a new list is built on the same
			// area.
			foreach( IconBase icon in m_unit_icon_list.IconList )
			{
				icon.transform.parent = null;
			}
		}

		var iconAreaTransform = m_hero_icon_area.transform;
        // For any other edit state the list is not rebuilt and the narrow mark is left as it was.
        switch( ServerCache.deckManager.editState )
        {
            case DeckManager.eEditState.EDIT_UNIT_CANNON:
				m_unit_icon_list = new DeckUnitIconList.CannonWeapon( iconAreaTransform );
                // The check mark shows when the cannon filter is set to anything but ALL; the
                // ground case does the same with its own filter.
                m_narrow_check_mark.SetActive( ServerCache.cacheGameData.userConfig.narrow_cannon_weapon != UnitItemReduction.eWeaponElement.ALL );
                break;

            case DeckManager.eEditState.EDIT_UNIT_GROUND:
				m_unit_icon_list = new DeckUnitIconList.GroundWeapon( iconAreaTransform );
                m_narrow_check_mark.SetActive( ServerCache.cacheGameData.userConfig.narrow_ground_weapon != UnitItemReduction.eWeaponElement.ALL );
                break;
        }

		if( m_unit_icon_list != null )
		{
			m_unit_icon_list.Reduction();
			m_unit_icon_list.Reposition();
		}

		if( m_remove_button_collider != null )
		{
			// The collider is turned back on here because SelectWeaponRemoveButton turns it off.
			m_remove_button_collider.enabled = true;
		}

        m_sort_button_label.text = UnitItemReduction.GetParameterName( ServerCache.cacheGameData.userConfig.sort_weapon );
        SetSelectUnitListTitle( iconAreaTransform );

        // The layer of the parent object is applied to this whole subtree.
        OKUtility.SetLayerRecursive( this.gameObject, this.transform.parent.gameObject.layer );
        this.ResetScrollPositoin( iconAreaTransform );
    }

	void OnDisable()
	{
		m_unit_icon_list.Clear();
		// The list is dropped on disable, so the next OnEnable always builds a new one.
		m_unit_icon_list = null;
	}

    private void SetSelectUnitListTitle( Transform _icon_area )
    {
        UILabel label = _icon_area.FindChild( LABEL_TITLE_COUNT ).GetComponent<UILabel>( );
        // The title shows a 1-based deck number; for example, selectDeckDataIdx 0 shows "1".
        label.text = ( ServerCache.deckManager.selectDeckDataIdx + 1 ).ToString( );
    }

    public void SelectWeaponRemoveButton( )
    {
        // Removing is refused during a deck-editor fade and when another popup is in front.
        if( DeckEditManager.instance != null && DeckEditManager.instance.started_change_edit ) return;
        if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( m_parent_popup ) ) return;

		foreach( IconBase icon in m_unit_icon_list.IconList )
		{
			// Icons and the remove collider are disabled so no further taps land while the view
			// fades back.
			icon.enabled = false;
		}

		if( m_remove_button_collider != null )
		{
			m_remove_button_collider.enabled = false;
		}

		SoundUtil.PlaySE_PositiveButton();
        // The pending change's after_unit_id is set to 0 before ChangeHero applies it.
        ServerCache.deckManager.changeUnitWeapon.after_unit_id = 0;
        ServerCache.deckManager.ChangeHero( );
        DeckEditManager.instance.ReturnDeckSelect( );
    }

	protected static UIScrollView GetUiScrollView( Transform iconAreaTransform )
	{
        if ( iconAreaTransform == null ) return null;

		// This returns null when the area or its ScrollView child is missing, and the callers
		// accept null.
		var obj = iconAreaTransform.FindChild( SCROLL_OBJECT );
		return obj == null ? null : obj.GetComponent<UIScrollView>();
	}

	/// <summary>
	/// 横スクロールロックの更新を行う
	/// </summary>
	protected void UpdateScrollLock( UIScrollView uiScrollView )
	{
		UIGrid uiGrid = uiScrollView.transform.GetComponentInChildren<UIGrid> ();
		if( uiGrid != null )
		{
			// Only active grid children are counted, so icons hidden by Reduction do not widen the
			// grid.
			int count = uiGrid.GetChildList().Count( ( _child ) => { return _child.gameObject.activeSelf; } );
			// Line count is count / maxPerLine rounded up, computed in tenths. For 7 icons and
			// maxPerLine 3: count10 = 23, the remainder 3 gives ycount = 2 + 1 = 3. For 6 icons:
			// count10 = 20 gives ycount = 2.
			int count10 = count * 10 / uiGrid.maxPerLine;
			int ycount = 0;

			if( count10 % 10 > 0 )
			{
				ycount = (int)( count10 * 0.1f ) + 1 ;
			}
			else
			{
				ycount = (int)( count10 * 0.1f ) ;
			}

			float gridWidth = uiGrid.cellWidth * ycount;

			// When the lines fit inside the panel, Custom movement with a zero vector stops
			// scrolling; otherwise horizontal scrolling is allowed.
			if( gridWidth < uiScrollView.panel.width )
			{
				uiScrollView.movement = UIScrollView.Movement.Custom;
				uiScrollView.customMovement = Vector2.zero;
			}
			else
			{
				uiScrollView.movement = UIScrollView.Movement.Horizontal;
			}
		}
	}

	/// <summary>
	/// スクロール位置とスクロールロックの更新
	/// </summary>
	protected IEnumerator ResetScrollPositoinAndUpdateLockCoroutine( UIScrollView uiScrollView )
	{
		// The lock is computed only after the two-frame reset has finished.
		yield return ResetScrollPositoinCoroutine( uiScrollView );
		UpdateScrollLock( uiScrollView );
	}

	/// <summary>
	/// スクロールの左端へスクロール
	/// </summary>
	protected IEnumerator ResetScrollPositoinCoroutine( UIScrollView uiScrollView )
	{
		if( uiScrollView == null ) yield break;

		// 普通にResetしただけだと２つ目以降のアイテムが多い時に
		// いずれかのアイテムから行数を変更された時に左端にうまく戻らないので
		// 0フレーム目はResetして位置を戻し
		// 1フレーム目は単にスクロールバーを更新しているだけだが、
		// engine(?)によって戻りすぎてしまった(?)位置を補正するために
		// もう一度Resetしている。

		uiScrollView.ResetPosition();
		yield return null;
		uiScrollView.DisableSpring( );
		uiScrollView.UpdateScrollbars( true );
		yield return null;
		uiScrollView.ResetPosition( );
	}

	/// <summary>
	/// This is the immediate single-call reset; it does not update the scroll lock.
	/// </summary>
	protected static void ResetScrollPositoin( UIScrollView uiScrollView )
	{
		if (uiScrollView == null) return;

		uiScrollView.ResetPosition ();
		uiScrollView.UpdatePosition();
	}

	protected void ResetScrollPositoin( Transform iconAreaTransform )
	{
		UIScrollView uiScrollView = GetUiScrollView( iconAreaTransform );
		// The reset runs as a coroutine on this component. A null scroll view ends it at once, and
		// UpdateScrollLock then receives that null.
		StartCoroutine( ResetScrollPositoinAndUpdateLockCoroutine( uiScrollView ) );
	}

    public void OnPressReturn( )
    {
        if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( m_parent_popup ) ) return;
        SoundUtil.PlaySE_NegativeButton();
        // editState is set to EDIT_DECK before ReturnDeckSelect, because the fade picks the view
        // from that state.
        ServerCache.deckManager.editState = DeckManager.eEditState.EDIT_DECK;
        DeckEditManager.instance.ReturnDeckSelect( );
    }

    public void OnPressWeaponSort( )
    {
        if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( m_parent_popup ) ) return;
        if( DeckEditManager.instance.started_change_edit ) return;
        SoundUtil.PlaySE_PositiveButton();
        // The sort close callback re-runs Reduction and updates the label, but unlike designation
        // it does not reset the scroll position.
        PopupListManager.instance.Open<PopupSortWeapon>( new EventDelegate( ( ) =>
        {
            m_unit_icon_list.Reduction();
            m_sort_button_label.text = UnitItemReduction.GetParameterName( ServerCache.cacheGameData.userConfig.sort_weapon );
        } ) );
    }

    public void OnPressDesignation( )
    {
        if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( m_parent_popup ) ) return;
        if( DeckEditManager.instance.started_change_edit ) return;
        SoundUtil.PlaySE_PositiveButton();
        switch( ServerCache.deckManager.editState )
        {
            case DeckManager.eEditState.EDIT_UNIT_CANNON:
                PopupListManager.instance.Open<PopupDesignationCannonHero>( new EventDelegate( ( ) =>
                {
                    // Filtering can change how many icons are active, so the scroll position and
                    // lock are reset and the check mark recomputed.
                    m_unit_icon_list.Reduction();
                    this.ResetScrollPositoin( m_hero_icon_area.transform );
                    m_narrow_check_mark.SetActive( ServerCache.cacheGameData.userConfig.narrow_cannon_weapon != UnitItemReduction.eWeaponElement.ALL );
                } ) );
                break;
            case DeckManager.eEditState.EDIT_UNIT_GROUND:
                PopupListManager.instance.Open<PopupDesignationGroundHero>( new EventDelegate( ( ) =>
                {
                    m_unit_icon_list.Reduction();
                    this.ResetScrollPositoin( m_hero_icon_area.transform );
                    m_narrow_check_mark.SetActive( ServerCache.cacheGameData.userConfig.narrow_ground_weapon != UnitItemReduction.eWeaponElement.ALL );
                } ) );
                break;
        }
    }
}
