using System;

namespace GameClass
{
	/// <summary>
	/// An item and how many of it a reinforcement uses.
	/// </summary>
	[Serializable]
	public class UseItemData
	{
		public uint user_item_id;
		public int item_id;
		public int use_num;
		public int rarity;
	}
}
