using System;

namespace GameClass
{
	[Serializable]
	public class WeaponLevelTable
	{
		[Serializable]
		public class Level
		{
		}

		[Serializable]
		public class WeaponMaterials
		{
		}

		public enum eReinforceState
		{
		}
	}
}
