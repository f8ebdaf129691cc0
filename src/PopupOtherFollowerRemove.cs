/*
 * Profile card where user_friend_flag chooses between the mutual and follow marks. SetData casts
 * its argument to FriendData, builds the leader weapon icon and fills in levels, name, rank and
 * days since login. Its handlers do not check the popup state. A long press only checks that no
 * hero info popup is open, Agree plays a sound and runs yg without closing, and No always closes.
 */
using UnityEngine;

public class PopupOtherFollowerRemove : PopupController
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

		// Days are truncated: 1 day and 23 hours shows 1.
		System.TimeSpan time = friend_data.server_time - friend_data.user_login_time;
		m_character_level.text = friend_data.leader_unit.level.ToString();
		m_weapon_level.text = friend_data.leader_weapon.level.ToString();
		m_user_name.text = friend_data.user.nickname;
		m_user_rank.text = friend_data.user.level.ToString();
		m_login_time.text = time.Days.ToString();

		// Exactly one of the two marks is shown, chosen only by the flag.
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

		// IconLongPressEvent is found by its name, with the FriendData bound as its first
		// parameter.
		EventDelegate del = new EventDelegate( this, "IconLongPressEvent" );
		del.parameters[0].value = _friend_data;
		long_tap_event.SetLongPressEvent( del );
	}

	private void IconLongPressEvent( GameClass.FriendData _friend_data )
	{
		// No second hero info popup opens while one is already open.
		if( PopupListManager.instance.hasOpenedPopup<PopupHeroInfo>() )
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
		SoundUtil.PlaySE_PositiveButton();
		if( yg != null )
		{
			yg.Execute();
		}
	}

	public void OnPressNo()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close();
	}
}
