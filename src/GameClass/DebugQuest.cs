using System;

namespace GameClass
{
	/// <summary>
	/// デバッグバトル用のクエスト: only the battle id is known.
	/// </summary>
	[Serializable]
	public class DebugQuest : QuestBase
	{
		public DebugQuest( int _battle_id )
		{
			quest_battle_id = _battle_id;
			name = "DEBUG " + _battle_id;
			is_playable = true;
		}
	}
}
