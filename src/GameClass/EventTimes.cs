using System;

namespace GameClass
{
	/// <summary>
	/// 開催期間 ( イベント、キャンペーン )
	/// </summary>
	[Serializable]
	public class EventTimes
	{
		public int event_time_id;
		public EventManager.eCategory category;
		public int sub_count;
		public string description = string.Empty;
		public string start_time = string.Empty;
		public string end_time = string.Empty;

		/// <summary>
		/// A start time that is missing or not a date counts as the earliest date.
		/// </summary>
		public DateTime start_time_dt
		{
			get { return ParseTime( start_time, DateTime.MinValue ); }
		}

		/// <summary>
		/// A missing end time means the period never ends.
		/// </summary>
		public DateTime end_time_dt
		{
			get { return ParseTime( end_time, DateTime.MaxValue ); }
		}

		private static DateTime ParseTime( string _text, DateTime _default )
		{
			DateTime time;
			return ( !string.IsNullOrEmpty( _text ) && DateTime.TryParse( _text, out time ) ) ? time : _default;
		}
	}
}
