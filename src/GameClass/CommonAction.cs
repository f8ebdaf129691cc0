using System;

namespace GameClass
{
	[Serializable]
	public class CommonAction
	{
		public enum eComponentId
		{
		}

		public enum eTrigger
		{
		}
	}
}
