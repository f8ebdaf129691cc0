using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite and icon names of each cannon ship part level (item id).
/// </summary>
public class s_cannon_ship_view : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int item_id;
		public int battle_sprite_name;
		public string icon_bundle_path;
		public string icon_bundle_name;
		public string edit_icon_name;
	}
}
