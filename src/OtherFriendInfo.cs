/*
 * Shows one friend entry. SetData stores the FriendData, builds a weapon icon whose long press
 * opens hero info, and fills the level, rank, name and days-since-login labels. It then switches
 * the follow button and icons based on the mutual flag. friendData lets other code read back the
 * stored entry.
 */
using UnityEngine;
using System;
using GameClass;

/// <summary>
/// フレンドの情報を表示するオブジェクト
/// </summary>
public class OtherFriendInfo : MonoBehaviour
{
	[SerializeField] private Transform m_icon_parent;
	[SerializeField] private UILabel   m_weapon_level;
	[SerializeField] private UILabel   m_character_level;
	[SerializeField] private UILabel   m_user_rank;
	[SerializeField] private UILabel   m_user_name;
	[SerializeField] private UILabel   m_login_time;
	[SerializeField] private GameObject m_follow_button;
	[SerializeField] private GameObject	m_follow_icon;	// フォロー表示
	[SerializeField] private GameObject m_mutual_icon;	// 相互フォロー表示
	private FriendData m_friend_data;

	/// <summary>
	/// フレンドデータの取得
	/// </summary>
	public FriendData friendData
	{
		get
		{
			return m_friend_data;
		}
	}

	/// <summary>
	/// フレンドデータをセットして画面を構築する
	/// </summary>
	public void SetData( FriendData _data )
	{
		m_friend_data = _data;

		// Each call builds a new icon under m_icon_parent.
		CreateIcon( m_friend_data );
		
		// Whole days between the friend's last login and server time; 36 hours shows as 1.
		System.TimeSpan timeSpan = m_friend_data.server_time - m_friend_data.user_login_time;

		m_character_level.text = m_friend_data.leader_unit.level.ToString();
		m_weapon_level.text = m_friend_data.leader_weapon.level.ToString();
		m_user_rank.text = m_friend_data.user.level.ToString();
		m_user_name.text = m_friend_data.user.nickname;
		m_login_time.text = timeSpan.Days.ToString();

		// Mutual follow hides the follow button and follow icon and shows the mutual icon;
		// otherwise the reverse.
		if( m_friend_data.user_friend_flag == true )
		{
			SetActive( m_follow_button, false );
			SetActive( m_follow_icon,   false );
			SetActive( m_mutual_icon,   true  );
		}
		else
		{
			SetActive( m_follow_button, true  );
			SetActive( m_follow_icon,   true  );
			SetActive( m_mutual_icon,   false );
		}
	}

	/// <summary>
	/// アイコンを生成する
	/// </summary>
	private void CreateIcon( FriendData _friend_data )
	{
		IconWeapon icon = IconWeapon.Create(m_icon_parent, "IconWeapon");
		OKUtility.SetLayerRecursive(icon.gameObject, "Main2D");
		icon.SetData( _friend_data.leader_weapon, _friend_data.leader_unit);

		// An existing long-tap component on the icon is reused; otherwise one is added.
		IconBaseLongTapEvent longTap = icon.gameObject.GetComponent<IconBaseLongTapEvent>();
		if (longTap == null)
		{
			longTap = icon.gameObject.AddComponent<IconBaseLongTapEvent>();
		}
		// The handler is bound by method name, so renaming IconLongPressEvent breaks the binding.
		// Its first parameter carries this friend's data.
		EventDelegate eventDelegate = new EventDelegate(this, "IconLongPressEvent");
		eventDelegate.parameters[0].value = _friend_data;
		longTap.SetLongPressEvent(eventDelegate);
	}

	/// <summary>
	/// タップ長押しのイベント
	/// </summary>
	private void IconLongPressEvent( FriendData _friend_data )
	{
		// A second hero info popup is not opened while one is already open.
		if (PopupListManager.instance.hasOpenedPopup<PopupHeroInfo>())
		{
			return;
		}
		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupHeroInfo>(_friend_data, null);
	}

	/// <summary>
	/// ゲームオブジェクトの表示非表示
	/// </summary>
	private void SetActive( GameObject _obj, bool _flag)
	{
		// Missing objects are skipped, so a layout without one of them still works.
		if( _obj == null ) return;
		_obj.SetActive( _flag );
	}
}
