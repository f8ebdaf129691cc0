using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Signboard title and description of a town building.
/// </summary>
public class s_town_billboard : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int building_id;
		public string title;
		public string description;
	}
}
