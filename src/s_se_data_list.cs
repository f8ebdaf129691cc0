using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sound effect clips: id, category and where the clip is loaded from.
/// </summary>
public class s_se_data_list : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int id;
		public int category;
		public string path;
		public string name;
		public int is_bundle;
	}
}
