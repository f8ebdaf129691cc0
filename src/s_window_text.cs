using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Window texts looked up by key: title, body and button labels of a confirmation popup.
/// </summary>
public class s_window_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string key;
		public string title;
		public string contents;
		public string ok;
		public string cancel;
	}
}
