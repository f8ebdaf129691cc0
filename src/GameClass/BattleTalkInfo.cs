using System;

namespace GameClass
{
	[Serializable]
	public class BattleTalkInfo
	{
		public enum eUnitType
		{
		}
	}
}
