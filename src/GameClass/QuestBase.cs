using System;

namespace GameClass
{
	[Serializable]
	public class QuestBase
	{
		public enum eClearFlags
		{
		}

		public enum eIconState
		{
		}
	}
}
