/*
 * Profile-card popup like the follow popup but with no relation marks. SetData casts its argument
 * to FriendData and builds the leader weapon icon, whose long press opens hero info. It then fills
 * in levels, name, rank, days since login and the user's own follow count and limit. Agree and No
 * are gated on the active popup and on OPEN_DONE.
 */
using UnityEngine;

public class PopupOtherFollowMutual : PopupController
{
	[SerializeField] private Transform m_icon_parent;
	[SerializeField] private UILabel m_weapon_level;
	[SerializeField] private UILabel m_character_level;
	[SerializeField] private UILabel m_user_name;
	[SerializeField] private UILabel m_user_rank;
	[SerializeField] private UILabel m_login_time;
	[SerializeField] private UILabel m_follow_count;
	[SerializeField] private UILabel m_follow_max;
	
	public override void SetData( object _friend_data )
	{
		base.SetData( _friend_data );
		GameClass.FriendData friend_data = (GameClass.FriendData)_friend_data;
		
		CreateIcon( friend_data );
		
		// Only whole days are shown: 30 hours gives 1.
		System.TimeSpan time = friend_data.server_time - friend_data.user_login_time;
		m_character_level.text = friend_data.leader_unit.level.ToString();
		m_weapon_level.text = friend_data.leader_weapon.level.ToString();
		m_user_name.text = friend_data.user.nickname;
		m_user_rank.text = friend_data.user.level.ToString();
		m_login_time.text = time.Days.ToString();
		m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
		m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();
	}
	
	private void CreateIcon( GameClass.FriendData _friend_data )
	{
		IconWeapon icon = IconWeapon.Create( m_icon_parent, "IconWeapon" );
		OKUtility.SetLayerRecursive( icon.gameObject, "Popup2D" );
		icon.SetData( _friend_data.leader_weapon, _friend_data.leader_unit );

		// ロングタップイベント
		IconBaseLongTapEvent long_tap_event = icon.gameObject.GetComponent<IconBaseLongTapEvent>();
		// An existing long-tap component is reused rather than adding a second one.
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
	
	public void OnPressAgree()
	{
		if( PopupListManager.instance.IsActivePopupORNothingActivePopup( this ) && state == eState.OPEN_DONE )
		{
			// The positive sound plays whether or not yg is set, and the popup then closes.
			SoundUtil.PlaySE_PositiveButton();
			if( yg != null )
			{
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
