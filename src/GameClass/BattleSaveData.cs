/*
 * Serializable snapshot of an interrupted battle, stored on the device so the battle can resume
 * later. It holds cannon HP, wave, helper, drops, the stage's identity and version, and the
 * counters and flags the battle action checker keeps.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 中断したバトルの再開データ ( User が端末に保存する )
	/// </summary>
	[Serializable]
	public class BattleSaveData
	{
		public bool is_battle_enable;
		public int cannon_hp;
		public int wave;
		public BattleHelperUnit helper_unit;
		public BattleDropItemData drop_item_data;
		public int world_id;
		public int difficulty;
		public int stage_data_version;
		public int is_cleared;
		public float play_time;
		/// <summary>
		/// Kill, bound and death counts are stored as the checker's own resume data, not as plain
		/// numbers.
		/// </summary>
		public BattleActionChecker.Measurement.ResumeData enemy_kill_count;
		public BattleActionChecker.Measurement.ResumeData enemy_bound_count;
		public BattleActionChecker.OccurStatusChange.ResumeData occur_status_change;
		public BattleActionChecker.Measurement.ResumeData player_dead_count;
		public float max_damage;
		public bool has_charged_air;
		public bool has_cannon_stepped_back;
		public bool has_used_arts;
		public bool has_changed_state_abnormally;
	}
}
