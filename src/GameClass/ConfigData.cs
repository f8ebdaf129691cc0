/*
 * Device-side settings: three volumes, three push flags, the app version and the review state. The
 * copy constructor and IsSame cover the same nine fields, so a copy taken before changes can later
 * be compared with the live settings.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 端末に保存する設定 ( 音量、プッシュ通知、レビュー )
	/// </summary>
	[Serializable]
	public class ConfigData
	{
		public float bgm_volume = 1.0f;
		public float se_volume = 1.0f;
		public float voice_volume = 1.0f;
		public bool push_quest_flag = true;
		public bool push_event_flag = true;
		public bool push_town_flag = true;
		public int app_version;
		public bool reviewed_flag;
		public int reviewed_count;

		public ConfigData()
		{
		}

		/// <summary>
		/// コピーを作成する
		/// </summary>
		public ConfigData( ConfigData _src )
		{
			bgm_volume = _src.bgm_volume;
			se_volume = _src.se_volume;
			voice_volume = _src.voice_volume;
			push_quest_flag = _src.push_quest_flag;
			push_event_flag = _src.push_event_flag;
			push_town_flag = _src.push_town_flag;
			app_version = _src.app_version;
			reviewed_flag = _src.reviewed_flag;
			reviewed_count = _src.reviewed_count;
		}

		/// <summary>
		/// 全ての設定値が同じか
		/// </summary>
		public bool IsSame( ConfigData _other )
		{
			// A null _other gives false, and volumes match only when the floats are exactly equal.
			// A field added to the class must also be added here and in the copy constructor, or
			// changes to it go unseen.
			return _other != null
				&& bgm_volume == _other.bgm_volume
				&& se_volume == _other.se_volume
				&& voice_volume == _other.voice_volume
				&& push_quest_flag == _other.push_quest_flag
				&& push_event_flag == _other.push_event_flag
				&& push_town_flag == _other.push_town_flag
				&& app_version == _other.app_version
				&& reviewed_flag == _other.reviewed_flag
				&& reviewed_count == _other.reviewed_count;
		}
	}
}
