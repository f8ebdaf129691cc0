/*
 * Serializable group of enemies that appear together: AI type, defence area, spawn delay, count
 * limits and the enemies.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 一緒に出現する敵のグループと、その動き方
	/// </summary>
	[Serializable]
	public class EnemyGroup
	{
		public enum eAiType
		{
			ZAKO = 0,
			PROTECT,
			ASSAULT,
			RUSH,
			JOIN,
			BIRTH,
			ASSAULT_BOSS,
			PROTECT_BOSS,
		}

		public eAiType ai_type;
		public int defence_area;
		public float delay_second;
		public int limit_count;
		public int max_repop;
		public StageEnemy[] stage_enemies;
	}
}
