using System;

namespace GameClass
{
	[Serializable]
	public class WeaponParams
	{
		public enum eGenderType
		{
		}

		public enum eJobType
		{
		}
	}
}
