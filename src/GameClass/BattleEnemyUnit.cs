/*
 * Plain serializable parameters of one enemy: identity and asset paths, combat stats, down
 * handling, element resistances, species, AI script id, attack collisions, actions and options.
 * The strings start empty, so a new instance holds no null names or paths.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// バトルに出る敵 1体のパラメータ
	/// </summary>
	[Serializable]
	public class BattleEnemyUnit
	{
		/// <summary>
		/// 種族
		/// </summary>
		public enum eSpecies
		{
			/// <summary>
			/// NONE is 0, the default of an enum field, so a species slot that is never set reads
			/// as NONE.
			/// </summary>
			NONE = 0,
			BEAST,
			PLANT,
			DEMI,
			DEVIL,
			GOLEM,
			DRAGON,
			AQUA,
			SERPENT,
			INSECT,
			BIGDRAGON,
		}

		public int id;
		public int unit_id;
		public int component_id;
		public string name = string.Empty;
		public string japanese_name = string.Empty;
		public string data_name = string.Empty;
		public string prefab_path = string.Empty;
		public string prefab_ab_path = string.Empty;
		public string prefab_ab_name = string.Empty;
		public int level;
		public int hp;
		public float attack;
		public float defence;
		public float move_speed;
		public float attack_range;
		public float attack_wait_time;
		public float cancel_distance;
		public int body_size;
		public int size;
		public int hp_bar_size;
		/// <summary>
		/// scale, size, body_size and hp_bar_size are ints, while speeds, ranges and resistances
		/// are floats.
		/// </summary>
		public int scale;
		public int down_hp_max;
		public float down_hp_recovery;
		public float down_time;
		public float element_regist_fire;
		public float element_regist_water;
		public float element_regist_wood;
		public float element_regist_light;
		public float element_regist_dark;
		/// <summary>
		/// An enemy has two species slots; each is independent, and either may stay NONE.
		/// </summary>
		public eSpecies species_1;
		public eSpecies species_2;
		public int ai_script_id;
		public UnitAttackCollision[] atk_normal_collisions;
		public CommonAction[] actions;
		public OptionData[] options;
	}
}
