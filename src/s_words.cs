using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Word list entries; is_playable 0 means always shown, else the id of the stage that must be playable.
/// </summary>
public class s_words : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int id;
		public int priority;
		public int is_playable;
		public string title;
		public string text;
	}
}
