using System;

namespace GameClass
{
	[Serializable]
	public class AbstractNoticeInfo
	{
		[Serializable]
		public class AbstractNotice
		{
		}

		public enum eInformationCategory
		{
		}

		public enum eInformationType
		{
		}
	}
}
