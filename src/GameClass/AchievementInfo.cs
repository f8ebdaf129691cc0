using System;

namespace GameClass
{
	[Serializable]
	public class AchievementInfo
	{
		[Serializable]
		public class AchievementData
		{
		}

		public enum eAchievementType
		{
		}

		public enum eClearFlag
		{
		}
	}
}
