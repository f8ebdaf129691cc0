using System;

namespace GameClass
{
	[Serializable]
	public class WeaponCostLiberationTable
	{
		[Serializable]
		public class CostLibCount
		{
		}

		[Serializable]
		public class CostType
		{
		}

		[Serializable]
		public class Rarity
		{
		}
	}
}
