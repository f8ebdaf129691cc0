namespace GameDefine
{
	/// <summary>
	/// 街クエストの報酬の種類 (TownQuestReward.quest_reward_type)
	/// </summary>
	public enum eTownQuestRewardType
	{
		TOWN_BUILDING	= 1,	// 建物 (quest_reward_idは建物ID)
		UNIT_ADD		= 2,	// ユニット追加
	}
}
