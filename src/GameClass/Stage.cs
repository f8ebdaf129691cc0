using System;

namespace GameClass
{
	[Serializable]
	public class Stage
	{
		public enum eCategory
		{
		}

		public enum eClearFlags
		{
		}
	}
}
