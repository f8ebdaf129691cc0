/*
 * Runs the town scene as a singleton driven by a state machine. It waits for the global object to
 * be ready, then requests town data from the server and caches it. Next, a coroutine loads
 * effects, camera, field and units in order, and after that the camera, field and unit managers
 * run every frame. It also exposes serialized UI references and null-tolerant toggles for the
 * header, footer and material panel, forwards fade calls to the blinder panel, and records asset
 * bundles that it closes when destroyed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TownManager : GMonoBehaviour
{
    /// <summary>
    /// States normally advance START, then REQ_SERVER, then INIT, then STAND_BY; each advance
    /// happens in the update handler of the state before it.
    /// </summary>
    public enum eState
    {
        START = 0,	// スタートを待つ
        REQ_SERVER,	// 通信する
        INIT,	// 初期化
        WAIT_FADEIN,//フェードイン待ち
        STAND_BY,	// 待機
    }

    // カメラ移動待機時間
    private const float CAMERA_FIRST_WAIT_TIME = 0.8f;    //Time

    // カメラレット移動終了待ち
    private const float CAMERA_MOVE_WAIT_TIME = 2.0f;        //Time

    // ボタン郡
    [SerializeField]
    private GameObject m_buttons = null;

    // 都市素材
    [SerializeField]
    private Transform m_town_material = null;

    // インジケータアタッチ
    [SerializeField]
    private Transform m_trans_indicator_attach = null;


    //
    // 参照
    //
    [SerializeField]
    private AreaController m_area_controller;

    [SerializeField]
    private Camera m_back_camera = null;

    //
    // 参照
    //
    private StateMachine<eState> m_sm;

    [SerializeField]
    private TownBlinderPanel m_town_blinder;

    [SerializeField]
    private UIButton m_camera_button = null;

    [SerializeField]
    private Transform m_trans_facility_ui;

    private PopupCommonWindow m_popup_gacha_not_shiori;

    public bool isDispAttentionIcon {
        get { return m_is_disp_attention_icon; }
        set { m_is_disp_attention_icon = value; }
    }

    public Transform townMaterial { get { return m_town_material; } }
    public Transform indicatorAttach { get { return m_trans_indicator_attach; } }

    public Camera backCamera
    {
        get
        {
            return m_back_camera;
        }
    }

    public TownBlinderPanel townBlinder
    {
        get
        {
            return m_town_blinder;
        }
    }

    public AreaController areaController {
        get {
            return m_area_controller;
        }
    }

    public GameObject buttonsObj
    {
        get
        {
            return m_buttons;
        }
    }

    public Transform facilityUI
    {
        get
        {
            return m_trans_facility_ui;
        }
    }

    public UIButton cameraButton
    {
        get
        {
            return m_camera_button;
        }
    }

    //プレロードコンテナ
    private Transform m_trans_preload_container = null;
    public Transform preloadContainer
    {
        get
        {
            return m_trans_preload_container;
        }
    }

    // インスタンス
    //
    private static TownManager s_instance = null;
    /// <summary>
    /// Assigned in Awake, so it is null until a TownManager has woken, and it points at the most
    /// recently woken one.
    /// </summary>
    public static TownManager instance { get { return s_instance; } }

    /// <summary>
    /// Filled through AddOpenAB without duplicates; OnDestroy closes each entry that is still open
    /// and then empties the list.
    /// </summary>
    List<string> m_open_ab_list = new List<string>(); //開いているアセットバンドルのリスト
    bool m_is_disp_attention_icon = true;    //注目アイコンが表示されているか

    //---------------------------------------------------------
    // @brief 待機中か
    public bool IsStandby()
    {
        // Relies on m_sm, which Awake creates, so this must not be called before Awake.
        return m_sm.stateCur == eState.STAND_BY;
    }

    public SceneRoot sceneRoot
    {
        get
        {
            return m_scene_root;
        }
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    void Awake()
    {
        s_instance = this;
        TownUtility.ClearTouchStack();
        // Null when no SceneRoot sits on this same GameObject.
        m_scene_root = GetComponent< SceneRoot >();

        // ステート
        m_sm = new StateMachine<eState>( eState.START );
        // Only START, REQ_SERVER and INIT register an enter handler, passed as the last argument;
        // WAIT_FADEIN and STAND_BY have update handlers only.
        m_sm.Add( eState.START,			StmStartUpdate,			null,	null,	StmStartEnter );
        m_sm.Add( eState.REQ_SERVER,	StmReqServerUpdate,		null,	null,	StmReqServerEnter );
        m_sm.Add( eState.INIT,			StmInitUpdate,			null,	null,	StmInitEnter );
        m_sm.Add( eState.WAIT_FADEIN,	StmWaitFadeInUpdate,	null,	null,	null );
        m_sm.Add( eState.STAND_BY,		StmStandByUpdate,		null,	null,	null );

        //実体用コンテナ作成
        m_trans_preload_container = new GameObject("preload_cotainer").transform;
        // Parented with worldPositionStays false so it takes this object's local space, and Unity
        // destroys it along with this object.
        m_trans_preload_container.SetParent(this.transform, false);
    }
    /// <summary>
    /// 更新.
    /// </summary>
    void Update()
    {
        // This single call is the only place any state's update handler runs, so the whole town
        // flow advances once per frame.
        m_sm.ExecUpdate();
    }

    /// <summary>
    /// 開始前処理.
    /// </summary>
    void StmStartEnter()
    {
        // Every town-category sound effect is put into the clip cache before the town BGM starts.
        List<s_se_data_list.Record> records = SoundUtil.GetSeDataListByCategory((int)SoundInfo.eSeCategoryId.SE_CATEGORY_TOWN);
        foreach (s_se_data_list.Record r in records)
        {
            GlobalObject.Instance.soundManager.AddClipCache(r.path, r.name, r.is_bundle == 1);
        }
        
        GlobalObject.Instance.soundManager.PlayBGM((int)SoundInfo.eBGMId.BGM_ID_TOWN, 1, 1);
        HeaderMenuController.instance.SetActive(true);
    }
    
    /// <summary>
    /// 開始待ち
    /// </summary>
    void StmStartUpdate()
    {
        // Stays in START, checking once per frame, until the global object reports standby.
        if( GlobalObject.Instance.isStandby )
        {
            m_sm.ChangeState( eState.REQ_SERVER );
        }
    }

    ServerConnectController m_connect_ctrl = null;
    /// <summary>
    /// サーバ開始前処理.
    /// </summary>
    void StmReqServerEnter()
    {
        // The retry callback sends the machine back into REQ_SERVER, and the OK callback leaves
        // for the WorldMap scene.
        m_connect_ctrl = ServerManager.TownDynamicData.instance.Request(GlobalObject.Instance.user_guid);

        if ( m_connect_ctrl != null )
        {
            m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
            m_connect_ctrl.retryFunc = ( ) => {
                m_sm.ChangeStateForce( eState.REQ_SERVER );
            };

            m_connect_ctrl.okFunc = ( ) => {
                SceneManager.Search().ChangeSceneSafe("WorldMap");
            };
        }
    }

    /// <summary>
    /// サーバ接続中.
    /// </summary>
    void StmReqServerUpdate()
    {
        // Polled every frame; leaving this state needs a successful end, while errors are handled
        // through the retry and OK callbacks set on entry.
        m_connect_ctrl.Update();

        if( m_connect_ctrl.isBusy == true )
        {
            return;
        }

        if ( m_connect_ctrl.isEndSuccess )
        {
            GameClass.TownDatas datas = ServerManager.TownDynamicData.instance.GetData<GameClass.TownDatas>();

            // A field that comes back null leaves the previously cached global value untouched.
            if( datas.town_params != null )
            {
                GlobalObject.Instance.serverTownStaticChache.town_params = datas.town_params;
            }

            if( datas.town_dynamic_datas != null )
            {
                //全データ更新
                datas.town_dynamic_datas.UpdateSubInfo();
                GlobalObject.Instance.serverTownUserChache = datas.town_dynamic_datas;
            }

            // The state change is requested first and the controller released afterwards, so this
            // update does not touch it again.
            m_sm.ChangeState( eState.INIT );

			ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
        }        
    }

    //エフェクトマネージャー
    private TownEffectManager m_effect_manager = null;

    /// <summary>
    /// 初期化前処理.
    /// </summary>
    void StmInitEnter()
    {
        //エフェクトマネージャー作成
        GameObject effectManager = new GameObject("EffectManager");
        effectManager.transform.SetParent(this.transform, false);
        // The effect manager is a child of this object, so it goes away with the scene; OnDestroy
        // also releases it explicitly.
        m_effect_manager = effectManager.AddComponent<TownEffectManager>();
        
        // Load sets m_is_resource_loaded when it completes, and StmInitUpdate polls that flag.
        StartCoroutine(Load());
    }
    
    bool m_is_resource_loaded = false;

    /// <summary>
    /// 初期化.
    /// </summary>
    void StmInitUpdate()
    {
        // Until the coroutine finishes, INIT does nothing each frame.
        if (m_is_resource_loaded == false) return;

        HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.TOWN);
        HeaderMenuController.instance.townStatus.Reset();

        TownUtility.canTouch = true;
        TownUtility.canMoveCamera = true;
        m_sm.ChangeState( eState.STAND_BY );

        // Setting true makes the setter send OnAnnounceLoaded and OnSceneLoaded; the latter
        // registers the back button handler.
        isLoaded = true;

        UITutorialManager.Setup(Tutorial.eFlags.TOWN_DESC5);
    }

    /// <summary>
    /// Each stage waits for the one before it to report loaded. Effects load first, then camera,
    /// field and units. The field manager alone must be pumped with Run while it loads; the others
    /// finish on their own.
    /// </summary>
    private System.Collections.IEnumerator Load()
    {
        m_is_resource_loaded = false;

        //エフェクト作成
        m_effect_manager.Load();

        while (!m_effect_manager.IsLoaded())
        {
            yield return null;
        }

        //カメラ初期化
        TownCamera.instance.Init();

        while (!TownCamera.instance.isLoaded)
        {
            yield return null;
        }

        TownFieldManager.instance.Init();

        while (!TownFieldManager.instance.isLoaded)
        {
            TownFieldManager.instance.Run();
            yield return null;
        }

        TownUnitManager.instance.Init();

        //ユニットをロード
        while (!TownUnitManager.instance.isLoaded)
        {
            yield return null;
        }

        // The memories house is optional; when absent, the sub-crystal setting is skipped.
        if (MemoriesHouse.Instance != null)
        {
            //サブクリスタルの表示設定
            MemoriesHouse.Instance.SetSubCrystalActivate();
        }

        m_is_resource_loaded = true;
    }
        
    void StmWaitFadeInUpdate()
    {
    }

    /// <summary>
    /// 待機.
    /// </summary>
    void StmStandByUpdate()
    {
        // The same Run order, camera then field then units, repeats every frame while idle.
        TownCamera.instance.Run();
        TownFieldManager.instance.Run();
        TownUnitManager.instance.Run();
    }

    #region OnDestroy
    /// <summary>
    /// Cleanup runs in a fixed order: effects are released, tracked bundles that are still open get
    /// closed, and then, only if the global object survives, the header returns to USER status and
    /// a GC is requested.
    /// </summary>
    void OnDestroy()
    {
        //エフェクトマネージャー破棄
        if (m_effect_manager != null)
        {
            m_effect_manager.Release();
            m_effect_manager = null;
        }

        //開いているアセットバンドルを閉じる
        if (m_open_ab_list.Count > 0)
        {
            for (int i=0; i<m_open_ab_list.Count; i++)
            {
                if (ResourceManager.IsOpenAB(m_open_ab_list[i]))
                {
                    ResourceManager.CloseAB(m_open_ab_list[i]);
                }
            }

            m_open_ab_list.Clear();
        }

        if (GlobalObject.Instance != null)
        {
            HeaderMenuController.instance.ChangeStatusActive(HeaderMenuController.eStatusType.USER);

         	GlobalObject.RequestGC();
        }
    }
    #endregion

    public void OpenNotEnoughPopup()
    {
        // Both the title and the body text come from common text keys.
        PopupCommonWindow.CommonWindowParam arg = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupTitle"), StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupContents"));

        PopupCommonWindow prefab = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow");
        GameObject instance = prefab.OpenByChildAndGetInstance();
        m_popup_gacha_not_shiori = instance.GetComponent<PopupCommonWindow>();
        m_popup_gacha_not_shiori.SetData(arg);
        // The OK button calls OpenPopupShioriShip on this object by method name, so renaming that
        // method breaks the link.
        m_popup_gacha_not_shiori.SetOkButtonEvent(this, "OpenPopupShioriShip", null);
    }

    public void OpenPopupShioriShip()
    {

        // Opens the orb shop only when none is already open, so repeated OKs do not stack shops.
        if (!PopupListManager.instance.hasOpenedPopup<PopupOrbShop>())
        {
            PopupListManager.instance.Open<PopupOrbShop>();
        }
    }


    /// <summary>
    /// Toggles the header, the footer buttons, the button group and the material panel together;
    /// any missing reference is skipped.
    /// </summary>
    public void SetActiveUI(bool _active)
    {
        if (HeaderMenuController.instance != null)
        {
            HeaderMenuController.instance.SetActive(_active);
        }

        if (m_area_controller != null)
        {
            m_area_controller.ActivateFooterButton(_active);
        }

        SetActiveButtonsUI(_active);

        if (m_town_material != null)
        {
            m_town_material.gameObject.SetActive(_active);
        }
    }

    /// <summary>
    /// ボタンのアクティベート設定.
    /// </summary>
    /// <param name="_active">有効にするか.</param>
    public void SetActiveButtonsUI(bool _active)
    {
        if (m_buttons != null)
        {
            m_buttons.SetActive(_active);
        }
    }

    /// <summary>
    /// エリアのボタンを切り替えるためのメソッド
    /// </summary>
    /// <param name="_enable"></param>
    public void EnableAreaButton(bool _enable)
    {
        if (HeaderMenuController.instance != null)
        {
            HeaderMenuController.instance.EnableFooter(_enable);
        }

        if (m_area_controller != null)
        {
            m_area_controller.PlayFooterAnim(_enable);
        }
    }

    /// <summary>
    /// ユーザーのUIメニューを切り替えるメソッド
    /// </summary>
    /// <param name="_enable"></param>
    public void EnableUIMenu(bool _enable)
    {
        if (HeaderMenuController.instance != null)
        {
            HeaderMenuController.instance.EnableHeader(_enable);
        }

        // 素材アニメーション
        if (m_town_material != null)
        {
            // Picks the open clip when enabling and the close clip otherwise, then plays it from
            // the start on layer 0.
            string anim = "MaterialWindowOpen";
            if (!_enable)
            {
                anim = "MaterialWindowClose";
            }

            m_town_material.GetComponent<Animator>().Play(anim, 0, 0);
        }
    }


    /// <summary>
    /// メダル作成ボタンのアクティベートを設定.
    /// </summary>
    /// <param name="_enable">有効にするか.</param>
    public void SetEnableMedalButton(bool _enable)
    {
        if (TownPopupManager.instance.medal_search != null)
        {
            TownPopupManager.instance.medal_search.gameObject.SetActive(_enable);
        }
    }


    /// <summary>
    /// インジケータアタッチの有効設定.
    /// </summary>
    /// <param name="_activate">有効にするか.</param>
    public void SetActivateIndicatorAttach(bool _activate)
    {
        if (m_trans_indicator_attach != null)
        {
            m_trans_indicator_attach.gameObject.SetActive(_activate);
        }
    }

    private bool m_is_loaded = false;
    public bool isLoaded
    {
        get
        {
            return m_is_loaded;
        }
        private set
        {
            // The messages go out before the field is assigned, so handlers that read isLoaded
            // during them still see the old value.
            if (value)
            {
                SendMessage("OnAnnounceLoaded");
                SendMessage("OnSceneLoaded");
            }
            m_is_loaded = value;
        }
    }

    /// <summary>
    /// 開いているアセットバンドルを登録.
    /// </summary>
    /// <param name="_path">登録するパス.</param>
    public void AddOpenAB(string _path)
    {
        // Null or empty paths and paths already listed are ignored, so each bundle is closed at
        // most once on destroy.
        if (string.IsNullOrEmpty(_path)) return;

		if (!m_open_ab_list.Contains(_path))
        {
			m_open_ab_list.Add(_path);
        }
    }

    #region BLIND
    public void FadeIn()
    {
        this.townBlinder.FadeIn();
    }

    public bool IsFadeWait()
    {
        return this.townBlinder.IsFade();
    }

    public void FadeOut()
    {
        this.townBlinder.FadeOut();
    }

    public void WhiteOut()
    {
        this.townBlinder.WhiteOut();
    }

    public void WhiteIn()
    {
        this.townBlinder.WhiteIn();
    }

    #endregion
    void OnSceneChanged()
    {
        // Only the WAIT_FADEIN state reacts; in any other state the scene change message is
        // ignored.
        if (m_sm.stateCur == eState.WAIT_FADEIN) {
            m_sm.ChangeState(eState.STAND_BY);
        }
    }

    void OnSceneLoaded()
    {
        BackButtonDispatcher.Add(OnPushBackButtonTown);
    }

    public bool OnPushBackButtonTown()
    {
        // Returns true after asking for the WorldMap scene behind a blind transition.
        SceneManager.Search().ChangeSceneWithAnimation("WorldMap", BlinderPanel.eBlindType.BLIND);

        return true;
    }

    private SceneRoot m_scene_root = null;
}
