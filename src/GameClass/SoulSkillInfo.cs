/*
 * One soul skill's master row as deserialized data: its item, use type, count and conditions, two
 * targets, three target parameters and three rates.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ソウルスキル
	/// </summary>
	[Serializable]
	public class SoulSkillInfo
	{
		public int id;
		public int item_id;
		public string name = string.Empty;
		public SoulSkillManager.eSoulSkillType use_type;
		public int enable_count;
		public SoulSkillManager.eSoulSkillConditions conditions;
		public SoulSkillManager.eSoulSkillTarget target1;
		public SoulSkillManager.eSoulSkillTarget target2;
		public SoulSkillManager.eSoulSkillTargetParam target_param1;
		public SoulSkillManager.eSoulSkillTargetParam target_param2;
		public SoulSkillManager.eSoulSkillTargetParam target_param3;
		public float target_param_rate1;
		public float target_param_rate2;
		public float target_param_rate3;
	}
}
