/*
 * Walks the player through a town tutorial: go to the outskirts area, listen to lines about
 * material storage, tap a material building to collect, see the town level up and the population
 * count, close the rank-up popup, then wait for the town scene to be rebuilt. A state machine
 * built on first use drives it, and Run must be called each frame after Init. Each state's enter
 * handler sets up a dialog line, a focus ring or a timer. Its update handler polls
 * tutorialSerif.isFinish, m_wait_time or a tap flag. Taps reach the machine only through OnTap and
 * OnTapForTownUnit, and TownUtility.canTouchForTutorial is switched on and off along the way.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITutorialTownDesc2 : UITutorialController
{
	// ---------------------------------------------------
	// 宣言
	// ---------------------------------------------------
	// enum
	private enum eState
	{
		/// <summary>
		/// Declaration order is the flow order, and GetCurrentPage and GetLastPage return these
		/// ordinals as page numbers, so reordering the members changes what those methods report.
		/// </summary>
		TAP_OUTSKIRTS_NAVI_SERIF1,		// 郊外に移動するようにナビ
		TAP_OUTSKIRTS_NAVI_SERIF2,		// 郊外に移動するようにナビ2
		TAP_OUTSKIRTS_BUTTON_WAIT,		// 郊外ボタンを押すまで待つ
		MOVE_OUTSKIRTS_AREA_WAIT,		// 郊外フィールドに移動完了まで待つ
		ASSET_STORAGE_DESC6,			// 資材置き場6
		ASSET_STORAGE_DESC7,			// 資材置き場7
		ASSET_STORAGE_DESC8,			// 資材置き場8
		GET_ASSET_NAVI_SERIF,			// 資材を獲得するようにナビ
		GET_ASSET_WAIT,					// 道具作成所を押すまで
		GET_ASSET_EFFECT_WAIT,			// 「まるになる」演出まで待つ
		TOWN_LEVELUP_SERIF,				// レベルアップ演出まで待つ
		TOWN_POPULATION_DESC,			// 人口の解説
		LEVELUP_POPUP_CLOSE_WAIT,		// レベルアップ確認ウィンドウが閉じるまで
		DELETE_SCENE_WAIT,				// シーン削除完了まで待つ
		CREATE_SCENE_WAIT,				// シーン生成完了まで待つ
		FINISH,							// 終了
	}

	// 定数
	private const string TUTORIAL_TEXT_KEY = "TownDesc1";

	/// <summary>
	/// A unit start point that begins with this prefix is followed by a three-digit building id,
	/// which SetBuildingUnit parses.
	/// </summary>
	private const string BUILDING_LINK_KEY_WORD = "Unit_Position_MB";							// ビルを特定するための行動目的地に書いているキーワード

	// 変数
	private StateMachine<eState> m_state_machine;
	/// <summary>
	/// Countdown in seconds shared by the two timed states; each one sets it on enter and subtracts
	/// Time.deltaTime every update.
	/// </summary>
	private float m_wait_time = 0.0f;
	/// <summary>
	/// Set only by OnTap, and read by the outskirts button wait, the material building wait and the
	/// popup close wait; each of these resets it to false before waiting.
	/// </summary>
	private bool m_tap_flag = false;
	/// <summary>
	/// Set by OnTapForTownUnit when the unit on the material building is touched; it clears the
	/// focus and mask but never advances the flow.
	/// </summary>
	private bool m_tap_flag_for_town_unit = false;

	//目線の先アドレス
	private TownManager m_town_manager = null;
	private AddTownArea m_add_town_area = null;
	private Camera m_town_ui_camera = null;
	private MemoriesHouse m_memories_house = null;
	private TownBuildingCreateMaterial m_create_material = null;

	// ユニットアドレス
	private TownUnitBase m_storage_material_unit = null;
	/// <summary>
	/// Filled by SetBuildingUnit from each unit's building type; any of these unit fields with no
	/// matching unit stays null.
	/// </summary>
	private TownUnitBuilding m_create_material_unit = null;
	private TownUnitBuilding m_create_air_unit = null;
	private TownUnitBase m_storage_warehouse_unit = null;
	private TownUnitBase m_trader_unit = null;

	// stm作成
	StateMachine<eState> stm
	{
		get
		{
			// Built on first access, so every handler is registered before the first ExecUpdate;
			// the machine starts in TAP_OUTSKIRTS_NAVI_SERIF1, and FINISH has no handlers, so the
			// flow stops there.
			if( m_state_machine == null )
			{
				m_state_machine = new StateMachine<eState>( eState.TAP_OUTSKIRTS_NAVI_SERIF1 );
				m_state_machine.Add( eState.TAP_OUTSKIRTS_NAVI_SERIF1, StmUpdateTapOutskirtsNaviSerif1, null, null, StmEnterTapOutskirtsNaviSerif1, null );
				m_state_machine.Add( eState.TAP_OUTSKIRTS_NAVI_SERIF2, StmUpdateTapOutskirtsNaviSerif2, null, null, StmEnterTapOutskirtsNaviSerif2, null );
				m_state_machine.Add( eState.TAP_OUTSKIRTS_BUTTON_WAIT, StmUpdateTapOutskirtsButtonWait, null, null, StmEnterTapOutskirtsButtonWait, null );
				m_state_machine.Add( eState.MOVE_OUTSKIRTS_AREA_WAIT, StmUpdateMoveOutskirtsAreaWait, null, null, StmEnterMoveOutskirtsAreaWait, null );
				m_state_machine.Add( eState.ASSET_STORAGE_DESC6, StmUpdateAssetStorageDesc6, null, null, StmEnterAssetStorageDesc6, null );
				m_state_machine.Add( eState.ASSET_STORAGE_DESC7, StmUpdateAssetStorageDesc7, null, null, StmEnterAssetStorageDesc7, null );
				m_state_machine.Add( eState.ASSET_STORAGE_DESC8, StmUpdateAssetStorageDesc8, null, null, StmEnterAssetStorageDesc8, null );
				m_state_machine.Add( eState.GET_ASSET_NAVI_SERIF, StmUpdateGetAssetNaviSerif, null, null, StmEnterGetAssetNaviSerif, null );
				m_state_machine.Add( eState.GET_ASSET_WAIT, StmUpdateGetAssetWait, null, null, StmEnterGetAssetWait, null );
				m_state_machine.Add( eState.GET_ASSET_EFFECT_WAIT, StmUpdateGetAssetEffectWait, null, null, StmEnterGetAssetEffectWait, null );
				m_state_machine.Add( eState.TOWN_LEVELUP_SERIF, StmUpdateTownLevelupSerif, null, null, StmEnterTownLevelupSerif, null );
				m_state_machine.Add( eState.TOWN_POPULATION_DESC, StmUpdatePopulationDesc, null, null, StmEnterPopulationDesc, null );
				m_state_machine.Add( eState.LEVELUP_POPUP_CLOSE_WAIT, StmUpdateLevelupPopupCloseWait, null, null, StmEnterLevelupPopupCloseWait, null );
				m_state_machine.Add( eState.DELETE_SCENE_WAIT, StmUpdateDeleteSceneWait, null, null, StmEnterDeleteSceneWait, null );
				m_state_machine.Add( eState.CREATE_SCENE_WAIT, StmUpdateCreateSceneWait, null, null, StmEnterCreateSceneWait, null );
				m_state_machine.Add( eState.FINISH, null, null, null, null, null );
			}
			return m_state_machine;
		}
	}

	// ---------------------------------------------------
	// 公開関数
	// ---------------------------------------------------
	// 初期化
	public override void Init( int _quest_id )
	{
		// ベースの初期化処理
		base.Init ( _quest_id );
		// The mask starts shown; later states hide it only while the player has to tap something.
		tutorialMask.SetActive( true );

		// 進行する場面のオブジェクトへの参照を取得
		m_town_manager = SceneManager.Search().GetComponentInChildren<TownManager>();
		// Units must be resolved first, because HideTownUnits keeps these units and active-quest
		// NPCs visible and deactivates every other unit.
		SetBuildingUnit();
		HideTownUnits();
		DestroyUnitMedalNavi();
		// The outskirts button sits under this camera, so its position is projected through it
		// later.
		m_town_ui_camera = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>();
		m_memories_house = SceneManager.Search().GetComponentInChildren<MemoriesHouse>();
		m_create_material = SceneManager.Search().GetComponentInChildren<TownBuildingCreateMaterial>();

		// 注目アイコンを表示しない
		m_town_manager.isDispAttentionIcon = false;

		// 思い出の家をタッチできないようにする
		m_memories_house.GetComponent<BoxCollider>().enabled = false;

		// Set back to true when the flow reaches FINISH or when the outskirts button cannot be
		// found.
		UITutorialManager.controllerDestroyFlag = false;
	}

	// 更新
	public override void Run()
	{
		// ベースの更新処理
		tutorialSerif.Run();

		// ステートマシンの更新
		stm.ExecUpdate();
	}

	// フロー名を取得
	public override int GetCurrentPage()
	{
		// The state ordinal doubles as the page number; for example, GET_ASSET_WAIT returns 8.
		return (int)stm.stateCur;
	}

	// ラストページを取得
	public override int GetLastPage()
	{
		// FINISH is the sixteenth member, so this returns 15.
		return (int)eState.FINISH;
	}
	// ---------------------------------------------------
	// プライベート関数
	// ---------------------------------------------------
	// ---------------------------------------------------
	// State: 郊外に移動するよう促すナビ
	// ---------------------------------------------------
	private void StmEnterTapOutskirtsNaviSerif1()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 240, TUTORIAL_SERIF_POS_Y, 0.0f );
	}

	/// <summary>
	/// Advances only when the dialog line finishes; every text state repeats this pattern, with the
	/// second Setup argument choosing the line (240, 250, 260 up to 305).
	/// </summary>
	private void StmUpdateTapOutskirtsNaviSerif1()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.TAP_OUTSKIRTS_NAVI_SERIF2 ); }
	}

	private void StmEnterTapOutskirtsNaviSerif2()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 250, TUTORIAL_SERIF_POS_Y, 0.0f );
	}

	private void StmUpdateTapOutskirtsNaviSerif2()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.TAP_OUTSKIRTS_BUTTON_WAIT ); }
	}

	// ---------------------------------------------------
	// State: 郊外ボタンを押すまで待つ
	// ---------------------------------------------------
	private void StmEnterTapOutskirtsButtonWait()
	{
		// The mask is hidden so the footer button can be tapped, while touches on the town stay
		// off.
		tutorialMask.SetActive( false );
		TownUtility.canTouchForTutorial = false;

		// 目印つける
		UIButton outskirts_button = InitTapOutskirtsButtonWait();
		// If the button is not found, the helper returns null and the tutorial ends here, touch
		// given back. endFlag has already been set by then.
		if( outskirts_button == null ){
			TownUtility.canTouchForTutorial = true;
			UITutorialManager.controllerDestroyFlag = true;
			return;
		}
		// The button is projected to screen space by the back camera and back into world space by
		// the tutorial camera, so the 130x130 focus lands over it.
		Vector3 sc_pos = m_town_ui_camera.WorldToScreenPoint (outskirts_button.transform.position);
		Vector3 tuto_camera_pos = tutorialCamera.ScreenToWorldPoint (sc_pos);
		// フォーカス
		tutorialAttention.SetPositionZ( 0.0f );
		tutorialAttention.SetUpByWorldPos( new Vector2( tuto_camera_pos.x, tuto_camera_pos.y), new Vector2(130, 130), true, false, false );
	}

	private void StmUpdateTapOutskirtsButtonWait()
	{
		// m_tap_flag is set by the onClick listener added in InitTapOutskirtsButtonWait.
		if( m_tap_flag ){
			tutorialAttention.Clear();
			stm.ChangeState( eState.MOVE_OUTSKIRTS_AREA_WAIT );
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "郊外に移動", string.Empty );
		}
	}

	// ---------------------------------------------------
	// State: 郊外に移動が完了するまで待つ
	// ---------------------------------------------------
	private void StmEnterMoveOutskirtsAreaWait()
	{
		tutorialMask.SetActive( true );
		TownUtility.canTouchForTutorial = false;
		// Waits a fixed two seconds rather than checking the move; at 60 fps that is about 120
		// updates.
		m_wait_time = 2.0f;
	}

	private void StmUpdateMoveOutskirtsAreaWait()
	{
		m_wait_time -= Time.deltaTime;
		if( m_wait_time <= 0.0f){
			// The camera is fixed before the storage explanation, since the later focus positions
			// are projected through TownCamera only once, on enter.
			TownUtility.canMoveCameraForTutorial = false;	// カメラを固定
			stm.ChangeState( eState.ASSET_STORAGE_DESC6 );
		}
	}

	// ---------------------------------------------------
	// State: 資材置き場の説明6
	// ---------------------------------------------------
	private void StmEnterAssetStorageDesc6()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 260, TUTORIAL_SERIF_POS_Y, 0.0f );
	}

	private void StmUpdateAssetStorageDesc6()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.ASSET_STORAGE_DESC7 ); }
	}

	// ---------------------------------------------------
	// State: 資材置き場の説明7
	// ---------------------------------------------------
	private void StmEnterAssetStorageDesc7()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 270, TUTORIAL_SERIF_POS_Y, 0.0f );
		// フォーカス
		Vector2 sp_unit_pos = m_storage_material_unit.transform.position;
		// Shifted up by 0.15 world units before projection; the collider size is used unchanged as
		// the focus size.
		sp_unit_pos = new Vector2( sp_unit_pos.x, sp_unit_pos.y + 0.15f );	// 上にずらす
		Vector2 sp_unit_size = m_storage_material_unit.GetComponent<BoxCollider>().size;
		Vector3 sc_pos = TownCamera.WorldToScreenPoint( sp_unit_pos );
		Vector3 tuto_camera_pos = tutorialCamera.ScreenToWorldPoint (sc_pos);
		tutorialAttention.SetUpByWorldPos( tuto_camera_pos, sp_unit_size, false, false, false );

		// この演出だけビル触った時にクエストにならないようにする
		m_storage_material_unit.GetComponent<BoxCollider>().enabled = false;
		// Building 53's collider is turned off along with the storage unit's, so neither responds
		// to touches during this explanation.
		TownFieldManager.instance.GetBuilding( 53 ).GetComponent<BoxCollider>().enabled = false;

	}

	private void StmUpdateAssetStorageDesc7()
	{
		// 待つ
		if( tutorialSerif.isFinish ){
			// The focus is cleared when the line ends, so it does not carry into the next line.
			tutorialAttention.Clear();
			stm.ChangeState( eState.ASSET_STORAGE_DESC8 );
		}
	}

	// ---------------------------------------------------
	// State: 資材置き場の説明8
	// ---------------------------------------------------
	private void StmEnterAssetStorageDesc8()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 280, TUTORIAL_SERIF_POS_Y, 0.0f );
	}

	private void StmUpdateAssetStorageDesc8()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.GET_ASSET_NAVI_SERIF ); }
	}

	// ---------------------------------------------------
	// State: 資材を獲得させるようにナビ
	// ---------------------------------------------------
	private void StmEnterGetAssetNaviSerif()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 290, TUTORIAL_SERIF_POS_Y, 0.0f );
	}

	private void StmUpdateGetAssetNaviSerif()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.GET_ASSET_WAIT ); }
	}

	// ---------------------------------------------------
	// State: 資材：木材を獲得する建物を押すまで待つ
	// ---------------------------------------------------
	private void StmEnterGetAssetWait()
	{
		// Both flags are cleared before touch is enabled, so taps from earlier states cannot
		// advance this one.
		m_tap_flag = false;
		m_tap_flag_for_town_unit = false;
		TownUtility.canTouchForTutorial = true;

		Vector2 sp_pos = m_create_material.transform.position;
		// The focus is offset 0.5 right and 0.2 up, and its height is cut to 70% of the collider;
		// for example, a 2x3 collider gives a 2x2.1 focus.
		sp_pos = new Vector2( sp_pos.x + 0.5f, sp_pos.y + 0.2f);
		Vector2 sp_size = m_create_material.GetComponent<BoxCollider>().size;
		sp_size = new Vector2( sp_size.x, sp_size.y * 0.7f);
		Vector3 sc_pos = TownCamera.WorldToScreenPoint( sp_pos );
		Vector3 tuto_camera_pos = tutorialCamera.ScreenToWorldPoint (sc_pos);
		tutorialAttention.SetUpByWorldPos( tuto_camera_pos, sp_size, true, false, false );

		// タップ
		m_create_material.AddDelegateForOnTouchEvent( OnTap );
		// A touch on the unit goes to OnTapForTownUnit rather than OnTap, so it does not count as
		// collecting.
		m_create_material_unit.AddDelegateForOnTouchEvent( OnTapForTownUnit );
		// Every child TouchController also reports to OnTap, so a tap on any part of the building
		// counts.
		var com_list = m_create_material.GetComponentsInChildren<TouchController>();
		foreach(TouchController com in com_list)
		{
			com.AddDelegateForOnTouchEvent( OnTap );
		}
	}

	private void StmUpdateGetAssetWait()
	{
		// The unit flag is never reset, so this runs on every update until the building itself is
		// tapped.
		if( m_tap_flag_for_town_unit ){
			tutorialAttention.Clear();
			tutorialMask.SetActive(false);
		}
		if( m_tap_flag ){
			// endFlag is raised at the collection tap, before the level-up states run.
			endFlag = true;
			tutorialAttention.Clear();
			tutorialMask.SetActive(true);
			TownUtility.canTouchForTutorial = false;
			stm.ChangeState( eState.GET_ASSET_EFFECT_WAIT );
			TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "資材獲得", string.Empty );
		}
	}

	// ---------------------------------------------------
	// State: 資材：木材を獲得するエフェクト再生
	// ---------------------------------------------------
	private void StmEnterGetAssetEffectWait()
	{
		// Five seconds for the collection effect; at 60 fps that is about 300 updates.
		m_wait_time = 5.0f;
	}

	private void StmUpdateGetAssetEffectWait()
	{
		// エフェクトが見れるまで
		m_wait_time -= Time.deltaTime;
		if( m_wait_time <= 0.0f){
			stm.ChangeState( eState.TOWN_LEVELUP_SERIF );
		}
	}

	// ---------------------------------------------------
	// State: タウンのレベルアップのセリフ
	// ---------------------------------------------------
	private void StmEnterTownLevelupSerif()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 300, TUTORIAL_SERIF_POS_Y, 0.0f );
		// Town touches are turned off while the level-up lines play.
		TownUtility.canTouchForTutorial = false;

	}

	private void StmUpdateTownLevelupSerif()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.TOWN_POPULATION_DESC ); }
	}

	// ---------------------------------------------------
	// State: タウンのレベルアップ後の人口説明
	// ---------------------------------------------------
	private void StmEnterPopulationDesc()
	{
		// セリフを出す
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 305, 0.0f, 0.0f );

		// 確認ウィンドウのマスクをはずして、人口を含めたウィンドウの告知とだぶらないようにする
		PopupTownRankUp popup = SceneManager.Search().sceneRoot.GetComponentInChildren<PopupTownRankUp>();
		// The rank-up popup is found under the scene root, and its mask sprite is disabled so it
		// does not overlap the population header.
		UISprite mask = popup.transform.FindChild("0mask").GetComponent<UISprite>();
		mask.enabled = false;

		// フォーカス
		Camera common_ui_camera = GameObject.FindGameObjectWithTag("SceneManager").transform.FindChild("UIRoot/Camera(19)CommonUi").GetComponent<Camera>();
		Transform people_count = common_ui_camera.transform.FindChild("Panel(90)CommonUi/Header/TownStatus/PeopleCount").transform;
		Vector3 sc_pos = common_ui_camera.WorldToScreenPoint (people_count.transform.position);
		Vector3 tuto_camera_pos = tutorialCamera.ScreenToWorldPoint (sc_pos);
		// The focus is shifted 0.15 right and given a fixed 225x75 size, with different flags from
		// the other focus calls.
		tutorialAttention.SetUpByWorldPos( new Vector2(tuto_camera_pos.x + 0.15f, tuto_camera_pos.y), new Vector2(225,75), false, true, true );
	}

	private void StmUpdatePopulationDesc()
	{
		// 待つ
		if( tutorialSerif.isFinish ){ stm.ChangeState( eState.LEVELUP_POPUP_CLOSE_WAIT ); }
	}

	// ---------------------------------------------------
	// State: レベルアップ確認ウィンドウが閉じるまで待つ
	// ---------------------------------------------------
	private void StmEnterLevelupPopupCloseWait()
	{
		// The mask is hidden so the close button can be tapped; TapCloseButton wires the button
		// and focuses it.
		tutorialMask.SetActive( false );
		TapCloseButton();
	}

	private void StmUpdateLevelupPopupCloseWait()
	{
		// TapCloseButton resets m_tap_flag, and the close button's listener sets it.
		if( m_tap_flag ){
			tutorialAttention.Clear();
			stm.ChangeState( eState.DELETE_SCENE_WAIT );
		}
	}

	// ---------------------------------------------------
	// State: シーン削除完了まで
	// ---------------------------------------------------
	private void StmEnterDeleteSceneWait()
	{
		// The tracking event is sent once, on entering this state.
		TapJoyHelper.TrackEvent("TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "レベルアップ確認完了", string.Empty );
	}

	private void StmUpdateDeleteSceneWait()
	{
		// A destroyed Unity object compares equal to null, so the cached reference turning null
		// marks the old town scene as gone.
		if( m_town_manager == null ){
			stm.ChangeState( eState.CREATE_SCENE_WAIT );
		}
	}

	// ---------------------------------------------------
	// State: シーン生成完了まで
	// ---------------------------------------------------
	private void StmEnterCreateSceneWait()
	{
		// 特に何もなし
	}

	private void StmUpdateCreateSceneWait()
	{
		// Queried again on every update until the rebuilt scene has a TownManager that reports
		// IsStandby.
		m_town_manager = SceneManager.Search().GetComponentInChildren<TownManager>();

		if( m_town_manager != null && m_town_manager.IsStandby() ){
			// Repeats Init's unit setup on the new scene, because the old unit references belonged
			// to the destroyed one; attention icons are turned back on here.
			SetBuildingUnit();
			HideTownUnits();
			DestroyUnitMedalNavi();
			m_town_manager.isDispAttentionIcon = true;
			tutorialMask.SetActive( true );
			stm.ChangeState( eState.FINISH );
			UITutorialManager.controllerDestroyFlag = true;
		}
	}

	// ---------------------------------------------------
	// 補助関数
	// ---------------------------------------------------
	private UIButton InitTapOutskirtsButtonWait()
	{
		// 何か見失った時はメインページに戻る
		Transform field_button = m_town_ui_camera.transform.FindChild("Panel(02)UI/AreaButton/Footer/Area01");
		// A missing footer button ends the tutorial instead of waiting for a tap that cannot come.
		if( field_button == null ){
			endFlag = true;
			Debug.Log("Panel(02)UI/AreaButton/Footer/Area01が行方不明\n");
			return null;
		}

		UIButton button = field_button.gameObject.GetComponent<UIButton>();
		// A listener that only sets the tap flag is added to the button's onClick each time this
		// runs.
		button.onClick.Add( new EventDelegate(
			delegate(){
				OnTap();
			} )
		);

		// The flag is reset after wiring, so only taps from now on count.
		m_tap_flag = false;
		return button;
	}

	public void OnTap()
	{
		m_tap_flag = true;
	}

	public void OnTapForTownUnit()
	{
		m_tap_flag_for_town_unit = true;
	}

	private void TapCloseButton()
	{
		PopupTownRankUp popup = SceneManager.Search().sceneRoot.GetComponentInChildren<PopupTownRankUp>();
		// The close button is reached by a fixed path under the popup.
		BoxCollider box_collider = popup.transform.FindChild("TransformObject/Under2/CloseButton").GetComponent<BoxCollider>();
		UIButton button = box_collider.gameObject.GetComponent<UIButton>();
		button.onClick.Add( new EventDelegate(
			delegate(){
				OnTap();
			} )
		);
		Vector2 sp_pos = box_collider.transform.position;
		// The focus is 20% larger than the collider; for example, 100x40 becomes 120x48.
		Vector2 sp_size = box_collider.size * 1.2f;
		tutorialAttention.SetUpByWorldPos( sp_pos, sp_size, true, false, false );

		m_tap_flag = false;
	}

	/// <summary>
	/// ビルユニットを抽出する
	/// </summary>
	private void SetBuildingUnit()
	{
		foreach( TownUnitBase ut in TownUnitManager.instance.townUnits)
		{	
			if( !ut.unitAction.start_point.StartsWith( BUILDING_LINK_KEY_WORD ) )
			{
				continue;
			}

			// The three characters right after the prefix are the id; for example,
			// "Unit_Position_MB012" gives Substring(16, 3) = "012", which parses to 12.
			int building_id = int.Parse( ut.unitAction.start_point.Substring(BUILDING_LINK_KEY_WORD.Length, 3) );
			// The id is looked up in the cached static building list, and units whose id is not
			// found are skipped.
			GameClass.TownBuilding b = GlobalObject.Instance.serverTownStaticChache.town_buildings.Find
			(
				delegate(GameClass.TownBuilding town_building)
				{
					return (town_building.id == building_id);
				}
			);

			if( b == null )
			{
				continue;
			}

			// Only four types are used, and if several units share a type the last one wins; for
			// CREATE_MATERIAL, id 1 fills m_create_air_unit, id 2 fills m_create_material_unit,
			// and other ids are ignored.
			switch( b.type )
			{
			case GameClass.eBuildingType.ITEMBOX_JUNIOR:	// 資材置き場
				m_storage_material_unit = ut;
				break;
			case GameClass.eBuildingType.CREATE_MATERIAL:	// 創作工房
				switch( b.id )
				{
				case 1:												// 魔法陣
					m_create_air_unit = ut.GetComponent<TownUnitBuilding>();
					break;
				case 2:												// 調合セット
					m_create_material_unit = ut.GetComponent<TownUnitBuilding>();
					break;
				}
				break;
			case GameClass.eBuildingType.ITEMBOX:			// 倉庫
				m_storage_warehouse_unit = ut;
				break;
			case GameClass.eBuildingType.EXCHANGE:			// 交易所
				m_trader_unit = ut;
				break;
			}
		}
	}

	private void HideTownUnits()
	{
		// Null entries from unmatched buildings or unfound quest NPCs never equal a real unit, so
		// they hide nothing.
		List<TownUnitBase> display_unit_list = new List<TownUnitBase>();
		display_unit_list.Add (m_create_air_unit);
		display_unit_list.Add (m_create_material_unit);
		display_unit_list.Add (m_storage_material_unit);
		display_unit_list.Add (m_storage_warehouse_unit);
		display_unit_list.Add (m_trader_unit);
		// クエストが発令中のNPCも消さない
		foreach (var active_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests)
		{
			var npc_ut = TownUnitManager.instance.townUnits.Find
			(
				delegate(TownUnitBase town_unit)
				{
				return town_unit.unitType == GameClass.eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id ;
				}
			);
			display_unit_list.Add (npc_ut);
		}

		// 登場させないようにする
		foreach( TownUnitBase ut in TownUnitManager.instance.townUnits)
		{	
			// Every unit not on the keep list is deactivated.
			if( display_unit_list.Contains(ut) == true)
				continue;
			
			ut.gameObject.SetActive( false );
		}

	}

	private void DestroyUnitMedalNavi()
	{
		// Goes through TownManager.instance rather than the cached m_town_manager.
		TownManager.instance.SetEnableMedalButton(false);

	}

}
