using System;

namespace GameClass
{
	/// <summary>
	/// What an enemy drops when it dies.
	/// </summary>
	[Serializable]
	public class EnemyDropInfo
	{
		public DropItemInfo[] treasures;
		public DropItemInfo[] elementals;
		public int money;

		/// <summary>
		/// The arrays are copied, so taking a treasure out of the copy leaves this one whole.
		/// </summary>
		public EnemyDropInfo Clone()
		{
			EnemyDropInfo clone = (EnemyDropInfo)MemberwiseClone();
			clone.treasures = ( treasures != null ) ? (DropItemInfo[])treasures.Clone() : null;
			clone.elementals = ( elementals != null ) ? (DropItemInfo[])elementals.Clone() : null;
			return clone;
		}
	}
}
