/*
 * A tappable town building that opens the town memory popup and shows how many sub crystals are
 * lit. Start loads the popup prefab, caches the Animator found under each sub crystal child path,
 * and registers the static Instance. OnTouch plays the tap animation, disables camera movement,
 * touch and the town UI, opens the popup, and switches the two-state machine to OPEN_MENU. Each
 * Update in that state checks whether the popup instance is gone; once it is, the controls are
 * restored and the state returns to STAND_BY. Update does nothing while the user town data is
 * absent.
 */
using UnityEngine;

[AddComponentMenu("GUI/TownObject/MemoriesHouse")]
public class MemoriesHouse : TownObjectBase
{
	/// <summary>
	/// ステートマシンのステート列挙
	/// </summary>
	enum eState
	{
		STAND_BY,
        OPEN_MENU,
	};
	
	// 定数定義
	const string ANIME_IDLE_NAME = "MBg{0:D3}_Idle";
	const string ANIME_TAP_NAME = "MBg{0:D3}_Tap_Grade{1:D1}";
	const string PREFAB_POPUP_TOWN_MEMORY = "Popup/PopupTownMemory";
    const int AREA_ID = 2;

	// メンバー変数
	private bool m_tap_anime_play_flag = false;
	private int m_grade;
    private int m_def_select_unit_id = 0;
    private GameObject m_active_popup;

    readonly string[] SUBCRYSTAL_OBJECT_NAME_TBL =
	{
		 "Crystal/Shinto_Shrine_02"
		,"Crystal/Shinto_Shrine_06"
		,"Crystal/Shinto_Shrine_04"
		,"Crystal/Shinto_Shrine_07" 
 	};
	string SUBCRYSTAL_ACTIVE_ANIM_NAME = "Loop";
	string SUBCRYSTAL_INACTIVE_ANIM_NAME = "Default";

    private PopupTownMemory m_popup_town_memory;
    StateMachine<eState> m_sm;

    static MemoriesHouse m_instance;
    public static MemoriesHouse Instance
    {
        get { return m_instance; }
    }

    Animator[] m_sub_crystal_anim_tbl;
    int m_sub_crystal_active_num = -1;

    public int set_def_select_unit_id
    {
        get { return m_def_select_unit_id; }
        set { m_def_select_unit_id = value; }
    }

    #region SM
    /// <summary>
    /// Created lazily on first access, starting in STAND_BY with one update handler registered for
    /// each state.
    /// </summary>
    StateMachine<eState> stateMachine
    {
        get
        {
            if (m_sm == null)
            {
                m_sm = new StateMachine<eState>(eState.STAND_BY);
                m_sm.Add(eState.STAND_BY, StmStandBydUpdate);
                m_sm.Add(eState.OPEN_MENU, StmOpenMenuUpdate);
            }

            return m_sm;
        }
    }
    #endregion

    #region プロパティ
    /// <summary>
    /// Fetches the area grade every time it is read; m_grade only holds the most recent value.
    /// </summary>
    private int grade
    {
        get 
		{ 
			m_grade =  TownUtility.GetAreaGrade(AREA_ID);
			return m_grade;
		}
    }

    public override eType objType
    {
        get { return eType.MemoriesHouse; }
    }
    #endregion

    #region 更新
    void Start ()
    {
        var obj = ResourceManager.LoadToLocal<GameObject>(PREFAB_POPUP_TOWN_MEMORY);
		m_popup_town_memory = obj.GetComponent<PopupTownMemory>();
		
		SetupSubCrystal();

        m_instance = this;
    }
    
    void Update ()
    {
		//プレイヤーデータが無ければ、何もしない
		if(GlobalObject.Instance.serverTownUserChache.user_town == null){
			return;
		}
		
        //ステートマシンの実行
		stateMachine.ExecUpdate();
    }
    #endregion

    void OnDestroy()
    {
        // Clears the static Instance and requests garbage collection, but only while a reference
        // is set.
        if (m_instance != null)
        {
            m_instance = null;
            GlobalObject.RequestGC();
        }
    }

    #region タップ
    /// <summary>
	/// ボタンが押された
	/// </summary>
	/// <param name="child">ボタンビット</param>
	///  <param name="_isPlayAnim">アニメーションを再生するか</param>
	public override void OnTouch(TouchController child, bool _isPlayAnim)
	{
		//基底クラスのOnTouchを呼ぶ
		base.OnTouch(child, _isPlayAnim);
        TapAnimeStart();
		//各種ボタンの状態変更通知
        TownUtility.canMoveCamera = false;
        TownUtility.canTouch = false;
        TownManager.instance.EnableAreaButton(false);
        TownManager.instance.EnableUIMenu(false);
        TownManager.instance.SetActiveButtonsUI(false);

        // The instance is kept so that StmOpenMenuUpdate can tell when the popup has been
        // destroyed.
        m_active_popup = m_popup_town_memory.OpenAndGetInstance();

        stateMachine.ChangeState(eState.OPEN_MENU);
	}
	#endregion

    void SetupSubCrystal()
    {
		// The table is built only once. Each child path must exist and have an Animator somewhere
		// below it.
		if( m_sub_crystal_anim_tbl != null ){
			return;
		}
		
        int num = SUBCRYSTAL_OBJECT_NAME_TBL.Length;

        m_sub_crystal_anim_tbl = new Animator[num];

        Transform parentTransform = base.transform;
        Transform pathTransform = null;
        for (int i = 0; i < num; ++i)
        {
            pathTransform = parentTransform.FindChild(SUBCRYSTAL_OBJECT_NAME_TBL[i]);
            m_sub_crystal_anim_tbl[i] = pathTransform.GetComponentInChildren<Animator>();
        }
    }

	public void SetSubCrystalActivate(){
    	// Uses the cached holy-stone count from the user town data as the number of lit crystals.
    	SetSubCrystalActivate(GlobalObject.Instance.serverTownUserChache.float_holy_stone_num);
	}

    void SetSubCrystalActivate(int num)
    {
        // Accepts 0 up to the table length of 4, so all four crystals can be lit; any other value
        // logs a warning and returns.
        if (num < 0 || SUBCRYSTAL_OBJECT_NAME_TBL.Length < num)
        {
            Debug.LogWarning("invalid crystalnum >> " + num);
            return;
        }

        // Skips replaying the animations when the count has not changed. Because the count starts
        // at -1, the first valid call always plays.
        if (m_sub_crystal_active_num == num)
        {
            return;
        }

        m_sub_crystal_active_num = num;

        for (int i = 0, loop = SUBCRYSTAL_OBJECT_NAME_TBL.Length; i < loop; ++i)
        {
            // For example, num 2 plays Loop on crystals 0 and 1 and Default on crystals 2 and 3.
            m_sub_crystal_anim_tbl[i].Play(i < num ? SUBCRYSTAL_ACTIVE_ANIM_NAME : SUBCRYSTAL_INACTIVE_ANIM_NAME);
        }
    }

    void StmStandBydUpdate()
    {
    }

    void StmOpenMenuUpdate()
    {
        if (m_active_popup == null)
        {
            TownUtility.canMoveCamera = true;
            TownUtility.canTouch = true;
            TownManager.instance.EnableAreaButton(true);
            TownManager.instance.EnableUIMenu(true);
            TownManager.instance.SetActiveButtonsUI(true);

            stateMachine.ChangeState(eState.STAND_BY);
        }
    }

	void TapAnimeStart()
	{
		Animator _animator = base.gameObject.GetComponent<Animator>();
		if(!m_tap_anime_play_flag){
			string _anim_name = string.Format(ANIME_TAP_NAME, AREA_ID, grade);
			_animator.Play(_anim_name);
			SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_TAP_TEMPLE);
		}
	}
}
