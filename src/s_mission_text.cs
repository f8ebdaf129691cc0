using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle mission descriptions by mission type; {0} in text takes the mission parameter.
/// </summary>
public class s_mission_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int type;
		public string text;
	}
}
