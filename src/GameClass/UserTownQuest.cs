/*
 * Serializable town quest: the requesting NPC and its icon, the request, information and clear
 * talk ids, and the arrays of items needed and rewards given.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 街クエスト
	/// </summary>
	[Serializable]
	public class UserTownQuest
	{
		public int						quest_id;
		public string					quest_name;
		public string					quest_desc;
		public bool						quest_clear_flag;
		public int						npc_id;					// 依頼するNPCのユニットID
		public string					unit_name;
		public string					unit_data_name;			// アイコン名
		public int						request_talk_id;
		public int						information_talk_id;
		public int						clear_talk_id;
		public TownQuestNeedItem[]		need_items;
		public TownQuestReward[]		rewards;
	}
}
