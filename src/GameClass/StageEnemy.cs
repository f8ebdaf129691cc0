using System;

namespace GameClass
{
	/// <summary>
	/// An enemy of a group and how many of it appear.
	/// </summary>
	[Serializable]
	public class StageEnemy
	{
		public BattleEnemyUnit enemy;
		public int count;
	}
}
