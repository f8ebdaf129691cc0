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
		/// Sprite shown beside a notice: one a category, named like the other game-information icons
		/// ( Icon_GameInfo01 for a plain notice ).
		/// </summary>
		private const string CATEGORY_SPRITE_NAME_FORMAT = "Icon_GameInfo{0:D2}";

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
				get { return string.Format( CATEGORY_SPRITE_NAME_FORMAT, Math.Max( (int)eInformationCategory.NOTICE, (int)category ) ); }
			}
		}
	}
}
