/*
 * The values of one attack collision: damage coefficient and element, hit type and conditions, hit
 * limits and counts, down, siege and hitstop values, and a status change.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 攻撃判定 1つ分のパラメータ
	/// </summary>
	[Serializable]
	public class UnitAttackCollision
	{
		public float atk_coef = 1f;
		public UnitBase.eUnitElementType atk_element;
		public float atk_element_rate;
		public UnitBase.eHitType hit_type = UnitBase.eHitType.NORMAL;
		public UnitBase.eFindTargetType hit_conditions;
		public UnitBase.eHitEffectType hit_effect_type;
		public int hit_max;
		public int dmg_disp_count;
		public int down_dmg;
		public int siege_dmg;
		public int hitstop_duration;
		public int alteration_id;
		public int alteration_value;
		public int alteration_rate;
		public int alteration_duration;
	}
}
