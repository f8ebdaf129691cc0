using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Display labels of numeric parameter codes, grouped by type.
/// </summary>
public class s_parameter_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public string type;
		public int id;
		public string Text;
	}
}
