using System;

namespace GameClass
{
	/// <summary>
	/// World map banner: what it links to and the time it shows.
	/// </summary>
	[Serializable]
	public class InfoBanner
	{
		public int information_id;
		public AbstractNoticeInfo.eInformationType type;
		public string title_banner_path = string.Empty;
		public int event_time_id;
		public int quest_ui_id;
		public string from_date = string.Empty;
		public string banner_end_date = string.Empty;
		public bool is_worldmap_visible;
	}
}
