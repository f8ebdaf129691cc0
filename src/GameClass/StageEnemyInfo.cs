/*
 * One enemy's display data for the quest selection screen: names, description, boss flag, size,
 * two species, five element resistances and its options.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// クエスト選択画面で見せる出現敵の情報
	/// </summary>
	[Serializable]
	public class StageEnemyInfo
	{
		public int unit_id;
		public string name = string.Empty;
		public string japanese_name = string.Empty;
		public string data_name = string.Empty;
		public string desc = string.Empty;
		public int boss_flag;
		public int size;
		public int species_1;
		public int species_2;
		public int regist_fire;
		public int regist_water;
		public int regist_wood;
		public int regist_light;
		public int regist_dark;
		public OptionData[] options;
	}
}
