/*
 * Builds local push notifications from cached stamina, login-bonus and town data and schedules
 * them through the ELAN plugin. Refresh clears and refills m_notif_infos with pairs of an eNotifId
 * and a fire time, then sends each entry that has notification text as an ELANNotification,
 * numbered from 1. AllNotificationClear reuses that list and numbering to move each notice to
 * DateTime.MaxValue before cancelling them all, so it acts on the result of the last Refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LocalNotificationHelper : GMonoBehaviour
{	
	/// <summary>
	/// These values select the text record through StaticTextLoader.GetNotificationText; they are
	/// not the OS notification ids, which Refresh numbers from 1.
	/// </summary>
	public enum eNotifId{
		STAMINA_MAX			   = 0,
		SHOP_RENEW			   = 1,
		LOGIN_BONUS			   = 5001,
		LOGIN_BONUS_REMIND	   = 5002,
		COMPLETE_RESTAURANT	   = 10001,
		COMPLETE_TOKUSAN	   = 20001,
		COMPLETE_KARAKURI	   = 30001,
	}
	
	
	private int	noticeUniqueId;
	private List<NotifInfo>				m_notif_infos;
	private List<MyLocalNotification>	myLocalNotices = new List<MyLocalNotification>();
	private class MyLocalNotification {
		public int		id;
		public string	title;
		public string	message;
		public DateTime	fireDate;
		public int		badgeNum;
		public int		repeat;
	}
	

	private class NotifInfo {
		/// <summary>
		/// Every caller here leaves out _interval, so the default -10000 keeps the given date; a
		/// non-negative interval would instead fire that many seconds after construction.
		/// </summary>
		public NotifInfo(int _id, DateTime _date_time,float _interval = -10000.0f) {
			m_id = _id;
			if(_interval < 0)
				m_date_time = _date_time;
			else{
				m_date_time = DateTime.Now.AddSeconds(_interval);
		    }
		}
		public int Id
		{
			get{ return m_id; }
		}
		public DateTime dateTime
		{
			get{ return m_date_time; }
		}
		private int	m_id;
		private DateTime m_date_time = new DateTime();
	}

	
	// Use this for initialization
	void Awake () {
		
	}
	
	public void Refresh(){
		// 通知情報を作成する
		if( m_notif_infos == null )
			m_notif_infos = new List<NotifInfo>();

		m_notif_infos.Clear();

		// スタミナが満タンになるまでのプッシュ通知追加す
		if(GlobalObject.Instance.configData.push_quest_flag && ServerCache.cacheUserData.genki_point_max > ServerCache.cacheUserData.genki_point){ 
			// Seconds until full are the missing points times the per-point interval minus
			// elapsedTime; max 100, current 90, interval 300 and elapsedTime 120 give 10 * 300 -
			// 120 = 2880 seconds.
			m_notif_infos.Add(
				new NotifInfo((int)eNotifId.STAMINA_MAX,
				              DateTime.Now.AddSeconds((ServerCache.cacheUserData.genki_point_max - ServerCache.cacheUserData.genki_point) * ServerCache.cacheGameData.serverParam.genki_interval - GlobalObject.Instance.elapsedTime)
				                ));
		}
		
		// ログインボーナスを取得していれば、リマインド設定を行う
		if(GlobalObject.Instance.configData.push_event_flag){ 
			if(!string.IsNullOrEmpty(ServerCache.cacheGameData.loginBonus.loginBonusGetTime)){
				DateTime 	loginBonusGetTime  = DateTime.Parse(ServerCache.cacheGameData.loginBonus.loginBonusGetTime);
				
				// Each pass adds loginBonusIntervalSec, and only results still ahead of server
				// time are kept; a get time of 10:00, a 6-hour interval and a server time of 13:00
				// give 16:00, 22:00 and 04:00.
				for(int i=0; i<3; i++){
					loginBonusGetTime = loginBonusGetTime.AddSeconds(ServerCache.cacheGameData.loginBonus.loginBonusIntervalSec);
					if(loginBonusGetTime > GlobalObject.Instance.serverTime.serverDateTime){
						// Adding the target's distance from server time to DateTime.Now moves it
						// onto the device clock, so skew between the two clocks does not shift the
						// fire time.
						m_notif_infos.Add( new NotifInfo( (int)eNotifId.LOGIN_BONUS, DateTime.Now + (loginBonusGetTime - GlobalObject.Instance.serverTime.serverDateTime)));
					}
				}
				
				// 24時間後にリマインド通知を追加
				loginBonusGetTime = loginBonusGetTime.AddSeconds(24 * 60 * 60);
				// The reminder counts from the third step even when earlier steps were already
				// past, so in the example above it fires at 04:00 one day later.
				if(loginBonusGetTime > GlobalObject.Instance.serverTime.serverDateTime){
					m_notif_infos.Add( new NotifInfo( (int)eNotifId.LOGIN_BONUS_REMIND, DateTime.Now + (loginBonusGetTime - GlobalObject.Instance.serverTime.serverDateTime)) );
				}
			}
		}
	
		// 施設作成
		if( GlobalObject.Instance.configData.push_town_flag){ 
			CreateTownNotification();
		}

		// With nothing collected, the method returns before scheduling anything.
		if( m_notif_infos.Count == 0 )
			return ;

		// 通知を作成する
		if (!GlobalObject.Instance.IsInitialized())
		{
			return;
		}


		string title = "エアリアル レジェンズ";
		// ローカルプッシュのidは0は使えない（4.3のみなのか？）
		int id_num = 1;
		int badge_num = 1;
		// Entries without a text record are skipped before id_num advances, so ids stay contiguous
		// from 1 in list order, the same numbering SetDistantFutureAllNotification rebuilds.
		foreach( NotifInfo ni in m_notif_infos){
			TimeSpan subtract_time = ni.dateTime - DateTime.Now;
			s_notification_text.Record record = StaticTextLoader.GetNotificationText(ni.Id);
			if( record == null ){
				continue;
			}

			MyLocalNotification notification 	= new MyLocalNotification();
			notification.id		= id_num;
			notification.title	 = title;
			notification.message = record.Text;
			notification.fireDate =  DateTime.Now + subtract_time;
			notification.repeat = 0;
			notification.badgeNum = badge_num;

			SetLocalNotification(notification);
			badge_num++;
			id_num++;
		}
		Debug.Log("Refresh() finished");
	}

	int BadgeNum(){
		int num = 1;
		return num;
	}
		
	public void AllNotificationClear(){
		if (!GlobalObject.Instance.IsInitialized()) 
		{
			return;
		}

		// This must run while m_notif_infos still holds the last Refresh result, because the
		// distant-future pass rebuilds its ids from that list before everything is cancelled.
		ClearLocalNotification();
		
		// Clear the icon badge.
		LocalNotificationUtil.CancelAllNotification_Native();
		LocalNotificationUtil.ClearAllNotification_Native();
		
		Debug.Log("AllNotificationClear() finished");
	}
	
	private void SetNotification(){
		if (!GlobalObject.Instance.IsInitialized()) 
		{
			return;
		}
		
		// Only entries whose fireDate is still after server time are sent again.
		foreach(MyLocalNotification notice in myLocalNotices){
			// 通知済み
			if(GlobalObject.Instance.serverTime.serverDateTime >= notice.fireDate){
			}
			// 設定前
			else{
				SetLocalNotification(notice);
			}
		}
		
		Debug.Log("SetNotification() finished");
	}
	
	
	private void SetLocalNotification(MyLocalNotification notice){

		ELANNotification info = new ELANNotification ();
		info.ID = notice.id;
		info.title = notice.title;
		info.message = notice.message;
		info.useSound = false;
		info.setFireDate(notice.fireDate);

		info.send();
		
	}
	
	
	private void ClearLocalNotification(){
		Debug.Log("CleartLocalNotification");

		// 遠い未来に通知時刻をセットするOSもある
		SetDistantFutureAllNotification();
		ELANManager.CancelAllNotifications();
	}

	private void SetDistantFutureAllNotification(){
		int id_num  = 1;
		string title = "エアリアル レジェンズ";
		if( m_notif_infos == null )
			return ;
		foreach( NotifInfo ni in m_notif_infos){

			s_notification_text.Record record = StaticTextLoader.GetNotificationText(ni.Id);
			if( record == null ){
				continue;
			}

			MyLocalNotification	notification = new MyLocalNotification();
			notification.id		= id_num;
			notification.title	 = title;
			notification.message = record.Text;
			notification.fireDate = DateTime.MaxValue;
			
			SetLocalNotification(notification);

			
			id_num++;
		}
	}
	
	private void CreateTownNotification(){
		if( GlobalObject.Instance.serverTownUserChache == null )
			return ;
		List<GameClass.UserTownProcessedItem> tpi = GlobalObject.Instance.serverTownUserChache.user_town_proc_items;
		if( tpi == null || tpi.Count <= 0 )
			return;
		GameClass.UserTownProcessedItem res_tpi = null;
		GameClass.UserTownProcessedItem toku_tpi = null;
		GameClass.UserTownProcessedItem kara_tpi = null;
		// For building ids 11, 12 and 13, the item with the latest finish_date_sec is kept, so
		// each type gets one notice for when its last item finishes; other ids are ignored.
		for( int i = 0,max = tpi.Count; i < max;++i){

			switch( tpi[i].building_id ){
			case 11:
				if( res_tpi == null || res_tpi.finish_date_sec < tpi[i].finish_date_sec )
					res_tpi = tpi[i];
				break;
			case 12:
				if( toku_tpi == null || toku_tpi.finish_date_sec < tpi[i].finish_date_sec )
					toku_tpi = tpi[i];
				break;
			case 13:
				if( kara_tpi == null || kara_tpi.finish_date_sec < tpi[i].finish_date_sec )
					kara_tpi = tpi[i];
				break;
			}
		}

		int current_sec = (int)GlobalObject.Instance.GetServerTimeSec();
		// Finish times are in server seconds; with current_sec at 1000 and a latest finish of
		// 1800, the notice fires 800 seconds after DateTime.Now, and items that have already
		// finished are dropped.
		if( res_tpi != null && res_tpi.finish_date_sec > current_sec ){
			m_notif_infos.Add(	new NotifInfo(	(int)eNotifId.COMPLETE_RESTAURANT,
			                  DateTime.Now.AddSeconds(res_tpi.finish_date_sec - current_sec) ));
		}

		if( toku_tpi != null && toku_tpi.finish_date_sec > current_sec ){
			m_notif_infos.Add(	new NotifInfo(	(int)eNotifId.COMPLETE_TOKUSAN,
			                  DateTime.Now.AddSeconds(toku_tpi.finish_date_sec - current_sec) ));
		}

		if( kara_tpi != null && kara_tpi.finish_date_sec > current_sec ){
			m_notif_infos.Add(	new NotifInfo(	(int)eNotifId.COMPLETE_KARAKURI,
			                  DateTime.Now.AddSeconds(kara_tpi.finish_date_sec - current_sec) ));
		}
	}
	
}
