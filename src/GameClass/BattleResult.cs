/*
 * Serializable data the result screen reads after a battle: the user, each unit's state before and
 * after, drops, experience, gold and the first-clear flag.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// バトル結果 ( 結果画面が読む分 )
	/// </summary>
	[Serializable]
	public class BattleResult
	{
		public User battleResultUser;
		public BattleResultUnit[] battleResultUnits;
		public DropItemInfo[] dropItemInfo;
		public int unitExp;
		public int difficultyBonusPer;
		public int userGold;
		public int selled_money;
		public ScenarioEvent scenario;
		public ServerCache.AbstractVariableQuest new_quest_data;
		public bool is_first_clear;
		public int review_display_count;
	}
}
