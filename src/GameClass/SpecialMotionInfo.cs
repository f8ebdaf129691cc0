using System;

namespace GameClass
{
	[Serializable]
	public class SpecialMotionInfo
	{
		public enum eAreaType
		{
		}

		public enum eBuffTargetConditions
		{
		}

		public enum eComponentId
		{
		}

		public enum eEffectAreaType
		{
		}
	}
}
