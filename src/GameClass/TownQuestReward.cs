/*
 * One town quest reward: its type and the id it points to.
 */
using System;
using GameDefine;

namespace GameClass
{
	/// <summary>
	/// 街クエストの報酬
	/// </summary>
	[Serializable]
	public class TownQuestReward
	{
		public eTownQuestRewardType		quest_reward_type;
		public int						quest_reward_id;		// 建物IDまたはユニットID
	}
}
