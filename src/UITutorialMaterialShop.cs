/*
 * Runs a scripted tutorial over the town's material shop as a state machine, where each Run call
 * steps the serif text and then the current state's update. Entering START_WAIT finds the object
 * tagged SceneRoot and disables every BoxCollider under TownField. The states then alternate
 * between text pages and highlights on one UI target at a time, and each highlight waits for
 * m_tap_flag, which the target's click delegate sets through OnTap or OnTapAndMask. Quest 1 skips
 * straight to SECOND_DESC. A missing UI target makes RestoreTown re-enable the colliders and the
 * machine jump to FINISH.
 */
using UnityEngine;

public class UITutorialMaterialShop : UITutorialController
{
	const string TUTORIAL_TEXT_KEY = "MaterialShop";

	/// <summary>
	/// Handlers use this field directly; it is non-null by then because handlers are only
	/// registered inside the stm builder.
	/// </summary>
	private StateMachine<eState>	m_state_machine = null;
	/// <summary>
	/// Shared countdown in seconds: one second before leaving START_WAIT and one second in OK_TAP
	/// before the OK button is highlighted.
	/// </summary>
	private float					m_wait_time;
	private GameObject				m_scene_root;
	/// <summary>
	/// Set by the click delegates that the Tap* setups hook; each setup clears it last, so a tap
	/// from the previous step cannot advance the next one.
	/// </summary>
	private bool					m_tap_flag;

	/// <summary>
	/// Builds the machine on first access; each state gets only an update and an enter handler, and
	/// FINISH gets none, so nothing runs once it is reached.
	/// </summary>
	private StateMachine<eState>	stm {
		get {
			if (m_state_machine == null) {
				m_state_machine = new StateMachine<eState>(eState.START_WAIT);
				m_state_machine.Add(eState.START_WAIT,		StmUpdateStartWait,		null,				null,		StmEnterStartWait,		null);
				m_state_machine.Add(eState.FIRST_DESC,		StmUpdateFirstDesc,		null,				null,		StmEnterFirstDesc,		null);
				m_state_machine.Add(eState.SHOP_TAP,		StmUpdateShopTap,		null,				null,		StmEnterShopTap,		null);
				m_state_machine.Add(eState.SECOND_DESC,		StmUpdateSecondDesc,	null,				null,		StmEnterSecondDesc,		null);
				m_state_machine.Add(eState.BUY_TAP,			StmUpdateBuyTap,		null,				null,		StmEnterBuyTap,			null);
				m_state_machine.Add(eState.OK_TAP,			StmUpdateOkTap,			null,				null,		StmEnterOkTap,			null);
				m_state_machine.Add(eState.THIRD_DESC,		StmUpdateThirdDesc,		null,				null,		StmEnterThirdDesc,		null);
				m_state_machine.Add(eState.CANCEL_TAP,		StmUpdateCancleTap,		null,				null,		StmEnterCancleTap,		null);
				m_state_machine.Add(eState.FOURTH_DESC,		StmUpdateFourthDesc,	null,				null,		StmEnterFourthDesc,		null);
				m_state_machine.Add(eState.NO_TAP,			StmUpdateNoTap,			null,				null,		StmEnterNoTap,			null);
				m_state_machine.Add(eState.FOUCS_CHANGE,	StmUpdateFoucsChange,	null,				null,		StmEnterFoucsChange,	null);
				m_state_machine.Add(eState.FINAL_DESC,		StmUpdateFinalDesc,		null,				null,		StmEnterFinalDesc,		null);
				m_state_machine.Add(eState.FINISH);
			}
			return m_state_machine;
		}
	}

	public override void Init( int _quest_id)
    {
        base.Init(_quest_id);
        // The mask stays up from the start and is lowered when START_WAIT's one-second wait runs
        // out.
        tutorialMask.SetActive(true);
    }

    public override void Run()
    {
        // The serif is stepped before the state update, so isFinish checks see this frame's text
        // progress.
        tutorialSerif.Run();
        stm.ExecUpdate();
    }

	public override int GetCurrentPage()
    {
		// Pages are the enum's int values, so the last page FINISH is 12.
		return (int) stm.stateCur;
	}

	public override int GetLastPage()
    {
		return (int)eState.FINISH;
	}

    /// <summary>
    /// Restores camera movement and the town colliders before base teardown; this relies on
    /// m_scene_root having been found in START_WAIT.
    /// </summary>
    public override void ErrorDestroy()
    {
        TownUtility.canMoveCameraForTutorial = true;
        UITutorialManager.controllerDestroyFlag = true;

		Transform field_transform = m_scene_root.transform.FindChild("TownField");
		BoxCollider[] buildings_box = field_transform.GetComponentsInChildren<BoxCollider>();
		foreach( var box in buildings_box){
			box.enabled = true;
		}

        base.ErrorDestroy();
    }
    //! チュートリアルの最初
    void StmEnterStartWait()
    {
        // Camera movement is locked for the whole tutorial; every exit path sets it back to true.
        UITutorialManager.controllerDestroyFlag = false;
        TownUtility.canMoveCameraForTutorial = false;

        m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");

        // Without a scene root there are no colliders to disable, so the flags are reverted and
        // the tutorial ends at once.
        if (m_scene_root == null)
        {
            endFlag = true;
            TownUtility.canMoveCameraForTutorial = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        //建物の当たり判定の無効化
        Transform field_transform = m_scene_root.transform.FindChild("TownField");
		BoxCollider[] buildings_box = field_transform.GetComponentsInChildren<BoxCollider>();

		foreach( var box in buildings_box){
            box.enabled = false;
        }
       
        // One-second delay before the first text.
        m_wait_time = 1.0f;

        TapJoyHelper.TrackEvent("TownPartialTutorial" ,UITutorialManager.currentTutorialFlag.ToString(), "マテリアルショップチュートリアル開始", string.Empty);
    }

    void StmUpdateStartWait()
    {
        // The check runs before the decrement, so the change fires on the first frame after the
        // summed deltas reach one second; at 60 fps that is about frame 61.
        if (m_wait_time <= 0 && m_quest_id == 1)
        {
            tutorialMask.SetActive(false);
            m_state_machine.ChangeState(eState.SECOND_DESC);
        }
        else if(m_wait_time <= 0)
        {
            tutorialMask.SetActive(false);
            m_state_machine.ChangeState(eState.FIRST_DESC);
        }
        m_wait_time -= Time.deltaTime;
    }

    // --------------------------------------------------
    /// 最初の説明
    void StmEnterFirstDesc()
    {
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 10, TUTORIAL_SERIF_POS_Y);
    }

    void StmUpdateFirstDesc()
    {
        if (tutorialSerif.isFinish)
            m_state_machine.ChangeState(eState.SHOP_TAP);
    }
    
    void StmEnterShopTap()
    {
        TapMaterialShop();
    }

    void StmUpdateShopTap()
    {
        // The highlight is cleared before leaving so the next target's setup starts from an empty
        // attention.
        if (m_tap_flag)
        {
            tutorialAttention.Clear();
            m_state_machine.ChangeStateImmediate(eState.SECOND_DESC);
        }
    }

    // --------------------------------------------------
    /// 二番目の説明
    void StmEnterSecondDesc()
    {
        // Quest 1 arrives here straight from START_WAIT and gets page 25; other quests, coming
        // through the shop tap, get page 20.
        if ( m_quest_id == 1)
            tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 25, TUTORIAL_SERIF_POS_Y);
        else
            tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 20, TUTORIAL_SERIF_POS_Y);
    }

    void StmUpdateSecondDesc()
    {
        if (tutorialSerif.isFinish)
        {
            m_state_machine.ChangeState(eState.BUY_TAP);
            // The mask goes up once the text ends; BuyTap's entry lowers it after the product
            // highlight is set.
            tutorialMask.SetActive(true);
        }
    }

    //購入ボタンクリック
    void StmEnterBuyTap()
    {
        TapProduct();
        tutorialMask.SetActive(false);
    }

    /// <summary>
    /// The mask is raised on the tap, and OK_TAP's timer then delays the OK highlight by one
    /// second.
    /// </summary>
    void StmUpdateBuyTap()
    {
        if (m_tap_flag)
        {
            tutorialAttention.Clear();
            tutorialMask.SetActive(true);
            m_state_machine.ChangeState(eState.OK_TAP);
        }
    }


    void StmEnterOkTap()
    {
        // The flag from the product tap is cleared here, because OK_TAP hooks its button only
        // after the timer runs out.
        m_wait_time = 1.0f;
        m_tap_flag = false;
    }
    
    void StmUpdateOkTap()
    {
        // The tap check comes before the timer block, so a tap on OK is seen on the frame after
        // OnTapAndMask sets the flag.
        if (m_tap_flag)
        {
            endFlag = true;
            tutorialAttention.Clear();
            m_state_machine.ChangeStateImmediate(eState.THIRD_DESC);
            
            TapJoyHelper.TrackEvent("TownPartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "購入完了", string.Empty);
        }

        //チュートリアル用の購入処理
        if (m_wait_time <= 0)
        {
            TapOkButton();
            tutorialMask.SetActive(false);
            // A very large value keeps the timer from reaching zero again, so the OK button is set
            // up and hooked only once.
            m_wait_time = 999999.0f;
        }

        m_wait_time -= Time.deltaTime;
    }

    void StmEnterThirdDesc()
    {
        // Highlights the cost frame on the same confirmation popup while page 30 plays.
        FoucsCost();
        tutorialMask.SetActive(false);
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 30, TUTORIAL_SERIF_POS_Y);
    }

    void StmUpdateThirdDesc()
    {
        if (tutorialSerif.isFinish)
            m_state_machine.ChangeStateImmediate(eState.CANCEL_TAP);
    }

    void StmEnterCancleTap()
    {
        TapCancleButton();
        m_wait_time = 1.0f;
    }
    /// <summary>
    /// Only the tap on the hooked Cancel button advances this state.
    /// </summary>
    void StmUpdateCancleTap()
    {
        if (m_tap_flag)
        {
            tutorialAttention.Clear();
            m_state_machine.ChangeStateImmediate(eState.FOUCS_CHANGE);
        }
    }

	void StmEnterFourthDesc()	{}
	void StmUpdateFourthDesc()	{}

    //入れ替えボタンを促す
    void StmEnterFoucsChange()
    {
        // The update button is only highlighted, not hooked; this state moves on when page 50
        // finishes.
        FoucsChange();
        tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 50, TUTORIAL_SERIF_POS_Y);
    }

	void StmUpdateFoucsChange()
	{
		if (tutorialSerif.isFinish) {
			tutorialAttention.Clear();
			m_state_machine.ChangeStateImmediate(eState.NO_TAP);
		}
	}
	//右上のバツを促す
	void StmEnterNoTap()
	{
		TapCloseButton();
	}

	/// <summary>
	/// Waits for the close button's click delegate.
	/// </summary>
	void StmUpdateNoTap()
	{
		if (m_tap_flag)
		{
			tutorialAttention.Clear();
			m_state_machine.ChangeStateImmediate(eState.FINAL_DESC);
		}
		m_wait_time -= Time.deltaTime;
	}

	void StmEnterFinalDesc()
	{
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY, 60, TUTORIAL_SERIF_POS_Y);
		tutorialAttention.Clear();
	}
    
    // --------------------------------------------------
	void StmUpdateFinalDesc()
	{
		// Undoes everything START_WAIT locked: camera movement, the town colliders and the medal
		// button, then reports completion.
		if (tutorialSerif.isFinish) {
            TownUtility.canMoveCameraForTutorial = true;
            UITutorialManager.controllerDestroyFlag = true;
            TownManager.instance.SetEnableMedalButton(true);
			Transform field_transform = m_scene_root.transform.FindChild("TownField");
			BoxCollider[] buildings_box = field_transform.GetComponentsInChildren<BoxCollider>();
			foreach( var box in buildings_box){
				box.enabled = true;
			}

			m_state_machine.ChangeState(eState.FINISH);
            TapJoyHelper.TrackEvent("TownPartialTutorial", UITutorialManager.currentTutorialFlag.ToString(), "マテリアルショップチュートリアル終了", string.Empty);
		}
	}

    void TapMaterialShop()
    {
        // The building is fetched by id; a missing building ends the tutorial the same way as a
        // missing UI target.
        var building = TownFieldManager.instance.GetBuilding(52);
        Transform building_transform = building == null ? null : building.transform;

        if (building_transform == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }
        
        // Only this building's collider is re-enabled, so it is the one town object that can be
        // touched.
        building_transform.GetComponent<BoxCollider>().enabled = true;
        building_transform.GetComponent<TownBuildingImportItem>().AddDelegateForOnTouchEvent(new TouchController.AddOnTouchMethod(OnTap));
        
        // The highlight sits 0.5 world units above the building's origin.
        Vector2 attent_pos = new Vector2(building_transform.position.x, (building_transform.position.y + 0.5f));
        Vector2 attent_size = building_transform.GetComponent<BoxCollider>().size;
        
        //フォーカス位置の計算
        Vector3 screen_pos = TownCamera.WorldToScreenPoint(attent_pos);
        // World to screen through the town camera, then screen back to world through the tutorial
        // camera, puts the highlight in the tutorial camera's space over the building.
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        // The box is shrunk to 90 percent of the collider's width and 80 percent of its height; a
        // 2 by 3 collider gives 1.8 by 2.4.
        tutorialAttention.SetUpByWorldPos(
            focusPos_3D,
            new Vector2( attent_size.x * 0.9f, attent_size.y * 0.8f)
        );

        m_tap_flag = false;
    }

    void TapProduct()
    {
        // The product grid is looked up by its full hierarchy path under the scene root.
        Transform item_transform = m_scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/FacilityUi/ImportProduct(Clone)/Pop/ItemList/Grid");
        
        if (item_transform == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        UIButton sprite_button = item_transform.transform.FindChild("Item1(Clone)/1").GetComponent<UIButton>();

        //アタッチボタンの当たりを抑制
        item_transform.transform.FindChild("Item1(Clone)/Attach/1").GetComponent<BoxCollider>().enabled = false;

        Vector2 attent_pos = sprite_button.transform.position;
        Vector2 attent_size = sprite_button.GetComponent<BoxCollider>().size;

        //フォーカス位置の計算
        Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        tutorialAttention.SetUpByWorldPos(
           focusPos_3D,
           new Vector2(attent_size.x * 0.9f, attent_size.y),
           true,
           false,
           false
        );

        sprite_button.onClick.Add(new EventDelegate(() => {
            OnTap();
        }));

        m_tap_flag = false;
    }

    void TapOkButton()
    {
        // The confirmation popup is searched for anywhere under the scene root.
        PopupTownImportConfirmation popup_ok = m_scene_root.GetComponentInChildren<PopupTownImportConfirmation>();
        
        if (popup_ok == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        UIButton ok_button = popup_ok.transform.FindChild("TransformObject/Button/Ok").GetComponent<UIButton>();

        if (ok_button == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
        }

        Vector2 attent_pos = ok_button.transform.position;
        Vector2 attent_size = ok_button.GetComponent<BoxCollider>().size;

        //フォーカス位置の計算
        Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        tutorialAttention.SetUpByWorldPos(
            focusPos_3D,
            attent_size
        );

        // OnTapAndMask raises the mask as the purchase is confirmed; THIRD_DESC's entry lowers it
        // again.
        ok_button.onClick.Add(new EventDelegate(() => {
            OnTapAndMask();
        }));

        m_tap_flag = false;
    }

    //キャンセルボタンを促す
    void TapCancleButton()
    {
        PopupTownImportConfirmation popup_ok = m_scene_root.GetComponentInChildren<PopupTownImportConfirmation>();
        
        if(popup_ok == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        // Cancel sits on the same popup as OK.
        UIButton cancle_button = popup_ok.transform.FindChild("TransformObject/Button/Cancel").GetComponent<UIButton>();

        if(cancle_button == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
        }
        
        Vector2 attent_pos = cancle_button.transform.position;
        Vector2 attent_size = cancle_button.GetComponent<BoxCollider>().size;

        //フォーカス位置の計算
        Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        tutorialAttention.SetUpByWorldPos(
            focusPos_3D,
            attent_size,
            true,
            false,
            false
        );
        
        cancle_button.onClick.Add(new EventDelegate(() => {
            OnTap();
        }));

        m_tap_flag = false;
    }
	//マテリアルショップ右上の×ボタンを促す
	void TapCloseButton()
	{
		Transform closeButton_transform = m_scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/FacilityUi/ImportProduct(Clone)/Pop/ItemList/BackGround/Close");

		if (closeButton_transform == null)
		{
			RestoreTown();
			endFlag = true;
			UITutorialManager.controllerDestroyFlag = true;
			m_state_machine.ChangeState(eState.FINISH);
			return;
		}

		Vector2 attent_pos = closeButton_transform.transform.position;

		//フォーカス位置の計算
		Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
		Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

		// Fixed 75 by 75 box, not taken from any collider.
		Vector2 focusSize = new Vector2(75.0f, 75.0f);

		tutorialAttention.SetUpByWorldPos(
			focusPos_3D,
			focusSize,
            true,
			false,
			false
			);
        UIButton closeButton = closeButton_transform.GetComponent<UIButton>();
        closeButton.onClick.Add(new EventDelegate(() => {
            OnTap();
        }));

        m_tap_flag = false;
	}

    void FoucsCost()
    {
        // Only highlights; no delegate is hooked, since THIRD_DESC advances when its text ends.
        PopupTownImportConfirmation popup_ok = m_scene_root.GetComponentInChildren<PopupTownImportConfirmation>();

        if (popup_ok == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }

        UISprite cost_widget = popup_ok.transform.FindChild("TransformObject/ProductionItem/MaterialCount/Frame").GetComponent<UISprite>();

        if (cost_widget == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
        }

        Vector2 attent_pos = cost_widget.transform.position;
        Vector2 attent_size = cost_widget.localSize;

        //フォーカス位置の計算
        Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        // Width is the sprite's width plus 40 with a fixed height of 50; a 200-wide frame gives
        // 240 by 50.
        tutorialAttention.SetUpByWorldPos(
            focusPos_3D,
            new Vector2(attent_size.x + 40.0f, 50.0f),
            false,      //アニメーション
            false       //反転
        );
    }

    void FoucsChange()
    {
        Transform replace_button = m_scene_root.transform.FindChild("Camera(10)UI/Panel(02)UI/FacilityUi/ImportProduct(Clone)/Footer/NextListTime/UpdateButton");

        if (replace_button == null)
        {
            RestoreTown();
            endFlag = true;
            UITutorialManager.controllerDestroyFlag = true;
            m_state_machine.ChangeState(eState.FINISH);
            return;
        }
        
        Vector2 attent_pos = replace_button.transform.position;
        Vector2 attent_size = replace_button.GetComponent<BoxCollider>().size;
        
        //フォーカス位置の計算
        Vector3 screen_pos = GameObject.FindGameObjectWithTag("BackCamera").GetComponent<Camera>().WorldToScreenPoint(attent_pos);
        Vector3 focusPos_3D = tutorialCamera.ScreenToWorldPoint(screen_pos);

        // Collider size plus 20 on each axis; 100 by 40 gives 120 by 60.
        tutorialAttention.SetUpByWorldPos(
            focusPos_3D,
            new Vector2(attent_size.x + 20.0f, attent_size.y + 20.0f),
            false,      //アニメーション
            false       //反転
        );
    }

    /// <summary>
    /// Public so the click and touch delegates hooked by the Tap* setups can call it.
    /// </summary>
    public void OnTap()
    {
        m_tap_flag = true;
    }

    /// <summary>
    /// Does not touch controllerDestroyFlag or endFlag; each caller sets those itself.
    /// </summary>
    private void RestoreTown()
    {
        TownUtility.canMoveCameraForTutorial = true;
        Transform field_transform = m_scene_root.transform.FindChild("TownField");
        BoxCollider[] buildings_box = field_transform.GetComponentsInChildren<BoxCollider>();
        foreach( var box in buildings_box){
            box.enabled = true;
        }
    }

    //マスクも行う
    public void OnTapAndMask()
    {
        m_tap_flag = true;
        tutorialMask.SetActive(true);
    }

    /// <summary>
    /// The declared order sets the page numbers returned by GetCurrentPage.
    /// </summary>
    enum eState: int
    {
        START_WAIT = 0,
        FIRST_DESC,
        SHOP_TAP,
        SECOND_DESC,
        BUY_TAP,
        OK_TAP,
        THIRD_DESC,
        CANCEL_TAP,
		FOURTH_DESC,
		NO_TAP,
        FOUCS_CHANGE,
        FINAL_DESC,

		FINISH,
	}
}
