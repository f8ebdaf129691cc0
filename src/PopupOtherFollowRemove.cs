/*
 * Profile-card popup that always shows exactly one relation mark: mutual when user_friend_flag is
 * set, follow otherwise. SetData casts its argument to FriendData and builds the leader weapon
 * icon, whose long press opens hero info. It fills in levels, name, rank and days since login but
 * has no follow count labels. Agree and No act only while this popup is active, or none is, and
 * the state is OPEN_DONE.
 */
using UnityEngine;

public class PopupOtherFollowRemove : PopupController
{
	[SerializeField] private Transform m_icon_parent;
	[SerializeField] private UILabel m_weapon_level;
	[SerializeField] private UILabel m_character_level;
	[SerializeField] private UILabel m_user_name;
	[SerializeField] private UILabel m_user_rank;
	[SerializeField] private UILabel m_login_time;

	[SerializeField] private GameObject m_follow_icon;
	[SerializeField] private GameObject m_mutual_icon;
	
	public override void SetData( object _friend_data )
	{
		base.SetData( _friend_data );
		GameClass.FriendData friend_data = (GameClass.FriendData)_friend_data;
		
		CreateIcon( friend_data );
		
		// Days are truncated, so 0 means less than a full day since login.
		System.TimeSpan time = friend_data.server_time - friend_data.user_login_time;
		m_character_level.text = friend_data.leader_unit.level.ToString();
		m_weapon_level.text = friend_data.leader_weapon.level.ToString();
		m_user_name.text = friend_data.user.nickname;
		m_user_rank.text = friend_data.user.level.ToString();
		m_login_time.text = time.Days.ToString();

		// Only the flag decides the mark; no follower list is searched here.
		if( friend_data.user_friend_flag )
		{
			SetActive( m_follow_icon, false );
			SetActive( m_mutual_icon, true );
		}
		else
		{
			SetActive( m_follow_icon, true );
			SetActive( m_mutual_icon, false );
		}
	}

	private void CreateIcon( GameClass.FriendData _friend_data )
	{
		IconWeapon icon = IconWeapon.Create( m_icon_parent, "IconWeapon" );
		OKUtility.SetLayerRecursive( icon.gameObject, "Popup2D" );
		icon.SetData( _friend_data.leader_weapon, _friend_data.leader_unit );

		// ロングタップイベント
		IconBaseLongTapEvent long_tap_event = icon.gameObject.GetComponent<IconBaseLongTapEvent>();
		if( long_tap_event == null )
		{
			long_tap_event = icon.gameObject.AddComponent<IconBaseLongTapEvent>();
		}
		
		// IconLongPressEvent is bound by its name, with the FriendData as its first parameter.
		EventDelegate del = new EventDelegate( this, "IconLongPressEvent" );
		del.parameters[0].value = _friend_data;
		long_tap_event.SetLongPressEvent( del );
	}

	private void IconLongPressEvent( GameClass.FriendData _friend_data )
	{
		// A long press is ignored unless this popup is active (or none is) and fully open.
		if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) || state != eState.OPEN_DONE )
		{
			return;
		}
		
		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupHeroInfo>( _friend_data );
	}

	private void SetActive( GameObject _obj, bool _flag )
	{
		// A null object is ignored, so a mark field left unassigned is allowed.
		if( _obj == null )
		{
			return;
		}
		
		_obj.SetActive(_flag);
	}

	public void OnPressAgree()
	{
		if( PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) && state == eState.OPEN_DONE )
		{
			// The sound plays only together with yg; Close runs either way.
			if( yg != null )
			{
				SoundUtil.PlaySE_PositiveButton();
				yg.Execute();
			}
			Close();
		}
	}

	public void OnPressNo()
	{
		if( PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) && state == eState.OPEN_DONE )
		{
			SoundUtil.PlaySE_NegativeButton();
			Close();
		}
	}
}
