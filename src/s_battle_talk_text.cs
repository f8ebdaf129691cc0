using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle talk lines: the lines with the same quest battle and talk number make one talk, in table
/// order, started by the trigger of its first line.
/// </summary>
public class s_battle_talk_text : ScriptableObject
{
	public List<Record> records = new List<Record>();

	[System.Serializable]
	public class Record
	{
		public int quest_battle_id;
		public int talk_no;
		public BattleTalkManager.eTrigger trigger_type;
		public float trigger_value;
		public int unit_id;
		public GameClass.BattleTalkInfo.eUnitType unit_type;
		public string unit_name;
		public BattleTalk.eType side;
		public string text;
	}
}
