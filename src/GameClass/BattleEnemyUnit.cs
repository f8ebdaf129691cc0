using System;

namespace GameClass
{
	[Serializable]
	public class BattleEnemyUnit
	{
		public enum eSpecies
		{
		}
	}
}
