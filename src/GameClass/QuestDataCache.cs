using System;

namespace GameClass
{
	[Serializable]
	public class QuestDataCache
	{
		[Serializable]
		public class WrightCurrentCacheData
		{
		}
	}
}
