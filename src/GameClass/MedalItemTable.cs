using System;

namespace GameClass
{
	/// <summary>
	/// Medal item handed for a quest of a medal type and rank.
	/// </summary>
	[Serializable]
	public class MedalItemTable
	{
		public int medal_type;
		public int medal_rank;
		public int item_id;
	}
}
