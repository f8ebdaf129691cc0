/*
 * Shows another user's profile card with agree and cancel buttons. SetData casts its argument to
 * FriendData and builds the leader weapon icon, whose long press opens hero info. It then fills in
 * levels, name, rank, days since login and the user's own follow count and limit, and picks which
 * relation mark to show. Agree and No act only while this popup is active, or no popup is active,
 * and the state is OPEN_DONE.
 */
using UnityEngine;

public class PopupOtherFollow : PopupController
{
	[SerializeField] private Transform m_icon_parent;
	[SerializeField] private UILabel m_weapon_level;
	[SerializeField] private UILabel m_character_level;
	[SerializeField] private UILabel m_user_name;
	[SerializeField] private UILabel m_user_rank;
	[SerializeField] private UILabel m_login_time;
	[SerializeField] private UILabel m_follow_count;
	[SerializeField] private UILabel m_follow_max;

	[SerializeField] private GameObject m_follow_icon;
	[SerializeField] private GameObject m_mutual_icon;

	public override void SetData( object _friend_data )
	{
		base.SetData( _friend_data );
		GameClass.FriendData friend_data = (GameClass.FriendData)_friend_data;

		CreateIcon( friend_data );

		// Days since last login is server_time minus user_login_time, truncated: 2 days and 20
		// hours shows 2.
		System.TimeSpan time = friend_data.server_time - friend_data.user_login_time;
		m_character_level.text = friend_data.leader_unit.level.ToString();
		m_weapon_level.text = friend_data.leader_weapon.level.ToString();
		m_user_name.text = friend_data.user.nickname;
		m_user_rank.text = friend_data.user.level.ToString();
		m_login_time.text = time.Days.ToString();
		m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
		m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();

		// 自身が連携していれば連携マーク
		// 自身にフォローされていればフォローマーク
		// どちらもなければどちらもなし
		SetActive( m_follow_icon, false );
		SetActive( m_mutual_icon, false );
		// The mutual mark takes priority. Otherwise the follow mark needs a follower_list entry
		// with the same user_code, and that list is searched only when followerCount is above 0.
		if( friend_data.user_friend_flag ) { SetActive( m_mutual_icon, true ); }
		else if( ServerCache.cacheGameData.userFriends.followerCount > 0 )
		{
			if( System.Array.Find( ServerCache.cacheGameData.userFriends.follower_list, data => data.user.user_code == friend_data.user.user_code ) != null )
			{
				SetActive( m_follow_icon, true );
			}
		}
	}

	private void CreateIcon( GameClass.FriendData _friend_data )
	{
		IconWeapon icon = IconWeapon.Create( m_icon_parent, "IconWeapon" );
		OKUtility.SetLayerRecursive( icon.gameObject, "Popup2D" );
		icon.SetData( _friend_data.leader_weapon, _friend_data.leader_unit );

		// ロングタップイベント
		IconBaseLongTapEvent long_tap_event = icon.gameObject.GetComponent<IconBaseLongTapEvent>();
		// An existing long-tap component is reused, so an icon never gets a second one.
		if( long_tap_event == null )
		{
			long_tap_event = icon.gameObject.AddComponent<IconBaseLongTapEvent>();
		}

		// EventDelegate finds IconLongPressEvent by its name, so renaming the method breaks this
		// binding.
		EventDelegate del = new EventDelegate( this, "IconLongPressEvent" );
		// The FriendData is bound as the delegate's first parameter and passed to
		// IconLongPressEvent when the long press fires.
		del.parameters[0].value = _friend_data;
		long_tap_event.SetLongPressEvent( del );
	}

	private void IconLongPressEvent( GameClass.FriendData _friend_data )
	{
		if( !PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) || state != eState.OPEN_DONE )
		{
			return;
		}

		if( _friend_data == null )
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
			// The positive sound plays only together with yg; Close runs either way.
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
