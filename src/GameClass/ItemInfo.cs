using System;

namespace GameClass
{
	[Serializable]
	public class ItemInfo
	{
		[Serializable]
		public class ItemData
		{
		}

		public enum eITEM_GROUP
		{
		}

		public enum eItemType
		{
		}
	}
}
