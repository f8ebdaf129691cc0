using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prologue lines in order of id, with the voice played for each.
/// </summary>
public class s_prologue : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int id;
		public string text;
		public string voice_path;
		public string voice_file;
	}
}
