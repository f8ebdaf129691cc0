using System;

namespace GameClass
{
	[Serializable]
	public class Quest
	{
		[Serializable]
		public class CliantData
		{
		}

		public enum eBattleDifficultyMode
		{
		}
	}
}
