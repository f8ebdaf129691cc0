/*
 * Answers queries about timed events held in ServerCache.cacheGameData.event_times: which records
 * match an ID, category or group, and whether they are running now. Each query filters that array,
 * then passes each candidate's start_time_dt and end_time_dt to CheckEventEnableTime, which
 * compares them with the server clock from GlobalObject. Parameter-change events are found by a
 * category above PARAM_CHANGE_EVENT_START and matched to a group through their sub_count field.
 * The class keeps no state of its own.
 */
using System;
using System.Collections.Generic;

public class EventManager : GMonoBehaviour
{
	/// <summary>
	/// The parameter-change queries select categories above PARAM_CHANGE_EVENT_START; the marker
	/// value 100 itself fails their strict greater-than test.
	/// </summary>
	public enum eCategory
	{
		UNKNOWN			= 0,			// (個別に解除不可)
		NOTICE			= 1,			// NOTICE
		STAGE			= 10,			// メインシナリオイベント
		DAY_STAGE		= 11,			// 曜日クエストイベント
		BOSS_STAGE		= 12,			// EXクエストイベント
		QUEST			= 21,			// クエスト開放イベント
		TRADE			= 31,			// 交換イベント
		ACHIEVEMENT		= 41,			// アチーブメントイベント
		GACHA			= 51,			// ガチャイベント
		
		PARAM_CHANGE_EVENT_START    = 100,		// パラメータ変更イベント開始
		STAMINA_HALF				= 101,   	// スタミナ半額イベント
		ELEMENT_ADD					= 102,		// 属性追加
		COIN_RATE_UP				= 103,		// F取得量*2
		TREASURE_ADD				= 104,		// トレジャー発見率*2
		MEDAL_DROP_UP				= 105,		// メダル取得確率2倍
		UNIT_EXP_UP					= 106,		// ユニット熟練度2倍
 	}

	/*===================================================================================================*/
	public EventManager() {}

	/*===================================================================================================*/
	public static GameClass.EventTimes GetEnableEventById( int event_time_id )
	{
		if (ServerCache.cacheGameData.event_times == null)
			return null;
			
		GameClass.EventTimes[] etimes = Array.FindAll<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.event_time_id == event_time_id; }
			);
		if( etimes == null )
			return null;

		for( int i = 0; i < etimes.Length; ++i )
		{
			if( CheckEventEnableTime(etimes[i].start_time_dt, etimes[i].end_time_dt) )
			{
				return etimes[i];
			}
		}
		return null;
	}
	
	
	
	/// <summary>
	/// 該当するカテゴリのイベントを取得(開催中のみ)
	/// </summary>
	public static GameClass.EventTimes[] GetEnableEventsByCategory(EventManager.eCategory category)
	{
		if (ServerCache.cacheGameData.event_times == null)
			return null;
			
		GameClass.EventTimes[] etimes = Array.FindAll<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.category == category; }
			);
		
		if( etimes == null )
			return null;
	
		// Returns an empty array, not null, when no record of the category is running; null comes
		// only from a missing event list.
		List<GameClass.EventTimes> r_event = new List<GameClass.EventTimes>();
		
		for( int i = 0; i < etimes.Length; ++i )
		{
			if( CheckEventEnableTime(etimes[i].start_time_dt, etimes[i].end_time_dt) )
			{
				r_event.Add(etimes[i]);
			}
		}
		
		return r_event.ToArray();
	}
	
	/// <summary>
	/// IDに該当するイベントが開催中か
	/// </summary>
	public static bool IsEnableEventById( int event_time_id )
	{
		return GetEnableEventById(event_time_id) != null;
	}
	
	public static bool IsEnableEventsByCategory(int event_time_id, EventManager.eCategory category)
	{
		// Only the first record matching both ID and category is checked, so a later running
		// record with the same pair is not considered.
		GameClass.EventTimes etime = Array.Find<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.event_time_id == event_time_id && a.category == category; }
			);
		
		if( etime == null )
			return false;
	
		return CheckEventEnableTime(etime.start_time_dt, etime.end_time_dt);
	}
	
	
	/// <summary>
	/// 該当するカテゴリのイベントがあるか
	/// </summary>
	public static bool IsEnableQuestEvents(int event_time_id)
	{
		GameClass.EventTimes[] etimes = Array.FindAll<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.category == EventManager.eCategory.STAGE ||
				a.category == EventManager.eCategory.DAY_STAGE ||
				a.category == EventManager.eCategory.BOSS_STAGE; }
			);
			
		if( etimes == null )
			return false;

		for (int i = 0; i < etimes.Length; ++i)
		{
			if( CheckEventEnableTime(etimes[i].start_time_dt, etimes[i].end_time_dt) )
			{
				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// パラメータ変更イベントが開催中か
	/// </summary>
	public static bool IsEnableParamChangeEvents(int event_group_id)
	{
		// Group IDs of zero or below never match, so they are rejected before any scan.
		if (event_group_id <= 0)
		{
			return false;
		}
		
		GameClass.EventTimes[] etimes = Array.FindAll<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return (int)(a.category) > (int)EventManager.eCategory.PARAM_CHANGE_EVENT_START; }
			);
			
		if (etimes == null)
		{
			return false;
		}

		for (int i = 0; i < etimes.Length; ++i)
		{
			// sub_count carries the group ID; e.g. a COIN_RATE_UP record (103) with sub_count 5
			// answers true for group 5 while it runs.
			if (etimes[i].sub_count != event_group_id)
			{
				continue;
			}

			if ( CheckEventEnableTime(etimes[i].start_time_dt, etimes[i].end_time_dt) )
			{
				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// ガチャイベントか
	/// </summary>
	public static bool IsEnableGachaEvents(int event_time_id)
	{
		GameClass.EventTimes etime = Array.Find<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.event_time_id == event_time_id && a.category == EventManager.eCategory.GACHA; }
			);
		
		if( etime == null )
			return false;
			
		return CheckEventEnableTime(etime.start_time_dt, etime.end_time_dt);
	}

	/// <summary>
	/// そのグループにあるパラメータ変更イベントのデータを戻す
	/// </summary>
	public static GameClass.EventTimes GetParamChangeEventData(int event_group_id, EventManager.eCategory category)
	{
		if (event_group_id <= 0)
		{
			return null;
		}
		
		GameClass.EventTimes[] etimes = Array.FindAll<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.category == category; }
			);
			
		if (etimes == null)
		{
			return null;
		}

		for (int i = 0; i < etimes.Length; ++i)
		{
			// Unlike IsEnableParamChangeEvents, this matches one exact category, then returns the
			// first running record in the given group.
			if (CheckEventEnableTime(etimes[i].start_time_dt, etimes[i].end_time_dt) == false)
			{
				continue;
			}

			if (etimes[i].sub_count == event_group_id)
			{
				return etimes[i];
			}
		}
		
		return null;
	}
	
	public static GameClass.EventTimes GetEnableParamChangeEventData(int event_group_id)
	{
		if (event_group_id <= 0)
		{
			return null;
		}

        GameClass.EventTimes[] events = ServerCache.cacheGameData.event_times;
        int length = events.Length;
        // The server time is read once, so every record is judged against the same instant, and
        // the category test is done inline instead of building a filtered array with FindAll.
        DateTime server_time = GlobalObject.Instance.serverTime.serverDateTime;
        for (int i = 0; i < length; ++i)
		{
            if ((int)events[i].category <= (int)EventManager.eCategory.PARAM_CHANGE_EVENT_START)
            {
                continue;
            }

            if (CheckEventEnableTime(events[i].start_time_dt, events[i].end_time_dt, server_time) == false)
			{
				continue;
			}

            if (events[i].sub_count == event_group_id)
			{
                return events[i];
			}
		}
		
		return null;
	}




	public static DateTime GetEventEndDate( int event_id )
	{
		if (ServerCache.cacheGameData.event_times == null)
			return DateTime.MinValue;
			
		GameClass.EventTimes etimes = Array.Find<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.event_time_id == event_id; }
			);

		// Reads the raw end_time string rather than end_time_dt; DateTime.MinValue stands for no
		// list, no record or an empty string, and text that DateTime.Parse cannot read throws a
		// FormatException.
		if( etimes == null || string.IsNullOrEmpty(etimes.end_time) )
			return DateTime.MinValue;
		else
			return DateTime.Parse( etimes.end_time );
	}
	
	public static DateTime GetEventStartDate( int event_id )
	{
		if (ServerCache.cacheGameData.event_times == null)
			return DateTime.MinValue;
			
		GameClass.EventTimes etimes = Array.Find<GameClass.EventTimes>(
			ServerCache.cacheGameData.event_times
			,a =>
			{ return a.event_time_id == event_id; }
			);

		// Same rules as GetEventEndDate, applied to start_time.
		if( etimes == null || string.IsNullOrEmpty(etimes.start_time) )
			return DateTime.MinValue;
		else
			return DateTime.Parse( etimes.start_time );
	}







	/// <summary>
	/// 指定した時間に開催出来ているか
	/// </summary>
	static bool CheckEventEnableTime(DateTime start_time, DateTime end_time)
	{
		try{
			// The start is exclusive and the end inclusive: for a window from 10:00 to 12:00, a
			// server time of exactly 10:00 gives false and exactly 12:00 gives true. Any exception
			// in this check is swallowed and reported as not running.
			if( GlobalObject.Instance.serverTime.serverDateTime > start_time &&
				GlobalObject.Instance.serverTime.serverDateTime <= end_time
				)
			{
				return true;
			}
		}
		catch(Exception){}
			
		return false;
	}

    /// <summary>
	/// 指定した時間に開催出来ているか
	/// </summary>
    static bool CheckEventEnableTime(DateTime start_time, DateTime end_time, DateTime server_time)
    {
        try
        {
            // Same window rule as the two-argument overload, but checked against the caller's
            // time, so a loop can read the clock once.
            if (server_time > start_time &&
                server_time <= end_time
                )
            {
                return true;
            }
        }
        catch (Exception) { }
        return false;
    }
}
