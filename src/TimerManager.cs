using System;
using System.Collections.Generic;

/// <summary>
/// Timers on server time: registerEvent sets a key's timer to fire at a time, running its event
/// then. A watched key (setWatchKey) reports how many of its timers are still running, e.g. the
/// inquiry popup blocks a fourth mail within ten minutes. GlobalObject calls Update every frame.
/// </summary>
public class TimerManager
{
	private class TimerEvent
	{
		public string key;
		public DateTime time;
		public EventDelegate callback;
	}

	private static TimerManager m_instance = null;

	private List<TimerEvent> m_events = new List<TimerEvent>();
	private List<string> m_watch_keys = new List<string>();

	public static TimerManager instance
	{
		get
		{
			if( m_instance == null ) {
				m_instance = new TimerManager();
			}
			return m_instance;
		}
	}

	// 現在時刻（サーバー時刻が取れなければ端末時刻）
	private static DateTime now
	{
		get
		{
			if( GlobalObject.Instance != null && GlobalObject.Instance.serverTime != null ) {
				return GlobalObject.Instance.serverTime.serverDateTime;
			}
			return DateTime.Now;
		}
	}

	/// <summary>
	/// Fires, in time order, the timers whose time has come and forgets them.
	/// </summary>
	public void Update()
	{
		if( m_events.Count == 0 ) return;
		DateTime current = now;
		List<TimerEvent> fired = m_events.FindAll( e => e.time <= current );
		if( fired.Count == 0 ) return;
		fired.Sort( ( a, b ) => a.time.CompareTo( b.time ) );
		foreach( TimerEvent e in fired ) {
			m_events.Remove( e );
			if( e.callback != null ) {
				e.callback.Execute();
			}
		}
	}

	/// <summary>
	/// Adds a timer of _key firing at _time (server time); _callback may be null.
	/// </summary>
	public void registerEvent( string _key, DateTime _time, EventDelegate _callback )
	{
		TimerEvent e = new TimerEvent();
		e.key = _key;
		e.time = _time;
		e.callback = _callback;
		m_events.Add( e );
	}

	public void setWatchKey( string _key )
	{
		if( !m_watch_keys.Contains( _key ) ) {
			m_watch_keys.Add( _key );
		}
	}

	public void clearWatchKey( string _key )
	{
		m_watch_keys.Remove( _key );
	}

	/// <summary>
	/// The number of running timers of a watched key; 0 when the key is not watched.
	/// </summary>
	public int getWatchKey( string _key )
	{
		if( !m_watch_keys.Contains( _key ) ) return 0;
		return m_events.FindAll( e => e.key == _key ).Count;
	}
}
