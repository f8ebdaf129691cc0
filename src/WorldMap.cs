/*
 * Runs the world map screen. Init stores the world and icon data, registers the tutorial-dependent
 * list of map states with WorldMapState and locks the buttons. After that, Update ticks the state
 * machine, open effect, ship, icon manager and data getter each frame. SetupStages starts a
 * coroutine that copies the cached stages, picks the active and previous stages, builds the
 * StageIconManager, places the camera and ship, prepares the stage-open effect and then advances
 * the state. The flags justClearedQuest and isJustClearStage are built from battle or scenario
 * results and the current quest selection, and they decide which effects play. Tap handlers do
 * nothing while isButtonLocked is set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ワールドマップ.
/// </summary>
public class WorldMap : GMonoBehaviour
{
	/// <summary>
	/// Parent of the stage icons. SetStageIconVisible toggles it as a whole, and ground hit points
	/// are converted into its local space.
	/// </summary>
	[SerializeField]
	Transform m_stage_root;

	[SerializeField]
	Transform m_stage_road_root;

	/// <summary>
	/// Children are identified by sibling order, so GetAreaHitObjectId returns a child's position
	/// under this root.
	/// </summary>
	[SerializeField]
	Transform m_area_hit_root;

	/// <summary>
	/// Children are looked up by sibling index in GetAreaCenterObject.
	/// </summary>
	[SerializeField]
	Transform m_area_center_root;

	/// <summary>現在表示しているワールドのデータ</summary>
	GameClass.World m_current_world;

	/// <summary>生成したステージたち</summary>
	List<GameClass.Stage> m_all_stage_data_list;

	/// <summary>
	/// Created in Awake, so it exists before Init and before any tap handler runs.
	/// </summary>
	WorldMapShip m_cannon_ship;

	/// <summary>
	/// Update does nothing until Init has finished, which keeps WorldMapState from ticking before
	/// its states are registered.
	/// </summary>
	bool m_is_initialized;

	/// <summary>登録されたギミック</summary>
	List<WorldMapGimmick> m_gimmick_list;

	/// <summary>難易度ごとの終点更新フラグ</summary>
	bool[] m_end_point_update;

	public WorldMapCameraController cameraController { get; private set; }

	public StageIconDatas stageIconDatas { get; private set; }

	public StageIconManager stageIconManager { get; private set; }

	public WorldMapDataGetter dataGetter { get; private set; }

	/// <summary>ステージ開放エフェクト進行管理</summary>
	public WorldMapOpenEffect stageOpenEffect { get; private set; }

	public GameClass.Stage activeStageData { get; private set; }

	public GameClass.Stage activePrevStageData { get; private set; }

	/// <summary>
	/// Reads m_current_world directly, so calling it before Init throws.
	/// </summary>
	public int currentWorldId { get { return m_current_world.id; } }

	public int currentChapterId { get; private set; }

	public int currentDestinationId { get; private set; }

	public GameClass.QuestBase justClearedQuest { get; private set; }

	/// <summary>
	/// Set by UpdateIsJustClearStage and also forced to true on the tutorial path of the setup
	/// coroutine.
	/// </summary>
	public bool isJustClearStage { get; private set; }

	/// <summary>
	/// Tracks the last lock request sent to WorldMapManager, so repeated Lock or Unlock calls reach
	/// the manager only once per change.
	/// </summary>
	public bool isButtonLocked { get; private set; }

	/// <summary>
	/// Set by OnReceiveFirstReword; nothing in this class clears it again.
	/// </summary>
	public bool isReceiveFirstReward { get; private set; }

	public GameClass.Quest.eBattleDifficultyMode difficulty { get; private set; }

	public bool isNowVersionAllStageCleared { get; private set; }

	/// <summary>
	/// Refreshed every Update from the ship's local position.
	/// </summary>
	public Vector3 shipPos { get; private set; }

	/// <summary>start</summary>
	void Awake()
	{
		// The ship has to exist here because Init and the setup coroutine call into it without
		// null checks.
		m_cannon_ship = new WorldMapShip();
		// The camera is found through the MainCamera tag only when no controller has been assigned
		// yet.
		if(cameraController == null)
		{
			cameraController = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<WorldMapCameraController>();
		}
		// The ship icon is created under this object and given the camera transform.
		m_cannon_ship.CreateShipIconInstance(transform, cameraController.transform);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="_world"></param>
	/// <param name="_panel_main"></param>
	public void Init(GameClass.World _world, Transform _panel_main, StageIconDatas _world_stage_icon_data)
	{
		this.m_current_world = _world;

		this.stageIconDatas = _world_stage_icon_data;

		// Difficulty is copied once per Init; a later change in WorldMapManager is not seen until
		// Init runs again.
		difficulty = WorldMapManager.difficulty;

		// GET_STAGE_DATA is the initial state and the others are added after it in this order.
		// Both branches end with STANDBY.
		WorldMapState.Initialize<WorldMapStateGetStageData>(this, WorldMapState.eState.GET_STAGE_DATA);
		WorldMapState.AddState<WorldMapStateGetTownData>(WorldMapState.eState.GET_TOWN_DATA);

		// Once the basic tutorial is finished the full flow is registered; otherwise only the
		// tutorial scenario, area-open and basic tutorial states are.
		if(UITutorialManager.IsFinishBasicTutorial())
		{
			WorldMapState.AddState<WorldMapStateUpdateInfoBadge>(WorldMapState.eState.INFORMATION_BATCH);

			WorldMapState.AddState<WorldMapStateTutorialDebrisCheck>(WorldMapState.eState.TUTORIAL_DEBRIS_CHECK);
			WorldMapState.AddState<WorldMapStateUpdateCheck>(WorldMapState.eState.UPDATE_CHECK);
			WorldMapState.AddState<WorldMapStateScenarioCompReward>(WorldMapState.eState.SCENARIO_COMP_REWARD);
			
			WorldMapState.AddState<WorldMapStateCannonDockLevelUp>(WorldMapState.eState.CANNON_DOCK_LEVEL_UP);
			WorldMapState.AddState<WorldMapStateInfomation>(WorldMapState.eState.INFORMATION);
			WorldMapState.AddState<WorldMapStatePresentThroughCheck>(WorldMapState.eState.PRESENT_THROUGH_CHECK);

			WorldMapState.AddState<WorldMapStateFollowPresent>(WorldMapState.eState.FOLLOW_PRESENT);

			WorldMapState.AddState<WorldMapStateAreaOpenEffect>(WorldMapState.eState.AREA_OPEN_EFFECT);
			WorldMapState.AddState<WorldMapStatePartsTutorial>(WorldMapState.eState.PARTS_TUTORIAL);

			WorldMapState.AddState<WorldMapStatePopup>(WorldMapState.eState.POPUP);
			WorldMapState.AddState<WorldMapStateOpenQuest>(WorldMapState.eState.OPEN_QUEST);
		}
		else
		{
			WorldMapState.AddState<WorldMapStateTutorialScenarioClear>(WorldMapState.eState.TUTORIAL_SCENARIO_CLEAR);
			WorldMapState.AddState<WorldMapStateAreaOpenEffect>(WorldMapState.eState.AREA_OPEN_EFFECT);
			WorldMapState.AddState<WorldMapStateBasicTutorial>(WorldMapState.eState.BASIC_TUTORIAL);
		}
		WorldMapState.AddState<WorldMapStateStandby>(WorldMapState.eState.STANDBY);

		// The flag is reset first so that LockButton always forwards the lock to WorldMapManager,
		// even if a previous session left it set.
		isButtonLocked = false;
		LockButton();

		cameraController.SetDragEnable(false);

		dataGetter = new WorldMapDataGetter();

		//クエストカウンターから戻ってきたときマップの位置を戻す
		if(ServerCache.cacheGameData.worldMapQuestInfo.stages != null && WorldMapSelectQuest.data != null)
		{
			GameClass.Stage select_stage = null;
			if(WorldMapSelectQuest.isSelectQuestCounter)
			{
				// For a quest counter, Array.Find takes the first QUEST_COUNTER stage of this
				// world, or null if there is none.
				select_stage = System.Array.Find(ServerCache.cacheGameData.worldMapQuestInfo.stages, (GameClass.Stage s) => s.category == GameClass.Stage.eCategory.QUEST_COUNTER && s.world_id == this.currentWorldId);
			}
			else
			{
				select_stage = GameClass.WorldMapQuestInfo.FindStage(WorldMapSelectQuest.data.stage_id);
			}
			if(select_stage != null)
			{
				// The icon data for the selected stage id is used directly to place the camera
				// before any icons are built.
				cameraController.SetPositionToTargetPos(stageIconDatas.GetIconData(select_stage.id).IconPosition);
			}
		}

		m_is_initialized = true;
	}

	/// <summary>
	/// エリアの中心オブジェクトを取得
	/// </summary>
	/// <returns></returns>
	public GameObject GetAreaCenterObject(int areaCenterObjectIndex)
	{
		// Counts children in sibling order; index 2 returns the third child. An index past the
		// end, or a negative one, logs an error and returns null.
		var count = 0;
		foreach(Transform t in m_area_center_root.transform)
		{
			if(count == areaCenterObjectIndex)
			{
				return t.gameObject;
			}
			count++;
		}

		Debug.LogError("エリア中心オブジェクトがありません. index:" + areaCenterObjectIndex);

		return null;
	}

	/// <summary>
	/// エリアのヒットオブジェクト郡を取得
	/// </summary>
	public System.Collections.IEnumerable GetAreaHitObjects()
	{
		// Yields children lazily, so the caller sees the hierarchy as it is during enumeration.
		foreach(Transform t in m_area_hit_root)
		{
			yield return t;
		}
	}

	/// <summary>
	/// カメラが見ている位置のSceneRoot座標を取得
	/// （地面に当たっていなかったら(0,0,0)）
	/// </summary>
	public Vector3 GetGroundHitCameraLookPos()
	{
		// Stays at zero when nothing tagged WorldMap lies on the camera ray, so callers cannot
		// tell a miss from a hit at the stage root's origin.
		var pos = Vector3.zero;

		//ヒットしたそれぞれのオブジェクトに対して.
		var hits = Physics.RaycastAll(cameraController.transform.position, cameraController.transform.forward);
		foreach(var hit in hits)
		{
			// Takes the first WorldMap-tagged entry in the array RaycastAll returns.
			if(hit.collider.tag == "WorldMap")
			{
				//m_stage_rootの位置などを加味して変換.
				pos = m_stage_root.transform.InverseTransformPoint(hit.point);
				break;
			}
		}

		return pos;
	}

	/// <summary>
	/// エリアヒットオブジェクトid取得
	/// </summary>
	/// <returns></returns>
	public int GetAreaHitObjectId(GameObject obj)
	{
		// Returns the sibling index of obj, or -1 when it is not a child.
		var count = 0;
		foreach(Transform t in m_area_hit_root)
		{
			if(t.gameObject == obj)
			{
				return count;
			}
			count++;
		}

		// A zero count means the loop found no children at all, which is reported separately from
		// a name mismatch.
		if(count == 0)
		{
			Debug.LogError("m_area_hit_rootの中身がありません。生成前に呼ばれた可能性があります。");
		}
		else
		{
			Debug.LogError("指定のものはエリアヒットオブジェクトではありません. name:" + obj.name);
		}

		return -1;
	}

	/// <summary>
	/// クエスト一覧表示リクエスト
	/// </summary>
	/// <param name="stage"></param>
	public void RequestOpenQuestListPopup(GameClass.Stage stage)
	{
		// Acts only in STANDBY. Switching to WAIT_COROUTINE right away makes further taps fall
		// through until the callback moves to OPEN_QUEST.
		if(WorldMapState.stateCur == WorldMapState.eState.STANDBY)
		{
			WorldMapState.ChangeStateImmediate(WorldMapState.eState.WAIT_COROUTINE);
			StartCoroutine(WorldMapSelectQuest.ChangeCoroutine(
				stage,
				dataGetter,
				difficulty,
				() =>
				{
					WorldMapState.ChangeStateImmediate(WorldMapState.eState.OPEN_QUEST);
				}, true));
		}
	}

	/// <summary>
	/// ステージアイコン表示設定
	/// </summary>
	/// <param name="visible"></param>
	public void SetStageIconVisible(bool visible)
	{
		m_stage_root.gameObject.SetActive(visible);
	}

	/// <summary>ボタンをすべて遷移中にする</summary>
	public void LockButton()
	{
		// Only the unlocked-to-locked change reaches WorldMapManager; later calls just keep the
		// flag set.
		if(!isButtonLocked)
		{
			WorldMapManager.instance.LockButtons(true);
		}
		isButtonLocked = true;
	}

	public void UnlockButton()
	{
		if(isButtonLocked)
		{
			WorldMapManager.instance.LockButtons(false);
		}
		isButtonLocked = false;
	}

	public bool IsAllStageCleard()
	{
		// Only NORMAL stages with a nonzero destination_id count. An empty list gives true, and a
		// list not yet built by the setup coroutine throws.
		bool cleard = true;
		foreach(var stage in m_all_stage_data_list)
		{
			if(!stage.IsCleared(difficulty) && stage.category == GameClass.Stage.eCategory.NORMAL && stage.destination_id != 0)
			{
				cleard = false;
				break;
			}
		}
		return cleard;
	}

	#region セットアップ


	/// <summary>
	/// ステージセットアップ
	/// </summary>
	public void SetupStages()
	{
		// WAIT_COROUTINE holds the state machine while StagesSetupCoroutine runs; the coroutine
		// advances the state when it finishes.
		WorldMapState.ChangeStateImmediate(WorldMapState.eState.WAIT_COROUTINE);
		StartCoroutine(StagesSetupCoroutine());
	}

	/// <summary>ステージ削除</summary>
	public void ClearStageIcons()
	{
		stageIconManager.ClearStageIcons();
	}

	/// <summary>
	/// シナリオスキップ時、クリアステージの検知などを行う
	/// </summary>
	public void OnClearScenerioSkip()
	{
		/// 現在のアクティブ情報
		UpdateIsJustClearQuest(true);
		// Passing true makes both flags ignore the battle and scenario results.
		UpdateIsJustClearStage(true);
		if(isJustClearStage)
		{
			///アクティブステージのアイコンの更新
			var activeeStageIcon = stageIconManager.activeStage;
			// The old active icon is captured before the active data is recomputed, so it can be
			// hidden after the new active icon is set up.
			SetupActiveStageData();
			UpdateNowVersionAllStageCleared();
			stageIconManager.SetupActiveStage(activeStageData, activePrevStageData, difficulty);
			activeeStageIcon.UpdateIconVisible(false);

			// The open effect is set up again with the newly computed active stage and the
			// cleared-version flag.
			stageOpenEffect.Init(stageIconManager, currentWorldId, cameraController, m_cannon_ship, difficulty, isNowVersionAllStageCleared);
			stageOpenEffect.SetupOpenStages(stageIconDatas, this);

			// When the current version's last stage is cleared, the quest selection is changed
			// without showing it.
			bool needShow = !isNowVersionAllStageCleared;
			if(activeStageData.IsNeedQuestGetConnection(difficulty))
			{
				WorldMapState.ChangeStateImmediate(WorldMapState.eState.WAIT_COROUTINE);
				StartCoroutine(WorldMapSelectQuest.ChangeCoroutine(
					activeStageData,
					dataGetter,
					difficulty,
					() => {
						WorldMapState.ChangeStateImmediate(WorldMapState.eState.AREA_OPEN_EFFECT);
					}, needShow));
			}
			else
			{
				// Takes the first of the stage's quests, so the stage is expected to have at least
				// one here.
				var quests = activeStageData.GetMyStageQuests(difficulty, true, true);
				WorldMapSelectQuest.Change(quests[0], needShow, false);
				WorldMapState.ChangeStateImmediate(WorldMapState.eState.AREA_OPEN_EFFECT);
			}
		}
		else if(justClearedQuest != null)
		{
			/// クリアしたクエストが確定している場合
			WorldMapState.ChangeStateImmediate(WorldMapState.eState.POPUP);
		}
	}

	/// <summary>初回クリア報酬を受け取ったときに呼ぶ関数</summary>
	public void OnReceiveFirstReword()
	{
		isReceiveFirstReward = true;
	}
	#endregion セットアップ

	/// <summary>
	/// ギミック登録
	/// </summary>
	public void RegisterGimmick(WorldMapGimmick scenarioBg)
	{
		// The list is created on the first registration and duplicates are ignored. Gimmicks
		// registered before setup get ApplyVisible in the setup coroutine.
		if(m_gimmick_list == null)
		{
			m_gimmick_list = new List<WorldMapGimmick>();
		}

		if(!m_gimmick_list.Contains(scenarioBg))
		{
			m_gimmick_list.Add(scenarioBg);
		}
	}

	/// <summary>
	/// 船をリクエストから移動
	/// </summary>
	public void RequestMoveShipAndCamera(int stage_id)
	{
		// The icon returned for stage_id is used without a null check for both the ship and the
		// camera target.
		var stage_icon = stageIconManager.GetSameIdStage(stage_id);

		m_cannon_ship.RequestMoveShip(stage_icon);

		cameraController.StartMoveAuto(stage_icon.transform.localPosition);
	}

	/// <summary>
	/// アイコンの揺れ演出の有無の確認.
	/// </summary>
	public void CheckUpdateEndPointEffectFlags()
	{
		if(m_end_point_update == null)
		{
			// One entry per difficulty, indexed by the difficulty's integer value. This must run
			// before StagesSetupCoroutine indexes the array.
			m_end_point_update = new bool[3];
		}

		for(int i = 0; i < 3; i++)
		{
			// A stored value of 1 means true. A missing key falls back to 0, which gives false.
			m_end_point_update[i] = (PlayerPrefs.GetInt(ServerManager.GetStageData.END_POINT_UPDATE_KEY[i], 0) == 1) ? true : false;
		}
	}

	public bool GetUpdateEndPointEffectFlags(GameClass.Quest.eBattleDifficultyMode _difficulty)
	{
		bool ret = false;

		if(m_end_point_update == null)
		{
			Debug.LogError("初期化前に呼ばれています。");
			return ret;
		}

		// Example: a difficulty whose value is 2 reads the third entry, which came from the third
		// key.
		ret = m_end_point_update[(int)_difficulty];

		return ret;
	}

	public void CheckIsInCameraView()
	{
		if(cameraController != null && stageIconManager != null)
		{
			// Viewport (1,0) is the bottom-right corner and (0,1) the top-left, so the two rays
			// mark the visible extent on the ground.
			var _rightRay = cameraController.mainCamera.ViewportPointToRay(new Vector3(1, 0, 0));
			var _topRay = cameraController.mainCamera.ViewportPointToRay(new Vector3(0, 1, 0));
			var _rightHits = Physics.RaycastAll(_rightRay, 2000f);
			var _topHits = Physics.RaycastAll(_topRay, 2000f);
			// Array.Find returns a default RaycastHit when no hit is tagged WorldMap, so the point
			// becomes zero in that case.
			var _rightVec = System.Array.Find(_rightHits, hit => hit.collider.gameObject.tag == "WorldMap").point;
			var _topVec = System.Array.Find(_topHits, hit => hit.collider.gameObject.tag == "WorldMap").point;
			_rightVec = m_stage_root.InverseTransformVector(_rightVec);
			_topVec = m_stage_root.InverseTransformVector(_topVec);
			// Passes the x values of the top-left and bottom-right points, then the y values of
			// the bottom-right and top-left points.
			stageIconManager.CheckIsInCameraView(_topVec.x, _rightVec.x, _rightVec.y, _topVec.y);
		}
	}

	#region 更新

	/// <summary>
	/// Update
	/// </summary>
	void Update()
	{
		// The state machine ticks first, then the open effect, ship, icons and data getter; each
		// one is skipped while it has not been created yet.
		if(m_is_initialized)
		{
			WorldMapState.UpdateState();

			if(stageOpenEffect != null)
			{
				stageOpenEffect.Update();
			}

			if(m_cannon_ship != null)
			{
				m_cannon_ship.Update();
				shipPos = m_cannon_ship.GetShipLocalPos();
			}

			if(stageIconManager != null)
			{
				stageIconManager.Update();
			}

			if(dataGetter != null)
			{
				dataGetter.Update();
			}
		}
	}
	#endregion 更新

	//==============================================================
	//private関数.
	//==============================================================

	/// <summary>
	/// アクティブなステージのデータを取得.
	/// </summary>
	/// <returns></returns>
	private GameClass.Stage GetActiveStageData(GameClass.Quest.eBattleDifficultyMode _difficulty)
	{
		GameClass.Stage ret = null;

		GameClass.Stage clear_stage = null;

		// Walks the stages in cache order. It remembers the last cleared playable stage and stops
		// at the first playable, uncleared one. Both checks need a NORMAL category and a nonzero
		// destination.
		foreach(var stage in m_all_stage_data_list)
		{
			var playable = stage.IsPlayable(_difficulty);
			var cleared = stage.IsCleared(_difficulty);
			// With the BATTLE_DESC1 flag on NORMAL, stage 101 counts as cleared and playable and
			// stage 201 as playable, whatever the server says.
			if(ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1) &&
				_difficulty == GameClass.Quest.eBattleDifficultyMode.NORMAL)
			{
				if(stage.id == 101)
				{
					playable = true;
					cleared = true;
				}

				if(stage.id == 201)
				{
					playable = true;
				}
			}

			if(cleared && playable && stage.category == GameClass.Stage.eCategory.NORMAL && stage.destination_id != 0)
			{
				clear_stage = stage;
			}
			if(playable && !cleared && stage.category == GameClass.Stage.eCategory.NORMAL && stage.destination_id != 0)
			{
				ret = stage;
				break;
			}
		}
		// Example: with stages A and B cleared and C playable, the loop stops at C. If every stage
		// is cleared, the last cleared one, B, is used.
		if(ret == null)
		{
			/// 全ステージクリアのとき、最後にクリアしたステージを現在のステージとする
			ret = clear_stage;
		}

		if(ret == null)
		{
			Debug.LogError("destination_idが0以外のプレイアブルなステージが一つもないので、アクティブなステージの選出に失敗しました。サーバーとデータベースを確認してください。");
		}

		/// 現在のバージョンの最終ステージの情報を取得
		var end_stage_id = GameClass.WorldMapQuestInfo.GetEndStageId(currentWorldId, difficulty);
		// The result is clamped to the current version's end stage, using the difficulty field.
		// Example: with an end id of 305 and a chosen NORMAL stage 401, stage 305 is looked up and
		// returned instead.
		if(end_stage_id > 0 && ret.id > end_stage_id && ret.category == GameClass.Stage.eCategory.NORMAL)
		{
			ret = GameClass.WorldMapQuestInfo.FindStage(end_stage_id);
			if(ret == null)
			{
				Debug.LogError("ステージが見つかりません。id:" + end_stage_id);
			}
		}
		
		return ret;
	}

	/// <summary>
	/// アクティブな前ステージのデータを取得.
	/// </summary>
	/// <returns></returns>
	private GameClass.Stage GetPrevStageData(GameClass.Stage stageData)
	{
		GameClass.Stage ret = null;
		
		//先ステージＤＢ。
		if(stageData.prev_stages != null)
		{
			// Only the first entry of prev_stages is used; a null array gives null.
			ret = stageData.prev_stages[0];
		}

		return ret;
	}

	private void SetupActiveStageData()
	{
		// The order matters: the previous stage is taken from the active stage, and the ids come
		// from it.
		activeStageData = GetActiveStageData(difficulty);
		activePrevStageData = GetPrevStageData(activeStageData);
		currentDestinationId = activeStageData.destination_id;
		currentChapterId = activeStageData.chapter_id;
	}

	private void UpdateNowVersionAllStageCleared()
	{
		// Stays false when there is no end stage or it cannot be found.
		isNowVersionAllStageCleared = false;
		var endStageId = GameClass.WorldMapQuestInfo.GetEndStageId(currentWorldId, difficulty);
		var endStage = GameClass.WorldMapQuestInfo.FindStage(endStageId);
		if(endStage != null)
		{
			isNowVersionAllStageCleared = endStage.IsCleared(difficulty);
		}
	}

	#region ステージセットアップ
	/// <summary>
	/// ステージセットアップコルーチン
	/// </summary>
	/// <returns></returns>
	private System.Collections.IEnumerator StagesSetupCoroutine()
	{
		//ステージ生成.
		m_all_stage_data_list = new List<GameClass.Stage>();
		// The list is rebuilt on every run from the cached server data.
		foreach(var stage in ServerCache.cacheGameData.worldMapQuestInfo.stages)
		{
			m_all_stage_data_list.Add(stage);
		}

		//ギミック制御
		if(m_gimmick_list != null)
		{
			foreach(var gimmick in m_gimmick_list)
			{
				gimmick.ApplyVisible(difficulty);
			}
		}

		/// アクティブステージ情報取得
		SetupActiveStageData();
		UpdateNowVersionAllStageCleared();
		// The quest flag has to be computed first, because UpdateIsJustClearStage reads
		// justClearedQuest when not skipping.
		UpdateIsJustClearQuest(false);
		UpdateIsJustClearStage(false);

		stageIconManager = new StageIconManager();
		stageIconManager.Initialize(this, stageIconDatas, m_stage_root, m_stage_road_root);
		// Waits until the icons are registered; activeStage and prevStage are read from the
		// manager afterwards.
		yield return stageIconManager.RegisterStageIconsCoroutine(
			m_all_stage_data_list,
			activeStageData,
			activePrevStageData,
			difficulty
		);

		cameraController.SetOwnerMap(this);
		cameraController.UpdateClippingPos();

		//船用意
		m_cannon_ship.Init(currentWorldId);

		/// HARDは到着地点までに止まるので、今回はスクロールしない
		bool bHardStop = difficulty == GameClass.Quest.eBattleDifficultyMode.HARD && activeStageData.IsCleared(difficulty);
		// && binds tighter than ||. The first half is a just-cleared or end-point update without
		// the HARD stop; the second half is an unfinished basic tutorial with the OPENING or GACHA
		// flag.
		if((isJustClearStage || m_end_point_update[(int)difficulty]) && !bHardStop
			|| (!UITutorialManager.IsFinishBasicTutorial() &&
				(ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.OPENING) ||
				ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.GACHA))))
		{
			//クエストクリア後の移動と初チュートリアルのスキップ後はわざと、前のステージを表示させる
			cameraController.StartMoveAuto(stageIconManager.prevStage.transform.localPosition);
			// Starting from the previous stage lets the opening effect later move on to the new
			// one.
			m_cannon_ship.SetShipPos(stageIconManager.prevStage);
		}
		else
		{
			//ゲームスタート時の画面のスクロール
			var selectIcon = stageIconManager.activeStage;
			//クエストカウンターのアイコンについて
			if(WorldMapSelectQuest.data != null)
			{
				// Returning from the quest counter centres on the first QUEST_COUNTER icon found.
				if(WorldMapSelectQuest.isSelectQuestCounter)
				{
					//クエストカウンターを選んでマップに戻ってきたとき
					foreach(var stage in stageIconManager.GetAllStages())
					{
						if(stage.stageData != null && stage.stageData.category == GameClass.Stage.eCategory.QUEST_COUNTER)
						{
							selectIcon = stage;
							break;
						}
					}
					if(selectIcon == null)
					{
						Debug.LogError("questcounter icon not found.");
					}
				}
				else
				{
					var selectQuestIcon = stageIconManager.GetSameIdStage(WorldMapSelectQuest.data.stage_id);
					// A stored selection that is no longer playable is dropped, and the active
					// stage icon stays the target.
					if(!selectQuestIcon.stageData.IsPlayable(difficulty))
					{
						WorldMapSelectQuest.Clear();
					}
					else
					{
						selectIcon = selectQuestIcon;
					}
				}
			}
			cameraController.StartMoveAuto(selectIcon.transform.localPosition);
			m_cannon_ship.SetShipPos(selectIcon);
		}

		stageOpenEffect = new WorldMapOpenEffect();
		stageOpenEffect.Init(stageIconManager, currentWorldId, cameraController, m_cannon_ship, difficulty, isNowVersionAllStageCleared);
		if(UITutorialManager.IsFinishBasicTutorial())
		{
			stageOpenEffect.SetupOpenStages(stageIconDatas, this);

			// Stage effects are prepared only when a stage was just cleared or an end point was
			// updated, and NORMAL stages remain uncleared.
			if((isJustClearStage || m_end_point_update[(int)difficulty]) && !IsAllStageCleard())
			{
				//ステージが先に進んだ場合
				if(activePrevStageData != null && activePrevStageData.destination_id != activeStageData.destination_id)
				{
					stageOpenEffect.SetAllObjectGraphicsBeforeArea();
				}
				else
				{
					stageOpenEffect.SetAllObjectGraphicsBeforeStage();
				}
			}
			else
			{
				//開放演出を行わない場合は演出後の表示にする
				stageOpenEffect.SetAllObjectGraphicsAfterEffect();
			}
		}
		else
		{
			// Without BATTLE_DESC1 the tutorial opens stage 102 from 101. With it, the area of
			// stage 201 is opened from 102. Every icon sharing the target's destination is treated
			// as part of that area.
			if(!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.BATTLE_DESC1))
			{
				// ステージ開放演出
				var tutorial_prev_stage_icon = stageIconManager.GetSameIdStage(101);
				var tutorial_stage_icon = stageIconManager.GetSameIdStage(102);
				List<StageIcon> areaAimIcons = new List<StageIcon>();
				foreach(var stage in stageIconManager.GetAllStages())
				{
					if(stage.stageData != null && stage.stageData.destination_id == tutorial_stage_icon.stageData.destination_id)
					{
						areaAimIcons.Add(stage);
					}
				}
				List<StageIcon> open_stages = new List<StageIcon>() { tutorial_stage_icon };
				stageOpenEffect.SetupOpenStages(tutorial_prev_stage_icon, open_stages, areaAimIcons);
				stageOpenEffect.SetAllObjectGraphicsBeforeStage();
			}
			else
			{
				// エリア開放演出
				var tutorial_prev_stage_icon = stageIconManager.GetSameIdStage(102);
				var tutorial_stage_icon = stageIconManager.GetSameIdStage(201);
				List<StageIcon> open_stages = new List<StageIcon>() { tutorial_stage_icon };
				List<StageIcon> areaAimIcons = new List<StageIcon>();
				foreach(var stage in stageIconManager.GetAllStages())
				{
					if(stage.stageData != null && stage.stageData.destination_id == tutorial_stage_icon.stageData.destination_id)
					{
						areaAimIcons.Add(stage);
					}
				}
				stageOpenEffect.SetupOpenStages(tutorial_prev_stage_icon, open_stages, areaAimIcons);
				stageOpenEffect.SetAllObjectGraphicsBeforeArea();
			}
			//チュートリアルではフラグを<true>にし、クエストを自動で開けるようにしておく
			isJustClearStage = true;
		}

		// The view bounds are checked after the camera target is set and the icons exist.
		CheckIsInCameraView();
		stageIconManager.SetupPlayableStageMap(difficulty);

		// With no selection, the active stage is selected and the callback advances the state.
		// Otherwise the state advances right away.
		if(WorldMapSelectQuest.data == null)
		{
			yield return WorldMapSelectQuest.ChangeCoroutine(activeStageData, dataGetter, difficulty, () => { WorldMapState.SetNextState(); }, true);
		}
		else
		{
			WorldMapState.SetNextState();
		}

		WorldMapManager.instance.CheckIsHardPlayableChange(false);

		// A GC is requested between end-of-frame waits so that it falls between frames.
		yield return new WaitForEndOfFrame();

		//1フレーム待って.
		GlobalObject.RequestGC(true);
		yield return new WaitForEndOfFrame();
	}
	#endregion ステージセットアップ

	#region シーン移動	
	/// <summary>
	/// 町.
	/// </summary>
	private void BootTown()
	{
		// Does nothing while locked. Otherwise it loads and boots the town scene root and clears
		// the battle-ended flag.
		if(isButtonLocked)
		{
			return;
		}

		var root = ResourceManager.LoadToLocal<GameObject>("Scenes/Town").GetComponent<SceneRoot>();
		root.Boot();

		//バトル終了フラグを折る。.
		WorldMapManager.endBattle = false;
	}
	/// <summary>
	/// パーティー編成.
	/// </summary>
	private void BootParty()
	{
		// Same pattern as BootTown, for the SelectContent scene.
		if(isButtonLocked)
		{
			return;
		}

		var root = ResourceManager.LoadToLocal<GameObject>("Scenes/SelectContent").GetComponent<SceneRoot>();
		root.Boot();

		//バトル終了フラグを折る。.
		WorldMapManager.endBattle = false;
	}
	/// <summary>
	/// 大砲工廠.
	/// </summary>
	private void BootCannonDock()
	{
		// Same pattern as BootTown, for the CannonDock scene.
		if(isButtonLocked)
		{
			return;
		}
		var root = ResourceManager.LoadToLocal<GameObject>("Scenes/CannonDock").GetComponent<SceneRoot>();
		root.Boot();

		//バトル終了フラグを折る。.
		WorldMapManager.endBattle = false;
	}
	#endregion シーン移動

	#region 現在の進行状態情報の取得
	/// <summary>
	/// クエストクリアフラグを更新
	/// </summary>
	/// <returns></returns>
	void UpdateIsJustClearQuest(bool onScenarioSkip)
	{
		bool enable = false;
		justClearedQuest = null;
		// On a scenario skip the quest always counts as just cleared.
		if(onScenarioSkip)
		{
			enable = true;
		}
		else
		{
			GameClass.BattleResult battle_result = ServerManagerSingleton<ServerManager.WorldMapBattleResult>.instance.GetBattleResult();
			GameClass.BattleResult scenario_result = ServerManagerSingleton<ServerManager.WorldMapScenarioResult>.instance.GetBattleResult();
			//戦闘終了直後の更新ならば最速クリアフラグを参照.
			if(battle_result != null && WorldMapManager.endBattle)
			{
				if(battle_result.is_first_clear)
				{
					enable = true;
				}
			}
			if(scenario_result != null && WorldMapManager.endQuestScenario)
			{
				if(scenario_result.is_first_clear)
				{
					enable = true;
				}
			}
		}

		if(enable)
		{
			// The cleared quest is the current selection, so it is null when nothing is selected,
			// even if the flag is set.
			justClearedQuest = WorldMapSelectQuest.data;
		}
	}

	/// <summary>
	/// クエストクリアフラグを更新
	/// </summary>
	/// <returns></returns>
	void UpdateIsJustClearStage(bool onScenarioSkip)
	{
		isJustClearStage = false;

		//マップ開放演出を行わないケース
		if(IsAllStageCleard() || WorldMapSelectQuest.data == null)
		{
			return;
		}

		var now_stage = GameClass.WorldMapQuestInfo.FindStage(WorldMapSelectQuest.data.stage_id);
		if(now_stage != null)
		{
			//開放を行うステージ有無
			bool is_exist_release_stage = false;
			// Example: a selected stage that unlocks stages X and Y, with Y uncleared, counts as
			// having a stage to release.
			if(now_stage.release_stages != null)
			{
				foreach(var release_stage in now_stage.release_stages)
				{
					if(!release_stage.IsCleared(difficulty))
					{
						is_exist_release_stage = true;
						break;
					}
				}
			}

			//開放を行うステージが存在するかつ最新クリアを更新していればジャストステージクリアリング
			if(is_exist_release_stage)
			{
				bool is_now_stage_cleared = now_stage.IsCleared(difficulty); 
				if(onScenarioSkip)
				{
					isJustClearStage = is_now_stage_cleared;
				}
				else
				{
					// Outside a skip, the stage also needs the quest first-clear result from
					// UpdateIsJustClearQuest.
					isJustClearStage = is_now_stage_cleared && (justClearedQuest != null);
				}
			}
		}

		//取得完了
		if(isJustClearStage)
		{
			// The selection is cleared once a just-cleared stage is found.
			WorldMapSelectQuest.Clear();
		}
	}
	#endregion 現在の進行状態情報の取得

	#region 各ボタンオブジェクトタップ

	/// <summary>
	/// ステージアイコンタップ
	/// </summary>
	public void TapStage()
	{
		if(isButtonLocked)
		{
			return;
		}

		// A tap while any popup is open is ignored without a sound.
		if(!PopupListManager.instance.isOpen)
		{
			SoundUtil.PlaySE_PositiveButton();
			StartCoroutine(TapStageCoroutine());
		}
	}

	/// <summary>
	/// ステージアイコンタップコルーチン（通常ダンジョン）
	/// </summary>
	/// <returns></returns>
	private System.Collections.IEnumerator TapStageCoroutine()
	{
		// Stays locked for the whole coroutine, including network waits, and is unlocked at the
		// end.
		LockButton();

		var wait = new WaitForEndOfFrame();

		// StartCoroutine runs the body up to its first yield within the same call, so
		// UIButton.current is still the tapped button here.
		var current_obj = UIButton.current.gameObject;
		var stage_icon = current_obj.GetComponent<StageIcon>();

		//アニメーション.
		var anim = stage_icon.animator;
		if(anim)
		{
			anim.Play("Tap");
		}

		//船を移動.
		m_cannon_ship.RequestMoveShip(stage_icon);

		//クエスト一覧取得.
		if(stage_icon.stageData.IsNeedQuestGetConnection(difficulty))
		{
			if(stage_icon.stageData.category == GameClass.Stage.eCategory.QUEST_COUNTER)
			{
				dataGetter.RequestGetQuestCounterData(stage_icon.stageData);
			}
			else
			{
				dataGetter.RequestGetQuestDataByStage(stage_icon.stageData.id, difficulty);
			}
			// Polls once per end of frame until the data getter no longer needs to wait.
			while(dataGetter.IsNeedWait())
			{
				yield return wait;
			}
		}

		//クエストを遊べれば.
		if(stage_icon.stageData.category == GameClass.Stage.eCategory.QUEST_COUNTER)
		{
			PopupListManager.instance.Open<PopupQuestCounter>(
				stage_icon.stageData, null);
		}
		else
		{
			bool isOpenQuestList = false;
			// An EVENT stage opens its quest list only if at least one quest is both event-enabled
			// and playable; otherwise a notice is shown.
			if(stage_icon.stageData.category == GameClass.Stage.eCategory.EVENT)
			{
				var quests = stage_icon.stageData.GetMyStageQuests(difficulty, true, true);
				foreach(var quest in quests)
				{
					if(quest.isEnableEvent && quest.isPlayable)
					{
						isOpenQuestList = true;
						break;
					}
				}
			}
			else
			{
				isOpenQuestList = true;
			}

			if(isOpenQuestList)
			{
				var param = new PopupSelectQuest.RequestData(stage_icon.stageData);
				PopupListManager.instance.Open<PopupSelectQuest>(param, null);
			}
			else
			{
				PopupCommonWindow.CommonWindowParam window_param = new PopupCommonWindow.CommonWindowParam();
				window_param.type = PopupCommonWindow.eButtonType.OK_ONLY;
				// If the text record is missing, the window opens with the default title and
				// comment.
				s_window_text.Record text_data = StaticTextLoader.GetWindowText("EventQuestNone");
				if(text_data != null)
				{
					window_param.title = text_data.title;
					window_param.comment = text_data.contents;
				}
				PopupListManager.instance.Open<PopupCommonWindow>(window_param);
			}
		}
		UnlockButton();
	}

	/// <summary>
	/// スペシャルアイコンタップ
	/// </summary>
	public void TapSpecial()
	{
		if(isButtonLocked)
		{
			return;
		}

		if(!PopupListManager.instance.isOpen)
		{
			SoundUtil.PlaySE_PositiveButton();

			//GameObjectを取り出す.
			var current_obj = UIButton.current.gameObject;

			var stage_icon = current_obj.GetComponent<StageIcon>();

			//アニメーション.
			var anim = stage_icon.animator;
			if(anim)
			{
				anim.Play("Tap");
			}

			//船を移動.
			m_cannon_ship.RequestMoveShip(stage_icon);

			// Only SpecialIconId 0 boots the town; other special icons only play the animation and
			// move the ship.
			if(stage_icon.specialStageIconData.SpecialIconId == 0)
			{
				BootTown();
			}
		}
	}

	/// <summary>
	/// 準備中ステージタップ
	/// </summary>
	public void TapPreparedStage()
	{
		// Unlike TapStage, this does not check for an open popup and does not move the ship.
		if(isButtonLocked)
		{
			return;
		}

		//GameObjectを取り出す.
		var current_obj = UIButton.current.gameObject;

		var stage_icon = current_obj.GetComponent<StageIcon>();

		//アニメーション.
		var anim = stage_icon.animator;
		if(anim)
		{
			anim.Play("Tap");
		}

		PopupCommonWindow.CommonWindowParam window_param = new PopupCommonWindow.CommonWindowParam();
		window_param.type = PopupCommonWindow.eButtonType.OK_ONLY;
		s_window_text.Record text_data = StaticTextLoader.GetWindowText("StageUpdateNotice");
		if (text_data != null)
		{
			window_param.title = text_data.title;
			window_param.comment = text_data.contents;
		}
		PopupListManager.instance.Open<PopupCommonWindow>(window_param);
	}
	#endregion 各ボタンオブジェクトタップ
}
