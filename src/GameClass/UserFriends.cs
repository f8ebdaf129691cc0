using System;

namespace GameClass
{
	[Serializable]
	public class UserFriends
	{
		public enum eFriendType
		{
		}
	}
}
