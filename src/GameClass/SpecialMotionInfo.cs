/*
 * One special move's master data: the kind of processing it uses, whom it reaches, its motion,
 * targeting and damage values, its attack collisions, and a main and a sub status change, the sub
 * one limited by a target condition and its parameter.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 必殺技 ( 特殊モーション ) の設定
	/// </summary>
	[Serializable]
	public class SpecialMotionInfo
	{
		/// <summary>
		/// 技の処理の種類
		/// </summary>
		public enum eComponentId
		{
			/// <summary>
			/// BUFF_DEBUFF is 0, so a component_id left unset reads as BUFF_DEBUFF; the rest count
			/// up from 1.
			/// </summary>
			BUFF_DEBUFF = 0,
			MOTION,
			THROW_SOMETHING,
			FALL_SOMETHING,
			MAGIC_ATTACK,
		}

		/// <summary>
		/// 効果の及ぶ相手
		/// </summary>
		public enum eEffectAreaType
		{
			/// <summary>
			/// MYSELF is 0, so an unset area_type reads as MYSELF.
			/// </summary>
			MYSELF = 0,
			PLAYER,
			ENEMY,
			OTHER,
			MOTION,
			SINGLE,
		}

		/// <summary>
		/// サブ効果を受ける相手の条件
		/// </summary>
		public enum eBuffTargetConditions
		{
			NONE = 0,
			SELF_ONLY,
			SELF_AREA,
			ANTI_SELF_AREA,
			SAME_MAIN,
			JOB_TYPE,
			CATEGORY,
			SPECIFIC_UNIT,
			ANTI_HIGH_LEVEL,
			ANTI_SPECIES,
		}

		public int id;
		public string name = string.Empty;
		public string desc = string.Empty;
		public int need_energy;
		public eComponentId component_id;
		public eEffectAreaType area_type;
		public int atk_motion_number;
		public UnitBase.eStepType step_type;
		public UnitBase.eFindTargetType search_target_type;
		public float range;
		public int hit_max;
		public float damage_coef;
		public int down_dmg;
		public UnitAttackCollision[] collisions;
		public int main_alteration_id;
		public int main_alteration_value;
		public int main_alteration_rate;
		public int main_alteration_duration;
		public int sub_alteration_id;
		public int sub_alteration_value;
		public int sub_alteration_rate;
		public int sub_alteration_duration;
		public eBuffTargetConditions sub_target_condition_type;
		public int sub_target_condition_param;
	}
}
