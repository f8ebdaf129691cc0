using System;

namespace GameClass
{
	/// <summary>
	/// A battle talk and the trigger that starts it ( trigger_value is a wave, a time, … by trigger_type ).
	/// </summary>
	[Serializable]
	public class BattleTalkData
	{
		public BattleTalkManager.eTrigger trigger_type;
		public float trigger_value;
		public BattleTalkInfo[] talk_infos;
	}
}
