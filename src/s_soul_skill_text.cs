using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text fragments of soul skill descriptions, grouped by type.
/// </summary>
public class s_soul_skill_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string type;
		public int id;
		public string text;
	}
}
