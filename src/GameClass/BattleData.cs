/*
 * Plain serializable data for one battle: stage and climate, music ids, cannon ship, player and
 * helper units, enemy groups, drops and talks. It has no behaviour of its own; stage_prefab_name
 * starts empty rather than null on a new instance.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// バトル開始時にサーバーから受け取る戦闘の内容
	/// </summary>
	[Serializable]
	public class BattleData
	{
		/// <summary>
		/// ドロップ情報: drop_item_infos holds one entry a wave.
		/// </summary>
		[Serializable]
		public class DropInfo
		{
			public EnemyDropInfo[] drop_item_infos;
			public SkillWeaponID[] skill_weapon_ids;
		}

		public int difficulty;
		public int is_cleared;
		public string stage_prefab_name = string.Empty;
		public int stage_scroll_type;
		public int stage_climate;
		public int bgm_zako_id;
		public int bgm_boss_id;
		public int soulSkillId;
		public CannonShip cannonShip;
		public CannonShipLevel cannonShipParam;
		public BattlePlayerUnit[] playerUnits;
		public BattleHelperUnit helperUnit;
		public EnemyGroup[] enemyGroups;
		public DropInfo dropInfo;
		public BattleTalkData[] battleTalks;
	}
}
