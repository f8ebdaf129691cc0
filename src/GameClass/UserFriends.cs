/*
 * The follow and follower lists with their counts and limits; followCount and followerCount return
 * the stored counts, not the list lengths.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// フォローとフォロワーの一覧と上限
	/// </summary>
	[Serializable]
	public class UserFriends
	{
		public enum eFriendType
		{
			NONE = 0,
			FOLLOW,
			FOLLOWER,
			MUTUAL_FOLLOW,
		}

		public FriendData[] follow_list;
		public FriendData[] follower_list;
		public int follow_count;
		public int follower_count;
		public int follow_max;
		public int follower_max;

		public int followCount
		{
			get { return follow_count; }
		}

		public int followerCount
		{
			get { return follower_count; }
		}
	}
}
