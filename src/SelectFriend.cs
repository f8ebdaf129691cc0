/*
 * One friend row. SetFriendParam shows the friend's name, rank, days since login, levels and
 * follow state, and adds a leader weapon icon. SetButtonEvent wires the row's button.
 * OnSelectFriend writes the stored friend into ServerCache as the battle helper.
 */
using UnityEngine;

/// <summary>
/// Select friend.
/// </summary>
public class SelectFriend : GMonoBehaviour
{
	[SerializeField] private UnityEngine.GameObject m_obj_unit_info;
	[SerializeField] private GameObject m_follow;
	[SerializeField] private GameObject m_follower;
	[SerializeField] private GameObject m_mutual;

	[SerializeField] private UIButton m_button_select_button;
	[SerializeField] private UILabel m_label_name;
	[SerializeField] private UILabel m_label_rank;         //お友達ランク
	[SerializeField] private UILabel m_label_login;        //最終ログイン（日）
	[SerializeField] private UILabel m_label_weapon_level; //武器レベル
	[SerializeField] private UILabel m_label_character_level; //キャラレベル

	private GameClass.FriendData m_friend_data;

	public void SetButtonEvent(MonoBehaviour _target, string _method, GameObject _param = null)
	{
		// Without a select button the call does nothing.
		if (m_button_select_button == null) {
			return;
		}

		EventDelegate eventDelegate = new EventDelegate(_target, _method);
		// The first parameter receives this row's own gameObject, so the handler learns which row
		// was pressed. _param only decides whether that parameter is set.
		if (_param != null) {
			EventDelegate.Parameter parameter = eventDelegate.parameters [0];
			parameter.obj = gameObject;
		}

		m_button_select_button.onClick.Add(eventDelegate);
	}

	/// <summary>
	/// Sets the friend parameter.
	/// </summary>
	/// <param name="_friend_data">Friend data.</param>
	public void SetFriendParam(GameClass.FriendData _friend_data)
	{
		m_friend_data = _friend_data;
		// Days are whole days of the gap, truncated: 2 days 23 hours since login shows 2.
		System.TimeSpan diffDate = _friend_data.server_time - _friend_data.user_login_time;

		m_label_name.text = _friend_data.user.nickname;
		m_label_rank.text = _friend_data.user.level.ToString();
		m_label_login.text = diffDate.Days.ToString();
		m_label_weapon_level.text = _friend_data.leader_weapon.level.ToString();
		m_label_character_level.text = _friend_data.leader_unit.level.ToString();

		// All three badges are cleared first, so a reused row keeps no old badge. A friend_state
		// outside the three cases shows none.
		m_mutual.SetActive(false);
		m_follow.SetActive(false);
		m_follower.SetActive(false);

		switch (_friend_data.friend_state) {
			case GameClass.UserFriends.eFriendType.FOLLOW:
				m_follow.SetActive(true);
				break;
			case GameClass.UserFriends.eFriendType.FOLLOWER:
				m_follower.SetActive(true);
				break;
			case GameClass.UserFriends.eFriendType.MUTUAL_FOLLOW:
				m_mutual.SetActive(true);
				break;
		}

		const string layer_name = "Popup2D";
		// Each call adds a new icon under m_obj_unit_info on the Popup2D layer.
		IconWeapon icon_weapon = IconWeapon.Create(m_obj_unit_info.transform, "GuestUnit");
		OKUtility.SetLayerRecursive(icon_weapon.gameObject, layer_name);

		icon_weapon.SetData(m_friend_data.leader_weapon, m_friend_data.leader_unit);

		IconBaseLongTapEvent ibo = icon_weapon.gameObject.AddComponent<IconBaseLongTapEvent>();
		if (ibo != null) {
			// The long press opens hero info only when the row's popup is the active one or no
			// popup is active. If the row sits in a popup, that popup must also have finished
			// opening.
			ibo.SetLongPressEvent (new EventDelegate(()=>{
				PopupController popup = PopupListManager.FindParentPopup(icon_weapon.transform);
				if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(popup))
					return;
				if (popup != null && popup.state != PopupController.eState.OPEN_DONE)
					return;
				ShowFrindInfo();
			}));
		}
	}

	/// <summary>
	/// Shows the frind info.
	/// </summary>
	void ShowFrindInfo()
	{
		SoundUtil.PlaySE_PositiveButton();
		// フレンズデータの設定.
		PopupListManager.instance.Open<PopupHeroInfo>(m_friend_data);
	}

	/// <summary>
	/// Gets the friend data.
	/// </summary>
	/// <returns>The friend data.</returns>
	public GameClass.FriendData GetFriendData()
	{
		return m_friend_data;
	}

	/// <summary>
	/// Raises the select friend event.
	/// </summary>
	public void OnSelectFriend()
	{
		// Stores the friend and its user and leader unit ids for battle. SetFriendParam must have
		// run first, or m_friend_data is still null.
		ServerCache.battleFriend = m_friend_data;
		// 帯同キャラ情報
		ServerCache.battleDataParams.helper_user_id = m_friend_data.user.id;
		ServerCache.battleDataParams.helper_unit_id = m_friend_data.leader_unit.unit_id;
	}
}
