/*
 * Builds and tracks the clickable icons of a world map: stage icons, special story icons, and the
 * road icons that link them, all parented under two root transforms. Initialize supplies the owner
 * map, the per-world icon layout data and the roots. RegisterStageIconsCoroutine then creates
 * icons in a fixed order (stages, then specials, then roads), because roads look up their
 * endpoints in the shared icon list; it then marks the current and previous stages. Creation
 * yields to the next frame whenever a shared stopwatch shows about 30 ms of creation work,
 * spreading instantiation over several frames. ClearStageIcons destroys the objects and nulls all
 * state, including the stopwatch, so Initialize must run again before reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// ステージアイコン管理クラス
/// </summary>
public class StageIconManager
{
	const int CREATE_ICON_FRAME_RATE = -1;                   // 生成１フレーム辺りのアイコン数
	/// <summary>
	/// Per-frame budget in milliseconds. The stopwatch runs only around creation work, so time
	/// spent waiting between frames does not count toward it.
	/// </summary>
	const int CREATE_ICON_LIMIT_MSEC = 30;                    // 生成に対する制限時間

	// 生成クラス
	WorldMap m_owner_map;										// WorldMapScene親クラス
	/// <summary>
	/// Layout source for the icons: positions, sprite names, special icon entries and road routes
	/// are all read from here, keyed by stage id or special id.
	/// </summary>
	StageIconDatas m_world_stage_icon_data;						// 現在ワールドのアイコン情報
	GameClass.World m_current_world_id;							// 現在ワールド

	// 生成オブジェクトルート
	Transform m_stage_root;										// ステージアイコンルート
	/// <summary>
	/// Parent for every route's container object; each route gets its own child, named after its
	/// endpoints.
	/// </summary>
	Transform m_stage_road_root;                             // 道ルート

	// 生成オブジェクト
	public List<WorldMapEffect.RoadRootData> allRoadDatas { get; private set; }		// すべてのルートデータ
	/// <summary>
	/// Shared list filled first by stage creation and then by special creation. Roads, lookups,
	/// culling and button-animation setup all read it. Road icons are not added here; they live
	/// only in allRoadDatas.
	/// </summary>
	List<StageIcon> m_all_stage_icons;							// すべてのステージアイコンリスト
	/// <summary>
	/// Built only by SetupPlayableStageMap. It maps regular stage icons to their playability for
	/// one difficulty.
	/// </summary>
	Dictionary<StageIcon, bool> m_playable_stage_map;			// プレイ可能ステージマップ

	// アイコン
	public StageIcon activeStage { get; private set; }         // 現在地アイコン（旗のマークの付いているもの）
	public StageIcon prevStage { get; private set; }					// 進行中アイコン（ひとつ前の位置ラベルの出ているアイコン）

	// ボタンアニメ描画制御
	bool m_is_button_locked;
	/// <summary>
	/// ButtonAnimation components found on the created icons. Update enables or disables all of
	/// them together to follow the owner map's lock state.
	/// </summary>
	List<ButtonAnimation> m_button_animations;

	// フレームタイム制限
	Stopwatch m_icon_create_stopwatch;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(WorldMap _owner_map, StageIconDatas _world_stage_icon_data, Transform _stage_root, Transform _stage_road_root)
	{
		m_owner_map = _owner_map;
		m_world_stage_icon_data = _world_stage_icon_data;
		m_stage_root = _stage_root;
		m_stage_road_root = _stage_road_root;
		// The stopwatch is created only here, so this must run before RegisterStageIconsCoroutine,
		// and again after ClearStageIcons has nulled it.
		m_icon_create_stopwatch = new Stopwatch();
	}

	/// <summary>
	/// ステージアイコン削除
	/// </summary>
	public void ClearStageIcons()
	{
		// Created objects are destroyed first, while the root references are still set; the nulls
		// below then leave the manager unusable until Initialize runs again.
		NGUITools.DestroyChildren(m_stage_root);
		NGUITools.DestroyChildren(m_stage_road_root);
		m_owner_map = null;
		m_world_stage_icon_data = null;
		m_stage_root = null;
		m_stage_road_root = null;
		m_all_stage_icons = null;
		m_playable_stage_map = null;
		m_is_button_locked = true;
		// With the animation list null, Update does nothing after clearing.
		m_button_animations = null;
		m_icon_create_stopwatch = null;
		allRoadDatas = null;
		activeStage = null;
		prevStage = null;
	}

	/// <summary>
	/// Writes the enabled flags only when the owner's lock flag differs from the cached value, so a
	/// steady state costs one comparison per frame. Example: the cache is false and the owner
	/// becomes locked, so every animation is disabled and the cache becomes true.
	/// </summary>
	public void Update()
	{
		if (m_button_animations != null)
		{
			if (m_is_button_locked != m_owner_map.isButtonLocked)
			{
				m_is_button_locked = m_owner_map.isButtonLocked;
				foreach (ButtonAnimation ba in m_button_animations)
				{
					ba.enabled = !m_is_button_locked;
				}
			}
		}
	}

	/// <summary>
	/// ステージアイコン登録
	/// </summary>
	public IEnumerator RegisterStageIconsCoroutine(List<GameClass.Stage> _all_stage_data_list, GameClass.Stage _active_stage_data, GameClass.Stage _prev_stage_data, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// One WaitForEndOfFrame instance is reused for every yield in this coroutine.
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		// The centered loading indicator stays up across all the frames that creation spreads
		// over, until PlayLoadEnd at the end.
		ConnectingPanel.PlayLoading(ConnectingPanel.eType.CENTER);
		yield return wait;

		// アイコンを生成
		m_icon_create_stopwatch.Reset();
		// Old stage icons are destroyed and both lists are replaced, so the lookups below see only
		// icons from this registration.
		NGUITools.DestroyChildren(m_stage_root);
		m_all_stage_icons = new List<StageIcon>();
		allRoadDatas = new List<WorldMapEffect.RoadRootData>();
		// Yielding a nested IEnumerator makes Unity run it to completion before continuing. The
		// order matters because roads resolve their endpoints through m_all_stage_icons, so a
		// route whose endpoint icons do not exist yet is dropped.
		yield return CreateStageIconsCoroutine(_active_stage_data.destination_id, _all_stage_data_list, difficulty);

		// 特殊アイコンを生成
		yield return CreateSpecialIconsCoroutine(_active_stage_data.destination_id, difficulty);

		// 道を生成
		yield return CreateRoadsCoroutine(_active_stage_data.destination_id, m_all_stage_icons, difficulty);

		// Runs after all icons exist, because it finds the active and previous icons by searching
		// the shared list.
		SetupActiveStage(_active_stage_data, _prev_stage_data, difficulty);
		yield return wait;

		// ボタンアニメーションのあるアイコンの Setup を行う
		m_button_animations = new List<ButtonAnimation>();
		foreach (var icon in m_all_stage_icons)
		{
			// Visibility refresh and ButtonAnimation collection happen in the same pass over all
			// stage and special icons.
			icon.UpdateIconVisible(true); // ついでに見えるかどうかアップデートもしちゃおう

			var ba = icon.GetComponent<ButtonAnimation>();
			if (ba != null)
			{
				m_button_animations.Add(ba);
				// Animations start disabled; Update switches them only when the owner's lock flag
				// differs from the cached m_is_button_locked value.
				ba.enabled = false; // 一度オフにしておく
			}
		}

		ConnectingPanel.PlayLoadEnd(ConnectingPanel.eType.CENTER);
	}

	public void SetupActiveStage(GameClass.Stage _active_stage_data, GameClass.Stage _prev_stage_data, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// 現在地アイコンを取得
		activeStage = GetSameIdStage(_active_stage_data.id);
		// A missing active icon is only logged; activeStage stays null and the flag step below is
		// skipped.
		if (activeStage == null)
		{
			UnityEngine.Debug.LogError("アクティブなステージのアイコンが生成されていません。 id:" + _active_stage_data.id);
		}

		// １個前の位置ラベルを取得
		if (_prev_stage_data != null)
		{
			// prevStage is reassigned only when previous-stage data is given; with null it keeps
			// whatever value it had before.
			prevStage = GetSameIdStage(_prev_stage_data.id);
			if (prevStage == null)
			{
				UnityEngine.Debug.LogWarning("クリア直前ステージのアイコンが生成されていません。 active:" + _prev_stage_data.id);
			}
		}

		// 現在地アイコンのフレームと旗を設定
		if (activeStage != null)
		{
			activeStage.SetFlagIconEnable(true);
		}
	}

	/// <summary>
	/// ステージアイコン生成
	/// </summary>
	public IEnumerator CreateStageIconsCoroutine(int currentDestinationId, List<GameClass.Stage> createStageData, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();

		for (int i = 0; i < createStageData.Count; i++)
		{
			m_icon_create_stopwatch.Start();
			var stage = createStageData[i];
			var stageIcon = CreateStageIcon(currentDestinationId, stage, difficulty);

			// 登録
			m_all_stage_icons.Add(stageIcon);

			// 時間制限
			m_icon_create_stopwatch.Stop();
			// Time accumulates across iterations until it reaches the budget. Example: at 12 ms
			// per icon, the third icon brings the total to 36 ms, so the stopwatch resets and the
			// coroutine waits one frame before the fourth.
			if (m_icon_create_stopwatch.Elapsed.Milliseconds >= CREATE_ICON_LIMIT_MSEC)
			{
				m_icon_create_stopwatch.Reset();

				yield return wait;
			}
		}
	}

	/// <summary>
	/// Creates one icon from the common button prefab at the layout position for stage.id and
	/// returns its StageIcon component; the caller is responsible for registering it.
	/// </summary>
	public StageIcon CreateStageIcon(int currentDestinationId, GameClass.Stage stage, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// アイコン位置情報
		var iconData = m_world_stage_icon_data.GetIconData(stage.id);

		// アイコンを生成
		var _obj = WorldMapManager.instance.InstantinateFromCommonButton("Com_ButtonBase", string.Empty);
		_obj.transform.SetParent(m_stage_root);
		_obj.transform.localPosition = new Vector3(iconData.IconPosition.x, iconData.IconPosition.y, iconData.IconPosition.z);
		_obj.transform.localScale = Vector3.one;
		// Object name is "stage" plus the id; for example, stage 12 becomes "stage12".
		_obj.name = "stage" + stage.id;

		// 画像
		var _iconSpriteName = iconData.IconSpriteName;
		// Only HARD difficulty switches to the hard-mode sprite; every other mode uses the normal
		// sprite.
		if (difficulty == GameClass.Quest.eBattleDifficultyMode.HARD)
		{
			_iconSpriteName = iconData.HardModeIconSpriteName;
		}
		var _symbol = LoadSymbole(_iconSpriteName);

		// 情報設定
		var iconCmp = _obj.GetComponent<StageIcon>();

		// 現バージョンで解放できない通常ステージは準備中アイコン扱いに
		if(!stage.IsReleasableOnCurrentVersion(difficulty) && stage.category == GameClass.Stage.eCategory.NORMAL)
		{
			// Only NORMAL-category stages that cannot be released on the current version get the
			// TapPreparedStage handler; stages of other categories get TapStage even when
			// unreleasable. NGUI's EventDelegate binds the handler by method name on the owner
			// map.
			iconCmp.Init(m_owner_map, _symbol, stage, iconData, null, currentDestinationId, difficulty, new EventDelegate(m_owner_map, "TapPreparedStage"));							// 準備中ステージ
		}
		else
		{
			iconCmp.Init(m_owner_map, _symbol, stage, iconData, null, currentDestinationId, difficulty, new EventDelegate(m_owner_map, "TapStage"));							// プレイ可能ステージ
		}

		return iconCmp;
	}

    /// <summary>
	/// 特別アイコン生成
	/// </summary>
	IEnumerator CreateSpecialIconsCoroutine(int currentDestinationId, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// Uses the same budget as stage creation, but checks it twice per icon: after
		// instantiating and positioning, and again after loading the symbol and calling Init. A
		// slow icon can therefore yield partway through.
		WaitForEndOfFrame wait = new WaitForEndOfFrame();

		foreach (var specialIconData in m_world_stage_icon_data.GetAllIconSpecialData())
		{
			m_icon_create_stopwatch.Start();
			var gobj = WorldMapManager.instance.InstantinateFromCommonButton("Com_ButtonBase", string.Empty);
			gobj.transform.SetParent(m_stage_root);
			gobj.transform.localPosition = new Vector3(specialIconData.IconPosition.x, specialIconData.IconPosition.y, specialIconData.IconPosition.z);
			gobj.transform.localScale = Vector3.one;
			// Named "specialIcon" plus its special id.
			gobj.name = "specialIcon" + specialIconData.SpecialIconId;
			m_icon_create_stopwatch.Stop();

			// 時間制限
			if (m_icon_create_stopwatch.Elapsed.Milliseconds > CREATE_ICON_LIMIT_MSEC)
			{
				m_icon_create_stopwatch.Reset();

				yield return wait;
			}

			m_icon_create_stopwatch.Start();
			// 画像
			var symbol = LoadSymbole(specialIconData.IconSpriteName);
			var stageIcon = gobj.GetComponent<StageIcon>();
			// Special icons pass null stage data and layout but carry their special data. That is
			// how the lookups and road creation tell them apart from stage icons.
			stageIcon.Init(m_owner_map, symbol, null, null, specialIconData, currentDestinationId, difficulty, new EventDelegate(m_owner_map, "TapSpecial"));

			// 登録
			m_all_stage_icons.Add(stageIcon);

			m_icon_create_stopwatch.Stop();
			// 時間制限
			if (m_icon_create_stopwatch.Elapsed.Milliseconds > CREATE_ICON_LIMIT_MSEC)
			{
				m_icon_create_stopwatch.Reset();

				yield return wait;
			}
		}
	}

	/// <summary>
	/// アイコン記号読み込み
	/// </summary>
	StageIconSymbol LoadSymbole(string spriteName)
	{
		GameObject obj = null;
		// Sprite names containing "Com_" anywhere are loaded from the shared common buttons; all
		// others come from the current world's Stage_Button folder.
		if (spriteName.IndexOf("Com_") >= 0)
		{
			obj = WorldMapManager.instance.InstantinateFromCommonButton(spriteName, string.Empty);
		}
		else
		{
			obj = WorldMapManager.instance.InstantinateFromCurrentWorld(spriteName, "Stage_Button/");
		}

		obj.SetActive(true);
		// Returns null if the instantiated object has no StageIconSymbol component.
		var simbol = obj.GetComponent<StageIconSymbol>();
		return simbol;
	}

	/// <summary>
	/// 道生成
	/// </summary>
	IEnumerator CreateRoadsCoroutine(int currentDestinationId, List<StageIcon> stageList, GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// For each stage or special icon, every route starting at it becomes a named container
		// under the road root, with one road icon per stored position. A route is kept in
		// allRoadDatas only when both endpoint icons were found.
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		foreach (var stage in stageList)
		{
			// Icons with neither stage data nor special data keep this empty list and get no
			// routes.
			var rootDatas = new List<StageRoadRootData>();
			if (stage.stageData != null)
			{
				rootDatas = m_world_stage_icon_data.GetRoadRootDataByStart(stage.stageData.id);
			}
			else if (stage.specialStageIconData != null)
			{
				rootDatas = m_world_stage_icon_data.GetRoadRootDataByStart(stage.specialStageIconData.SpecialIconId);
			}

			foreach (var rootData in rootDatas)
			{
				var new_obj = new GameObject();
				new_obj.transform.SetParent(m_stage_road_root);
				new_obj.transform.localPosition = Vector3.zero;
				new_obj.transform.localScale = Vector3.one;
				string stName = rootData.StartStageId.ToString();
				string enName = rootData.EndStageId.ToString();
				// A negative stage id marks a special-icon endpoint. Example: start 5 and end -1
				// with end special id 2 gives the name "5toSP2".
				if(rootData.StartStageId < 0)
				{
					stName = "SP" + rootData.StartStageSpecialId;
				}
				if(rootData.EndStageId < 0)
				{
					enName = "SP" + rootData.EndStageSpecialId;
				}
				new_obj.name = stName + "to" + enName;
				var roadRoot = new WorldMapEffect.RoadRootData() { roadDatas = new List<WorldMapEffect.RoadData>() };
				if (rootData.StartStageId >= 0)
				{
					roadRoot.startStage = GetSameIdStage(rootData.StartStageId);
				}
				else
				{
					roadRoot.startStage = GetSameSpecialIdStage(rootData.StartStageSpecialId);
				}
				if (rootData.EndStageId >= 0)
				{
					roadRoot.endStage = GetSameIdStage(rootData.EndStageId);
				}
				else
				{
					roadRoot.endStage = GetSameSpecialIdStage(rootData.EndStageSpecialId);
				}

				// どちらかのデータが無い場合は道を作成しない
				bool can_start = roadRoot.startStage != null;
				bool can_end = roadRoot.endStage != null;
				// When an endpoint is missing, the container object is still created but stays
				// empty, and the route is not added to allRoadDatas.
				if (can_start && can_end)
				{
					// Road icons are numbered from 1 in route order; the index is stored both in
					// RoadData and as the object name.
					int index = 1;
					var roadIconPos = rootData.GetRoadIconPositions();
					foreach (var item in roadIconPos)
					{
						m_icon_create_stopwatch.Start();
						var roadData = new WorldMapEffect.RoadData();

						var _road_obj = WorldMapManager.instance.InstantinateFromCommonButton("Com_ButtonBaseRoad", string.Empty);
						_road_obj.transform.SetParent(new_obj.transform);
						_road_obj.transform.localScale = Vector3.one;
						_road_obj.transform.localPosition = item;
						roadData.index = index;
						_road_obj.name = index.ToString();
						m_icon_create_stopwatch.Stop();

						// 時間制限
						if (m_icon_create_stopwatch.Elapsed.Milliseconds > CREATE_ICON_LIMIT_MSEC)
						{
							m_icon_create_stopwatch.Reset();

							yield return wait;
						}

						m_icon_create_stopwatch.Start();
						var _road_symbol_obj = WorldMapManager.instance.InstantinateFromCommonButton("Com_Button000", string.Empty);
						_road_symbol_obj.SetActive(true);
						roadData.icon = _road_obj.GetComponent<StageIcon>();
						// Road icons get a common symbol, no stage or special data, and no tap
						// handler.
						roadData.icon.Init(m_owner_map, _road_symbol_obj.GetComponent<StageIconSymbol>(), null, null, null, currentDestinationId, difficulty, null);
						roadRoot.roadDatas.Add(roadData);
						m_icon_create_stopwatch.Stop();

						// 時間制限
						if (m_icon_create_stopwatch.Elapsed.Milliseconds > CREATE_ICON_LIMIT_MSEC)
						{
							m_icon_create_stopwatch.Reset();

							yield return wait;
						}

						index += 1;
					}
					allRoadDatas.Add(roadRoot);
				}
			}
		}
	}

	/// <summary>
	/// プレイ可能ステージマップ作成
	/// </summary>
	public void SetupPlayableStageMap(GameClass.Quest.eBattleDifficultyMode difficulty)
	{
		// Rebuilt from scratch on each call, and needs the icons to exist already. Special icons
		// have no stage data and are left out.
		m_playable_stage_map = new Dictionary<StageIcon, bool>();
		foreach (var icon in m_all_stage_icons)
		{
			if (icon.stageData != null)
			{
				m_playable_stage_map.Add(icon, icon.stageData.IsPlayable(difficulty, false, true, true));
			}
		}
	}

	/// <summary>
	/// 全ステージを走査
	/// </summary>
	public IEnumerable<StageIcon> GetAllStages()
	{
		// Lazy enumeration over the live list, so adding icons while a caller is iterating throws.
		foreach (var stageIcon in m_all_stage_icons)
		{
			yield return stageIcon;
		}
	}

	/// <summary>
	/// 生成時に見えているアイコンを走査
	/// </summary>
	public IEnumerable<StageIcon> GetVisibleStages()
	{
		foreach (var stageIcon in m_all_stage_icons)
		{
			// Filters by each icon's GetVisible result at the moment of enumeration, not at
			// creation.
			if (stageIcon.GetVisible()) yield return stageIcon;
		}
	}

	/// <summary>
	/// ステージIDでアイコンを検索
	/// </summary>
	public StageIcon GetSameIdStage(int stageId)
	{
		// Linear search that returns the first icon with a matching stage id, or null if none
		// matches; the null check skips special icons. Throws if called before registration has
		// created the list.
		StageIcon retIcon = null;
		foreach (var stageIcon in m_all_stage_icons)
		{
			if (stageIcon.stageData != null && stageIcon.stageData.id == stageId)
			{
				retIcon = stageIcon;
				break;
			}
		}
		return retIcon;
	}

	/// <summary>
	/// 特殊アイコンIDでアイコンを検索
	/// </summary>
	public StageIcon GetSameSpecialIdStage(int specialIconId)
	{
		// Same first-match search, on special icon ids; icons without special data are skipped.
		StageIcon retIcon = null;
		foreach (var stageIcon in m_all_stage_icons)
		{
			if (stageIcon.specialStageIconData != null && stageIcon.specialStageIconData.SpecialIconId == specialIconId)
			{
				retIcon = stageIcon;
				break;
			}
		}
		return retIcon;
	}

	/// <summary>
	/// Passes camera bounds to every stage and special icon, but to road icons only while they are
	/// visible. Null lists are skipped, so calling this before registration or after clearing does
	/// nothing.
	/// </summary>
	public void CheckIsInCameraView(float left, float right, float top, float bottom)
	{
		if (m_all_stage_icons != null)
		{
			for (int i = 0, i_max = m_all_stage_icons.Count; i < i_max; i++)
			{
				m_all_stage_icons[i].CheckIsInCameraView(left, right, top, bottom);
			}
		}

		if (allRoadDatas != null)
		{
			for (int i = 0, i_max = allRoadDatas.Count; i < i_max; i++)
			{
				var root = allRoadDatas[i];
				for (int ii = 0, ii_max = root.roadDatas.Count; ii < ii_max; ii++)
				{
					var road = root.roadDatas[ii];
					if (road.icon.GetVisible())
					{
						road.icon.CheckIsInCameraView(left,right,top,bottom);
					}
				}
			}
		}
	}
}

#region ストーリー特殊アイコン情報
/// <summary>
/// Serializable, so Unity stores the private fields while the public properties stay read-only
/// outside the class.
/// </summary>
[System.Serializable]
public class StageIconSpecialData
{
	[SerializeField]
	private int specialIconId;
	public int SpecialIconId { get { return specialIconId; } private set { specialIconId = value; } }

	[SerializeField]
	private int prevStageId;
	public int PrevStageId { get { return prevStageId; } private set { prevStageId = value; } }

	[SerializeField]
	private int chapterId;
	public int ChapterId { get { return chapterId; } private set { chapterId = value; } }

	[SerializeField]
	private string labelText;
	public string LabelText { get { return labelText; } private set { labelText = value; } }

	[SerializeField]
	private string iconSpriteName;
	public string IconSpriteName { get { return iconSpriteName; } private set { iconSpriteName = value; } }

	/// <summary>
	/// Unity does not serialize these auto-properties; they stay zero until LoadBehaviourData
	/// copies them from the scene.
	/// </summary>
	public Vector3 IconPosition { get; private set; }
	public Vector3 ShipPositionOffset { get; private set; }

	public void LoadBehaviourData(StageIconSpecialDataBehaviour behaviour)
	{
		IconPosition = behaviour.transform.localPosition;
		// The ship offset is the first child's local position, so the behaviour's object needs at
		// least one child.
		ShipPositionOffset = behaviour.transform.GetChild(0).localPosition;
	}
}

/// <summary>
/// ストーリー特殊アイコン情報収集
/// </summary>
public class StageIconSpecialDataBehaviour : MonoBehaviour
{
	/// <summary>
	/// Edited in the inspector on a scene object whose transform supplies the icon position when
	/// LoadBehaviourData reads it.
	/// </summary>
	[SerializeField]
	private StageIconSpecialData data;
	public StageIconSpecialData Data { get { return data; } }
}
#endregion
