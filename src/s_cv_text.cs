using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Voice actor names by base weapon id.
/// </summary>
public class s_cv_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int base_id;
		public string text;
	}
}
