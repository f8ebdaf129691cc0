/*
 * Drives the medal step of the town tutorial as a state machine ticked by Run after the dialogue
 * runner. Init records the tutorial's building units, hides every other unit, clears medal icons
 * and disables the memories house collider. The states then show a medal icon for the unit whose
 * unitId is 48 and wait for a tap on the icon. Next they point at the unit itself and wait for
 * that tap. After that they wait for the medal-get popup, highlight its OK button and wait for it
 * to close. A closing dialogue restores touch and camera, boots the scene root and reaches FINISH.
 * m_tap_flag, set true only by OnTap, is the signal each tap wait clears and then polls.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class UITutorialTownDesc5 : UITutorialController
{

	enum eState
	{
		RESUME_INIT, //復帰
		START_MEDAL_EFFECT_WAIT,
		MEDAL_ICON_NAVI_SERIF,
		TAP_MEDAL_ICON_WAIT,
		MEDAL_UNIT_NAVI_SERIF,
		TAP_MEDAL_UNIT_WAIT,
		MEDAL_GET_POPUP_OPEN_WAIT,
		MEDAL_GET_POPUP_CLOSE_WAIT,
		MEDAL_FINISH_SERIF,
		FINISH,
	}
	const string TUTORIAL_TEXT_KEY = "TownDesc1";
	const string BUILDING_LINK_KEY_WORD = "Unit_Position_MB";


	StateMachine<eState> m_state_machine;
	/// <summary>
	/// Built on first access. The second argument of Add is the per-frame handler and the fifth the
	/// enter handler; FINISH has neither, so the machine rests there.
	/// </summary>
	StateMachine<eState> stm {
		get {
			if (this.m_state_machine == null) {
				this.m_state_machine = new StateMachine<eState>(eState.RESUME_INIT);
				this.m_state_machine.Add(eState.RESUME_INIT, this.StmUpdateResumeInit, null, null, this.StmEnterResumeInit, null);
				this.m_state_machine.Add(eState.START_MEDAL_EFFECT_WAIT, this.StmUpdateStartMedalEffectWait, null, null, this.StmEnterStartMedalEffectWait, null);
				this.m_state_machine.Add(eState.MEDAL_ICON_NAVI_SERIF, this.StmUpdateMedalIconNaviSerif, null, null, this.StmEnterMedalIconNaviSerif, null);
				this.m_state_machine.Add(eState.TAP_MEDAL_ICON_WAIT, this.StmUpdateTapMedalIconWait, null, null, this.StmEnterTapMedalIconWait, null);
				this.m_state_machine.Add(eState.MEDAL_UNIT_NAVI_SERIF, this.StmUpdateMedalUnitNaviSerif, null, null, this.StmEnterMedalUnitNaviSerif, null);
				this.m_state_machine.Add(eState.TAP_MEDAL_UNIT_WAIT, this.StmUpdateTapMedalUnitWait, null, null, this.StmEnterTapMedalUnitWait, null);
				this.m_state_machine.Add(eState.MEDAL_GET_POPUP_OPEN_WAIT, this.StmUpdateMedalGetPopupOpenWait, null, null, this.StmEnterMedalGetPopupOpenWait, null);
				this.m_state_machine.Add(eState.MEDAL_GET_POPUP_CLOSE_WAIT, this.StmUpdateMedalGetPopupCloseWait, null, null, this.StmEnterMedalGetPopupCloseWait, null);
				this.m_state_machine.Add(eState.MEDAL_FINISH_SERIF, this.StmUpdateMedalFinishSerif, null, null, this.StmEnterMedalFinishSerif, null);
				this.m_state_machine.Add(eState.FINISH, null, null, null, null, null);
			}
			return this.m_state_machine;
		}
	}




	/// <summary>
	/// Countdown in seconds, reduced by Time.deltaTime in the states that use it.
	/// </summary>
	float m_wait_time;
	/// <summary>
	/// Set true by OnTap from button and unit callbacks, polled by the tap-wait states.
	/// </summary>
	bool m_tap_flag;
	AddTownArea m_add_town_area;
	Camera m_town_ui_camera;
	MedalSearch m_medal_search;
	MedalSearch.IconSet m_medal_icon;
	MemoriesHouse m_memories_house;
	TownBuildingExchangeItem m_trade_board;
	TownUnitBase m_storage_material_unit;
	TownUnitBuilding m_create_material_unit;
	TownUnitBuilding m_create_air_unit;
	TownUnitBase m_storage_warehouse_unit;
	TownUnitBase m_trader_unit;
	TownUnitBase m_medal_unit;
	PopupTownSerif m_active_popup_serif;







	/// <summary>
	/// 初期化
	/// </summary>
	public override void Init(int _quest_id)
	{
		base.Init(_quest_id);
		this.tutorialMask.SetActive(true);
		this.SetBuildingUnit();
		this.HideTownUnits();
		{//MedalSearch の子供を全部消す
			// The true argument includes inactive children, so an inactive MedalSearch is still
			// found.
			this.m_medal_search = SceneManager.Search().GetComponentInChildren<MedalSearch>(true);
			this.DestroyUnitMedalNavi();
			this.m_medal_search.RemoveAll();

		}
		// The town UI camera, used to map the medal icon button's world position to screen space.
		this.m_town_ui_camera = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>();

		{//思い出の館の当たり判定を消す
			this.m_memories_house = SceneManager.Search().GetComponentInChildren<MemoriesHouse>();
			this.m_memories_house.GetComponent<BoxCollider>().enabled = false;
		}

		// Held false here; both paths that reach FINISH set it true again.
		UITutorialManager.controllerDestroyFlag = false;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public override void Run()
	{
		// Dialogue runs before the state machine, so the isFinish checks in this frame see its
		// latest state.
		this.tutorialSerif.Run();
		this.stm.ExecUpdate();
	}

	//現在のページ数
	public override int GetCurrentPage()
	{
		// The enum ordinal is the page number: RESUME_INIT is 0 and FINISH is 9. Reordering or
		// inserting states changes these numbers.
		return (int)this.stm.stateCur;
	}

	//最後のページ数
	public override int GetLastPage()
	{
		//eState.FINISHを返してください。
		return (int)eState.FINISH;
	}








	void StmEnterResumeInit()
	{
		TownUtility.canTouchForTutorial = false;
		this.tutorialMask.SetActive(true);
	}

	void StmUpdateResumeInit()
	{
		this.stm.ChangeState(eState.START_MEDAL_EFFECT_WAIT);
	}

	void StmEnterStartMedalEffectWait()
	{
		// Starting at zero means the first update already moves to MEDAL_ICON_NAVI_SERIF; a larger
		// value adds a delay.
		this.m_wait_time = 0f;
	}

	void StmUpdateStartMedalEffectWait()
	{
		m_wait_time -= Time.deltaTime;

		if( m_wait_time <= 0f )
		{
			this.stm.ChangeState(eState.MEDAL_ICON_NAVI_SERIF);
		}
	}

	void StmEnterMedalIconNaviSerif()
	{

		TownManager.instance.SetEnableMedalButton( true );
		// If no unit has unitId 48, the tutorial ends at once: touch and camera are restored, the
		// dialogue is cleared and both end flags are set.
		this.m_medal_unit = TownUnitManager.instance.townUnits.Find(
			(TownUnitBase unit) =>
		{ 
			return unit.unitId == 48; 
		});
		if (this.m_medal_unit == null)
		{
			TownUtility.canTouchForTutorial = true;
			TownUtility.canMoveCameraForTutorial = true;
			this.tutorialMask.SetActive(false);
			this.tutorialSerif.Clear();
			UITutorialManager.controllerDestroyFlag = true;
			this.endFlag = true;
			this.stm.ChangeState(eState.FINISH);
			return;
		}

		// HideTownUnits ran in Init before this field was set, so this unit was hidden and is
		// activated again here.
		this.m_medal_unit.gameObject.SetActive (true);
		this.m_medal_icon = this.m_medal_search.AddIconGetData(this.m_medal_unit);
		this.m_wait_time = 1f;
	}

	void StmUpdateMedalIconNaviSerif()
	{
		// Checked before subtracting, so with 1 second the switch comes one frame after the
		// countdown reaches zero.
		if( this.m_wait_time <= 0f )
		{
			this.stm.ChangeState(eState.TAP_MEDAL_ICON_WAIT);
		}

		this.m_wait_time -= Time.deltaTime;
	}

	void StmEnterTapMedalIconWait()
	{
		
		// Shows dialogue 430 and drops the mask so the icon can be tapped.
		this.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 430 , TUTORIAL_SERIF_POS_Y, 0f);
		this.m_tap_flag = false;
		this.tutorialMask.SetActive(false);
		
		#region  タップ可能に
		GameObject touch_go = null;
		// The left icon is used when present, otherwise the right one.
		if( this.m_medal_icon.m_left_go != null )
		{
			touch_go = this.m_medal_icon.m_left_go;
		}
		else if( this.m_medal_icon.m_right_go != null )
		{
			touch_go = this.m_medal_icon.m_right_go;

		}


		UIButton m_button = touch_go.gameObject.GetComponent<UIButton>(); 
		m_button.onClick.Add(new EventDelegate(()=>{ this.OnTap(); }));

		//メダルアイコンの座標を取得
		var town_unit_button_pos = this.m_town_ui_camera.WorldToScreenPoint( m_button.transform.position );
		// Maps the button from the town UI camera's screen space into the tutorial camera's world
		// space, so the arrow lines up across the two cameras.
		var worldpos = this.tutorialCamera.ScreenToWorldPoint( town_unit_button_pos );

		this.tutorialAttention.SetPositionZ( 0f );

		//矢印アイコンを生成
		this.tutorialAttention.SetUpByWorldPos(new Vector2( worldpos.x + 0.03f, worldpos.y), new Vector2(100, 100));
		this.tutorialAttention.icon_label.fontSize = 24;

		#endregion
	}

	void StmUpdateTapMedalIconWait()
	{
		if( this.m_tap_flag )
		{
			this.tutorialMask.SetActive(true);
			this.tutorialAttention.Clear();
			// The mask goes up again before the unit dialogue; touch is enabled only when
			// TAP_MEDAL_UNIT_WAIT is entered.
			this.stm.ChangeState(eState.MEDAL_UNIT_NAVI_SERIF);
		}
	}

	void StmEnterMedalUnitNaviSerif()
	{
		TownUtility.canMoveCameraForTutorial = false;
		this.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 440, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateMedalUnitNaviSerif()
	{
		// Waits for both the dialogue to finish and TownCamera to stop moving before offering the
		// unit tap.
		if( this.tutorialSerif.isFinish && TownCamera.instance.is_move_camera == false )
		{
			this.stm.ChangeState(eState.TAP_MEDAL_UNIT_WAIT);
		}
	}

	void StmEnterTapMedalUnitWait()
	{
		TownUtility.canTouchForTutorial = true;
		this.tutorialMask.SetActive(true);
		this.m_tap_flag = false;
		

		//なんか不要な当たり判定を消す。ひどい
		var tMaterialCreateCollider = SceneManager.Search ().GetComponentInChildren<TownBuildingCreateMaterial>();
		// Turns off every box collider under the material creation building, and also the
		// colliders of the material creation and storage units and of building 53. The two unit
		// fields come from SetBuildingUnit and stay null if no matching unit was found.
		var colliders = tMaterialCreateCollider.GetComponentsInChildren<BoxCollider>();
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].enabled = false;
		}

		m_create_material_unit.GetComponentInChildren<BoxCollider> ().enabled = false;
		m_storage_material_unit.GetComponentInChildren<BoxCollider> ().enabled = false;
		TownFieldManager.instance.GetBuilding (53).GetComponent<BoxCollider> ().enabled = false;

		//メダルCogマンの座標とサイズを取得
		var box_collider = this.m_medal_unit.GetComponent<BoxCollider>();
		// Lifts the arrow 0.2 world units above the unit, sizes it from the unit's collider and
		// then maps it from town screen space into the tutorial camera's world space.
		Vector2 coin_pos = new Vector2( box_collider.transform.position.x, box_collider.transform.position.y + 0.2f );
		Vector2 coin_size = new Vector2( box_collider.size.x, box_collider.size.y );
		//矢印アイコンの座標を変換
		var town_coin_pos = TownCamera.WorldToScreenPoint(coin_pos);
		var worldpos = this.tutorialCamera.ScreenToWorldPoint(town_coin_pos);

		//矢印アイコンを生成
		this.tutorialAttention.SetUpByWorldPos(worldpos, coin_size);

		//タップ可能に
		this.m_medal_unit.AddDelegateForOnTouchEvent(this.OnTap);
		this.tutorialMask.SetActive(false);
	}

	void StmUpdateTapMedalUnitWait()
	{
		if( this.m_tap_flag )
		{
			// endFlag is set as soon as the unit is tapped, before the medal popup steps run.
			this.endFlag = true;
			tutorialAttention.Clear ();
			TownUtility.canTouchForTutorial = false;
			this.tutorialMask.SetActive( false );

			this.stm.ChangeState( eState.MEDAL_GET_POPUP_OPEN_WAIT );
			TapJoyHelper.TrackEvent( "TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "メダル出現キャラタップ",string.Empty);


		}
	}

	void StmEnterMedalGetPopupOpenWait()
	{
		// Looked up once on entry. When it is null, the update raises the mask again on every
		// frame.
		this.m_active_popup_serif = SceneManager.Search().GetComponentInChildren<PopupTownSerif>();
	}

	void StmUpdateMedalGetPopupOpenWait()
	{
		if( this.m_active_popup_serif == null  )
		{
			this.tutorialMask.SetActive(true);
		}
		// Waits, with no time limit, until a PopupTownMedalGet exists in the scene.
		if( SceneManager.Search().GetComponentInChildren<PopupTownMedalGet>() != null )
		{
			this.stm.ChangeState(eState.MEDAL_GET_POPUP_CLOSE_WAIT);
		}

	}

	void StmEnterMedalGetPopupCloseWait()
	{
		this.tutorialMask.SetActive(false);
		// Two seconds after entry, the update highlights the popup's OK button.
		this.m_wait_time = 2f;
	}

	void StmUpdateMedalGetPopupCloseWait()
	{
		if( this.m_wait_time <= 0f )
		{
			this.TapCloseButton();
			// A large value keeps TapCloseButton from running again on later frames; 99999 seconds
			// is more than a day.
			this.m_wait_time = 99999f;
		}

		// m_tap_flag is still true from the unit tap until TapCloseButton clears it, so a popup
		// that closes within the first two seconds also ends this state.
		if(SceneManager.Search().GetComponentInChildren<PopupTownMedalGet>() == null &&  this.m_tap_flag )
		{
			this.stm.ChangeState(eState.MEDAL_FINISH_SERIF);
			this.tutorialMask.SetActive(true);
			this.tutorialAttention.Clear();
		}

		this.m_wait_time -= Time.deltaTime;
	}


	void StmEnterMedalFinishSerif()
	{
		this.tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 450, TUTORIAL_SERIF_POS_Y);
	}

	void StmUpdateMedalFinishSerif()
	{
		if( this.tutorialSerif.isFinish )
		{

			
			UITutorialManager.controllerDestroyFlag = true;
			TownUtility.canTouchForTutorial = true;
			TownUtility.canMoveCameraForTutorial = true;
			this.tutorialMask.SetActive(false);
			{
				//ワールドマップ再読み込み
				SceneRoot scene_root = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<SceneRoot>();
				// The null check guards only a missing SceneRoot component on the tagged object.
				// When it passes, the sound stop and the popup count reset happen together with
				// LoadingOnlyBoot.
				if (scene_root != null )
				{
					scene_root.LoadingOnlyBoot();
					SoundUtil.StopAll(1f);	
					GlobalObject.Instance.m_open_popup_count = 0;	
				}
			}


			TapJoyHelper.TrackEvent( "TownTutorial", UITutorialManager.currentTutorialFlag.ToString(), "箱庭チュートリアル終了",string.Empty);
			this.stm.ChangeState(eState.FINISH);
		}
	}


	public void OnTap()
	{
		// Registered by the icon, unit and OK-button steps; each wait clears the flag before
		// polling it.
		this.m_tap_flag = true;
	}

	private void TapCloseButton()
	{
		var popup_master = SceneManager.Search ().sceneRoot.GetComponentInChildren<PopupTownMedalGet> ();
		// Finds OK by a fixed child path under the popup; if the hierarchy differs, FindChild
		// returns null and this line throws.
		var button = popup_master.transform.FindChild("TransformObject/Button/Ok").GetComponent<BoxCollider> ();
		var m_button = button.gameObject.GetComponent<UIButton> ();
		m_button.onClick.Add (new EventDelegate (() => { this.OnTap (); }));

		var button_pos = button.transform.position;
		// Enlarges the highlight to 1.2 times the collider width and 1.5 times its height: 100 by
		// 40 becomes 120 by 60.
		var button_size = new Vector2 (button.size.x * 1.2f, button.size.y * 1.5f);
		this.tutorialAttention.SetUpByWorldPos (button_pos, button_size);
		// Cleared after the listener is added, so from here on only a tap on OK sets it.
		this.m_tap_flag = false;
	}





	//建物のチュートリアルで使うユニットを取得する
	private void SetBuildingUnit()
	{
		foreach (var unit in TownUnitManager.instance.townUnits)
		{
			// Only units whose start_point begins with the prefix are linked to a building.
			if( !unit.unitAction.start_point.StartsWith(BUILDING_LINK_KEY_WORD) )
			{
				continue;
			}

			// The three characters after the prefix are the building id: Unit_Position_MB002 gives
			// 2. A shorter string makes Substring throw, and non-digits make int.Parse throw.
			int building_id = int.Parse( unit.unitAction.start_point.Substring( BUILDING_LINK_KEY_WORD.Length, 3) );

			TownBuilding town_building =  GlobalObject.Instance.serverTownStaticChache.town_buildings.Find(
				(TownBuilding building) =>
				{
					return building.id == building_id;
				}
				);
			if( town_building == null )
			{
				continue;
			}

			// The building type picks the field. Among CREATE_MATERIAL buildings, id 1 fills
			// m_create_air_unit and id 2 fills m_create_material_unit; other ids are ignored. A
			// later match overwrites an earlier one.
			switch( town_building.type )
			{
			case eBuildingType.ITEMBOX_JUNIOR:
				this.m_storage_material_unit = unit;
				break;
			case eBuildingType.CREATE_MATERIAL:
				switch(town_building.id)
				{
				case 1:
					this.m_create_air_unit  =  unit.GetComponent<TownUnitBuilding>();
					break;
				case 2:
					this.m_create_material_unit = unit.GetComponent<TownUnitBuilding>();
					break;
				}
				break;
			case eBuildingType.ITEMBOX:
				this.m_storage_warehouse_unit = unit;
				break;
			case eBuildingType.EXCHANGE:
				this.m_trader_unit = unit;
				break;
			}
		}
	}


	//関係無いユニットを隠す
	//任務のやりばを表示させる
	private void HideTownUnits()
	{

		// Units kept active are the tutorial buildings, the medal unit field and each NPC tied to
		// an active town quest.
		List<TownUnitBase> show_unit_list = new List<TownUnitBase>();

		show_unit_list.Add((TownUnitBase)this.m_create_air_unit);
		show_unit_list.Add((TownUnitBase)this.m_create_material_unit);
		show_unit_list.Add(this.m_storage_material_unit);
		show_unit_list.Add(this.m_storage_warehouse_unit);
		show_unit_list.Add(this.m_trader_unit);
		// Not yet set on the Init path, so the medal unit is hidden as well and is reactivated in
		// StmEnterMedalIconNaviSerif.
		show_unit_list.Add(this.m_medal_unit);


		//キャラ設置系任務はタウンに出す
		foreach( var active_quest in GlobalObject.Instance.serverTownUserChache.user_town_quests )
		{
			TownUnitBase tUnit = TownUnitManager.instance.townUnits.Find(
				(TownUnitBase town_unit) =>
				{
					return town_unit.unitType == eTownUnitType.NPC_UNIT && town_unit.unitId == active_quest.npc_id;
				}
				);
			// Find returns null when no NPC matches; a null entry does not keep any real unit
			// visible.
			show_unit_list.Add(tUnit);
		}



		foreach( var unit in TownUnitManager.instance.townUnits )
		{

			if( show_unit_list.Contains(unit) )
			{
				continue;
			}

			// Every other unit is deactivated, not destroyed.
			unit.gameObject.SetActive(false);
		}

	}
	



	private void DestroyUnitMedalNavi()
	{
		// Disables the medal button; StmEnterMedalIconNaviSerif enables it again.
		TownManager.instance.SetEnableMedalButton (false);
	}



}
