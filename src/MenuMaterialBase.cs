/*
 * Runs the menu for a material-production building. Init fills the name, remaining time, stock,
 * production rate and fund-item labels from its arguments and the building, then opens the menu.
 * Button handlers open a level-up, building-info or quick-production popup, keep it in
 * m_open_popup_ctrl, and switch a state machine that Update ticks every frame. The level-up states
 * poll the popup until it reports completion, then show the completion popup, refresh the building
 * and close the menu. The time-crunch states wait for OnTimeCut, play a bookmark effect and a
 * short pause, request the time cut on the building, and close.
 */
using UnityEngine;

/// <summary>
/// 資材生産メニューベース.
/// </summary>
public class MenuMaterialBase : BaseTownMenu
{
	// ステートマネージャー
	protected enum eMaterialMenuState
	{
		STANDBY = 0,			// 待機.
		LEVEL_UP,               // 建物レベルアップ.
        LEVEL_UP_COMPLETE,      // 建物レベルアップ完了.
		/// <summary>
		/// Entered when the quick-production popup opens. OnTimeCut moves on from here to
		/// TIME_CRUNCH_DIRECTION; if the popup closes first, the state returns to STANDBY.
		/// </summary>
		TIME_CRUNCH,			// タイムクランチ開始.
		TIME_CRUNCH_DIRECTION,	// タイムクランチ演出開始.
		TIME_CRUNCH_COMPLETE,	// タイムクランチ完了.
	};

	/// <summary>
	/// Sub-steps of TIME_CRUNCH_DIRECTION. First wait for the effect animation to end, then wait
	/// WAIT_TIME_DIRECTION seconds, then sit in End until the state change takes effect.
	/// </summary>
	private enum eDirectionPhase
	{
		WaitEffectAnim = 0,	// エフェクトアニメ終了後.
		WaitTime,			// 指定時間待機後.
		End,
	}

	// タイムクランチ演出待ち時間.
	private const float WAIT_TIME_DIRECTION = 0.3f;

	//================================================================
	/*
	 * [UnityEditorインスペクタ設定パラメータ].
	 */
	//================================================================

	// 建物情報ボタン.
	[SerializeField]
	public UIButton m_btn_building_info;

	// レベルアップボタン.
	[SerializeField]
	public UIButton m_btn_level_up_production;

	// 生産完了ボタン.
	[SerializeField]
	public UIButton m_btn_complete;

	// 建物名.
	[SerializeField]
	public UILabel m_label_building_name;

	// 生産完了テキスト.
	[SerializeField]
	public UILabel m_label_finish_time;

	// 生産速度テキスト.
	[SerializeField]
	public UILabel m_label_production_speed;

	// 生産数テキスト.
	[SerializeField]
	public UILabel m_label_production_item_num;

	// ストック数テキスト.
	[SerializeField]
	public UILabel m_label_stock_num;

	// ファンディングアイテム所持数.
	[SerializeField]
	public UILabel m_label_funditem_count;

	// レベルアップ必要物.
	[SerializeField]
	public GameObject m_go_levelup_production;

	// 建物が最大レベルのとき.
	[SerializeField]
	public GameObject m_go_levelmax_production;

	// 建物が最大レベルのとき.
	[SerializeField]
	public UILabel m_label_levelmax_production_speed;

	// 建物が最大レベルのとき.
	[SerializeField]
	public UILabel m_label_levelmax_production_item_num;

	// 建物が最大レベルのとき.
	[SerializeField]
	public UILabel m_label_levelmax_stock_num;

	// 特定建物限定レベルアップ表示.
	[SerializeField]
	private GameObject m_go_levelup_true;

	/// <summary>
	/// 生産時間
	/// </summary>
	private UILabel m_label_create_time = null;
	//----------------------------------------------------------------
	/*
	 * [メンバ変数].
	 */
	//----------------------------------------------------------------

	// ステートマネージャー.
	private StateMachine<eMaterialMenuState> m_sm = null;
	/// <summary>
	/// Builds the state machine lazily on first access, starting in STANDBY. Only
	/// TIME_CRUNCH_DIRECTION registers enter and exit callbacks, which create and remove the
	/// effect.
	/// </summary>
	private StateMachine<eMaterialMenuState> stateMachine
	{
		get
		{
			if( m_sm == null )
			{
				m_sm = new StateMachine<eMaterialMenuState>( eMaterialMenuState.STANDBY );
				m_sm.Add( eMaterialMenuState.STANDBY, StmStandBy );
				m_sm.Add( eMaterialMenuState.LEVEL_UP, StmLevelUpUpdate );
                m_sm.Add( eMaterialMenuState.LEVEL_UP_COMPLETE, StmLevelUpCompleteUpdate );
				m_sm.Add( eMaterialMenuState.TIME_CRUNCH, StmTimeCrunchUpdate );
				m_sm.Add( eMaterialMenuState.TIME_CRUNCH_DIRECTION, StmTimeCrunchDirectionUpdate, null, null, StmTimeCrunchDirectionEnter, StmTimeCrunchDirectionExit );
				m_sm.Add( eMaterialMenuState.TIME_CRUNCH_COMPLETE, StmTimeCrunchCompleteUpdate );
			}
			return m_sm;
		}
	}

	// 演出シーケンス.
	private eDirectionPhase m_dirc_phase = eDirectionPhase.WaitEffectAnim;

	// 経過時間.
	private float m_wait_elapse = 0f;

	// エフェクト.
	private TownEffect m_effect = null;

    /// <summary>
    ///  ストックが上限に達している時のストック数の色
    /// </summary>
    private readonly Color LABEL_COLOR_ON_STOCK_MAX = Color.cyan;

    /// <summary>
    /// Always SPEED_AND_CREATE. It is used when opening the level-up popups and when checking the
    /// building-limited level-up marker.
    /// </summary>
    private TownUtility.eLevelupType levelupType
    {
        get { return TownUtility.eLevelupType.SPEED_AND_CREATE; }
    }
	//================================================================
	/*
	 * public functions.
	 */
	//================================================================

	public void Init( string _building_name, float _time_left, int _stock_now, int _stock_max, int _create_sec, int _create_num )
	{
		//---------------------------------------------------
		// 共通UI取得.
		LoadCommonUi();
        // Looks for a sibling label named "Lbl1_Time" under the finish-time label's parent. If it
        // is absent, m_label_create_time stays null and UpdateCreateTime does nothing.
        if(m_label_finish_time != null) {
            Transform parent = m_label_finish_time.transform.parent;
            Transform t_TimeLabel = parent.FindChild("Lbl1_Time");
            if( t_TimeLabel != null) {
                m_label_create_time = t_TimeLabel.GetComponent<UILabel>();
            }
        }
        // UpdateCreateTime and the calls below read m_building, so the building must be assigned
        // before Init runs.
        UpdateCreateTime();

		//---------------------------------------------------
		/*
		 * 建物名.
		 */
		SetBuildingName( _building_name );

		//---------------------------------------------------
		/*
		 * 生産完了.
		 */
		SetTimeLeft( _time_left );

		//---------------------------------------------------
		/*
		 * ストック数.
		 */
		SetStockNum( _stock_now, _stock_max );

		//---------------------------------------------------
		/*
		 * 生産効率.
		 */
		SetProductionSpeed( _create_sec, _create_num );

		//---------------------------------------------------
		/*
		 * ファンディングアイテム.
		 */
		SetFundItemValue( _time_left );

		// Chooses between the level-up group and the max-level group. That is why the Set methods
		// above fill both sets of labels.
		CheckLevelupBuilding();

        // 特定建物限定レベルアップ.
        if(m_go_levelup_true != null) {
            // The marker is shown only when TownUtility reports that this building can level up
            // with SPEED_AND_CREATE.
            m_go_levelup_true.SetActive(TownUtility.CheckTownBuildingLevelup(m_building.buildingId, levelupType));
        }

		// Opens only after every label has been filled.
		Open();
	}

	protected override void Update()
	{
		base.Update();

		//---------------------------------------------------
		// ステートマネージャー.
		stateMachine.ExecUpdate();
	}

    /// <summary>
    /// Shows the time for one production cycle at the current level: the base time divided by the
    /// level's speed rate, truncated to whole seconds. For example, a base of 600 with a rate of
    /// 1.5 gives 400 seconds, displayed as "/" followed by ConvTimeString(400).
    /// </summary>
    protected void UpdateCreateTime() {
        if(m_label_create_time != null) {
            int baseSpeed = TownUtility.GetMaterialCreateBaseSpeed(m_building.buildingId);
            float RateSpeed = TownUtility.GetCreateSpeedRate(m_building.buildingId, m_building.level);
            int createSpeed =(int) (baseSpeed / RateSpeed);
            m_label_create_time.text = "/" + TownUtility.ConvTimeString(createSpeed);
        }
    }

	//================================================================
	/*
	 * StateContextMethod.
	 */
	//================================================================
	/// <summary>
	/// アイドル.
	/// </summary>
	void StmStandBy()
	{
		// 何もしない.
	}

	/// <summary>
	/// レベルアップ.
	/// </summary>
	void StmLevelUpUpdate()
	{
		// With no popup stored, the state falls back to STANDBY. Otherwise it stays in LEVEL_UP
		// each frame until the stored popup is a PopupTownBuildingLevelup that reports
		// LEVEL_UP_COMPLETE.
		if( m_open_popup_ctrl != null )
		{
			PopupTownBuildingLevelup pop = m_open_popup_ctrl as PopupTownBuildingLevelup;
			if( pop == null ) return;
			if( pop.townBuildingLevelupState != PopupTownBuildingLevelup.eTownBuildingLevelup.LEVEL_UP_COMPLETE ) return;

			// レベルアップ完了をOpen.
			m_open_popup_ctrl = OpenLevelupComplete( levelupType );

            // The state changes before Close. Close is not blocked because only the time-crunch
            // states suppress it.
            stateMachine.ChangeState(eMaterialMenuState.LEVEL_UP_COMPLETE, false);

            if (TownFieldManager.instance != null) {
                // Refreshes the building on the town field, if a field manager exists, so it
                // reflects the new level.
                TownFieldManager.instance.UpdateBuilding(m_building.staticBuilding.id);
            }

            // Re-evaluates max level, so reaching the cap swaps in the max-level group.
            CheckLevelupBuilding();

            Close();          
		}
		else
		{
			stateMachine.ChangeState( eMaterialMenuState.STANDBY, false );
		}
	}

    void StmLevelUpCompleteUpdate() {
        // Waits for the completion popup to close, then refreshes the cycle time using the new
        // level.
        if (PopupControllerUtil.IsClosed(m_open_popup_ctrl)) {
            UpdateCreateTime();
            stateMachine.ChangeState(eMaterialMenuState.STANDBY, false);
        }
    }

    /// <summary>
    /// タイムクランチ.
    /// </summary>
    void StmTimeCrunchUpdate()
	{
		// タイムクランチ.
		if( m_open_popup_ctrl.IsClosed() )
		{
			// Reached when the quick-production popup closes without OnTimeCut having moved the
			// state on.
			stateMachine.ChangeState( eMaterialMenuState.STANDBY, false );
		}
	}

	/// <summary>
	/// タイムクランチ演出 Enter.
	/// </summary>
	void StmTimeCrunchDirectionEnter()
	{
		// 生成.
		m_dirc_phase = eDirectionPhase.WaitEffectAnim;
		// The phase is reset on every entry, so a repeated time crunch starts from the animation
		// wait again.
		CreateEffect();
	}

	/// <summary>
	/// タイムクランチ演出.
	/// </summary>
	void StmTimeCrunchDirectionUpdate()
	{
		// Uses fixedDeltaTime rather than deltaTime, so each Update adds a fixed step regardless
		// of frame rate. With a step of 0.02, the 0.3-second wait takes about 15 Update calls.
		float elapse = Time.fixedDeltaTime;

		switch( m_dirc_phase )
		{
		case eDirectionPhase.WaitEffectAnim:
			//----------------------------------
			if( m_effect != null )
			{
				// If the effect could not be created, m_effect is null and the phase goes straight
				// to the timed wait.
				if( m_effect.IsEndAnimation() == false ) break;	// アニメが再生されている間は待機.
			}

			// 待機時間へ遷移.
			m_effect = null;
			m_wait_elapse = 0f;
			m_dirc_phase = eDirectionPhase.WaitTime;
			break;

		case eDirectionPhase.WaitTime:
			//----------------------------------
			m_wait_elapse += elapse;
			if( m_wait_elapse >= WAIT_TIME_DIRECTION )
			{
				// タイムクランチ演出終了.
				m_dirc_phase = eDirectionPhase.End;
				// Changing state runs StmTimeCrunchDirectionExit, which removes the effect and
				// re-enables the level-up button.
				stateMachine.ChangeState( eMaterialMenuState.TIME_CRUNCH_COMPLETE, false );
			}
			break;

		case eDirectionPhase.End:
			break;
		}
	}

	/// <summary>
	/// タイムクランチ演出 Exit.
	/// </summary>
	void StmTimeCrunchDirectionExit()
	{
		// エフェクト削除.
		if( m_effect != null )
		{
			// Force-ends an effect that has not finished, for example when the state changes
			// before the animation ends.
			if( m_effect.isEnd == false ) m_effect.RequestEndForce();
			m_effect = null;
		}

        // ボタンを有効に.
        if (m_btn_level_up_production != null)
        {
            m_btn_level_up_production.isEnabled = true;
        }
	}

    /// <summary>
    /// While the confirmation popup or the effect is active, closing is refused so the sequence can
    /// finish. TIME_CRUNCH_COMPLETE is allowed through, which is how StmTimeCrunchCompleteUpdate
    /// closes the menu.
    /// </summary>
    public override void Close()
    {
        // タイムクランチ演出中はCloseを呼ばないようにする
        if (m_sm.stateCur == eMaterialMenuState.TIME_CRUNCH ||
            m_sm.stateCur == eMaterialMenuState.TIME_CRUNCH_DIRECTION)
        {
            return;
        }

        base.Close();
    }

    /// <summary>
    /// タイムクランチ完了.
    /// </summary>
    void StmTimeCrunchCompleteUpdate()
	{
		// 終了.
		TownBuildingCreateMaterialBase build_material = m_building as TownBuildingCreateMaterialBase;
		// The time cut is requested only when the building is a TownBuildingCreateMaterialBase;
		// any other building type just closes.
		if( build_material != null ) build_material.RequestTimeCut(); 

		// 自信を閉じる.
		Close();
		// Returning to STANDBY right away means this state runs for a single frame.
		stateMachine.ChangeState( eMaterialMenuState.STANDBY, false );
	}

	//================================================================
	/*
	 * [UI制御関数].
	 */
	//================================================================

	//----------------------------------------------------------------
	/*
	 * 建物名.
	 */
	private void SetBuildingName( string _name )
	{
		m_label_building_name.text = _name;
	}

	//----------------------------------------------------------------
	/*
	 * 生産速度テキスト.
	 */
	private void SetProductionSpeed( int _create_sec, int _create_num )
	{
		// 秒を時分に変換.
		string time_str = TownUtility.ConvTimeString( _create_sec );
		// The normal and max-level labels are both written; CheckLevelupBuilding decides which
		// group is visible.
		if( m_label_production_speed != null )
		{
			m_label_production_speed.text = time_str.ToString();
		}
		if( m_label_levelmax_production_speed != null )
		{
			m_label_levelmax_production_speed.text = time_str.ToString();
		}

		//---------------------------------------------------
		/*
		 * 生産数.
		 */
		if( m_label_production_item_num != null )
		{
			m_label_production_item_num.text = _create_num.ToString();
		}
		if( m_label_levelmax_production_item_num != null )
		{
			m_label_levelmax_production_item_num.text = _create_num.ToString();
		}
	}
	
	/// <summary>
	/// 完成予定時間からファンディングアイテム個数を算出し、ウィンドウ更新.
	/// </summary>
	public void SetFundItemValue( float _time_left )
	{
		int value = 0;
		// A remaining time of zero or less gives 0 fund items, which disables the complete button.
		if( _time_left > 0f )
		{
			value = TownUtility.GetTownTimeCrunchFundItem( m_building.staticBuilding.id, _time_left );
		}
		
		m_label_funditem_count.text = value.ToString();
		// The complete button is touched only in STANDBY, so the disabled state set by OnTimeCut
		// is not undone during the time-crunch sequence.
		if( stateMachine.stateCur == eMaterialMenuState.STANDBY )
		{
			if( m_btn_complete != null ) m_btn_complete.isEnabled = ( value > 0 );
		}
		
		// Forwards the time to the quick-production popup when that is the popup currently open.
		PopupTownQuickProduction pop = m_open_popup_ctrl as PopupTownQuickProduction;
		if( pop != null )
		{
			pop.SetFundItemValue( _time_left );
		}
	}
			
	//----------------------------------------------------------------
	/*
	 * ストック数テキスト.
	 */
	public void SetStockNum( int _now, int _max )
	{
		// For example, 30 of 30 gives "30/30" in cyan. Any count at or above the maximum turns
		// cyan, and 12 of 30 stays white.
		string str = _now.ToString() + "/" + _max.ToString();
        bool isStockMax = (_now >= _max);

		if( m_label_stock_num != null )
		{
			m_label_stock_num.text = str;
            m_label_stock_num.color = isStockMax ? LABEL_COLOR_ON_STOCK_MAX : Color.white;
		}
		if( m_label_levelmax_stock_num != null )
		{
			m_label_levelmax_stock_num.text = str;
            m_label_levelmax_stock_num.color = isStockMax ? LABEL_COLOR_ON_STOCK_MAX : Color.white;
		}
	}
			
	//----------------------------------------------------------------
	/*
	 * 生産完了テキスト.
	 */
	public void SetTimeLeft( float _time_left )
	{
		// Negative times leave the label unchanged. Fractional seconds are truncated before
		// formatting.
		if( _time_left < 0f ) return;

		// 秒を時分に変換.
		string time_str = TownUtility.ConvTimeString( (int)_time_left );

		m_label_finish_time.text = time_str.ToString();
	}
	/// <summary>
	/// Updates only an open quick-production popup; the menu's own finish-time label is not changed
	/// here.
	/// </summary>
	public void SetTimeLeftFull( float _time_left )
	{
		// Popupが開いていた場合は更新.
		PopupTownQuickProduction pop = m_open_popup_ctrl as PopupTownQuickProduction;
		if( pop != null )
		{
			pop.SetTimeLeft( _time_left );
		}
	}


	//================================================================
	//================================================================
	//================================================================
	/*
	 * ボタンイベント.
	 */
	//================================================================
	/// <summary>
	/// レベルアップ.
	/// </summary>
	void LevelUpStart()
	{
		// The popup is stored so StmLevelUpUpdate can poll its state each frame.
		m_open_popup_ctrl = OpenLevelup( levelupType );

		// 各ステートへ.
		stateMachine.ChangeState( eMaterialMenuState.LEVEL_UP, false );
	}

	/// <summary>
	/// タイムクランチ開始.
	/// </summary>
	public override void OnTimeCut()
	{
		// Acts only during TIME_CRUNCH. The level-up button is re-enabled when the direction state
		// exits; the complete button is not.
		if( stateMachine.stateCur == eMaterialMenuState.TIME_CRUNCH )
		{
			// ボタンを無効に.
			if( m_btn_complete != null ) m_btn_complete.isEnabled = false;
			if( m_btn_level_up_production != null ) m_btn_level_up_production.isEnabled = false;

			// タイムクランチ演出へ遷移.
			stateMachine.ChangeState( eMaterialMenuState.TIME_CRUNCH_DIRECTION, false );
		}
	}

	//================================================================
	//================================================================
	//================================================================
	/*
	 * onClick.
	 */
	//================================================================
	/// <summary>
	/// 建物情報ボタン.
	/// </summary>
	public void OnPressBuildingInfo()
	{
		// Presses are ignored while the menu is closing or while another popup is still open.
		if( isClosing ) return;
		if( m_open_popup_ctrl.IsClosed() == false ) return;

		SoundUtil.PlaySE_PositiveButton();
		
		// 建物情報ポップアップ.
		m_open_popup_ctrl = OpenBuildingInfo();
	}

	/// <summary>
	/// レベルアップボタン.
	/// </summary>
	public void OnPressLevelUpSpeedAndCreate()
	{
		if( isClosing ) return;
		if( m_open_popup_ctrl.IsClosed() == false ) return;

		SoundUtil.PlaySE_PositiveButton();
		
		// レベルアップ.
		LevelUpStart();
	}

	/// <summary>
	/// 生産完了ボタン.
	/// </summary>
	public void OnPressProductionComplete()
	{
		if( isClosing ) return;
		if( m_open_popup_ctrl.IsClosed() == false ) return;
		
		SoundUtil.PlaySE_PositiveButton();

		// タイムクランチ確認ポップアップ.
		PopupTownQuickProduction pop = PopupListManager.instance.Open<PopupTownQuickProduction>();
		if( pop != null )
		{
			pop.SetTownBuilding( m_building );	// この関数でメニューの制御を行いますので、
			pop.SetParentMenu( this );			// Open した Popup 以外で制御を行わないようにお願いします
			m_open_popup_ctrl = pop;
		}
        // The state changes to TIME_CRUNCH even when the popup fails to open.
        stateMachine.ChangeState(eMaterialMenuState.TIME_CRUNCH, false);
    }
	//================================================================
	//================================================================
	//================================================================
	//================================================================


	/// <summary>
	/// レベルアップが可能かチェック
	/// </summary>
	void CheckLevelupBuilding()
	{
		// The maximum level is always looked up for SPEED_AND_CREATE. Only an exact match with the
		// user's level shows the max-level group.
		int level_max = TownUtility.GetBuildingLevelMax( m_building.staticBuilding.id, TownUtility.eLevelupType.SPEED_AND_CREATE );

		if( m_building.userBuilding.level == level_max )
		{
			// レベルアップボタン非表示.
			m_btn_level_up_production.gameObject.SetActive( false );
			m_go_levelup_production.SetActive( false );
			m_go_levelmax_production.SetActive( true );
		}
		else
		{
			// レベルアップボタン表示.
			m_btn_level_up_production.gameObject.SetActive( true );
			m_go_levelup_production.SetActive( true );
			m_go_levelmax_production.SetActive( false );
		}
	}
	//================================================================
	//================================================================
	//================================================================
	/*
	 * [演出関連].
	 */
	//================================================================

	/// <summary>
	/// 演出用エフェクト生成.
	/// しおり１個使用.
	/// </summary>
	void CreateEffect()
	{
		// Parents the effect to the menu at its local origin with unit scale, on the "Main2D"
		// layer so it draws with the menu UI.
		m_effect = TownEffectManager.instance.CreateEffect<TownEffect>("bookmark");
		if( m_effect != null )
		{
			m_effect.SetParent( transform );
			m_effect.SetLocalPos( Vector3.zero );
			m_effect.SetScale( Vector3.one );
			OKUtility.SetLayerRecursive( m_effect.gameObject, "Main2D" );
		}
	}
}
