using System;

namespace GameClass
{
	/// <summary>
	/// フレンド ( フォロー / フォロワー ) 1人
	/// </summary>
	[Serializable]
	public class FriendData
	{
		public User user;
		public UserUnit leader_unit;
		public WeaponParams leader_weapon;
		public UserFriends.eFriendType friend_state;
		/// <summary>
		/// 相手からもフォローされているか
		/// </summary>
		public bool user_friend_flag;
		public DateTime user_login_time;
		public DateTime server_time;
	}
}
