using System;

namespace GameClass
{
	[Serializable]
	public class StageDataCache
	{
		[Serializable]
		public class WrightCurrentCacheData
		{
		}
	}
}
