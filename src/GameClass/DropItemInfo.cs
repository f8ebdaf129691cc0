using System;

namespace GameClass
{
	/// <summary>
	/// A dropped item: which, how many, and the treasure box it comes in.
	/// </summary>
	[Serializable]
	public class DropItemInfo
	{
		public int item_id;
		public int get_count;
		public int treasure_box;
		public int enemy_id;
		public int drop_index;
		public bool is_first_get;
	}
}
