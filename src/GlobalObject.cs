/*
 * Runs the game's startup sequence as a per-frame state machine and serves as the scene-wide hub
 * for shared services. Update advances m_state one step per frame: device and storage checks, then
 * creating or loading the user, game data, server time, stamina time and town data, then LOAD and
 * STANDBY. Each server step issues a request in one state and polls it in the matching _WAIT
 * state. A failure parks the machine in ERROR_SERVER_CONNECT, and its retry button restarts the
 * chain from IDLE. Beside the state machine, each Update ticks a local stamina counter and a
 * deferred garbage collection, and the class caches sale timing built from ServerCache data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class GlobalObject : MonoBehaviour
{
	/// <summary>
	/// Each _WAIT state polls the request started by the state just before it.
	/// AGREE_NOT_USE_EXTERNAL_STORAGE, ANDROID_PERMISSION_WAIT and ERROR_SERVER_CONNECT are never
	/// left by Update itself. Among the shown methods, only Retry, AppRestart and
	/// ReloadGuidAndInitialize change the state from outside Update.
	/// </summary>
	public enum eState
	{
		IDLE,
		ANDROID_PERMISSION,
		ANDROID_PERMISSION_WAIT,
		CHECK_USE_EXTERNAL_STORAGE,
		AGREE_NOT_USE_EXTERNAL_STORAGE,
		CHECK_USER_GUID,
		CREATE_USER,
		CREATE_USER_WAIT,
		LOAD_USER_DATA,
		LOAD_USER_DATA_WAIT,
		LOAD_GAME_DATA,
		LOAD_GAME_DATA_WAIT,
		GET_SERVER_TIME,
		GET_SERVER_TIME_WAIT,
		GET_STAMINA_ELAPSED_TIME,
		GET_STAMINA_ELAPSED_TIME_WAIT,
		GET_TOWN_STATIC_DATA,
		GET_TOWN_STATIC_DATA_WAIT,
		LOAD,
		STANDBY,
		ERROR_SERVER_CONNECT
	}

	/// <summary>
	/// Immutable timing of a sale. Time is when the current window ends, repTime is when the next
	/// window may open, and Id is the sale id, or 0 when no sale is running.
	/// </summary>
	public class SaleInfo
	{
		public SaleInfo(DateTime _time, DateTime _rep_time, int _id)
		{
			time = _time;
			rep_time = _rep_time;
			id = _id;
		}

		private DateTime time;
		private DateTime rep_time;

		public DateTime Time
		{
			get
			{
				return time;
			}
		}

		public DateTime repTime
		{
			get
			{
				return rep_time;
			}
		}

		private int id;

		public int Id
		{
			get
			{
				return id;
			}
		}
	}

	/// <summary>
	/// Delay in seconds between RequestGC and the collection. Update subtracts Time.fixedDeltaTime
	/// from it once per frame, so the wait is counted in frames. With a 0.02 step, GC.Collect runs
	/// on the 17th frame.
	/// </summary>
	private const float GC_INTERVAL = 0.333f;

	private const string GOOGLE_PLAY_PUBLIC_API_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	/// <summary>
	/// Cached by Instance after the first successful lookup.
	/// </summary>
	private static GlobalObject m_instance = null;

	public bool isEnableConnectOnResume
	{
		get
		{
			return m_enable_connect_on_resume;
		}
	}

	public string server_ab_url
	{
		get
		{
			return mServerAbDlUrl;
		}
	}

	public string banner_url
	{
		get
		{
			return mBannerUrl;
		}
	}

	public string app_store_url
	{
		get
		{
			return mAppStoreUrl;
		}
	}

	/// <summary>
	/// Finds the "Global" GameObject on first use and caches its component. Returns null, without
	/// caching, while that object does not exist, so callers that run early must handle null.
	/// </summary>
	public static GlobalObject Instance
	{
		get
		{
			if ((UnityEngine.Object)m_instance == (UnityEngine.Object)null)
			{
				GameObject gameObject = GameObject.Find("Global");
				if ((UnityEngine.Object)gameObject == (UnityEngine.Object)null)
				{
					return null;
				}
				m_instance = gameObject.GetComponent<GlobalObject>();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// An empty cache is refilled from the account file on each read. AppRestart and
	/// ReloadGuidAndInitialize null the cache, which forces the next read to go back to the file.
	/// </summary>
	public string user_guid
	{
		get
		{
			if (string.IsNullOrEmpty(m_user_guid))
			{
				m_user_guid = user.GetGuidByAccountFile();
			}
			return m_user_guid;
		}
	}

	public GlobalObject.eState State
	{
		get
		{
			return m_state;
		}
	}

	public float elapsedTime
	{
		get
		{
			return this.m_elapsed_time;
		}
	}

	public ScenarioEventManager scenarioEventManager
	{
		get
		{
			return m_scenario_event_manager;
		}
	}

	public StageIconDataManager stageIconDataManager
	{
		get
		{
			return m_stage_icon_data_manager;
		}
	}

	public bool questComplete
	{
		get
		{
			return m_quest_complete;
		}
	}

	public void SetQuestComplete(bool _flag)
	{
		m_quest_complete = _flag;
	}

	public LocalNotificationHelper localNotification
	{
		get
		{
			if ((UnityEngine.Object)mLocalNotification == (UnityEngine.Object)null)
			{
				mLocalNotification = base.GetComponent<LocalNotificationHelper>();
				if ((UnityEngine.Object)mLocalNotification == (UnityEngine.Object)null)
				{
					mLocalNotification = base.gameObject.AddComponent<LocalNotificationHelper>();
				}
			}
			return mLocalNotification;
		}
	}

	public BlinderPanel blinderPanel
	{
		get
		{
			if ((UnityEngine.Object)m_blinderPanel == (UnityEngine.Object)null)
			{
				m_blinderPanel = GameObject.FindGameObjectWithTag("BlinderPanel").GetComponent<BlinderPanel>();
			}
			return m_blinderPanel;
		}
	}

	public SoundManager soundManager
	{
		get
		{
			if ((UnityEngine.Object)m_sound_manager == (UnityEngine.Object)null)
			{
				m_sound_manager = GameObject.Find("SoundManager").GetComponent<SoundManager>();
			}
			return m_sound_manager;
		}
	}

	public User user
	{
		get
		{
			if ((UnityEngine.Object)m_user == (UnityEngine.Object)null)
			{
				m_user = base.transform.FindChild("User").GetComponent<User>();
			}
			return m_user;
		}
	}

	public ServerTime serverTime
	{
		get
		{
			if ((UnityEngine.Object)m_server_time == (UnityEngine.Object)null)
			{
				m_server_time = base.gameObject.GetComponent<ServerTime>();
			}
			return m_server_time;
		}
	}

	public ServerDataReloadManager serverDataReloadManager
	{
		get
		{
			if ((UnityEngine.Object)m_serverDataReloadManager == (UnityEngine.Object)null)
			{
				m_serverDataReloadManager = base.gameObject.GetComponent<ServerDataReloadManager>();
			}
			return m_serverDataReloadManager;
		}
	}

	public GameClass.ConfigData configData
	{
		get
		{
			return m_config_data;
		}
	}

	/// <summary>
	/// Takes the first TapEffect under the tagged object. The field stays null when no object
	/// carries the tag, and the lookup is then retried on the next access.
	/// </summary>
	public TapEffect tapEffect
	{
		get
		{
			if ((UnityEngine.Object)m_tap_effect == (UnityEngine.Object)null)
			{
				GameObject gameObject = GameObject.FindGameObjectWithTag("TapEffect");
				if ((UnityEngine.Object)gameObject != (UnityEngine.Object)null)
				{
					TapEffect[] componentsInChildren = gameObject.GetComponentsInChildren<TapEffect>();
					m_tap_effect = componentsInChildren[0];
				}
			}
			return m_tap_effect;
		}
	}

	public bool isErrorPop
	{
		get
		{
			return this.m_is_error_pop;
		}
	}

	public void SetErrorPop(bool _flag)
	{
		this.m_is_error_pop = _flag;
	}

	public ScenarioEventManager m_scenario_event_manager = new ScenarioEventManager();

	public StageIconDataManager m_stage_icon_data_manager = new StageIconDataManager();

	public bool isInitialized;

	private bool isUserCreate;

	public GameClass.TownStaticDatas serverTownStaticChache;

	public GameClass.TownUserDatas serverTownUserChache;

	public int server_app_version;

	public int m_open_popup_count;

	private bool m_is_clean_gamedata;

	/// <summary>
	/// Starts true, so a pause is ignored until a resume has cleared the flag. OnSuspend and
	/// OnResume each act only when the flag actually flips, which makes repeated pause events
	/// harmless.
	/// </summary>
	private bool m_is_suspend = true;

	private bool m_enable_connect_on_resume;

	private string mServerAbDlUrl;

	private string mBannerUrl;

	private string mAppStoreUrl;

	private string m_user_guid;

	private GlobalObject.eState m_state;

	/// <summary>
	/// Seconds counted toward the next stamina point, compared against genki_interval in
	/// UpdateStamina.
	/// </summary>
	private float m_elapsed_time = float.NaN;

	private bool m_genki_trigger;

	/// <summary>
	/// Real time of the last stamina tick. NaN means the counter is stopped and adds nothing each
	/// frame.
	/// </summary>
	private float m_before_time = float.NaN;

	/// <summary>
	/// Snapshot of Time.realtimeSinceStartup taken at the start of each Update, so every stamina
	/// step in the same frame uses the same clock value.
	/// </summary>
	private float realtimeSinceStartup = float.NaN;

	public bool m_quest_complete;

	private LocalNotificationHelper mLocalNotification;

	private BlinderPanel m_blinderPanel;

	private SoundManager m_sound_manager;

	private User m_user;

	private ServerTime m_server_time;

	private ServerDataReloadManager m_serverDataReloadManager;

	private GameClass.ConfigData m_config_data;

	private TapEffect m_tap_effect;

	private bool m_ab_checked;

	private bool m_ab_update;

	/// <summary>
	/// Static so that RequestGC, a static method, can schedule a collection that the instance's
	/// Update later performs.
	/// </summary>
	private static bool m_gc_req;

	private static float m_gc_time;

	private bool m_is_error_pop;

	private GlobalObject.SaleInfo m_sale_info;

	private DateTime reopen_time;

	private void Awake()
	{
		this.realtimeSinceStartup = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The config data must exist before the volumes are applied. When nothing is saved yet, a new
	/// config is created from the sound manager's current volumes, so the later Set calls leave the
	/// sound unchanged.
	/// </summary>
	private void Start()
	{
		Input.multiTouchEnabled = false;
		string path = Application.persistentDataPath + "/" + OKUtility.PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER;
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		this.m_config_data = user.LoadConfigData();
		if (this.m_config_data == null)
		{
			this.m_config_data = user.CreateConfigData(soundManager.GetBgmVolume(), soundManager.GetSeVolume(), soundManager.GetVoiceVolume(), true, true, true, false, 0);
		}
		soundManager.SetBgmVolume(this.m_config_data.bgm_volume);
		soundManager.SetSeVolume(this.m_config_data.se_volume);
		soundManager.SetVoiceVolume(this.m_config_data.voice_volume);
		LocalSaveData.SetUp();
		this.m_enable_connect_on_resume = true;
		MobileInsightHelper.Init(base.gameObject);
		SmartBeat.SmartBeatBehaviour smartBeatBehaviour = this.gameObject.GetComponent<SmartBeat.SmartBeatBehaviour>();
		if (smartBeatBehaviour == null)
		{
			this.gameObject.AddComponent<SmartBeat.SmartBeatBehaviour>();
		}
		ServerCache.informationFlag = true;
	}

	/// <summary>
	/// The clock snapshot and the timer tick run before the state switch, so the states and
	/// UpdateStamina see this frame's time. UpdateStamina and the GC countdown run after the switch
	/// in every state.
	/// </summary>
	private void Update()
	{
		this.realtimeSinceStartup = Time.realtimeSinceStartup;
		TimerManager.instance.Update();
		switch (this.m_state)
		{
		// m_is_clean_gamedata is set by AppRestart(true) and is used once here, before the web
		// layer is set up again for a new pass through the sequence.
		case eState.IDLE:
			if (this.m_is_clean_gamedata)
			{
				ServerCache.CleanGameData();
				this.m_is_clean_gamedata = false;
			}
			CWww.SetUp(base.gameObject, Constants.APP_VERSION.ToString());
			CScreenSettings.SetAutorotateToLandscape();
			this.SetState(eState.CHECK_USE_EXTERNAL_STORAGE);
			break;
		// A persistent data path under "sdcard" stops the flow on the attention popup. Any other
		// path goes on to the permission check.
		case eState.CHECK_USE_EXTERNAL_STORAGE:
		{
			string persistentDataPath = Application.persistentDataPath;
			if (persistentDataPath.Contains("sdcard"))
			{
				this.SetState(eState.AGREE_NOT_USE_EXTERNAL_STORAGE);
				PopupListManager.instance.Open<PopupAndroidSdAttention>(null, null);
			}
			else
			{
				this.SetState(eState.ANDROID_PERMISSION);
			}
			break;
		}
		case eState.ANDROID_PERMISSION:
		{
			bool flag = AndroidPermission.IsPermit(new string[0]);
			if (!flag)
			{
				this.SetState(eState.ANDROID_PERMISSION_WAIT);
				PopupListManager.instance.Open<PopupAndroidPermission>(null, null);
			}
			else
			{
				this.SetState(eState.CHECK_USER_GUID);
			}
			break;
		}
		// The getter reads the account file when the cache is empty. A stored guid leads to
		// loading that user, and no guid leads to creating a new one.
		case eState.CHECK_USER_GUID:
		{
			eState state3 = (!string.IsNullOrEmpty(this.user_guid)) ? eState.LOAD_USER_DATA : eState.CREATE_USER;
			this.SetState(state3);
			break;
		}
		case eState.CREATE_USER:
			ServerManagerSingleton<ServerManager.CreateUser>.instance.RequestDontAnim();
			this.SetState(eState.CREATE_USER_WAIT);
			break;
		// On success, the new guid is written to the account file so the next launch takes the
		// load path. isUserCreate is kept for the helper set up in Init. This path skips
		// LOAD_USER_DATA and goes straight to LOAD_GAME_DATA.
		case eState.CREATE_USER_WAIT:
			if (ServerManagerSingleton<ServerManager.CreateUser>.instance.IsFinished())
			{
				if (!ServerManagerSingleton<ServerManager.CreateUser>.instance.isSuccess)
				{
					ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.CreateUser>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
					{
						this.Retry();
					}, null);
					this.SetState(eState.ERROR_SERVER_CONNECT);
				}
				else
				{
					ServerManager.ReqUserResult data = ServerManagerSingleton<ServerManager.CreateUser>.instance.GetData<ServerManager.ReqUserResult>();
					this.m_user_guid = data.user_guid;
					user.CreateAccountFile(data.user_guid);
					this.server_app_version = data.server_app_ver;
					this.InitExternalConnectionUrl(data);
					ServerCache.WriteServerCache(data.user);
					this.SetState(eState.LOAD_GAME_DATA);
					this.isUserCreate = true;
					this.isInitialized = true;
				}
			}
			break;
		case eState.LOAD_USER_DATA:
			ServerManagerSingleton<ServerManager.GetUser>.instance.RequestDontAnim(this.user_guid);
			this.SetState(eState.LOAD_USER_DATA_WAIT);
			break;
		case eState.LOAD_USER_DATA_WAIT:
			if (ServerManagerSingleton<ServerManager.GetUser>.instance.IsFinished())
			{
				if (!ServerManagerSingleton<ServerManager.GetUser>.instance.isSuccess)
				{
					ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetUser>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
					{
						this.Retry();
					}, null);
					this.SetState(eState.ERROR_SERVER_CONNECT);
				}
				else
				{
					ServerManager.ReqUserResult data2 = ServerManagerSingleton<ServerManager.GetUser>.instance.GetData<ServerManager.ReqUserResult>();
					this.server_app_version = data2.server_app_ver;
					this.InitExternalConnectionUrl(data2);
					ServerCache.WriteServerCache(data2.user);
					this.SetState(eState.LOAD_GAME_DATA);
					this.isInitialized = true;
				}
			}
			break;
		// When the server reports a newer app version than Constants.APP_VERSION, the remaining
		// loading is skipped and the machine jumps to STANDBY. IsTransitionToTitle returns true on
		// the same comparison.
		case eState.LOAD_GAME_DATA:
			if (this.server_app_version > Constants.APP_VERSION)
			{
				this.SetState(eState.STANDBY);
				break;
			}
			ServerManagerSingleton<ServerManager.GetGameDatas>.instance.RequestDontAnim(this.user_guid);
			this.SetState(eState.LOAD_GAME_DATA_WAIT);
			break;
		case eState.LOAD_GAME_DATA_WAIT:
			if (ServerManagerSingleton<ServerManager.GetGameDatas>.instance.IsFinished())
			{
				if (!ServerManagerSingleton<ServerManager.GetGameDatas>.instance.isSuccess)
				{
					ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetGameDatas>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
					{
						this.Retry();
					}, null);
					this.SetState(eState.ERROR_SERVER_CONNECT);
				}
				else
				{
					this.SetState(eState.GET_SERVER_TIME);
					GameClass.GameDatas data3 = ServerManagerSingleton<ServerManager.GetGameDatas>.instance.GetData<GameClass.GameDatas>();
					// The world-map stages, quests, banners and their version are read from the
					// old cache before SetGameData replaces it, and written back afterwards. This
					// keeps that part of the cache from being overwritten by the new game data.
					GameClass.Stage[] stages = ServerCache.cacheGameData.worldMapQuestInfo.stages;
					GameClass.Quest[] quests = ServerCache.cacheGameData.worldMapQuestInfo.quests;
					GameClass.InfoBanner[] bannerInfo = ServerCache.cacheGameData.worldMapQuestInfo.bannerInfo;
					int stage_datas_version = ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version;
					ServerCache.SetGameData(data3);
					ServerCache.cacheGameData.worldMapQuestInfo.SetStage(stages);
					ServerCache.cacheGameData.worldMapQuestInfo.SetQuest(quests);
					ServerCache.cacheGameData.worldMapQuestInfo.SetBannerInfo(bannerInfo);
					ServerCache.cacheGameData.worldMapQuestInfo.stage_datas_version = stage_datas_version;
					this.InitStatusMenu();
					this.Init();
				}
			}
			break;
		case eState.GET_SERVER_TIME:
			serverTime.StartReqServerTime();
			this.SetState(eState.GET_SERVER_TIME_WAIT);
			break;
		case eState.GET_SERVER_TIME_WAIT:
			if (!serverTime.ReqServerState())
			{
				this.SetState(eState.GET_STAMINA_ELAPSED_TIME);
			}
			break;
		case eState.GET_STAMINA_ELAPSED_TIME:
			ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.RequestDontAnim(this.user_guid);
			this.SetState(eState.GET_STAMINA_ELAPSED_TIME_WAIT);
			break;
		// The new m_elapsed_time is genki_interval minus the server value modulo genki_interval.
		// For example, with an interval of 300 and a server value of 1000, 1000 % 300 = 100, so
		// the counter starts at 200. The real-time clock is started only while the user is below
		// maximum stamina.
		case eState.GET_STAMINA_ELAPSED_TIME_WAIT:
			if (ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.IsFinished())
			{
				if (!ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.isSuccess)
				{
					ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
					{
						this.Retry();
					}, null);
					this.SetState(eState.ERROR_SERVER_CONNECT);
				}
				else
				{
					float data4 = ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.GetData();
					this.m_elapsed_time = ServerCache.cacheGameData.serverParam.genki_interval - data4 % ServerCache.cacheGameData.serverParam.genki_interval;
					if (ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max)
					{
						this.m_before_time = this.realtimeSinceStartup;
					}
					this.SetState(eState.GET_TOWN_STATIC_DATA);
				}
			}
			break;
		case eState.GET_TOWN_STATIC_DATA:
			ServerManagerSingleton<ServerManager.TownStaticData>.instance.RequestDontAnim(this.user_guid);
			this.SetState(eState.GET_TOWN_STATIC_DATA_WAIT);
			break;
		case eState.GET_TOWN_STATIC_DATA_WAIT:
			if (ServerManagerSingleton<ServerManager.TownStaticData>.instance.IsFinished())
			{
				if (!ServerManagerSingleton<ServerManager.TownStaticData>.instance.isSuccess)
				{
					ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.TownStaticData>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
					{
						this.Retry();
					}, null);
					this.SetState(eState.ERROR_SERVER_CONNECT);
				}
				else
				{
					this.serverTownStaticChache = ServerManagerSingleton<ServerManager.TownStaticData>.instance.GetData<GameClass.TownStaticDatas>();
					this.SetState(eState.LOAD);
				}
			}
			break;
		case eState.LOAD:
			this.UpdateLoad();
			break;
		// STANDBY is the end state. The three states after it wait, unchanged, for a call that
		// resets m_state.
		case eState.STANDBY:
			this.UpdateStandby();
			break;
		case eState.AGREE_NOT_USE_EXTERNAL_STORAGE:
			break;
		case eState.ANDROID_PERMISSION_WAIT:
			break;
		case eState.ERROR_SERVER_CONNECT:
			break;
		default:
			Debug.LogError("ありえないステート");
			break;
		}
		this.UpdateStamina();
		// A pending request counts down here once per frame. The collection itself then resets the
		// request so a new one can be made.
		if (GlobalObject.m_gc_req)
		{
			GlobalObject.m_gc_time -= Time.fixedDeltaTime;
			if (GlobalObject.m_gc_time <= 0f)
			{
				GC.Collect();
				GlobalObject.m_gc_req = false;
				GlobalObject.m_gc_time = 0f;
			}
		}
	}

	public static void RequestGC()
	{
		GlobalObject.RequestGC(false);
	}

	/// <summary>
	/// With _force, the collection runs at once and any pending deferred request is cancelled.
	/// Without it, a request made while one is pending is ignored, so repeated calls never push the
	/// countdown back.
	/// </summary>
	public static void RequestGC(bool _force)
	{
		if (_force)
		{
			GC.Collect();
			GlobalObject.m_gc_req = false;
			GlobalObject.m_gc_time = 0f;
			return;
		}
		if (GlobalObject.m_gc_req)
		{
			return;
		}
		GlobalObject.m_gc_req = true;
		GlobalObject.m_gc_time = GC_INTERVAL;
	}

	/// <summary>
	/// isStandbyAllDatas returns true, so LOAD refreshes the function-release data and reaches
	/// STANDBY on its first frame.
	/// </summary>
	private void UpdateLoad()
	{
		if (this.isStandbyAllDatas)
		{
			FunctionReleaseManager.Instance.Refresh(ServerCache.cacheGameData);
			this.SetState(eState.STANDBY);
		}
	}

	private void UpdateStandby()
	{
	}

	/// <summary>
	/// Runs after the game data is in the cache, because InitInAppPurchase reads its shop list.
	/// check_verstion_time is seeded from serverDateTime at this point.
	/// </summary>
	private void Init()
	{
		Application.targetFrameRate = 30;
		this.m_open_popup_count = 0;
		TapJoyHelper.Init(this.user_guid, this.isUserCreate);
		this.InitInAppPurchase();
		this.serverDataReloadManager.check_verstion_time = this.serverTime.serverDateTime;
	}

	private bool isStandbyAllDatas
	{
		get
		{
			return true;
		}
	}

	private void SetState(eState newState)
	{
		this.m_state = newState;
	}

	/// <summary>
	/// While the trigger is set, every UpdateStamina calls GetStaminaInfo, and a successful server
	/// reply clears it. Passing false zeroes the counter and stops the clock.
	/// </summary>
	public void GenkiTrigger(bool _flag)
	{
		this.m_genki_trigger = _flag;
		if (!_flag)
		{
			this.m_elapsed_time = 0f;
			this.m_before_time = float.NaN;
		}
	}

	/// <summary>
	/// Advances the stamina counter by the real time since the last frame and converts whole
	/// intervals into stamina points.
	/// </summary>
	private void UpdateStamina()
	{
		float num = 0f;
		if (this.m_genki_trigger)
		{
			this.GetStaminaInfo();
		}
		if (!float.IsNaN(this.m_before_time))
		{
			num = this.realtimeSinceStartup - this.m_before_time;
			this.m_before_time = this.realtimeSinceStartup;
		}
		this.m_elapsed_time += num;
		// The comparison is strict, so a counter exactly equal to the interval waits one more
		// frame. For example, with an interval of 300 and 650 seconds counted, two points are due
		// and 50 seconds carry over.
		if (this.m_elapsed_time > (float)ServerCache.cacheGameData.serverParam.genki_interval)
		{
			int num2 = (int)(this.m_elapsed_time / (float)ServerCache.cacheGameData.serverParam.genki_interval);
			this.m_elapsed_time %= (float)ServerCache.cacheGameData.serverParam.genki_interval;
			if (ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max)
			{
				GameClass.User cacheUserData = ServerCache.cacheUserData;
				GameClass.User cacheUserData2 = ServerCache.cacheUserData;
				// The points are added and the stored value is clamped to genki_point_max. For
				// example, 8 + 2 with a maximum of 9 stores 9.
				cacheUserData.genki_point = Math.Min(cacheUserData2.genki_point = cacheUserData2.genki_point + num2, ServerCache.cacheUserData.genki_point_max);
			}
			else
			{
				// A user already at maximum stamina accrues nothing, so the counter is reset and
				// the clock stopped until a server refresh restarts it.
				this.m_elapsed_time = 0f;
				this.m_before_time = float.NaN;
			}
		}
	}

	private void InitExternalConnectionUrl(ServerManager.ReqUserResult req_result)
	{
		this.mServerAbDlUrl = req_result.ab_dl_url;
		this.mBannerUrl = req_result.banner_url;
		this.mAppStoreUrl = req_result.app_store_url;
	}

	/// <summary>
	/// An empty shop list returns before IAP setup. Products are registered once per product_id, so
	/// jewels with ids A, B, A give two purchase items.
	/// </summary>
	private void InitInAppPurchase()
	{
		GameClass.ShopJewel[] shopJewels = ServerCache.cacheGameData.shopJewels;
		if (shopJewels.Length <= 0)
		{
			return;
		}
		List<IAPHelper.PurchaseItem> list = new List<IAPHelper.PurchaseItem>();
		GameClass.ShopJewel[] array = shopJewels;
		for (int i = 0; i < array.Length; i++)
		{
			GameClass.ShopJewel shop_data = array[i];
			IAPHelper.PurchaseItem purchaseItem = list.Find((IAPHelper.PurchaseItem pi) => pi.mProductId == shop_data.product_id);
			if (purchaseItem == null)
			{
				list.Add(new IAPHelper.PurchaseItem(shop_data.product_id, null, null));
			}
		}
		IAPHelper.SetUp(base.gameObject, GOOGLE_PLAY_PUBLIC_API_KEY, list);
	}

	public bool isStandby
	{
		get
		{
			return this.m_state == eState.STANDBY;
		}
	}

	/// <summary>
	/// Sends the machine back to IDLE, which replays every step, including the device checks and
	/// user load, rather than only the failed request.
	/// </summary>
	public void Retry()
	{
		this.SetState(eState.IDLE);
	}

	public void DeleteSaveFile()
	{
	}

	public void ChangeUser(string _guid)
	{
	}

	public void ReseUserMenuPos()
	{
		OptionButton componentInChildren = HeaderMenuController.instance.transform.GetComponentInChildren<OptionButton>();
		if (componentInChildren == null)
		{
			return;
		}
		componentInChildren.ResetPos();
	}

	public void InitStatusMenu()
	{
		HeaderMenuController.instance.Initialize();
	}

	public void SetUserHeaderMenuActive(bool _flag)
	{
		this.SetUserHeaderMenuActive(_flag, true);
	}

	public void SetUserHeaderMenuActive(bool _flag, bool _isUpdate)
	{
		if (_flag)
		{
			HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.USER, _isUpdate, false);
		}
		else
		{
			HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.NONE, false, false);
		}
	}

	public void SetUserFooterMenuActive(bool _flag)
	{
		HeaderMenuController.instance.optionButton.gameObject.SetActive(_flag);
	}

	/// <summary>
	/// Saving is skipped when the new config equals the current one. Start must have set
	/// m_config_data before this is called.
	/// </summary>
	public void SaveConfigData(GameClass.ConfigData _config_data)
	{
		if (this.m_config_data.IsSame(_config_data))
		{
			return;
		}
		user.SaveConfigData(_config_data);
		this.m_config_data = _config_data;
	}

	/// <summary>
	/// Checks run in order and stop at the first true: newer server version, terms check, asset
	/// update, unfinished basic tutorial. The last check is a saved battle that is flagged enabled.
	/// </summary>
	public bool IsTransitionToTitle()
	{
		if (this.server_app_version > Constants.APP_VERSION)
		{
			return true;
		}
		if (PopupTerms.CheckTermsVersion())
		{
			return true;
		}
		if (this.IsNeedUpdate())
		{
			return true;
		}
		if (!UITutorialManager.IsFinishBasicTutorial())
		{
			return true;
		}
		GameClass.BattleSaveData battleSaveData = user.LoadBattleSaveData();
		return battleSaveData != null && battleSaveData.is_battle_enable;
	}

	/// <summary>
	/// ABLoader is set up before the early return for missing version data. In that case
	/// m_ab_update is left unchanged.
	/// </summary>
	public bool IsNeedUpdate()
	{
		if (this.m_ab_checked)
		{
			return this.m_ab_update;
		}
		bool result = false;
		ABLoader.SetUp(base.gameObject, Application.persistentDataPath, this.mServerAbDlUrl, 20u);
		if (ServerCache.cacheGameData == null || ServerCache.cacheGameData.ABVersions == null)
		{
			return false;
		}
		List<string> list = new List<string>();
		int i = 0;
		int num = ServerCache.cacheGameData.ABVersions.Length;
		while (i < num)
		{
			ABDownloadManager.ABVersion aBVersion = ServerCache.cacheGameData.ABVersions[i];
			// An entry with version 0 is still checked for an update, and its stored file info is
			// also dropped in one batch after the loop.
			if (aBVersion.ver == 0)
			{
				list.Add(aBVersion.ab_name);
			}
			if (ABLoader.IsNeedUpdate(aBVersion.ab_name, aBVersion.ver))
			{
				result = true;
			}
			i++;
		}
		if (list.Count > 0)
		{
			ABLoader.RemoveABFileInfo(list.ToArray());
		}
		this.m_ab_update = result;
		return result;
	}

	public void SetTapEffect(bool _flag)
	{
		this.tapEffect.SetEnable(_flag);
	}

	/// <summary>
	/// Built once and cached until ClearSaleInfo or a failed ReOpenSale. The default end time is
	/// one second before server now, so a missing or inactive sale reads as already ended.
	/// </summary>
	public GlobalObject.SaleInfo GetSaleInfo()
	{
		if (this.m_sale_info == null)
		{
			DateTime dateTime = GlobalObject.Instance.serverTime.serverDateTime.AddSeconds(-1.0);
			if (ServerCache.cacheGameData.sale_info != null && ServerCache.cacheGameData.sale_info.now_on_sale > 0)
			{
				try
				{
					DateTime dateTime2;
					if (string.IsNullOrEmpty(ServerCache.cacheGameData.sale_info.sale_start_time))
					{
						dateTime2 = GlobalObject.Instance.serverTime.serverDateTime;
					}
					else
					{
						dateTime2 = DateTime.Parse(ServerCache.cacheGameData.sale_info.sale_start_time);
					}
					// For an active sale, the window ends sale_time seconds after the start, and
					// the next window opens sale_interval_time seconds after the same start. For
					// example, with a start S, "3600" and "7200", the end is S+3600 s and the
					// reopen is S+7200 s. A parse failure is swallowed and keeps whichever values
					// were already assigned.
					dateTime = dateTime2.AddSeconds(double.Parse(ServerCache.cacheGameData.sale_info.sale_time));
					if (!string.IsNullOrEmpty(ServerCache.cacheGameData.sale_info.sale_interval_time))
					{
						this.reopen_time = dateTime2.AddSeconds(double.Parse(ServerCache.cacheGameData.sale_info.sale_interval_time));
					}
				}
				catch (Exception)
				{
				}
				this.m_sale_info = new GlobalObject.SaleInfo(dateTime, this.reopen_time, ServerCache.cacheGameData.sale_info.now_on_sale);
			}
			else
			{
				// With no active sale, the reopen time comes from sale_restart_time, which
				// ReOpenSale writes back into the cache, and the Id is 0.
				if (ServerCache.cacheGameData.sale_info != null && ServerCache.cacheGameData.sale_info.sale_id > 0 && !string.IsNullOrEmpty(ServerCache.cacheGameData.sale_info.sale_restart_time))
				{
					this.reopen_time = DateTime.Parse(ServerCache.cacheGameData.sale_info.sale_restart_time);
				}
				this.m_sale_info = new GlobalObject.SaleInfo(dateTime, this.reopen_time, 0);
			}
		}
		return this.m_sale_info;
	}

	/// <summary>
	/// Expects GetSaleInfo to have filled m_sale_info. Once repTime has passed, the next window is
	/// built from repTime with the same offsets used in GetSaleInfo, and the new reopen time is
	/// stored back in the cache. A parse failure clears the cache so the next GetSaleInfo rebuilds
	/// it.
	/// </summary>
	public void ReOpenSale()
	{
		if (this.m_sale_info.repTime <= GlobalObject.Instance.serverTime.serverDateTime)
		{
			try
			{
				this.m_sale_info = new GlobalObject.SaleInfo(this.m_sale_info.repTime.AddSeconds(double.Parse(ServerCache.cacheGameData.sale_info.sale_time)), this.m_sale_info.repTime.AddSeconds(double.Parse(ServerCache.cacheGameData.sale_info.sale_interval_time)), ServerCache.cacheGameData.sale_info.sale_id);
				ServerCache.cacheGameData.sale_info.sale_restart_time = this.m_sale_info.repTime.ToString();
			}
			catch (Exception)
			{
				this.m_sale_info = null;
			}
		}
	}

	public void ClearSaleInfo()
	{
		this.m_sale_info = null;
	}

	/// <summary>
	/// The sound manager is told first, then the pause is routed to suspend or resume handling.
	/// </summary>
	private void OnApplicationPause(bool is_pause)
	{
		this.soundManager.OnAppPause(is_pause);
		if (!is_pause)
		{
			this.OnResume();
		}
		else
		{
			this.OnSuspend();
		}
	}

	private void OnSuspend()
	{
		if (this.m_is_suspend)
		{
			return;
		}
		this.m_is_suspend = true;
		this.localNotification.Refresh();
	}

	/// <summary>
	/// Scheduled notifications are cleared on resume and rebuilt by Refresh on suspend. Stamina is
	/// refreshed only once loading has reached STANDBY and the current scene is not Battle.
	/// </summary>
	private void OnResume()
	{
		if (!this.m_is_suspend)
		{
			return;
		}
		this.m_is_suspend = false;
		this.localNotification.AllNotificationClear();
		if (this.m_state == eState.STANDBY && SceneRoot.GetSceneName() != "Battle")
		{
			this.GetStaminaInfo();
		}
	}

	public bool refleshingGenki
	{
		get
		{
			return this.m_refleshing_genki;
		}
	}

	private bool m_refleshing_genki;

	/// <summary>
	/// Makes no request when stamina is already at maximum or resume connections are disabled.
	/// m_refleshing_genki stays true until a reply succeeds.
	/// </summary>
	public void GetStaminaInfo()
	{
		if (ServerCache.cacheUserData.genki_point != ServerCache.cacheUserData.genki_point_max && this.m_enable_connect_on_resume)
		{
			this.m_refleshing_genki = true;
			base.StartCoroutine(this.GetStaminaInfoServer());
		}
	}

	/// <summary>
	/// Uses the same counter formula as GET_STAMINA_ELAPSED_TIME_WAIT. On failure, the retry button
	/// calls GetStaminaInfo, which starts a new coroutine.
	/// </summary>
	private IEnumerator GetStaminaInfoServer()
	{
		if (!ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.RequestDontAnim(this.user_guid))
		{
			yield break;
		}
		while (!ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.IsFinished())
		{
			yield return null;
		}
		if (ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.isSuccess)
		{
			float total_elapsed_time = ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.GetData();
			this.m_elapsed_time = ServerCache.cacheGameData.serverParam.genki_interval - total_elapsed_time % ServerCache.cacheGameData.serverParam.genki_interval;
			if (ServerCache.cacheUserData.genki_point < ServerCache.cacheUserData.genki_point_max)
			{
				this.m_before_time = this.realtimeSinceStartup;
			}
			this.m_refleshing_genki = false;
			this.m_genki_trigger = false;
		}
		else
		{
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetStaminaElapsedTime>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, delegate
			{
				this.GetStaminaInfo();
			}, null);
		}
		yield break;
	}

	public bool IsInitialized()
	{
		return this.isInitialized;
	}

	public void Reload()
	{
		this.isInitialized = false;
	}

	/// <summary>
	/// Clears the guid and the init flag so the next IDLE pass reloads the user from the account
	/// file. The data-clean flag set here is applied when Update next runs IDLE.
	/// </summary>
	public void AppRestart(bool _clean_gamedata = false)
	{
		this.m_user_guid = null;
		this.isInitialized = false;
		this.SetState(eState.IDLE);
		SceneManager.Search().ChangeSceneWithAnimation("SplashScenes", BlinderPanel.eBlindType.BLIND, string.Empty);
		if (_clean_gamedata)
		{
			this.m_is_clean_gamedata = true;
		}
	}

	public void SetEnableResumeConnect(bool _enable)
	{
		this.m_enable_connect_on_resume = _enable;
	}

	/// <summary>
	/// Skips the device checks and goes straight to creating a new user, whose guid then replaces
	/// the stored one.
	/// </summary>
	public void ReloadGuidAndInitialize()
	{
		this.m_user_guid = null;
		this.SetState(eState.CREATE_USER);
	}

	/// <summary>
	/// serverDateTime is converted to UTC before the Unix-epoch conversion.
	/// </summary>
	public long GetServerTimeMilliSec()
	{
		DateTime serverDateTime = GlobalObject.Instance.serverTime.serverDateTime;
		return OKUtility.GetUnixTimeMilliSec(serverDateTime.ToUniversalTime());
	}

	public long GetServerTimeSec()
	{
		DateTime serverDateTime = GlobalObject.Instance.serverTime.serverDateTime;
		return OKUtility.GetUnixTimeSec(serverDateTime.ToUniversalTime());
	}

	/// <summary>
	/// Ends the application. Update leaves AGREE_NOT_USE_EXTERNAL_STORAGE unchanged, so the startup
	/// flow does not continue past the SD-card popup.
	/// </summary>
	private void OnAgreeNotUseExternalStorage()
	{
		Application.Quit();
	}
}
