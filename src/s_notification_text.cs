using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notification messages by notification id.
/// </summary>
public class s_notification_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int id;
		public string Text;
	}
}
