using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages of the talks of the town units, grouped by talk id.
/// </summary>
public class s_town_unit_talks : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int talk_id;
		public int page_num;
		public int unit_type;
		public int unit_id;
		public int voice_id;
		public int motion_id;
		public string text;
	}
}
