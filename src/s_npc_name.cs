using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NPC names and voice ids.
/// </summary>
public class s_npc_name : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int npc_id;
		public string name;
	}
}
