/*
 * Runs one town tutorial as a state machine that advances one step per frame. Init keeps visible
 * only the storage, creation and exchange buildings and the NPCs of the user's town quests, and
 * hides every other town unit. Each Run call updates the tutorial text box and then the current
 * state. The states explain the storage warehouse, highlight the trader and wait for a tap on it,
 * then wait for its speech popup to close. After that they highlight the OK button of the quest
 * confirmation popup and wait for the clear speech popup to open and close. m_wait_time is a
 * countdown reset by several states, and m_tap_flag is set by OnTap from both the trader touch and
 * the OK button.
 */
using UnityEngine;
using GameClass;
using System.Collections.Generic;

public class UITutorialTownDesc3 : UITutorialController
{
	enum eState
	{
		RESUME_INIT, // 途中終了シリアル時の初期化状態
		ADD_AREA_EFFECT_FINISH_WAIT,
		WAREHOUSE_DESC1,
		START_TRADER_QUEST_NAVI_SERIF,
		TRADER_WORRY_NAVI_SERIF,
		TAP_TRADER_QUEST_WAIT,
		TRADER_QUEST_SERIF_CLOSE_WAIT,
		TRADER_QUEST_POPUP_OPEN_WAIT,
		TAP_TRADER_QUEST_CLEAR_WAIT,
		TRADER_QUEST_CLEAR_SERIF_OPEN_WAIT,
		TRADER_QUEST_CLEAR_SERIF_CLOSE_WAIT,
		FINISH
	}
	private const string TUTORIAL_TEXT_KEY = "TownDesc1";
	private const string BUILDING_LINK_KEY_WORD = "Unit_Position_MB";
	private StateMachine<eState> m_state_machine;
	private float m_wait_time;
	private bool m_tap_flag;
	private AddTownArea m_add_town_area;
	private Camera m_town_ui_camera;
	private MemoriesHouse m_memories_house;
	private TownBuildingStorageWarehouse m_storage_warehouse;

	// 町の演出
	private TownUnitBase m_storage_material_unit;
	private TownUnitBuilding m_create_material_unit;
	private TownUnitBuilding m_create_air_unit;
	private TownUnitBase m_storage_warehouse_unit;
	private TownUnitBase m_trader_unit;
	private PopupTownSerif m_active_popup_serif;

	// 途中終了からチュートリアルを再開したかどうか
	private bool m_is_resume_tutorial;

	/// <summary>
	/// The machine is built on first use and starts in RESUME_INIT. Each Add call registers the
	/// state's update method and its enter method. FINISH has no callbacks, so once it is reached
	/// ExecUpdate does nothing more.
	/// </summary>
	private StateMachine<eState> stm
	{
		get
		{
			if (m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>(eState.RESUME_INIT);
				m_state_machine.Add(eState.RESUME_INIT, StmUpdateResumeInit, null, null, StmEnterResumeInit);
				m_state_machine.Add(eState.ADD_AREA_EFFECT_FINISH_WAIT, StmUpdateAddAreaEffectFinishWait, null, null, StmEnterAddAreaEffectFinishWait);
				m_state_machine.Add(eState.WAREHOUSE_DESC1, StmUpdateWarehouseDesc1, null, null, StmEnterWarehouseDesc1);
				m_state_machine.Add(eState.START_TRADER_QUEST_NAVI_SERIF, StmUpdateStartTraderQuestNaviSerif, null, null, StmEnterStartTraderQuestNaviSerif);
				m_state_machine.Add(eState.TRADER_WORRY_NAVI_SERIF, StmUpdateTraderWorryNaviSerif, null, null, StmEnterTraderWorryNaviSerif);
				m_state_machine.Add(eState.TAP_TRADER_QUEST_WAIT, StmUpdateTapTraderQuestWait, null, null, StmEnterTapTraderQuestWait);
				m_state_machine.Add(eState.TRADER_QUEST_SERIF_CLOSE_WAIT, StmUpdateTraderQuestSerifCloseWait, null, null, StmEnterTraderQuestSerifCloseWait);
				m_state_machine.Add(eState.TRADER_QUEST_POPUP_OPEN_WAIT, StmUpdateTraderQuestPopupOpenWait, null, null, StmEnterTraderQuestPopupOpenWait);
				m_state_machine.Add(eState.TAP_TRADER_QUEST_CLEAR_WAIT, StmUpdateTapTraderQuestClearWait, null, null, StmEnterTapTraderQuestClearWait);
				m_state_machine.Add(eState.TRADER_QUEST_CLEAR_SERIF_OPEN_WAIT, StmUpdateTraderQuestClearSerifOpenWait, null, null, StmEnterTraderQuestClearSerifOpenWait);
				m_state_machine.Add(eState.TRADER_QUEST_CLEAR_SERIF_CLOSE_WAIT, StmUpdateTraderQuestClearSerifCloseWait, null, null, StmEnterTraderQuestClearSerifCloseWait);
				m_state_machine.Add(eState.FINISH, null, null, null, null);
			}

			return m_state_machine;
		}
	}

	public override void Init(int _quest_id)
	{
		base.Init(_quest_id);

		tutorialMask.SetActive(true);

		// A preTutorialFlag of NONE marks a tutorial resumed after the game was quit part-way;
		// only then does the resume state wait its full delay.
		m_is_resume_tutorial = (uiTutorialManager.preTutorialFlag == Tutorial.eFlags.NONE);

		SetBuildingUnit();
		HideTownUnits();

		DestroyUnitMedalNavi();

		m_town_ui_camera = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>();
		m_memories_house = SceneManager.Search().GetComponentInChildren<MemoriesHouse>();
		m_storage_warehouse = SceneManager.Search().GetComponentInChildren<TownBuildingStorageWarehouse>();

		// Turns off the memories house collider so it cannot take touches during this tutorial.
		m_memories_house.GetComponent<BoxCollider>().enabled = false;

		// Keeps the manager from destroying this controller; it is set back to true only when the
		// clear speech popup has closed.
		UITutorialManager.controllerDestroyFlag = false;
	}

	public override void Run()
	{
		tutorialSerif.Run();
		stm.ExecUpdate();
	}

	public override int GetCurrentPage()
	{
		// The page is the state's position in eState, from 0 for RESUME_INIT up to 11 for FINISH.
		return (int)stm.stateCur;
	}

	public override int GetLastPage()
	{
		return (int)eState.FINISH;
	}

	// 状態：初期化
	private void StmEnterResumeInit()
	{
		TownUtility.canTouchForTutorial = false;
		tutorialMask.SetActive(true);

		// Centers the camera on the town area whose id is 3.
		TownArea town_area = GlobalObject.Instance.serverTownStaticChache.town_areas.Find(ta => ta.id == 3);
		TownCamera.instance.SetCameraPos(town_area.position, false);

		// エリア拡張がどっか行くまで待つ
		m_wait_time = 2.5f;
	}

	private void StmUpdateResumeInit()
	{
		m_wait_time -= Time.deltaTime;

		// When the tutorial was not resumed, this moves on at the first update whatever the timer
		// holds. When it was resumed, the 2.5 s countdown runs out after about 150 frames at 60
		// fps.
		if (!m_is_resume_tutorial || m_wait_time <= 0f)
		{
			stm.ChangeState(eState.ADD_AREA_EFFECT_FINISH_WAIT);
		}
	}

	// 状態：エリア解放演出終了待ち
	private void StmEnterAddAreaEffectFinishWait()
	{
		tutorialMask.SetActive(true);
		m_add_town_area = TownFieldManager.instance.GetComponent<AddTownArea>();
	}

	private void StmUpdateAddAreaEffectFinishWait()
	{
		// If the field manager has no AddTownArea component, there is no effect to wait for and
		// the state moves on at once.
		if (m_add_town_area == null || m_add_town_area.isEnd)
		{
			stm.ChangeState(eState.WAREHOUSE_DESC1);
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "エリア解放演出終了", string.Empty);
		}
	}
	
	// 状態：保管倉庫の説明1
	private void StmEnterWarehouseDesc1()
	{
		// チュートリアル文章セット
		tutorialSerif.Setup
		(
			TUTORIAL_TEXT_KEY,
			310,
			TUTORIAL_SERIF_POS_Y,
			0.0f,
			false
		);

		// 保管倉庫へのフォーカスセット
		BoxCollider box_collider = m_storage_warehouse.GetComponent<BoxCollider>();
		// The arrow's x offset is the collider center scaled to world size. The y offset grows
		// with both the building scale and the camera zoom: for example, a scale y of 0.01 and an
		// orthographic size of 1 put it 1.2 units above the pivot.
		float street_lamp_pos_offset_x = box_collider.center.x * m_storage_warehouse.transform.lossyScale.x;
		float street_lamp_pos_offset_y = 120.0f * m_storage_warehouse.transform.lossyScale.y * TownCamera.orthographicSize;
		Vector2 arrow_pos_world = new Vector2(m_storage_warehouse.transform.position.x + street_lamp_pos_offset_x, m_storage_warehouse.transform.position.y + street_lamp_pos_offset_y);
		Vector2 pinpoint_size = new Vector2(380.0f, 330.0f);
		tutorialAttention.SetUpByWorldPos(arrow_pos_world, pinpoint_size, false, false, false);

		tutorialAttention.SetPositionZ(-tutorialCamera.transform.localPosition.z);
	}

	private void StmUpdateWarehouseDesc1()
	{
		if (tutorialSerif.isFinish)
		{
			tutorialAttention.Clear();
			stm.ChangeState(eState.START_TRADER_QUEST_NAVI_SERIF);
		}
	}

	private void StmEnterStartTraderQuestNaviSerif()
	{
		// チュートリアル文章セット
		tutorialSerif.Setup
		(
			TUTORIAL_TEXT_KEY,
			320,
			TUTORIAL_SERIF_POS_Y,
			0.0f,
			false
		);
	}

	private void StmUpdateStartTraderQuestNaviSerif()
	{
		if (tutorialSerif.isFinish)
		{
			stm.ChangeState(eState.TRADER_WORRY_NAVI_SERIF);
		}
	}

	// 状態：交易商人フォーカスの説明
	private void StmEnterTraderWorryNaviSerif()
	{
		// チュートリアル文章セット
		tutorialSerif.Setup
		(
			TUTORIAL_TEXT_KEY,
			330,
			TUTORIAL_SERIF_POS_Y,
			0.0f,
			false
		);

		// Uses the first user town quest, so the list must hold at least one entry; its npc_id
		// selects the trader unit.
		UserTownQuest active_quest = GlobalObject.Instance.serverTownUserChache.user_town_quests[0];
		TownUnitBase trader_unit = TownUnitManager.instance.townUnits.Find(town_unit => town_unit.unitType == eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id);

		FoucsTradeUnit(trader_unit, false);
	}

	private void StmUpdateTraderWorryNaviSerif()
	{
		if (tutorialSerif.isFinish)
		{
			tutorialAttention.Clear();
			stm.ChangeState(eState.TAP_TRADER_QUEST_WAIT);
		}
	}

	// 状態：交易商人タップ待ち
	private void StmEnterTapTraderQuestWait()
	{
		// Touches are allowed so the trader can be tapped, but the camera is locked so the trader
		// stays under the highlight.
		TownUtility.canTouchForTutorial = true;
		TownUtility.canMoveCameraForTutorial = false;
		// Clears any earlier tap before the touch delegate is registered, so only a tap made in
		// this state counts.
		m_tap_flag = false;

		UserTownQuest active_quest = GlobalObject.Instance.serverTownUserChache.user_town_quests[0];
		TownUnitBase trader_unit = TownUnitManager.instance.townUnits.Find(town_unit => town_unit.unitType == eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id);
		trader_unit.AddDelegateForOnTouchEvent(OnTap);

		FoucsTradeUnit(trader_unit, true);
	}

	private void StmUpdateTapTraderQuestWait()
	{
		if (m_tap_flag)
		{
			TownUtility.canTouchForTutorial = false;
			tutorialAttention.Clear();
			stm.ChangeState(eState.TRADER_QUEST_SERIF_CLOSE_WAIT);
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "交易商人タップ", string.Empty);
		}
	}

	// 状態：交易商人クエストクリア前セリフ終了待ち
	private void StmEnterTraderQuestSerifCloseWait()
	{
		m_wait_time = 0.5f;
		// Captures the speech popup that the trader tap opened. If none is found, the check below
		// moves on at the next frame.
		m_active_popup_serif = SceneManager.Search().GetComponentInChildren<PopupTownSerif>();
	}

	private void StmUpdateTraderQuestSerifCloseWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			// After 0.5 s the mask is lifted so the player can close the popup.
			tutorialMask.SetActive(false);
		}

		// The popup reference compares equal to null once Unity destroys it, which is how its
		// closing is detected.
		if (m_active_popup_serif == null)
		{
			tutorialMask.SetActive(true);
			stm.ChangeState(eState.TRADER_QUEST_POPUP_OPEN_WAIT);
		}
	}

	// 状態：交易商人クエストクリアチェックポップアップ出現待ち
	private void StmEnterTraderQuestPopupOpenWait()
	{
		// Gives the quest confirmation popup 1 s to appear before its button is searched for.
		m_wait_time = 1.0f;
	}

	private void StmUpdateTraderQuestPopupOpenWait()
	{
		m_wait_time -= Time.deltaTime;

		if (m_wait_time <= 0.0f)
		{
			stm.ChangeState(eState.TAP_TRADER_QUEST_CLEAR_WAIT);
		}
	}

	// 状態：交易商人クエストクリアタップ待ち
	private void StmEnterTapTraderQuestClearWait()
	{
		m_wait_time = 1.0f;

		// On success, the OK button has already been wired to OnTap and the tap flag has been
		// reset.
		UIButton trader_quest_execute_button = InitTapTraderQuestClearWait();
		if (trader_quest_execute_button == null)
		{
			// Returning here leaves m_tap_flag true from the trader tap, so the update step moves
			// on at its first frame.
			return;
		}

		// The button lives under the town UI camera, so its position goes through screen space to
		// land in the tutorial camera's world space and line the highlight up with the button.
		Vector3 trader_quest_execute_button_pos = m_town_ui_camera.WorldToScreenPoint(trader_quest_execute_button.transform.position);
		Vector3 world_pos = tutorialCamera.ScreenToWorldPoint(trader_quest_execute_button_pos);
		tutorialAttention.SetPositionZ(0.0f);
		tutorialAttention.SetUpByWorldPos(new Vector2(world_pos.x, world_pos.y), new Vector2(190.0f, 100.0f), true, false, false);
	}

	private void StmUpdateTapTraderQuestClearWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f)
		{
			tutorialMask.SetActive(false);
		}

		if (m_tap_flag)
		{
			// Marks the tutorial as done as soon as the quest is cleared, before the closing
			// speech phases run.
			endFlag = true;
			tutorialMask.SetActive(true);
			tutorialAttention.Clear();
			stm.ChangeState(eState.TRADER_QUEST_CLEAR_SERIF_OPEN_WAIT);
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "クエスト完了", string.Empty);
		}
	}

	// 状態：交易商人クエストクリアセリフ出現待ち
	private void StmEnterTraderQuestClearSerifOpenWait()
	{
	}

	private void StmUpdateTraderQuestClearSerifOpenWait()
	{
		// Polls the scene every frame until the clear speech popup exists.
		m_active_popup_serif = SceneManager.Search().GetComponentInChildren<PopupTownSerif>();

		if (m_active_popup_serif != null)
		{
			stm.ChangeState(eState.TRADER_QUEST_CLEAR_SERIF_CLOSE_WAIT);
		}
	}

	// 状態：交易商人クエストクリアセリフ終了待ち
	private void StmEnterTraderQuestClearSerifCloseWait()
	{
		// Lifts the mask so the player can close the clear speech popup.
		tutorialMask.SetActive(false);
	}

	private void StmUpdateTraderQuestClearSerifCloseWait()
	{
		if (m_active_popup_serif == null)
		{
			tutorialMask.SetActive(true);
			stm.ChangeState(eState.FINISH);
			UITutorialManager.controllerDestroyFlag = true;
		}
	}

	// OKボタンを取得する
	private UIButton InitTapTraderQuestClearWait()
	{
		PopupTownQuestConfirmation town_shop = SceneManager.Search().GetComponentInChildren<PopupTownQuestConfirmation>();
		if (town_shop == null)
		{
			endFlag = true;
			Debug.Log("PopupTownQuestConfirmationが見つからなかった\n");
			return null;
		}

		// The OK button is found by its path under the confirmation popup. If either lookup fails,
		// endFlag is set and no button is returned.
		Transform button_transform = town_shop.transform.FindChild("TransformObject/Button/Ok");
		if (button_transform == null)
		{
			endFlag = true;
			Debug.Log("TransformObject/Button/Okが見つからなかった\n");
			return null;
		}

		UIButton button = button_transform.gameObject.GetComponent<UIButton>();
		// A tap on OK reuses the same flag as the trader tap.
		button.onClick.Add(new EventDelegate(() => OnTap()));

		// This reset is needed because the trader tap left the flag true; without it, the clear
		// step would finish at its first update.
		m_tap_flag = false;

		return button;
	}

	public void OnTap()
	{
		m_tap_flag = true;
	}

	// シーン内の町ユニットから倉庫などを探す
	private void SetBuildingUnit()
	{
		foreach (TownUnitBase town_unit in TownUnitManager.instance.townUnits)
		{
			// Only units whose start point begins with the marker prefix stand for buildings.
			if (!town_unit.unitAction.start_point.StartsWith(BUILDING_LINK_KEY_WORD))
			{
				continue;
			}

			// マーカー名は Unit_Position_MB  +  (建物ID)
			int building_id = int.Parse(town_unit.unitAction.start_point.Substring(BUILDING_LINK_KEY_WORD.Length, 3));

			// 対応している建物のIDを見つける
			TownBuilding town_building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find(building => building.id == building_id);
			// Markers whose id has no entry in the static building table are skipped.
			if (town_building == null)
			{
				continue;
			}

			// その建物のタイプを元に、町ユニットを格納していく
			switch (town_building.type)
			{
				case eBuildingType.ITEMBOX_JUNIOR:
					m_storage_material_unit = town_unit;
					break;
				case eBuildingType.CREATE_MATERIAL:
					// Creation buildings are told apart by id: 1 fills m_create_air_unit and 2
					// fills m_create_material_unit, and other ids are ignored. For every type, a
					// later match overwrites an earlier one.
					if (town_building.id == 1)
					{
						m_create_air_unit = town_unit.GetComponent<TownUnitBuilding>();
					}
					else if (town_building.id == 2)
					{
						m_create_material_unit = town_unit.GetComponent<TownUnitBuilding>();
					}
					break;
				case eBuildingType.ITEMBOX:
					m_storage_warehouse_unit = town_unit;
					break;
				case eBuildingType.EXCHANGE:
					m_trader_unit = town_unit;
					break;
			}
		}
	}

	private void HideTownUnits()
	{
		// 非表示にしない建物の名簿
		List<TownUnitBase> non_unit_list = new List<TownUnitBase>();
		non_unit_list.Add(m_create_air_unit);
		non_unit_list.Add(m_create_material_unit);
		non_unit_list.Add(m_storage_material_unit);
		non_unit_list.Add(m_storage_warehouse_unit);
		non_unit_list.Add(m_trader_unit);

		// 受領したクエストNPCがいればそれを名簿に加える
		foreach (UserTownQuest active_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests)
		{
			// Find returns null when no NPC unit matches a quest's npc_id.
			TownUnitBase quest_npc_unit = TownUnitManager.instance.townUnits.Find(town_unit => town_unit.unitType == eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id);
			non_unit_list.Add(quest_npc_unit);
		}

		// 名簿に登録してないユニットをすべて非表示にする
		foreach (TownUnitBase town_unit in TownUnitManager.instance.townUnits)
		{
			// Any unit not in the keep list is deactivated, quest NPCs included only when they
			// matched a user quest.
			if (non_unit_list.Contains(town_unit))
			{
				continue;
			}

			town_unit.gameObject.SetActive(false);
		}
	}

	// 交易商人へフォーカスを向ける
	private void FoucsTradeUnit(TownUnitBase _unit, bool _is_tap)
	{
		// 三角矢印の位置
		BoxCollider box_collider = _unit.GetComponent<BoxCollider>();
		// Like the warehouse focus, this height is added to the unit's own y position.
		float pos_offset_y = 90.0f * _unit.transform.lossyScale.y * TownCamera.orthographicSize;
		Vector2 arrow_pos_world = new Vector2(_unit.transform.position.x, _unit.transform.position.y + pos_offset_y);

		// ユニットをフォーカスする
		Vector2 pinpoint_size = box_collider.size;
		// The highlight size is the collider's x and y size; its z is dropped in the conversion to
		// Vector2. Passing _is_tap decides whether the highlight expects a tap.
		tutorialAttention.SetUpByWorldPos(arrow_pos_world, pinpoint_size, _is_tap, false, false);
		tutorialAttention.SetPositionZ(-tutorialCamera.transform.localPosition.z);
	}

	private void DestroyUnitMedalNavi()
	{
		// Turns off the medal button for the length of the tutorial.
		TownManager.instance.SetEnableMedalButton(false);
	}
}
