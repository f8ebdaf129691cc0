using System;

namespace GameClass
{
	/// <summary>
	/// 街のユニットの行動
	/// What one unit (building, NPC or hero) does in the town: where it starts and goes, its motion, emotion and talk.
	/// </summary>
	[Serializable]
	public class UserTownUnitAction
	{
		/// <summary>
		/// モーションID (TownUnitBase.ANIM_NAME_TBLの並び)
		/// </summary>
		public enum MotionId
		{
			IDLE				= 1,
			MOVE				= 2,
			DRUNK				= 3,
			DRUNK_MOVE			= 4,
			REPEAT_MOVE			= 5,
			REPEAT_DRUNK_MOVE	= 6,
			TALK				= 7,
			RUN					= 8,
			DANCE				= 9,
			DRINK				= 10,
			EAT					= 11,
			THROW				= 12,
			FISHING				= 13,
			ATTACK				= 14,
			READ				= 15,
			JUMP				= 16,
			LISTED				= 17,
			LIFT				= 18,
			LOOK_UP				= 19,
			TRANSFORM			= 20,
			WIN					= 21,
		}

		public int						id;
		public int						unit_id;
		public eTownUnitType			unit_type;
		public string					name;
		public MotionId					motion_id;
		public int						move_speed_rate;		// 移動速度(%)
		public string					start_point;			// 開始位置名
		public string					end_point;				// 目的位置名
		public UnitBase.eMoveDirection	direction;				// 初期の向き
		public string					face_name;				// 表情
		public string					emotion_name;			// エモーション("None"で無し)
		public int						emotion_condition;		// エモーションの表示条件
		public int						talk_id;
		public int						medal_talk_id;
		public int						medal_type;				// 取れるメダルの種類(0で無し)
		public int						quest_id;				// 依頼している街クエスト(0で無し)
		public string					PREFAB_AB_PATH;
		public string					PREFAB_AB_NAME;
		public string					ICON_AB_PATH;
		public string					ICON_AB_NAME;
	}
}
