using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The effect size of an item as shown to the player (for example the level cap it adds).
/// </summary>
public class s_item_effect_view : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int item_id;
		public int size;
	}
}
