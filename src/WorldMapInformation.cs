using UnityEngine;
using System.Collections;

/// <summary>
/// The notice badges of the world map: achievements ready to receive, presents in the present
/// box, and event notices. The present and event badges ask the server first; while the event
/// badge is being asked for, DrawingBadgeEvent is true. With no world map (no instance) the calls
/// do nothing.
/// </summary>
public class WorldMapInformation : MonoBehaviour
{
	[SerializeField] private GameObject m_badge_achievement = null;
	[SerializeField] private GameObject m_badge_present = null;
	[SerializeField] private GameObject m_badge_event = null;

	private static WorldMapInformation s_instance = null;

	private bool m_drawing_event = false;

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if( s_instance == this ) s_instance = null;
	}

	/// <summary>
	/// 受け取れる実績があればバッジを出す
	/// </summary>
	public static void DrawBadgeAchievement()
	{
		if( s_instance == null ) return;
		Common.GoSetActive( s_instance.m_badge_achievement, ServerCache.cacheGameData.AchievementClearCount > 0 );
	}

	/// <summary>
	/// プレゼントがあればバッジを出す
	/// </summary>
	public static void DrawBadgePresentBox()
	{
		if( s_instance == null ) return;
		s_instance.StartCoroutine( s_instance.UpdatePresentBadge() );
	}

	/// <summary>
	/// イベントのお知らせがあればバッジを出す
	/// </summary>
	public static void DrawBadgeEvent()
	{
		if( s_instance == null || s_instance.m_drawing_event ) return;
		s_instance.StartCoroutine( s_instance.UpdateEventBadge() );
	}

	/// <summary>
	/// True while the event badge waits for the server.
	/// </summary>
	public static bool DrawingBadgeEvent()
	{
		return s_instance != null && s_instance.m_drawing_event;
	}

	// A failed request leaves the badge as it was.
	private IEnumerator UpdatePresentBadge()
	{
		ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.Animation = false;
		ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.Request( GlobalObject.Instance.user_guid );
		while( !ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.IsFinished() ) {
			yield return null;
		}
		if( ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.isSuccess ) {
			GameClass.PresentInfo present_info = ServerManagerSingleton<ServerManager.GetPresentInfo>.instance.GetResult();
			Common.GoSetActive( m_badge_present, present_info != null && present_info.hasPresent );
		}
	}

	private IEnumerator UpdateEventBadge()
	{
		m_drawing_event = true;
		ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.Animation = false;
		ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.Request( GlobalObject.Instance.user_guid );
		while( !ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.IsFinished() ) {
			yield return null;
		}
		if( ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.isSuccess ) {
			GameClass.NoticeInfoSimple[] notices = ServerManagerSingleton<ServerManager.GetNoticeNewsList>.instance.GetResult();
			bool has_event = notices != null && System.Array.Exists( notices, n => n.category == GameClass.AbstractNoticeInfo.eInformationCategory.EVENT );
			Common.GoSetActive( m_badge_event, has_event );
		}
		m_drawing_event = false;
	}
}
