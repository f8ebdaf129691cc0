/*
 * Runs a scripted town tutorial as a state machine. Init finds the town manager and links the
 * tutorial NPCs to their buildings by parsing each unit's start_point. It then hides every other
 * unit, disables competing touch targets and places the four key units at fixed positions. Each
 * frame, Run advances the speech bubble and then the current state: numbered lines of the
 * TownDesc1 text play in order, the screen fades to re-resolve units, the player must tap the air
 * generator, and a material panel is highlighted. Timed states share m_wait_time, and tap
 * callbacks report through two flags polled by update handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class UITutorialTownDesc1 : UITutorialController
{
	/// <summary>
	/// Text key passed to every tutorialSerif.Setup call; the second argument picks the line within
	/// it, here 10 through 230 in steps of 10.
	/// </summary>
	private const string TUTORIAL_TEXT_KEY = "TownDesc1";
	// NPCの建造物の目印につける文字列.自治広場情報とExcelに記載のstart_pointの一致具合を調べるのに利用する
	private const string BUILDING_LINK_KEY_WORD = "Unit_Position_MB";

	// 起動するステートの列挙
	private enum eState
	{
		// 起動直後拠点内の演出中まち
		TOWN_START_WAIT1 = 0,

		// 起動直後拠点内の演出中まち
		TOWN_START_WAIT2,

		// 起動直後拠点内で1つ目の吹き出し表示中
		TOWN_START_SERIF1,

		// 起動直後拠点内の演出中まち
		TOWN_START_EFFECT_WAIT,

		// 起動直後拠点内で2つ目の吹き出し表示中
		TOWN_START_SERIF2,

		// 起動直後拠点内で3つ目の吹き出し表示中
		TOWN_START_SERIF3,

		// 起動直後拠点内で4つ目の吹き出し表示中
		TOWN_START_SERIF4,

		// 起動直後拠点内で5つ目の吹き出し表示中
		TOWN_START_SERIF5,

		// 起動直後拠点内で6つ目の吹き出し表示中
		TOWN_START_SERIF6,

		// 起動直後拠点内で7つ目の吹き出し表示中
		TOWN_START_SERIF7,

		// 起動直後拠点内で8つ目の吹き出し表示中
		TOWN_START_SERIF8,

		// 起動直後拠点内で9つ目の吹き出し表示中
		TOWN_START_SERIF9,

		// 起動直後拠点内で10つ目の吹き出し表示中
		TOWN_START_SERIF10,

		// 起動直後拠点内で11つ目の吹き出し表示中
		TOWN_START_SERIF11,

		// 起動直後拠点内で12つ目の吹き出し表示中
		TOWN_START_SERIF12,

		// 起動直後拠点内で13つ目の吹き出し表示中
		TOWN_START_SERIF13,

		// 起動直後拠点内で14つ目の吹き出し表示中
		TOWN_START_SERIF14,

		// 起動直後拠点内で15つ目の吹き出し表示中
		TOWN_START_SERIF15,

		// 起動直後拠点内で16つ目の吹き出し表示中
		TOWN_START_SERIF16,

		// 起動直後拠点内で17つ目の吹き出し表示中
		TOWN_START_SERIF17,

		// フェードアウト
		TOWN_FADE_OUT,

		// NPCの位置の変更
		UNIT_SET_REPOSITION,

		// フェードイン
		TOWN_FADE_IN,

		// エア獲得時にナビで声をかける吹き出し表示中
		GET_AIR_NAVI_SERIF,

		// エア獲得時にプレイヤーのリアクション待ち
		GET_AIR_WAIT,

		// エア獲得時にプレイヤーがリアクションした後の演出待ち
		GET_AIR_EFFECT_WAIT,

		// エア獲得後の倉庫の説明(吹き出し1つ目)
		ASSET_STORAGE_DESC1,

		// エア獲得後の倉庫の説明(吹き出し2つ目)
		ASSET_STORAGE_DESC2,

		// エア獲得後の倉庫の説明(吹き出し3つ目)
		ASSET_STORAGE_DESC3,

		// エア獲得後の倉庫の説明(吹き出し4つ目)
		ASSET_STORAGE_DESC4,

		// エア獲得後の倉庫の説明(吹き出し5つ目)
		ASSET_STORAGE_DESC5,

		// 終了
		FINISH,
	}

	// プロパティ ---------------------------------------------------------

	// ステートマシンの管理
	private StateMachine<eState> m_state_machine;
	/// <summary>
	/// Built lazily on first access, so the first Run or GetCurrentPage call creates it already in
	/// TOWN_START_WAIT1. Each state registers an update handler and an enter handler; every update
	/// handler switches only to the next enum value, so the flow is strictly linear.
	/// </summary>
	private StateMachine<eState> stm {
		get {
			// まだ無かったら生成する
			if (m_state_machine == null) {
				m_state_machine = new StateMachine<eState>(eState.TOWN_START_WAIT1);
				m_state_machine.Add(eState.TOWN_START_WAIT1, StmUpdateTownStartWait1, null, null, StmEnterTownStartWait1);
				m_state_machine.Add(eState.TOWN_START_WAIT2, StmUpdateTownStartWait2, null, null, StmEnterTownStartWait2);
				m_state_machine.Add(eState.TOWN_START_SERIF1, StmUpdateTownStartSerif1, null, null, StmEnterTownStartSerif1);
				m_state_machine.Add(eState.TOWN_START_EFFECT_WAIT, StmUpdateTownStartEffectWait, null, null, StmEnterTownStartEffectWait);
				m_state_machine.Add(eState.TOWN_START_SERIF2, StmUpdateTownStartSerif2, null, null, StmEnterTownStartSerif2);
				m_state_machine.Add(eState.TOWN_START_SERIF3, StmUpdateTownStartSerif3, null, null, StmEnterTownStartSerif3);
				m_state_machine.Add(eState.TOWN_START_SERIF4, StmUpdateTownStartSerif4, null, null, StmEnterTownStartSerif4);
				m_state_machine.Add(eState.TOWN_START_SERIF5, StmUpdateTownStartSerif5, null, null, StmEnterTownStartSerif5);
				m_state_machine.Add(eState.TOWN_START_SERIF6, StmUpdateTownStartSerif6, null, null, StmEnterTownStartSerif6);
				m_state_machine.Add(eState.TOWN_START_SERIF7, StmUpdateTownStartSerif7, null, null, StmEnterTownStartSerif7);
				m_state_machine.Add(eState.TOWN_START_SERIF8, StmUpdateTownStartSerif8, null, null, StmEnterTownStartSerif8);
				m_state_machine.Add(eState.TOWN_START_SERIF9, StmUpdateTownStartSerif9, null, null, StmEnterTownStartSerif9);
				m_state_machine.Add(eState.TOWN_START_SERIF10, StmUpdateTownStartSerif10, null, null, StmEnterTownStartSerif10);
				m_state_machine.Add(eState.TOWN_START_SERIF11, StmUpdateTownStartSerif11, null, null, StmEnterTownStartSerif11);
				m_state_machine.Add(eState.TOWN_START_SERIF12, StmUpdateTownStartSerif12, null, null, StmEnterTownStartSerif12);
				m_state_machine.Add(eState.TOWN_START_SERIF13, StmUpdateTownStartSerif13, null, null, StmEnterTownStartSerif13);
				m_state_machine.Add(eState.TOWN_START_SERIF14, StmUpdateTownStartSerif14, null, null, StmEnterTownStartSerif14);
				m_state_machine.Add(eState.TOWN_START_SERIF15, StmUpdateTownStartSerif15, null, null, StmEnterTownStartSerif15);
				m_state_machine.Add(eState.TOWN_START_SERIF16, StmUpdateTownStartSerif16, null, null, StmEnterTownStartSerif16);
				m_state_machine.Add(eState.TOWN_START_SERIF17, StmUpdateTownStartSerif17, null, null, StmEnterTownStartSerif17);
				m_state_machine.Add(eState.TOWN_FADE_OUT, StmUpdateTownFadeOut, null, null, StmEnterTownFadeOut);
				m_state_machine.Add(eState.UNIT_SET_REPOSITION, StmUpdateUnitSetReposition, null, null, StmEnterUnitSetReposition);
				m_state_machine.Add(eState.TOWN_FADE_IN, StmUpdateTownFadeIn, null, null, StmEnterTownFadeIn);
				m_state_machine.Add(eState.GET_AIR_NAVI_SERIF, StmUpdateGetAirNaviSerif, null, null, StmEnterGetAirNaviSerif);
				m_state_machine.Add(eState.GET_AIR_WAIT, StmUpdateGetAirWait, null, null, StmEnterGetAirWait);
				m_state_machine.Add(eState.GET_AIR_EFFECT_WAIT, StmUpdateGetAirEffectWait, null, null, StmEnterGetAirEffectWait);
				m_state_machine.Add(eState.ASSET_STORAGE_DESC1, StmUpdateAssetStorageDesc1, null, null, StmEnterAssetStorageDesc1);
				m_state_machine.Add(eState.ASSET_STORAGE_DESC2, StmUpdateAssetStorageDesc2, null, null, StmEnterAssetStorageDesc2);
				m_state_machine.Add(eState.ASSET_STORAGE_DESC3, StmUpdateAssetStorageDesc3, null, null, StmEnterAssetStorageDesc3);
				m_state_machine.Add(eState.ASSET_STORAGE_DESC4, StmUpdateAssetStorageDesc4, null, null, StmEnterAssetStorageDesc4);
				m_state_machine.Add(eState.ASSET_STORAGE_DESC5, StmUpdateAssetStorageDesc5, null, null, StmEnterAssetStorageDesc5);
				// FINISH is registered with no handlers, so once it is reached ExecUpdate does
				// nothing further and GetCurrentPage equals GetLastPage.
				m_state_machine.Add(eState.FINISH);
			}
			return m_state_machine;
		}
	}

	// 暗転用パネル
	private TownBlinderPanel blinderPanel {
		get {
			// まだ無かったら取得する
			if (m_blinder_panel == null) {
				// Looked up once under the BackCamera-tagged object and then cached in
				// m_blinder_panel; only the two fade states touch it.
				m_blinder_panel = GameObject.FindWithTag("BackCamera").transform.GetComponentInChildren<TownBlinderPanel>();
			}
			return m_blinder_panel;
		}
	}

	// メンバー変数 -------------------------------------------------------

	private float m_wait_time;
	/// <summary>
	/// Used in two ways: in TOWN_START_SERIF11 it marks that the air unit's reaction has ended, and
	/// in GET_AIR_WAIT it is set by OnTap when the air building is touched.
	/// </summary>
	private bool m_tap_flag;
	/// <summary>
	/// Set by OnTapForTownUnit when the air generator's unit is touched during GET_AIR_WAIT.
	/// </summary>
	private bool m_tap_flag_for_town_unit;
	private TownManager m_town_manager;
	private Camera m_town_ui_camera;
	private MedalSearch m_medal_search;
	private MemoriesHouse m_memories_house;		//	回想館
	private TownBuildingCreateFlower m_create_air;
	/// <summary>
	/// This field and the four below it are assigned by SetBuildingUnit from the units' start_point
	/// links; a later matching unit overwrites an earlier one.
	/// </summary>
	private TownUnitBase m_storage_material_unit;
	private TownUnitBuilding m_create_material_unit;
	private TownUnitBuilding m_create_air_unit;
	private TownUnitBase m_storage_warehouse_unit;
	private TownUnitBase m_trader_unit;
	private TownBlinderPanel m_blinder_panel;

	// メソッド -----------------------------------------------------------

	// 初期化処理
	public override void Init(int _quest_id)
	{
		// Runs before anything else here, because tutorialMask and the other tutorial helpers used
		// below come from the base controller.
		base.Init(_quest_id);
		tutorialMask.SetActive(true);

		// マネージャー群の取得
		m_town_manager = SceneManager.Search().GetComponentInChildren<TownManager>();

		// 建築物と紐づいているユニットをセットする
		SetBuildingUnit();

		// チュートリアル中で使用しないユニットは非表示にする
		HideTownUnits();

		// SM1763-J発生時調査用
		DestroyUnitMedalNavi();

		// カメラ関係のセット
		m_town_ui_camera = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>();

		// 要素のセット
		m_memories_house = SceneManager.Search().GetComponentInChildren<MemoriesHouse>();
		m_create_air = SceneManager.Search().GetComponentInChildren<TownBuildingCreateFlower>();
		// 座標の変換
		{
			// These writes need SetBuildingUnit to have filled the unit fields first. They line
			// the units up for the opening talk: storage at x -250, air generator at -110,
			// material generator at 90 and warehouse at 230, with the warehouse also given Z 1950.
			m_create_air_unit.transformex.localPositionX = -110.0f;
			m_create_material_unit.transformex.localPositionX = 90.0f;
			m_create_material_unit.transformex.localPositionY = 25.0f;
			m_storage_material_unit.transformex.localPositionX = -250.0f;
			m_storage_material_unit.transformex.localPositionY = 25.0f;
			m_storage_warehouse_unit.transformex.localPositionX = 230.0f;
			m_storage_warehouse_unit.transformex.localPositionY = 25.0f;
			m_storage_warehouse_unit.transformex.localPositionZ = 1950.0f;
		}

		// 他の吹き出しは表示させない
		m_town_manager.isDispAttentionIcon = false;

		// ボタンを無効に
		m_memories_house.GetComponent<BoxCollider>().enabled = false;

		// 強制削除を無効
		UITutorialManager.controllerDestroyFlag = false;

		// 箱庭チュートリアル開始
		TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "箱庭チュートリアル開始", string.Empty);
	}

	/// <summary>
	/// The bubble is updated before the state machine, so the isFinish checks in the update
	/// handlers see this frame's result.
	/// </summary>
	public override void Run()
	{
		// 吹き出し関係
		tutorialSerif.Run();

		// ステートマシンの実行
		stm.ExecUpdate();
	}

	// 現在のページ取得
	public override int GetCurrentPage()
	{
		// The page is the enum ordinal of the current state; for example, TOWN_START_SERIF1 is
		// page 2, and GET_AIR_WAIT is page 24.
		return (int)stm.stateCur;
	}

	// 最大ページ取得
	public override int GetLastPage()
	{
		// FINISH is ordinal 31, so pages run from 0 to 31.
		return (int)eState.FINISH;
	}

	// ---------------------

	// 起動直後拠点内演出1 まち
	private void StmEnterTownStartWait1()
	{
		// タップ不可にしておく
		TownUtility.canTouchForTutorial = false;
		// Both touch and camera movement stay locked until GET_AIR_WAIT re-enables touch; camera
		// movement is never re-enabled in this class.
		TownUtility.canMoveCameraForTutorial = false;
		tutorialMask.SetActive(true);
		m_wait_time = 1.0f;
	}
	private void StmUpdateTownStartWait1()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TOWN_START_WAIT2);
		}
	}

	// 起動直後拠点内演出2 まち
	private void StmEnterTownStartWait2()
	{
		// The air generator's unit starts its talk animation during the second one-second wait,
		// before any bubble appears.
		m_create_air_unit.PlayTalkAnim();
		m_wait_time = 1.0f;
	}
	private void StmUpdateTownStartWait2()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			// The material generator's unit starts talking on the same frame the first line is set
			// up.
			m_create_material_unit.PlayTalkAnim();
			stm.ChangeState(eState.TOWN_START_SERIF1);
		}
	}

	// 起動直後拠点内吹き出し表示①
	private void StmEnterTownStartSerif1()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateTownStartSerif1()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_EFFECT_WAIT);
		}
	}

	// 起動直後拠点でアニメーションが終わるまで待つ
	private void StmEnterTownStartEffectWait()
	{
		m_wait_time = 1.5f;
	}
	private void StmUpdateTownStartEffectWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TOWN_START_SERIF2);
		}
	}

	// 起動直後拠点内吹き出し表示②
	private void StmEnterTownStartSerif2()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y);
		// From here on, each line sets which of the two generator units plays its talk animation
		// and which goes idle, so the animation follows the speaker.
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif2()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF3);
		}
	}

	// 起動直後拠点内吹き出し表示③
	private void StmEnterTownStartSerif3()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayTalkAnim();
	}
	private void StmUpdateTownStartSerif3()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF4);
		}
	}

	// 起動直後拠点内吹き出し表示④
	private void StmEnterTownStartSerif4()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 40, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayTalkAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif4()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF5);
		}
	}

	// 起動直後拠点内吹き出し表示⑤
	private void StmEnterTownStartSerif5()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayTalkAnim();
	}
	private void StmUpdateTownStartSerif5()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF6);
		}
	}

	// 起動直後拠点内吹き出し表示⑥
	private void StmEnterTownStartSerif6()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif6()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF7);
		}
	}

	// 起動直後拠点内吹き出し表示⑦
	private void StmEnterTownStartSerif7()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 70, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayTalkAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif7()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF8);
		}
	}

	// 起動直後拠点内吹き出し表示⑧
	private void StmEnterTownStartSerif8()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 80, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif8()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF9);
		}
	}

	// 起動直後拠点内吹き出し表示⑨
	private void StmEnterTownStartSerif9()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 90, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayTalkAnim();
	}
	private void StmUpdateTownStartSerif9()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF10);
		}
	}

	// 起動直後拠点内吹き出し表示⑩
	private void StmEnterTownStartSerif10()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 100, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif10()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF11);
		}
	}

	// 起動直後拠点内吹き出し表示⑪
	private void StmEnterTownStartSerif11()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 110, TUTORIAL_SERIF_POS_Y);
		// All four linked units play their reaction animation together, and m_tap_flag is cleared
		// so it can act as the reaction-ended gate below.
		m_create_air_unit.PlayReactionAnim();
		m_create_material_unit.PlayReactionAnim();
		m_storage_material_unit.PlayReactionAnim();
		m_storage_warehouse_unit.PlayReactionAnim();
		m_tap_flag = false;
	}
	private void StmUpdateTownStartSerif11()
	{
		// エア生成機のリアクション終了待ち
		if (m_create_air_unit.IsEndReactionAnim()) {
			m_tap_flag = true;
			m_create_air_unit.PlayIdleAnim();
			m_create_material_unit.PlayIdleAnim();
			m_storage_material_unit.PlayIdleAnim();
			m_storage_warehouse_unit.PlayIdleAnim();			
		}
		// Both conditions are required: the bubble must be finished and the reaction must have
		// ended, in either order.
		if (tutorialSerif.isFinish && m_tap_flag) {
			stm.ChangeState(eState.TOWN_START_SERIF12);
		}
	}

	// 起動直後拠点内吹き出し表示⑫
	private void StmEnterTownStartSerif12()
	{
		// No animation calls here, so the units keep the idle state set after the reaction.
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 120, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateTownStartSerif12()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF13);
		}
	}

	// 起動直後拠点内吹き出し表示⑬
	private void StmEnterTownStartSerif13()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 130, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayTalkAnim();
	}
	private void StmUpdateTownStartSerif13()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF14);
		}
	}

	// 起動直後拠点内吹き出し表示⑭
	private void StmEnterTownStartSerif14()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 140, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayTalkAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif14()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF15);
		}
	}

	// 起動直後拠点内吹き出し表示⑮
	private void StmEnterTownStartSerif15()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 150, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif15()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF16);
		}
	}

	// 起動直後拠点内吹き出し表示⑯
	private void StmEnterTownStartSerif16()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 160, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayTalkAnim();
		m_create_material_unit.PlayIdleAnim();
	}
	private void StmUpdateTownStartSerif16()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.TOWN_START_SERIF17);
		}
	}

	// 起動直後拠点内吹き出し表示⑰
	private void StmEnterTownStartSerif17()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 170, TUTORIAL_SERIF_POS_Y);
		m_create_air_unit.PlayIdleAnim();
		m_create_material_unit.PlayTalkAnim();
	}
	private void StmUpdateTownStartSerif17()
	{
		if (tutorialSerif.isFinish) {
			// The switch is requested first, and then a tracking event records that the opening
			// conversation ended.
			stm.ChangeState(eState.TOWN_FADE_OUT);
			// 会話終了
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "会話終了", string.Empty);
		}
	}

	// フェードアウト
	private void StmEnterTownFadeOut()
	{		
		// The state named fade-out calls the panel's FadeIn, and the update handler waits until
		// IsFade returns false.
		blinderPanel.FadeIn();
	}
	private void StmUpdateTownFadeOut()
	{
		if (blinderPanel.IsFade() == false) {
			stm.ChangeState(eState.UNIT_SET_REPOSITION);
		}
	}

	// NPCの位置の変更
	private void StmEnterUnitSetReposition()
	{
		// ユニットの行動を更新する
		TownUnitManager.instance.UpdateUnitActions();

		// 建築物と紐づいているユニットをセットする
		SetBuildingUnit();

		// チュートリアル中で使用しないユニットは非表示にする
		HideTownUnits();

		// One second of hold behind the cover before fading back.
		m_wait_time = 1.0f;
	}
	private void StmUpdateUnitSetReposition()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.TOWN_FADE_IN);
		}
	}

	// フェードイン
	private void StmEnterTownFadeIn()
	{
		// Mirror of the fade-out state: it calls the panel's FadeOut and advances when IsFade
		// returns false.
		blinderPanel.FadeOut();
	}
	private void StmUpdateTownFadeIn()
	{
		if (blinderPanel.IsFade() == false) {
			stm.ChangeState(eState.GET_AIR_NAVI_SERIF);
		}
	}

	// エア獲得時にナビを表示
	private void StmEnterGetAirNaviSerif()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 180, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateGetAirNaviSerif()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.GET_AIR_WAIT);
		}
	}

	// エア獲得時にプレイヤーのリアクション待ち
	private void StmEnterGetAirWait()
	{
		// Both flags are cleared before any delegate is registered, so a tap from an earlier state
		// cannot count.
		m_tap_flag = false;
		m_tap_flag_for_town_unit = false;

		// タウンユニットがタップ出来るように
		TownUtility.canTouchForTutorial = true;

		// エア生成機に誘導用アテンションを表示させる
		var create_air = SceneManager.Search().sceneRoot.GetComponentInChildren<TownBuildingCreateFlower>();
		// The highlight is built from the building's collider. Its centre is shifted 0.2 left and
		// 0.15 up in world units, and its size is scaled to 80% by 70%; for example, a 2 by 1
		// collider gives a 1.6 by 0.7 frame. The point goes world to screen through TownCamera,
		// then screen to world through tutorialCamera, so it lines up on the tutorial layer.
		var collider = create_air.transform.FindChild("Body/Grade1/Building1").GetComponent<BoxCollider>();
		var pos = new Vector2(collider.transform.position.x - 0.2f, collider.transform.position.y + 0.15f);
		var collider_size = new Vector2(collider.size.x * 0.8f, collider.size.y * 0.7f);
		var screen_pos = TownCamera.WorldToScreenPoint(pos);
		var tag_camera_pos = tutorialCamera.ScreenToWorldPoint(screen_pos);
		tutorialAttention.SetUpByWorldPos(tag_camera_pos, collider_size, true);

		// The building and every child TouchController report through OnTap, while the unit
		// standing at it reports through OnTapForTownUnit.
		m_create_air.AddDelegateForOnTouchEvent(OnTap);

		// エア艇と風車のオブジェクトにタップイベントを登録
		{
			m_create_air_unit.AddDelegateForOnTouchEvent(OnTapForTownUnit);
			// 子のタッチコントローラーにも登録する
			var touch_cnotrollers = m_create_air.GetComponentsInChildren<TouchController>();
			foreach(var tc in touch_cnotrollers)
			{
				tc.AddDelegateForOnTouchEvent(OnTap);
			}
		}
	}
	private void StmUpdateGetAirWait()
	{
		// タウンユニットタップ時はアテンションとマスクを消す
		if (m_tap_flag_for_town_unit) {
			tutorialAttention.Clear();
			tutorialMask.SetActive(false);
		}
		// エア生成機タップ時
		if (m_tap_flag) {
			// endFlag is raised at the moment of the building tap, before the storage explanation
			// lines play. The mask then returns, and touch is locked again.
			endFlag = true;
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			TownUtility.canTouchForTutorial = false;
			stm.ChangeState(eState.GET_AIR_EFFECT_WAIT);

			// エア獲得
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "エア獲得", string.Empty);
		}
	}
	private void StmEnterGetAirEffectWait()
	{
		// Three seconds for the air-gain effect to play before the storage lines start.
		m_wait_time = 3.0f;
	}
	private void StmUpdateGetAirEffectWait()
	{
		m_wait_time -= Time.deltaTime;
		if (m_wait_time <= 0.0f) {
			stm.ChangeState(eState.ASSET_STORAGE_DESC1);
		}
	}

	// エア獲得後の倉庫の説明(吹き出し1つ目)
	private void StmEnterAssetStorageDesc1()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 190, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateAssetStorageDesc1()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.ASSET_STORAGE_DESC2);
		}
	}

	// エア獲得後の倉庫の説明(吹き出し2つ目)
	private void StmEnterAssetStorageDesc2()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 200, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateAssetStorageDesc2()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.ASSET_STORAGE_DESC3);
		}
	}

	// エア獲得後の倉庫の説明(吹き出し3つ目)
	private void StmEnterAssetStorageDesc3()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 210, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateAssetStorageDesc3()
	{
		if (tutorialSerif.isFinish) {
			stm.ChangeState(eState.ASSET_STORAGE_DESC4);
		}
	}

	// エア獲得後の倉庫の説明(吹き出し4つ目)
	private void StmEnterAssetStorageDesc4()
	{
		// アテンションを表示する
		var panel = m_town_ui_camera.transform.Find("Panel(02)UI/TownMaterial/Grid/BackGround");
		var ui_cam_pos = m_town_ui_camera.WorldToScreenPoint(panel.position);
		var tag_camera_pos = tutorialCamera.ScreenToWorldPoint(ui_cam_pos);
		tutorialAttention.SetUpByWorldPos(tag_camera_pos, new Vector2(175.0f,190.0f), false, false);
		tutorialAttention.SetPositionZ(0.0f);

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 220, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateAssetStorageDesc4()
	{
		if (tutorialSerif.isFinish) {
			// The highlight is cleared as soon as this line finishes, so the last line shows
			// without it.
			tutorialAttention.Clear();
			stm.ChangeState(eState.ASSET_STORAGE_DESC5);
		}
	}

	// エア獲得後の倉庫の説明(吹き出し5つ目)
	private void StmEnterAssetStorageDesc5()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 230, TUTORIAL_SERIF_POS_Y);
	}
	private void StmUpdateAssetStorageDesc5()
	{
		if (tutorialSerif.isFinish) {
			// コントロール終了許可ON
			UITutorialManager.controllerDestroyFlag = true;

			// 吹き出し表示を戻す
			m_town_manager.isDispAttentionIcon = true;

			stm.ChangeState(eState.FINISH);

			// 風車の説明終了
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "風車の説明終了", string.Empty);
		}
	}

	/// <summary>
	/// Public so it can be registered as a touch delegate; it only records the tap, and
	/// StmUpdateGetAirWait acts on it on its next run.
	/// </summary>
	public void OnTap()
	{
		m_tap_flag = true;
	}

	/// <summary>
	/// Same pattern as OnTap, but for the unit standing at the air generator.
	/// </summary>
	public void OnTapForTownUnit()
	{
		m_tap_flag_for_town_unit = true;
	}

	/// <summary>
	/// 建築物と紐づいている住人をセットする
	/// </summary>
	private void SetBuildingUnit()
	{
		// ゲームデータのname_keyと同じ文字フィールドのstart_pointを持っているTownUnitをNPC住人としてセットする
		var unit_list = TownUnitManager.instance.townUnits;

		// Only units whose start_point begins with BUILDING_LINK_KEY_WORD are linked to a
		// building; all others are skipped.
		foreach(var unit in unit_list) {
			if (unit.unitAction.start_point.StartsWith(BUILDING_LINK_KEY_WORD) == false) {
				continue;
			}

			// The three characters right after the prefix are read as the building id; for
			// example, a start_point of the prefix followed by 002 gives id 2. int.Parse throws if
			// those characters are not digits, and Substring throws if fewer than three remain.
			int building_id = int.Parse(unit.unitAction.start_point.Substring(BUILDING_LINK_KEY_WORD.Length, 3));
			// The id is looked up in the cached static town building list, and a unit whose id has
			// no entry is ignored.
			var town_building = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find((building) => { return building.id == building_id; });
			if (town_building == null) {
				continue;
			}
			
			switch(town_building.type) {
				// 住人紐づけ対象:備蓄建築物
				case eBuildingType.ITEMBOX_JUNIOR:
					m_storage_material_unit = unit;
					break;
				// 住人紐づけ対象:建造物
				case eBuildingType.CREATE_MATERIAL:
					// CREATE_MATERIAL buildings are split by id: 1 becomes the air generator unit
					// and 2 the material generator unit, and any other id is ignored. GetComponent
					// yields null if the unit has no TownUnitBuilding.
					switch(town_building.id) {
						case 1:
							m_create_air_unit = unit.GetComponent<TownUnitBuilding>();
							break;
						case 2:
							m_create_material_unit = unit.GetComponent<TownUnitBuilding>();
							break;
					}
					break;
				// 住人紐づけ対象:倉庫
				case eBuildingType.ITEMBOX:
					m_storage_warehouse_unit = unit;
					break;
				case eBuildingType.EXCHANGE:
					m_trader_unit = unit;
					break;
			}
		}
	}

	/// <summary>
	/// チュートリアル中不要な住人を非活性にする
	/// </summary>
	private void HideTownUnits()
	{
		// チュートリアルで使用するタウンユニットをリストに入れる
		var target_units = new List<TownUnitBase>();
		// Fields that were never linked are added as null, which Contains handles without matching
		// any real unit.
		target_units.Add(m_create_air_unit);
		target_units.Add(m_create_material_unit);
		target_units.Add(m_storage_material_unit);
		target_units.Add(m_storage_warehouse_unit);
		target_units.Add(m_trader_unit);
		// クエストNPCが居たら追加
		foreach (var active_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests) {
			var quest_npc1 = TownUnitManager.instance.townUnits.Find(town_unit => { return town_unit.unitType == eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id; });
			target_units.Add(quest_npc1);
		}

		// チュートリアルで不要なユニットを非表示にする
		foreach (var unit in TownUnitManager.instance.townUnits) {
			// チュートリアルで使用するユニットは対象外
			if (target_units.Contains(unit) == true) {
				continue;
			}
			// 非活性にする
			unit.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 拠点内でのメダルとナビの消去
	/// </summary>
	private void DestroyUnitMedalNavi()
	{
		// Goes through the TownManager singleton rather than m_town_manager, so it works even
		// though it runs before the camera and element lookups in Init.
		TownManager.instance.SetEnableMedalButton(false);
	}
}
