using UnityEngine;
using System.Collections;

/// <summary>
/// Root manager of the world map scene. Once the global data is ready it sets up the world map
/// of the current world, and it serves the map: the prefabs of the stage icons and roads, the
/// button lock, the overrail (overview) map, the difficulty switch, the town button and the quest
/// counter. The difficulty and the flags telling how the map was entered (after a battle, a lost
/// battle, a quest scenario or a skipped one) are static, so they outlive the scene.
/// </summary>
public class WorldMapManager : AbstractUIManager
{
	private const int		DEFAULT_WORLD_ID		= 1;
	private const string	PATH_COMMON_BUTTON		= "WorldMap/Common/Button/";
	private const string	PATH_COMMON_WORLD		= "WorldMap/Common/World/";
	private const string	PATH_CURRENT_WORLD		= "WorldMap/World{0:D4}/";

	private static WorldMapManager s_instance = null;
	private static GameClass.Quest.eBattleDifficultyMode s_difficulty = GameClass.Quest.eBattleDifficultyMode.NORMAL;

	/// <summary>バトルから戻った</summary>
	public static bool endBattle = false;
	/// <summary>バトルに負けた（諦めた）</summary>
	public static bool loseBattle = false;
	/// <summary>クエストのシナリオを見終わった</summary>
	public static bool endQuestScenario = false;
	/// <summary>クエストのシナリオをスキップした</summary>
	public static bool skipQuestScenario = false;

	[SerializeField] private WorldMap					m_world_map = null;
	[SerializeField] private Transform					m_panel_main = null;
	[SerializeField] private Camera						m_ui_camera = null;
	[SerializeField] private OverrailMapControl			m_overrail_map = null;
	[SerializeField] private BattleModeChangeButton		m_mode_change_button = null;
	[SerializeField] private FooterTownBadgeController	m_town_button = null;
	[SerializeField] private Collider[]					m_button_colliders = null;

	private int m_world_id = DEFAULT_WORLD_ID;

	public static WorldMapManager instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// 現在の難易度
	/// </summary>
	public static GameClass.Quest.eBattleDifficultyMode difficulty
	{
		get { return s_difficulty; }
	}

	public Camera uiCamera
	{
		get { return m_ui_camera; }
	}

	/// <summary>
	/// The difficulty of the battle save read at start: the map comes back in that difficulty.
	/// </summary>
	public static void OnLoadBattleSaveData( GameClass.Quest.eBattleDifficultyMode _difficulty )
	{
		s_difficulty = _difficulty;
	}

	/// <summary>
	/// A saved battle is resumed: the map returns to its difficulty afterwards.
	/// </summary>
	public static void ResumeDifficultyByBattle( GameClass.Quest.eBattleDifficultyMode _difficulty )
	{
		s_difficulty = _difficulty;
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if( s_instance == this ) s_instance = null;
	}

	/// <summary>
	/// After a quest story watched to its end the server is told first: the map's states read its
	/// answer. STANDBY has no case in Update, so the map waits there until the answer is reflected.
	/// </summary>
	protected override void Load()
	{
		base.Load();
		if( m_state == eState.LOAD_WAIT && endQuestScenario && WorldMapSelectQuest.data != null && WorldMapSelectQuest.data.isScenario ) {
			m_state = eState.STANDBY;
			StartCoroutine( ServerRequestScenarioResult() );
		}
	}

	private IEnumerator ServerRequestScenarioResult( bool _is_retry_flag = false )
	{
		ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.Request( GlobalObject.Instance.user_guid, WorldMapSelectQuest.data.quest_ui_id, false, _is_retry_flag );
		while( !ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.IsFinished() ) {
			yield return null;
		}
		if( ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.isSuccess ) {
			ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.Reflection();
			m_state = eState.LOAD_WAIT;
		}
		else {
			ServerErrorManager.Setup( ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				delegate { StartCoroutine( ServerRequestScenarioResult( true ) ); },
				null );
		}
	}

	/// <summary>
	/// Sets the world map up once the global data is ready.
	/// </summary>
	protected override void LoadWait()
	{
		if( WorldMapSelectQuest.data != null && WorldMapSelectQuest.data.world_id > 0 ) {
			m_world_id = WorldMapSelectQuest.data.world_id;
		}

		if( m_world_map != null ) {
			GameClass.World world = new GameClass.World();
			world.id = m_world_id;
			m_world_map.Init( world, m_panel_main, GlobalObject.Instance.stageIconDataManager.GetData( m_world_id ) );
			if( m_overrail_map != null && m_world_map.cameraController != null ) {
				m_overrail_map.Init( m_world_map, m_world_map.cameraController.mainCamera );
			}
		}
		CheckIsHardPlayableChange( true );

		base.LoadWait();
	}

	//----------------------------------------
	// プレハブの生成
	//----------------------------------------

	private static GameObject InstantiatePrefab( string _path )
	{
		GameObject prefab = ResourceManager.LoadToLocal<GameObject>( _path );
		if( prefab == null ) {
			Debug.LogError( "WorldMapManager: no prefab " + _path );
			return null;
		}
		GameObject go = Object.Instantiate( prefab );
		go.name = prefab.name;
		return go;
	}

	/// <summary>
	/// 共通ボタン（ステージアイコン・道）を生成
	/// </summary>
	public GameObject InstantinateFromCommonButton( string _name, string _sub_path )
	{
		return InstantiatePrefab( PATH_COMMON_BUTTON + _sub_path + _name );
	}

	/// <summary>
	/// 共通ワールドのオブジェクト（俯瞰マップのアイコンなど）を生成
	/// </summary>
	public GameObject InstantinateFromCommonWorld( string _name, string _sub_path )
	{
		return InstantiatePrefab( PATH_COMMON_WORLD + _sub_path + _name );
	}

	/// <summary>
	/// 現在のワールドのオブジェクトを生成
	/// </summary>
	public GameObject InstantinateFromCurrentWorld( string _name, string _sub_path )
	{
		return InstantiatePrefab( string.Format( PATH_CURRENT_WORLD, m_world_id ) + _sub_path + _name );
	}

	//----------------------------------------
	// ボタン
	//----------------------------------------

	/// <summary>
	/// Locks (or unlocks) the map's own buttons while the map is busy.
	/// </summary>
	public void LockButtons( bool _lock )
	{
		if( m_button_colliders == null ) return;
		foreach( Collider c in m_button_colliders ) {
			if( c != null ) c.enabled = !_lock;
		}
	}

	public FooterTownBadgeController GetComponentTownButton()
	{
		return m_town_button;
	}

	/// <summary>
	/// 難易度切り替えボタンの表示更新
	/// </summary>
	public void CheckIsHardPlayableChange( bool _force_update_button_visible )
	{
		if( m_mode_change_button != null ) {
			m_mode_change_button.CheckIsHardPlayableChange( _force_update_button_visible );
		}
	}

	/// <summary>
	/// Opens the quest list of the stage in the given difficulty.
	/// </summary>
	public void RequestOpenQuestListPopup( GameClass.Stage _stage, GameClass.Quest.eBattleDifficultyMode _difficulty )
	{
		if( m_world_map == null ) return;
		// COMMON quests belong to every difficulty, so they keep the map's difficulty.
		if( _difficulty != GameClass.Quest.eBattleDifficultyMode.COMMON ) {
			s_difficulty = _difficulty;
		}
		m_world_map.RequestOpenQuestListPopup( _stage );
	}

	/// <summary>
	/// クエストカウンターを開く（クエストが未取得なら取得してから）
	/// </summary>
	public void OnPressQuestCounter()
	{
		if( m_world_map == null || m_world_map.isButtonLocked ) return;
		StartCoroutine( OpenQuestCounter() );
	}

	private IEnumerator OpenQuestCounter()
	{
		m_world_map.LockButton();
		GameClass.Stage counter_stage = null;
		yield return WorldMapQuestCounterDataGetter.Get( GameClass.Quest.eBattleDifficultyMode.COMMON, m_world_map.dataGetter, ( GameClass.Stage _stage ) => { counter_stage = _stage; }, null );
		if( counter_stage != null ) {
			PopupListManager.instance.Open<PopupQuestCounter>( counter_stage, null );
		}
		m_world_map.UnlockButton();
	}

	/// <summary>
	/// プレゼントボックスを開く
	/// </summary>
	public void OnPressPresentBox()
	{
		if( m_world_map == null || m_world_map.isButtonLocked ) return;
		StartCoroutine( WorldMapServerControl.ServerAccessGetPresentInfo() );
	}

	/// <summary>
	/// 実績一覧を開く
	/// </summary>
	public void OnPressAchievement()
	{
		if( m_world_map == null || m_world_map.isButtonLocked ) return;
		StartCoroutine( WorldMapServerControl.ServerAccessGetAchievementInfo() );
	}

	//----------------------------------------
	// 俯瞰マップ
	//----------------------------------------

	public void OpenOverrailMap()
	{
		if( m_overrail_map == null ) return;
		m_overrail_map.gameObject.SetActive( true );
		m_overrail_map.StartFadeIn();
		if( m_world_map != null ) m_world_map.SetStageIconVisible( false );
	}

	public void CloseOverrailMap()
	{
		if( m_overrail_map == null ) return;
		m_overrail_map.StartFadeOut();
		if( m_world_map != null ) m_world_map.SetStageIconVisible( true );
	}
}
