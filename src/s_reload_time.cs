using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Seconds after which a server data kind is fetched again, by key.
/// </summary>
public class s_reload_time : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string key;
		public int sec;
	}
}
