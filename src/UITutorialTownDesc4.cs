/*
 * Runs the town trading tutorial as a state machine, with Run advancing it once per call. Init
 * finds the building units, hides unrelated units when resuming, and caches the town UI camera.
 * Each state's enter method sets up the serif text, a highlight frame and the mask. Its update
 * method then waits for a timer, a finished serif or a tap flag before it changes state. OnTap and
 * OnTapForTownUnit raise those flags; they are registered on town units, the trade board and UI
 * buttons, and are cleared on the way into the waits that read them. The state's integer value is
 * reported as the page number, and the last serif sets the controller destroy flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITutorialTownDesc4 : UITutorialController
{
	/// <summary>
	/// Text key passed to every serif call; the numeric argument beside it differs per step, from
	/// 340 up to 410 in steps of 10.
	/// </summary>
	const string TUTORIAL_TEXT_KEY = "TownDesc1";
	/// <summary>
	/// Prefix of a unit's start point that links it to a building; SetBuildingUnit reads the three
	/// characters right after it as the building id.
	/// </summary>
	const string BUILDING_LINK_KEY_WORD = "Unit_Position_MB";

	StateMachine<eState> m_state_machine;
	/// <summary>
	/// Countdown in seconds shared by the timed states; each of their enter methods resets it, and
	/// the matching update subtracts Time.deltaTime until it reaches zero or below.
	/// </summary>
	float m_wait_time;
	/// <summary>
	/// Raised by OnTap; every tap-wait state advances when it is true, so it must be false as each
	/// such wait begins or that state would pass on its first frame.
	/// </summary>
	bool m_tap_flag;
	/// <summary>
	/// Raised by OnTapForTownUnit when the trader unit is touched; it only clears the frame and
	/// drops the mask and never changes state by itself.
	/// </summary>
	bool m_tap_flag_for_town_unit;
	/// <summary>
	/// Camera tagged BackCamera; UI button positions are projected through it to screen space and
	/// then through tutorialCamera back to world space, so the highlight frame lands over the
	/// button.
	/// </summary>
	Camera m_town_ui_camera;
	MemoriesHouse m_memories_house;

	TownBuildingExchangeItem m_trade_board;
	/// <summary>
	/// Filled by SetBuildingUnit from building type and id; HideTownUnits keeps these units
	/// visible, and the trader unit anchors both building highlights.
	/// </summary>
	TownUnitBase m_storage_material_unit;
	TownUnitBuilding m_create_material_unit;
	TownUnitBuilding m_create_air_unit;
	TownUnitBase m_storage_warehouse_unit;
	TownUnitBase m_trader_unit;
	TownShipController m_trader_ship_contorller;

	/// <summary>
	/// True when the manager's previous tutorial flag is NONE; unrelated town units are then
	/// hidden, and the first state waits 1.5 s instead of passing on its first update.
	/// </summary>
	bool m_is_resume_tutorial;

	/// <summary>
	/// Members are ordered steps whose integers serve as page numbers, so FINISH (17) is the last
	/// page, and inserting or reordering members shifts every page number.
	/// </summary>
	enum eState:int
	{
		RESUME_INIT = 0,
		TRADER_SPAWN_WAIT,
		TRADER_TRIAL_NAVI_SERIF,
		TAP_TRADER_TRIAL_WAIT,
		TRADER_TRIAL_POPUP_OPEN_WAIT,
		TRADER_DESC1,
		TRADER_DESC2,
		TRADER_DESC3,
		TAP_TRADER_TRIAL_GOODS_WAIT,
		TAP_TRADER_TRIAL_SUBMIT_WAIT,
		TRADE_EFFECT_START_SERIF,
		TRADER_SHIP_COMEBACK_WAIT,
		TRADER_SHIP_COMEBACK_SERIF,
		TAP_TRADE_ITEM_WAIT,
		TRADE_FINISH_POPUP_OPEN_WAIT,
		TAP_TRADE_FINISH_POPUP_CLOSE_WAIT,
		TRADE_FINISH_SERIF,
		FINISH,
	}


	/// <summary>
	/// Builds the machine on first access, starting in RESUME_INIT, and registers an update and an
	/// enter handler for each state; FINISH registers none.
	/// </summary>
	StateMachine<eState> stm
	{
		get 
		{ 
			if (m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>(eState.RESUME_INIT);
				m_state_machine.Add(eState.RESUME_INIT, StmUpdateResumeInit, null, null, StmEnterResumeInit);
				m_state_machine.Add(eState.TRADER_SPAWN_WAIT, StmUpdateTraderSpawnWait, null, null, StmEnterTraderSpawnWait);
				m_state_machine.Add(eState.TRADER_TRIAL_NAVI_SERIF, StmUpdateTraderTrialNaviSerif, null, null, StmEnterTraderTrialNaviSerif);
				m_state_machine.Add(eState.TAP_TRADER_TRIAL_WAIT, StmUpdateTapTraderTrialWait, null, null, StmEnterTapTraderTrialWait);
				m_state_machine.Add(eState.TRADER_TRIAL_POPUP_OPEN_WAIT, StmUpdateTraderTrialPopupOpenWait, null, null, StmEnterTraderTrialPopupOpenWait);
				m_state_machine.Add(eState.TRADER_DESC1, StmUpdateTraderDesc1, null, null, StmEnterTraderDesc1);
				m_state_machine.Add(eState.TRADER_DESC2, StmUpdateTraderDesc2, null, null, StmEnterTraderDesc2);
				m_state_machine.Add(eState.TRADER_DESC3, StmUpdateTraderDesc3, null, null, StmEnterTraderDesc3);
				m_state_machine.Add(eState.TAP_TRADER_TRIAL_GOODS_WAIT, StmUpdateTapTraderTrialGoodsWait, null, null, StmEnterTapTraderTrialGoodsWait);
				m_state_machine.Add(eState.TAP_TRADER_TRIAL_SUBMIT_WAIT, StmUpdateTapTraderTrialSubmitWait, null, null, StmEnterTapTraderTrialSubmitWait);
				m_state_machine.Add(eState.TRADE_EFFECT_START_SERIF, StmUpdateTradeEffectStartSerif, null, null, StmEnterTradeEffectStartSerif);
				m_state_machine.Add(eState.TRADER_SHIP_COMEBACK_WAIT, StmUpdateTraderShipComebackWait, null, null, StmEnterTraderShipComebackWait);
				m_state_machine.Add(eState.TRADER_SHIP_COMEBACK_SERIF, StmUpdateTraderShipComebackSerif, null, null, StmEnterTraderShipComebackSerif);
				m_state_machine.Add(eState.TAP_TRADE_ITEM_WAIT, StmUpdateTapTradeItemWait, null, null, StmEnterTapTradeItemWait);
				m_state_machine.Add(eState.TRADE_FINISH_POPUP_OPEN_WAIT, StmUpdateTradeFinishPopupOpenWait, null, null, StmEnterTradeFinishPopupOpenWait);
				m_state_machine.Add(eState.TAP_TRADE_FINISH_POPUP_CLOSE_WAIT, StmUpdateTradeFinishPopupCloseWait, null, null, StmEnterTradeFinishPopupCloseWait);
				m_state_machine.Add(eState.TRADE_FINISH_SERIF, StmUpdateTradeFinishSerif, null, null, StmEnterTradeFinishSerif);
				m_state_machine.Add(eState.FINISH, null, null, null, null, null);
			}
			return m_state_machine; 
		}
	}

	/// <summary>
	/// SetBuildingUnit must run before HideTownUnits, because the building references it fills are
	/// the units HideTownUnits keeps active.
	/// </summary>
	public override void Init(int _quest_id)
	{
		base.Init(_quest_id);
		tutorialMask.SetActive(true);

		m_is_resume_tutorial = (uiTutorialManager.preTutorialFlag == Tutorial.eFlags.NONE);

		SetBuildingUnit();

		if (m_is_resume_tutorial) {
			HideTownUnits();
		}
		DestroyUnitMedalNavi();

		m_town_ui_camera = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>();

		m_memories_house = SceneManager.Search().GetComponentInChildren<MemoriesHouse>();
		// A disabled BoxCollider takes no raycast hits, so the memories house stops receiving
		// touches for the tutorial's duration.
		m_memories_house.GetComponent<BoxCollider>().enabled = false;

		// Lowered here and raised again only when the final serif finishes.
		UITutorialManager.controllerDestroyFlag = false;
	}

	public override void Run()
	{
		// The serif runs before the state update, so the isFinish checks in the updates see this
		// frame's serif progress.
		tutorialSerif.Run();
		stm.ExecUpdate();
    }

    //! 現在のページ数
    public override int GetCurrentPage()
    {
        return (int)stm.stateCur;
    }

	//! 最後のページ数
	public override int GetLastPage()
	{
		return (int)eState.FINISH;
	}

	void StmEnterResumeInit()
	{
		// Town touches are blocked and the camera is moved to the town area whose id is 3 before
		// the opening wait starts.
		TownUtility.canTouchForTutorial = false;
		tutorialMask.SetActive(true);

		var local_town_area = GlobalObject.Instance.serverTownStaticChache.town_areas.Find(ta => ta.id == 3);
		TownCamera.instance.SetCameraPos(local_town_area.position, false);

		m_wait_time = 1.5f;
	}

	void StmUpdateResumeInit()
	{
		// Example: on a resume at 60 frames per second, the 1.5 s timer runs out after about 90
		// updates.
		m_wait_time -= Time.deltaTime;

		//--- チュートリアル初回はすぐ通過する
		if (!m_is_resume_tutorial || m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TRADER_SPAWN_WAIT, false);
		}
	}

	void StmEnterTraderSpawnWait()
	{
		// Two-second pause before the first serif of this tutorial.
		m_wait_time = 2.0f;
	}

	void StmUpdateTraderSpawnWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TRADER_TRIAL_NAVI_SERIF, false);
		}
	}

	void StmEnterTraderTrialNaviSerif()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 340, TUTORIAL_SERIF_POS_Y);
	}
	void StmUpdateTraderTrialNaviSerif()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TAP_TRADER_TRIAL_WAIT, false);
		}
	}

	void StmEnterTapTraderTrialWait()
	{
		// Touch is allowed but camera movement is not, so the highlighted trader building stays
		// where the frame is placed.
		TownUtility.canTouchForTutorial = true;
		TownUtility.canMoveCameraForTutorial = false;

		m_tap_flag = false;
		m_tap_flag_for_town_unit = false;

		// Re-reads the building units so the trader unit used just below for the touch delegate
		// and the frame position is current.
		SetBuildingUnit();
		m_trader_unit.AddDelegateForOnTouchEvent(OnTapForTownUnit);

		//--- 施設にアタッチメントを置く
		float camera_scale = TownCamera.orthographicSize;
		// Offsets and frame size scale with the orthographic size; e.g. a size of 2 and a lossy
		// scale of 0.01 give an offset of (-2.8, 1.8) from the unit and a frame of (800, 480).
		float offset_x = -140.0f * m_trader_unit.transform.lossyScale.x * camera_scale;
		float offset_y = 90.0f * m_trader_unit.transform.lossyScale.y * camera_scale;
		Vector2 tutorialAttentionPos = new Vector2(m_trader_unit.transform.position.x + offset_x, m_trader_unit.transform.position.y + offset_y);
		Vector2 tutorialAttentionScale = new Vector2(400.0f * camera_scale, 240.0f * camera_scale);
		tutorialAttention.SetUpByWorldPos(tutorialAttentionPos, tutorialAttentionScale, _disp_tap:true);
		// Puts the frame at the negated z of the tutorial camera's local position.
		tutorialAttention.SetPositionZ(-tutorialCamera.transform.localPosition.z);
		m_trade_board = SceneManager.Search().GetComponentInChildren<TownBuildingExchangeItem>();
		m_trade_board.AddDelegateForOnTouchEvent(OnTap);
	}

	void StmUpdateTapTraderTrialWait()
	{
		// A trader-unit touch only clears the frame and drops the mask. The board tap then
		// restores the mask and advances. Both checks run every frame, so a board tap on its own
		// also advances.
		if (m_tap_flag_for_town_unit) {
			tutorialAttention.Clear();
			tutorialMask.SetActive(false);
		}

		if (m_tap_flag) {
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			stm.ChangeState(eState.TRADER_TRIAL_POPUP_OPEN_WAIT, false);
			TapJoyHelper.TrackEvent("TownTutorial",UITutorialManager.currentTutorialFlag.ToString(),"ボードタップ");
		}
    }

	void StmEnterTraderTrialPopupOpenWait()
	{
		tutorialMask.SetActive(true);
		// One-second pause for the exchange board popup before its explanations start.
		m_wait_time = 1.0f;
	}

	void StmUpdateTraderTrialPopupOpenWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TRADER_DESC1, false);
		}
    }

	void StmEnterTraderDesc1()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 350, TUTORIAL_SERIF_POS_Y);
	}
	void StmUpdateTraderDesc1()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TRADER_DESC2, false);
        }
    }

	void StmEnterTraderDesc2()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 360, TUTORIAL_SERIF_POS_Y);

		// Highlights the board's TrashBox button without a tap mark while the serif plays; the
		// update clears the frame when the serif finishes.
		GameObject townFacilityUI = GameObject.FindWithTag("TownFacilityUI");
		Transform tutorial_target_item = townFacilityUI.transform.FindChild("ExchangeBoard(Clone)/Footer/Button/TrashBox");
		Vector3 tutorial_attention_world_pos = m_town_ui_camera.WorldToScreenPoint(tutorial_target_item.position);
		Vector3 tmp = tutorialCamera.ScreenToWorldPoint(tutorial_attention_world_pos);
		tutorialAttention.SetPositionZ(0.0f);
		tutorialAttention.SetUpByWorldPos(new Vector2(tmp.x, tmp.y), new Vector2(150.0f, 150.0f));
	}

	void StmUpdateTraderDesc2()
	{
		if (tutorialSerif.isFinish) {
			tutorialAttention.Clear();
			stm.ChangeState(eState.TRADER_DESC3, false);
        }
    }

	void StmEnterTraderDesc3()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 370, TUTORIAL_SERIF_POS_Y);
	}
	void StmUpdateTraderDesc3()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TAP_TRADER_TRIAL_GOODS_WAIT, false);
        }
    }

	void StmEnterTapTraderTrialGoodsWait()
	{
		TownUtility.canTouchForTutorial = false;

		// The helper resets m_tap_flag, which is still true from the board tap; without that reset
		// this state would advance on its first frame.
		UIButton target_button = InitTapTraderTrialGoodsWait();
		Vector3 tutorial_attention_world_pos = m_town_ui_camera.WorldToScreenPoint(target_button.transform.position);
		Vector3 tmp = tutorialCamera.ScreenToWorldPoint(tutorial_attention_world_pos);
		tutorialAttention.SetPositionZ(0.0f);
		tutorialAttention.SetUpByWorldPos(new Vector2(tmp.x, tmp.y), new Vector2(200.0f, 200.0f), _disp_tap:true);
		// The mask is dropped only after the frame is placed, so the highlighted item button can
		// be tapped.
		tutorialMask.SetActive(false);
	}

	void StmUpdateTapTraderTrialGoodsWait()
	{
		if (m_tap_flag) {
			tutorialMask.SetActive(true);
			tutorialAttention.Clear();
			stm.ChangeState(eState.TAP_TRADER_TRIAL_SUBMIT_WAIT, false);
		}
	}

	void StmEnterTapTraderTrialSubmitWait()
	{
		TownUtility.canTouchForTutorial = false;

		tutorialMask.SetActive(false);

		// The helper resets m_tap_flag again after the item tap and adds OnTap to the Trade
		// button.
		UIButton target_button = InitTapTraderTrialSubmitWait();
		Vector3 tutorial_attention_world_pos = m_town_ui_camera.WorldToScreenPoint(target_button.transform.position);
		Vector3 tmp = tutorialCamera.ScreenToWorldPoint(tutorial_attention_world_pos);
		tutorialAttention.SetPositionZ(0.0f);
		tutorialAttention.SetUpByWorldPos(new Vector2(tmp.x, tmp.y), new Vector2(200.0f, 200.0f), _disp_tap:true);
	}

	void StmUpdateTapTraderTrialSubmitWait()
	{
		if (m_tap_flag) {
			// endFlag is raised as soon as the trade is submitted, before the remaining serifs and
			// the ship's return.
			endFlag = true;
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			stm.ChangeState(eState.TRADE_EFFECT_START_SERIF, false);
			TapJoyHelper.TrackEvent("TownTutorial",UITutorialManager.currentTutorialFlag.ToString(),"取引成立");
		}
	}

	void StmEnterTradeEffectStartSerif()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 380, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateTradeEffectStartSerif()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TRADER_SHIP_COMEBACK_WAIT, false);
		}
	}

	void StmEnterTraderShipComebackWait()
	{
		// Shows serif 390 with the auto-next variant and a 2.0 value, then looks up the ship
		// object named ship10 and its Animation child, which the update follows.
		tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY, 390, 2.0f, false, TUTORIAL_SERIF_POS_Y);

		//--- タウンシップのほうこうかえ
		GameObject obj = TownFieldManager.instance.GetAdditionalObject("ship10");
		if (obj != null)
		{
			m_trader_ship_contorller = obj.GetComponent<TownShipController>();
			childObj = m_trader_ship_contorller.gameObject.transform.FindChild("Animation").gameObject;
		}
	}

	GameObject childObj = null;
	Vector2 view;

	void StmUpdateTraderShipComebackWait()
	{
		// Viewport x below -0.4 means the child is more than 40% of the view width past the left
		// edge (e.g. -0.5). On every frame that holds, the ship is asked to enter its Back phase.
		view = (Vector2)TownCamera.WorldToViewportPoint(childObj.transform.position);
		if (view.x < -0.4f)
		{
			//船がタウンエリア外に出るタイミング
			//近づく挙動
			m_trader_ship_contorller.ChangeState(TownShipController.ePhase.Back);
		}

		//--- 交易船がチュートリアルに影響しない場所に帰還したか
		if (m_trader_ship_contorller.isPhaseEnd) {
			// The auto-advancing serif is cleared here so that it cannot remain on screen when the
			// next serif starts.
			tutorialSerif.Clear();
			stm.ChangeState(eState.TRADER_SHIP_COMEBACK_SERIF, false);
		}
	}

	void StmEnterTraderShipComebackSerif()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 400, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateTraderShipComebackSerif()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TAP_TRADE_ITEM_WAIT, false);
			TapJoyHelper.TrackEvent("TownTutorial",UITutorialManager.currentTutorialFlag.ToString(),"交易船帰還");
		}
	}

	void StmEnterTapTradeItemWait()
	{
		// Repeats the trader highlight of TAP_TRADER_TRIAL_WAIT, and both flags are reset because
		// m_tap_flag is still true from the trade submit tap.
		TownUtility.canTouchForTutorial = true;
		TownUtility.canMoveCameraForTutorial = false;

		m_tap_flag = false;
		m_tap_flag_for_town_unit = false;

		m_trader_unit.AddDelegateForOnTouchEvent(OnTapForTownUnit);

		//--- 施設にアタッチメントを置く
		float camera_scale = TownCamera.orthographicSize;
		float offset_x = -140.0f * m_trader_unit.transform.lossyScale.x * camera_scale;
		float offset_y = 90.0f * m_trader_unit.transform.lossyScale.y * camera_scale;
		Vector2 tutorialAttentionPos = new Vector2(m_trader_unit.transform.position.x + offset_x, m_trader_unit.transform.position.y + offset_y);
		Vector2 tutorialAttentionScale = new Vector2(400.0f * camera_scale, 240.0f * camera_scale);
		tutorialAttention.SetUpByWorldPos(tutorialAttentionPos, tutorialAttentionScale, _disp_tap:true);
		tutorialAttention.SetPositionZ(-tutorialCamera.transform.localPosition.z);
		m_trade_board = SceneManager.Search().GetComponentInChildren<TownBuildingExchangeItem>();
		m_trade_board.AddDelegateForOnTouchEvent(OnTap);
	}

	void StmUpdateTapTradeItemWait()
	{
		if (m_tap_flag_for_town_unit) {
			tutorialAttention.Clear();
			tutorialMask.SetActive(false);
		}

		if (m_tap_flag) {
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			// Town touches are blocked again once the board is tapped, for the rest of the
			// tutorial.
			TownUtility.canTouchForTutorial = false;
			stm.ChangeState(eState.TRADE_FINISH_POPUP_OPEN_WAIT, false);
		}
	}

	void StmEnterTradeFinishPopupOpenWait()
	{
		m_wait_time = 2f;
	}

	void StmUpdateTradeFinishPopupOpenWait()
	{
		// The countdown is held until a PopupCommonRewardRecieve exists under the scene, so the 2
		// s wait starts only once that popup is present.
		if( SceneManager.Search().
			GetComponentInChildren<PopupCommonRewardRecieve>() == null ) return;
					
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TAP_TRADE_FINISH_POPUP_CLOSE_WAIT, false);

		}
	}

	void StmEnterTradeFinishPopupCloseWait()
	{
		// The close button comes from the active PopupTownRewardRecieve, and the frame is 200 by
		// 100 to match a wide button.
		UIButton target_button = InitTradeFinishPopupCloseWait();
		Vector3 tutorial_attention_world_pos = m_town_ui_camera.WorldToScreenPoint(target_button.transform.position);
		Vector3 tmp = tutorialCamera.ScreenToWorldPoint(tutorial_attention_world_pos);
		tutorialAttention.SetPositionZ(0.0f); //--- 距離が近くてスケールがおかしくなる
		tutorialAttention.SetUpByWorldPos(new Vector2(tmp.x, tmp.y), new Vector2(200.0f, 100.0f), _disp_tap:true);
		tutorialMask.SetActive(false);
	}

	void StmUpdateTradeFinishPopupCloseWait()
	{
		if (m_tap_flag) {
			tutorialMask.SetActive(true);
			tutorialAttention.Clear();
			stm.ChangeState(eState.TRADE_FINISH_SERIF, false);
		}
	}

	void StmEnterTradeFinishSerif()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 410, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateTradeFinishSerif()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.FINISH, false);
			// Raised once the final serif finishes, right after the machine enters FINISH.
			UITutorialManager.controllerDestroyFlag = true;
			TapJoyHelper.TrackEvent("TownTutorial",UITutorialManager.currentTutorialFlag.ToString(),"取引完了");
        }
    }

	/// <summary>
	/// Finds the first item button on the exchange board by a fixed path. A missing tag or path
	/// sets endFlag, logs and returns null. On success it clears the icon's long-press handler,
	/// adds OnTap to the click list and resets m_tap_flag.
	/// </summary>
	UIButton InitTapTraderTrialGoodsWait()
	{
		GameObject townFacilityUI = GameObject.FindWithTag("TownFacilityUI");
		if (townFacilityUI == null) {
			endFlag = true;
			Debug.Log("TownFacilityUIタグが見つからなかった\n");
			return null;
		}
		Transform tutorial_target_item = townFacilityUI.transform.FindChild("ExchangeBoard(Clone)/TransformObject/ItemList/Grid/Item1/On/Attach/1");
		if (tutorial_target_item == null) {
			endFlag = true;
			Debug.Log("ExchangeBoard(Clone)/TransformObject/ItemList/Grid/Item1/On/Attach/1が見つからなかった\n");
			return null;
		}

		UIButton target_button = tutorial_target_item.gameObject.GetComponent<UIButton>();
		IconItem icon_item = target_button.GetComponent<IconItem>();
		icon_item.SetLongPress(null);
		target_button.onClick.Add(new EventDelegate(() => { OnTap(); }));
		m_tap_flag = false;

		return target_button;
	}

	/// <summary>
	/// Same lookup for the board's Trade button; on success only OnTap is added and m_tap_flag
	/// reset.
	/// </summary>
	UIButton InitTapTraderTrialSubmitWait()
	{
		GameObject townFacilityUI = GameObject.FindWithTag("TownFacilityUI");
		if (townFacilityUI == null) {
			endFlag = true;
			Debug.Log("TownFacilityUIタグが見つからなかった\n");
			return null;
		}
		Transform tutorial_target_item = townFacilityUI.transform.FindChild("ExchangeBoard(Clone)/Footer/Button/Trade");
		if (tutorial_target_item == null) {
			endFlag = true;
			Debug.Log("ExchangeBoard(Clone)/Footer/Button/Tradeが見つからなかった\n");
			return null;
		}

		UIButton target_button = tutorial_target_item.gameObject.GetComponent<UIButton>();
		target_button.onClick.Add(new EventDelegate(() => { OnTap(); }));
		m_tap_flag = false;

		return target_button;
	}

	/// <summary>
	/// Prefers the normal button when its object is active; otherwise it takes the overflow button
	/// whenever that reference is set, without checking whether it is active. If neither applies,
	/// it sets endFlag and returns null.
	/// </summary>
	UIButton InitTradeFinishPopupCloseWait()
	{
		PopupTownRewardRecieve target_popup = PopupListManager.instance.activePopup as PopupTownRewardRecieve;
		if (target_popup == null) {
			endFlag = true;
			Debug.Log("PopupTownRewardRecieveが見つからなかった\n");
			return null;
		}

		if (target_popup.normal_button.activeSelf) {
			target_popup.normal_button.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(() => { OnTap(); }));
			m_tap_flag = false;
			return target_popup.normal_button.GetComponentInChildren<UIButton>();
		} else if (target_popup.overflow_button) {
			target_popup.overflow_button.GetComponentInChildren<UIButton>().onClick.Add(new EventDelegate(() => { OnTap(); }));
			m_tap_flag = false;
			return target_popup.overflow_button.GetComponentInChildren<UIButton>();
		}

		endFlag = true;
		Debug.Log("ボタンが見つからなかった\n");
		return null;
	}

	public void OnTap()
	{
		m_tap_flag = true;
	}

	public void OnTapForTownUnit()
	{
		m_tap_flag_for_town_unit = true;
	}

	/// <summary>
	/// Scans every town unit whose start point begins with the link prefix and assigns it by the
	/// type of the matching building. Units whose id matches no cached building are skipped, and a
	/// later match overwrites an earlier one.
	/// </summary>
	void SetBuildingUnit()
	{
		foreach (var unit in TownUnitManager.instance.townUnits) {
			if (!unit.unitAction.start_point.StartsWith(BUILDING_LINK_KEY_WORD)) {
				continue;
			}

			// Example: a start point of Unit_Position_MB012 gives building id 12; fewer than three
			// characters after the prefix, or non-digits, make Substring or int.Parse throw.
			int building_id = int.Parse(unit.unitAction.start_point.Substring(BUILDING_LINK_KEY_WORD.Length, 3));
			var building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find(town_building => town_building.id == building_id);
			if (building == null) {
				continue;
			}

			switch (building.type) {
			case GameClass.eBuildingType.ITEMBOX_JUNIOR:
				m_storage_material_unit = unit;
				break;
			case GameClass.eBuildingType.CREATE_MATERIAL:
				// Only CREATE_MATERIAL buildings with id 1 or 2 are kept; any other id of that
				// type is ignored.
				switch (building.id) {
				case 1:
					m_create_air_unit = unit.GetComponent<TownUnitBuilding>();
					break;
				case 2:
					m_create_material_unit = unit.GetComponent<TownUnitBuilding>();
					break;
				}
				break;
			case GameClass.eBuildingType.ITEMBOX:
				m_storage_warehouse_unit = unit;
				break;
			case GameClass.eBuildingType.EXCHANGE:
				m_trader_unit = unit;
				break;
			}
		}
	}

	//--- タウンユニットを強制的に非アクティブにする
	void HideTownUnits()
	{
		//--- 表示対象
		var active_town_unit_list = new List<TownUnitBase>();

		//--- 施設は強制的に表示
		active_town_unit_list.Add(m_create_air_unit);
		active_town_unit_list.Add(m_create_material_unit);
		active_town_unit_list.Add(m_storage_material_unit);
		active_town_unit_list.Add(m_storage_warehouse_unit);
		active_town_unit_list.Add(m_trader_unit);

		//--- 依頼NPCは強制的に表示
		foreach (var active_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests) {
			// Find returns null when no NPC unit has the quest's npc_id; such a null entry matches
			// no unit in the loop below.
			var active_town_unit = TownUnitManager.instance.townUnits.Find(town_unit => town_unit.unitType == GameClass.eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id);
			active_town_unit_list.Add(active_town_unit);
		}

		// Every unit not in the keep list is deactivated, and nothing in this class reactivates
		// them.
		foreach (var town_unit in TownUnitManager.instance.townUnits) {
			if (active_town_unit_list.Contains(town_unit) ) {
				continue;
			}

			town_unit.gameObject.SetActive(false);
		}
	}


	void DestroyUnitMedalNavi()
	{
		//--- アビリティアップお知らせのOFF
		TownManager.instance.SetEnableMedalButton(false);
	}
}
