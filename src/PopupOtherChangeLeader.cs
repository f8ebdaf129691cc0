/*
 * Popup for choosing which owned weapon is shown as the leader in another profile view. Start
 * reads the current choice from OtherProfileManager and draws its large preview. The first time
 * the popup finishes opening, it creates one icon per owned weapon, sorts them and marks the
 * current one. Tapping an icon changes the working selection and redraws the preview, and a long
 * press opens hero info. Decide writes the choice back; the narrow and sort buttons open popups
 * that call Narrow and Sort when they close.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupOtherChangeLeader : PopupController
{
	[SerializeField] private UIScrollView	m_scroll_view;
	[SerializeField] private UIGrid			m_parent_icon;
	[SerializeField] private UILabel		m_label_skill_name;
	[SerializeField] private UILabel		m_label_skill_desc;

	[SerializeField] private Transform m_parent_select_icon;
	[SerializeField] private UILabel m_label_select_icon_level;
	[SerializeField] private UILabel m_label_select_character_level;
	[SerializeField] private Transform m_select_icon_parameter_transform;

	/// <summary>
	/// The working selection, a user weapon id. Only DecideWeapon writes it to OtherProfileManager,
	/// so closing any other way discards it.
	/// </summary>
	private int select_favorite_user_weapon_id;
	[SerializeField] protected GameObject m_narrow_check_mark;
	[SerializeField] protected UILabel m_sort_button_label;

	/// <summary>
	/// The icon that currently shows the deck mark; UpdateSelectedIcon replaces it.
	/// </summary>
	private IconWeapon m_selected_icon;

	/// <summary>
	/// CreateWeaponIcon adds only IconWeapon instances here, which is why Narrow, Sort and
	/// UpdateSelectedIcon can cast the entries back.
	/// </summary>
	protected List<IconBase> m_icon_unit_list = new List<IconBase>();

	// Use this for initialization
	void Start ()
	{
		select_favorite_user_weapon_id = OtherProfileManager.selectUserWeaponId;
		CreateSelectWeaponIcon();
	}

	public override void OnPopupOpenDone()
	{
		// Icons are built only while the state is not yet OPEN_DONE, so a later call does not
		// create duplicates.
		if( state != eState.OPEN_DONE )
		{
			CreateWeaponIcon();
			UpdateSelectedIcon(select_favorite_user_weapon_id);
			m_scroll_view.ResetPosition();
			if (m_scroll_view != null)
			{
				// Scrolling stays enabled only when the content needs horizontal movement to fit
				// the view.
				m_scroll_view.enabled = m_scroll_view.shouldMoveHorizontally;
			}
		}
		base.OnPopupOpenDone();
	}
	
	/// <summary>閉じるボタン</summary>
	public void OnPressClose()
	{
		// SE再生と連続入力防止
		if( !CanOpenPopup() )
		{
			return;
		}
		
		SoundUtil.PlaySE_NegativeButton();
		Close();
	}

	private void CreateWeaponIcon()
	{
		var list = ServerCache.GetHasWeapons();

		foreach( GameClass.WeaponParams wp in list )
		{
			// Null entries and ids of 0 or below get no icon.
			if( wp == null || wp.id <= 0 )
			{
				continue;
			}

			var icon				= IconWeapon.Create( m_parent_icon.transform, "WeaponIcon" );
			icon.SetData( wp, null );
			// A tap calls SelectWeapon by name with the weapon's user id, wp.id.
			icon.SetButtonEvent( this, "SelectWeapon", wp.id );
			icon.SetNewIcon( true );
			{
				// show_weapon is a copy made on each pass and captured by the lambda, so each icon
				// opens hero info for its own weapon_id rather than its user id.
				var show_weapon = wp;
				icon.SetLongPress(new EventDelegate(()=>
				                                    {
					ShowHeroInfo( show_weapon.weapon_id );
				}));
			}

			m_icon_unit_list.Add( icon );
		}

		// 再配置
		m_parent_icon.Reposition();

		// Sorting right after creation makes the first order follow the saved sort_weapon setting.
		Sort();
	}
	
	private void SelectWeapon( int _select_weapon_id ) 
	{
		// Choosing the weapon that is already selected does nothing, not even a sound.
		if( select_favorite_user_weapon_id == _select_weapon_id ) 
		{ 
			return; 
		}

		SoundUtil.PlaySE_PositiveButton();
		select_favorite_user_weapon_id = _select_weapon_id;
		UpdateSelectedIcon(select_favorite_user_weapon_id);
		CreateSelectWeaponIcon();
	}
	
	private void ShowHeroInfo(int _weapon_id)
	{
		// The press is ignored unless this popup is the active one or no popup is active.
		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this)) 
		{ 
			return; 
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupHeroInfo>(_weapon_id);
	}

	// 選択したカードの正面に描画
	private void CreateSelectWeaponIcon()
	{
		// Looks up the owned weapon for the selected user id; the two labels show the weapon's
		// level and its unit's level.
		GameClass.WeaponParams weapon = ServerCache.GetHasWeapon( select_favorite_user_weapon_id );

		m_label_select_icon_level.text = weapon.level.ToString();
		m_label_select_character_level.text = weapon.unitData.level.ToString();

		// The old preview is destroyed first so only one icon stays under the parent.
		NGUITools.DestroyChildren( m_parent_select_icon );

		IconWeapon icon = IconWeapon.Create( m_parent_select_icon, "WeaponIcon" );
		icon.SetData( weapon, null );
		OKUtility.SetLayerRecursive( icon.gameObject, gameObject.layer );

		icon.buttonCollider = false;

		// Labels are filled from the icon's weaponData: current and base HP, attack and defence,
		// plus the element name and its current value.
		UIParameterInfoWeapon uipi = new UIParameterInfoWeapon( m_select_icon_parameter_transform, icon.weaponData, false );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.HP_NOW );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.HP_ORIGIN );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.ATK_NOW );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.ATK_ORIGIN );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.ATK_ELEM_NAME );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.ATK_ELEM_NOW );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.DEF_NOW );
		uipi.SetLabel( UIParameterInfoBase.eLabelType.DEF_ORIGIN );
	}
	
	//決定
	public void DecideWeapon()
	{
		if( !CanOpenPopup() )
		{
			return;
		}
		
		SoundUtil.PlaySE_PositiveButton();
		// The only place the working selection is stored back.
		OtherProfileManager.selectUserWeaponId = select_favorite_user_weapon_id;

		if( yg != null )
		{
			yg.Execute();
		}

		Close();
	}

	public void OnPressNarrowButton()
	{
		if( !CanOpenPopup() )
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupDesignationHero>( new EventDelegate( Narrow ));
	}

	public void OnPressSortButton()
	{
		if( !CanOpenPopup() )
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupSortWeapon>( new EventDelegate( Sort ));
	}

	void Narrow()
	{
		// Runs as the close callback of PopupDesignationHero. The check mark shows whenever the
		// saved narrow_hero is not ALL.
		UnitItemReduction.Narrow( m_icon_unit_list.ConvertAll( icon => ( IconWeapon )icon ), ServerCache.cacheGameData.userConfig.narrow_hero );
		m_narrow_check_mark.SetActive( UnitItemReduction.eWeaponElement.ALL != ServerCache.cacheGameData.userConfig.narrow_hero );
		m_parent_icon.Reposition();
	}

	void Sort()
	{
		foreach( IconWeapon icon in UnitItemReduction.SortWeaponData( m_icon_unit_list.ConvertAll( icon => ( IconWeapon )icon ), ServerCache.cacheGameData.userConfig.sort_weapon ) )
		{
			icon.SetView( ServerCache.cacheGameData.userConfig.sort_weapon );
			// Moving each icon to the last sibling in sorted order makes the child order match the
			// sort: sorted A, B, C ends with children A, B, C in that order.
			icon.transform.SetSiblingIndex( m_parent_icon.transform.childCount - 1 );
		}
		m_parent_icon.Reposition();

		if( m_sort_button_label )
		{
			m_sort_button_label.text = UnitItemReduction.GetParameterName( ServerCache.cacheGameData.userConfig.sort_weapon );
		}
	}

	public bool CanOpenPopup()
	{
		// Input is allowed only while PopupListManager reports this popup active or no popup
		// active, and the state is OPEN_DONE.
		return PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) && state == eState.OPEN_DONE;
	}

	#region for Tutorial

	private void UpdateSelectedIcon( int _user_weapon_id )
	{
		// The mark moves by clearing the old icon and setting the icon whose weaponData.id
		// matches. If none matches, Find returns null and no icon is marked.
		if( m_selected_icon != null ) { m_selected_icon.SetActive_SetDeck( false ); }
		m_selected_icon = m_icon_unit_list.Find( _icon => ((IconWeapon)_icon).weaponData.id == _user_weapon_id ) as IconWeapon;
		if( m_selected_icon ) { m_selected_icon.SetActive_SetDeck( true ); }
	}

	#endregion
}
