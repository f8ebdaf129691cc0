using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Background music clips: id and where the clip is loaded from.
/// </summary>
public class s_bgm_data_list : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int id;
		public string path;
		public string name;
		public int is_bundle;
	}
}
