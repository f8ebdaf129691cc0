using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts looked up by key (the common, system and local text lists each load one of these).
/// </summary>
public class s_key_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string key;
		public string text;
	}
}
