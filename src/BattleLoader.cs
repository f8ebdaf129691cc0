/*
 * Loads everything a battle needs through a state machine that advances at most one step per
 * Update frame. RequestLoad starts it, and it goes through getting battle data, unit prefabs, the
 * stage background, the cannon states and optional preloading, ending at FINISHED_LOAD, which
 * IsFinishedLoad reports. Battle data comes from the server cache if present, else from a resume
 * request finished by SetupResumeBattleCoroutine, else from a debug quest request. The coroutine,
 * not Update, moves the state out of the resume wait. m_battle_data is shared by every later step
 * and is returned by GetBattleData.
 */
using System.Collections;
using UnityEngine;

public class BattleLoader : BattleBehaviour {

	private enum eState
	{
		IDLE,

		//--------------------
		// バトル情報ロード関連
		//--------------------
		LOAD_BATTLE_DATA,				// バトルデータをサーバから受け取る
			LOAD_DEBUG_BATTLE_DATA_WAIT,	// デバッグデータの受け取りを待つ
			LOAD_RESUME_BATTLE_DATA_WAIT,	// バトルデータの受け取りを待つ
		LOAD_UNIT_PREFAB,				// ユニットのプレハブをロード
		LOAD_UNIT_PREFAB_WAIT,			// ユニットのプレハブをロード完了待ち
		LOAD_STAGE_BACKGROUND,			// ステージ背景をロード
		LOAD_STAGE_BACKGROUND_WAIT,		// ステージ背景ロード終了待ち
		LOAD_CANNON,					// スキルSE用のキャノンをロード
		LOAD_CANNON_WAIT,				// スキルSE用のキャノンのロード終了待ち

		//--------------------
		// 各種プリロード関連
		//--------------------
		PRELOAD,						// プリロード
		PRELOAD_WAIT,					// プリロード終了待ち

		//--------------------
		// ロードの終了
		//--------------------
		FINISHED_LOAD,					// バトルのロードの終了
	};
	/// <summary>
	/// Starts at IDLE, the enum's zero value, so Update does nothing until RequestLoad is called.
	/// </summary>
	private eState m_state;


	/// <summary>
	/// Stays null until one of the three data sources fills it, so GetBattleData returns null
	/// before then.
	/// </summary>
	private GameClass.BattleData m_battle_data;



	private void Update()
	{
		switch( m_state )
		{
		case eState.IDLE:
		case eState.FINISHED_LOAD:
			break;


			//--------------------
			// バトル情報ロード関連
			//--------------------
		case eState.LOAD_BATTLE_DATA:
			// Cached start data wins over a resume, and a resume wins over the debug request.
			if( ServerCache.battleStartData.isExistBattleData )
			{
				m_battle_data = ServerCache.battleStartData.battle_data;
				SetState( eState.LOAD_UNIT_PREFAB );
			}
			else if( BattleManager.IsResumeBattle )
			{
				// The coroutine polls this request, while Update idles in the resume wait state.
				ServerManagerSingleton<ServerManager.ResumeQuestBattleStart>.instance.Request( GlobalObject.Instance.user_guid );
				StartCoroutine( SetupResumeBattleCoroutine() );
				SetState( eState.LOAD_RESUME_BATTLE_DATA_WAIT );
			}
			else
			{
				// The debug request uses the default quest id, 1 and the cached helper user id.
				ServerManagerSingleton<ServerManager.DebugQuestBattleStart>.instance.Request(GlobalObject.Instance.user_guid, OKUtility.DEFAULT_QUEST_ID, 1, ServerCache.battleStartData.helper_user_id);	// 1ステージの的よう簡単なものにしておく
				SetState( eState.LOAD_DEBUG_BATTLE_DATA_WAIT );
			}
			break;
			case eState.LOAD_DEBUG_BATTLE_DATA_WAIT:
				if( ServerManagerSingleton<ServerManager.DebugQuestBattleStart>.instance.IsFinished() )
				{
					m_battle_data = ServerManagerSingleton<ServerManager.DebugQuestBattleStart>.instance.GetResult();
					SetState( eState.LOAD_UNIT_PREFAB );
				}
				break;
			// Only the coroutine leaves this state: it sets LOAD_UNIT_PREFAB on success, or
			// LOAD_BATTLE_DATA through the retry button.
			case eState.LOAD_RESUME_BATTLE_DATA_WAIT:
				//処理が変則的に挿入される
				break;
		case eState.LOAD_UNIT_PREFAB:
			unitManager.LoadUnitPrefabs( m_battle_data );
			SetState( eState.LOAD_UNIT_PREFAB_WAIT );
			break;
		case eState.LOAD_UNIT_PREFAB_WAIT:
			if( unitManager.IsFinishLoadUnitPreafabs( m_battle_data ) )
			{
				SetState( eState.LOAD_STAGE_BACKGROUND );
			}
			break;
		case eState.LOAD_STAGE_BACKGROUND:
			SetState(eState.LOAD_STAGE_BACKGROUND_WAIT);
			bgManager.LoadStage( m_battle_data.stage_prefab_name );
			break;
		case eState.LOAD_STAGE_BACKGROUND_WAIT:
			if( bgManager.IsFinishLoadStage() )
			{
				SetState( eState.LOAD_CANNON );
			}
			break;
		// Neither cannon state loads anything, so together they only add two frames before
		// PRELOAD.
		case eState.LOAD_CANNON:
			SetState( eState.LOAD_CANNON_WAIT );
			break;
		case eState.LOAD_CANNON_WAIT:
				SetState( eState.PRELOAD );
			break;


			//--------------------
			// 各種プリロード関連
			//--------------------
		case eState.PRELOAD:
			// Without a preloader, PRELOAD_WAIT passes on the next frame.
			if( preloader != null )
			{
				preloader.Preload();
			}
			SetState( eState.PRELOAD_WAIT );
			break;
		case eState.PRELOAD_WAIT:
			// Stays here, one check per frame, until the preloader reports preloaded.
			if( preloader != null && preloader.preloaded == false )
			{
				break;
			}
			SetState( eState.FINISHED_LOAD );
			break;


			//--------------------
			// エラー
			//--------------------
		default:
			// The state is not changed, so an undefined state logs this error every frame.
			Debug.LogError( "state => " + m_state + " : 定義されていないステート" );
			break;
		}
	}

	public void RequestLoad()
	{
		// Restarts from any state, including FINISHED_LOAD, and keeps the old m_battle_data until
		// a source replaces it.
		SetState( eState.LOAD_BATTLE_DATA );
	}









	public bool IsFinishedLoad()
	{
		return ( m_state == eState.FINISHED_LOAD );
	}

	public GameClass.BattleData GetBattleData()
	{
		return m_battle_data;
	}


	private void SetState( eState newState )
	{
		m_state = newState;
	}




	/// <summary>
	/// 再開バトルを先に確定させる
	/// </summary>
	/// <returns>The resume battle coroutine.</returns>
	private IEnumerator SetupResumeBattleCoroutine()
	{
		// One wait object is reused for every yield below.
		WaitForEndOfFrame wait = new WaitForEndOfFrame ();
		WorldMapDataGetter dataGetter = new WorldMapDataGetter ();

		while (!ServerManagerSingleton<ServerManager.ResumeQuestBattleStart>.instance.IsFinished ()) {
			yield return wait;
		}

		if( !ServerManagerSingleton<ServerManager.ResumeQuestBattleStart>.instance.isSuccess ) {
			// エラーを表示 OK で最初からやり直し（とりあえずリトライにしとく）
			var errorData = ServerManagerSingleton<ServerManager.ResumeQuestBattleStart>.instance.GetErrorData();
			// Retry sends the loader back through LOAD_BATTLE_DATA, which can issue a new resume
			// request and start a new coroutine.
			ServerErrorManager.Setup (errorData, ServerErrorManager.eButtonType.RETRY, () => {
				SetState( eState.LOAD_BATTLE_DATA );
			});
			yield break;
		}
		
		//--
		// マップ情報の取得
		//--
		GameClass.BattleSaveData battleSaveData = GlobalObject.Instance.user.LoadBattleSaveData ();
		var finishResult = ServerManagerSingleton<ServerManager.ResumeQuestBattleStart>.instance.GetResult ();
		m_battle_data = finishResult.battleData;
		// Helper unit and cleared flag come from the locally saved battle and overwrite the server
		// result.
		m_battle_data.helperUnit = battleSaveData.helper_unit;
		m_battle_data.is_cleared = battleSaveData.is_cleared;

		// 難易度でダサいことをしてるのでここで上書き。
		var difficulty = (GameClass.Quest.eBattleDifficultyMode)battleSaveData.difficulty;
		WorldMapManager.ResumeDifficultyByBattle( difficulty );

		StageIconDatas iconDatas = GlobalObject.Instance.stageIconDataManager.GetData (battleSaveData.world_id);

		WorldMapCacheDataLoader.Load (battleSaveData.world_id, iconDatas);

		dataGetter.RequestGetStageDatas (battleSaveData.stage_data_version, battleSaveData.world_id, iconDatas);

		while (dataGetter.IsNeedWait ()) {
			dataGetter.Update ();
			yield return wait;
		}

		GameClass.Quest quest = null;
		GameClass.Stage stage = null;

		// Quest data is fetched only when the quest list is not cached: first by quest id, then
		// for the quest's stage at the saved difficulty.
		if (ServerCache.cacheGameData.worldMapQuestInfo.quests == null) {
			// クエスト一覧を受け取っていない場合受け取る
			dataGetter.RequestGetQuestDataById (new int []{ finishResult.quest_ui_id });
			
			while (dataGetter.IsNeedWait ()) {
				dataGetter.Update ();
				yield return wait;
			}
			
			// ステージ詳細を開く。
			quest = GameClass.WorldMapQuestInfo.FindQuest (finishResult.quest_ui_id);
			stage = GameClass.WorldMapQuestInfo.FindStage (quest.stage_id);
			dataGetter.RequestGetQuestDataByStage (stage.id, difficulty);
			
			while (dataGetter.IsNeedWait ()) {
				dataGetter.Update ();
				yield return wait;
			}
		}
		
		//--
		// ステージ情報の取得
		//--
		quest = GameClass.WorldMapQuestInfo.FindQuest (finishResult.quest_ui_id);
		stage = GameClass.WorldMapQuestInfo.FindStage (quest.stage_id);

		bool isQuestCounter = false;

		// クエストカウンターである
		if( !stage.IsPlayable( difficulty ) ){
			if (stage.category == GameClass.Stage.eCategory.BOSS_EVENT ||
				stage.category == GameClass.Stage.eCategory.QUEST_COUNTER ||
				stage.category == GameClass.Stage.eCategory.EVENT ) {
				isQuestCounter = true;
			}
		}

		WorldMapSelectQuest.Change (quest, true, isQuestCounter, true);

		// Hands control back to Update, which goes on to load unit prefabs with the resumed data.
		SetState( eState.LOAD_UNIT_PREFAB );
	}

}
