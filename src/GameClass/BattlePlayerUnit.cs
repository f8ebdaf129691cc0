/*
 * Plain serializable parameters of one ally, a unit with its weapon: identity, level and rarity,
 * job and ability ids, base and bonus stats, movement and attack settings, collisions, options and
 * asset paths. BattleHelperUnit derives from it with no fields of its own, so a helper carries
 * exactly these fields. It has no behaviour.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// バトルに出る味方 1体 ( ユニットと武器 ) のパラメータ
	/// hp, attack, defence and the *_up values come in thousandths.
	/// </summary>
	[Serializable]
	public class BattlePlayerUnit
	{
		public int id;
		public int unit_id;
		public int user_weapon_id;
		public int weapon_id;
		public int weapon_level;
		public int weapon_type;
		public int level;
		public int rarity;
		/// <summary>
		/// This is the only bool among these flag-like fields; the others are stored as ints.
		/// </summary>
		public bool is_red_star;
		public int component_id;
		public string data_name = string.Empty;
		public WeaponParams.eJobType job_type;
		public int category;
		public int gender;
		public int ability_type;
		public int ability_id;
		public int arcana_type;
		public int kizuna_id;
		public int kizuna_level;
		/// <summary>
		/// These are fixed-point values, so a stored 1500 stands for 1.5.
		/// </summary>
		public int hp;
		public int attack;
		public int defence;
		public int hp_up;
		public int attack_up;
		public int defence_up;
		public int weapon_hp;
		public int weapon_atk;
		public float move_speed;
		public float attack_range;
		public float body_weight;
		public int body_size;
		public float guard_rate;
		public int enable_atk_height;
		public float cancel_distance;
		public int stepin_distance;
		public int anima_cost;
		public int atk_motion_number;
		public UnitBase.eStepType step_type;
		public UnitBase.eFindTargetType search_target_type;
		public UnitBase.eUnitElementType atk_element_type;
		public float atk_element_rate;
		public UnitAttackCollision[] atk_normal_collisions;
		public UnitAttackCollision[] atk_bound_collisions;
		public SpecialMotionInfo special_motion_info;
		public OptionData[] options;
		/// <summary>
		/// The path and name strings start empty, so a new instance holds empty strings rather than
		/// null.
		/// </summary>
		public string weaponPrefabPath = string.Empty;
		public string weaponPrefabABPath = string.Empty;
		public string weaponPrefabABName = string.Empty;
		public string weaponIconABPath = string.Empty;
		public string weaponIconABName = string.Empty;
		public string unitIconABPath = string.Empty;
		public string unitIconABName = string.Empty;
	}
}
