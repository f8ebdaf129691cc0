using System;

namespace GameClass
{
	/// <summary>
	/// What the notices, the information banners and the gacha notices share.
	/// </summary>
	[Serializable]
	public class AbstractNoticeInfo
	{
		/// <summary>
		/// 告知の種類
		/// </summary>
		public enum eInformationType
		{
			INFO = 0,
			QUEST_INFO,
			GACHA_INFO,
		}

		/// <summary>
		/// 告知のカテゴリ
		/// </summary>
		public enum eInformationCategory
		{
			NONE = 0,
			NOTICE,
			EVENT,
			GACHA,
			UPDATE,
			PROBLEM,
		}

		/// <summary>
		/// Sprite shown beside a notice of each category, indexed by eInformationCategory.
		/// </summary>
		private static readonly string[] CATEGORY_SPRITE_NAMES = { "Info_Icon_Notice", "Info_Icon_Notice", "Info_Icon_Event", "Info_Icon_Gacha", "Info_Icon_Update", "Info_Icon_Problem" };

		/// <summary>
		/// One notice as the list and the detail view show it.
		/// </summary>
		[Serializable]
		public class AbstractNotice
		{
			public int information_id;
			public string title = string.Empty;
			public string title_banner_path = string.Empty;
			public eInformationCategory category;
			public string view_date = string.Empty;

			/// <summary>
			/// A notice with a banner shows the banner in place of its title text.
			/// </summary>
			public bool isBannerTitle
			{
				get { return !string.IsNullOrEmpty( title_banner_path ); }
			}

			public string categorySpriteName
			{
				get
				{
					int index = (int)category;
					return ( 0 <= index && index < CATEGORY_SPRITE_NAMES.Length ) ? CATEGORY_SPRITE_NAMES[ index ] : CATEGORY_SPRITE_NAMES[ 0 ];
				}
			}
		}
	}
}
