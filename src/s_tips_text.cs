using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loading tips; scene names the screen a tip belongs to.
/// </summary>
public class s_tips_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string scene;
		public string text;
	}
}
