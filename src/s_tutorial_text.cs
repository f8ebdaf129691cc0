using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tutorial lines by key and number.
/// </summary>
public class s_tutorial_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string key;
		public int num;
		public string chara_name;
		public int chara_sprite;
		public int voice;
		public string text;
	}
}
