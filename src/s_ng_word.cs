using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Words a user name must not contain.
/// </summary>
public class s_ng_word : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string ng_word;
	}
}
