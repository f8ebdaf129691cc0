/*
 * Keeps one globally reachable header that shows either a user or a town status panel, opens and
 * closes the header and footer with animations, and holds the jewel count shown on screen. That
 * count lives in m_cache_jewel_num and is reloaded from ServerCache on a Jewel-mask RequestUpdate,
 * on OnSceneChanged, or when the server value falls below it. An increase therefore stays hidden
 * until something, such as GetOrbController halfway through its animation, asks for a Jewel
 * update. Moves of that effect start through RequestMoveOrb or a stacked request, IsEndMovingOrb
 * lets callers poll it, and OnSceneChange hides the header and cuts a running effect short.
 */
using UnityEngine;

/// <summary>
/// ヘッダーメニューコントローラ
/// </summary>
public class HeaderMenuController : MonoBehaviour
{
    #region フィールド変数
    //----------------------------------------
    /// <summary>ヘッダーメニューのステータスタイプ</summary>
    public enum eStatusType
    {
        NONE = 0,

        USER,
        TOWN,
    }

    /// <summary>シングルトンインスタンス</summary>
    static HeaderMenuController s_instance = null;

    /// <summary>ヘッダーメニュー内で制御しているアイテムのシングルトンインスタンス</summary>
    public UserStatus userStatus { get { return m_user_status; } }

    /// <summary>ヘッダーメニュー内で制御しているアイテムのシングルトンインスタンス</summary>
    public TownStatus townStatus { get { return m_town_status; } }

    /// <summary>オプションボタンへのアクセサ</summary>
    public OptionButton optionButton { get { return m_option_button; } }

    /// <summary>シングルトンインスタンスを取得</summary>
    public static HeaderMenuController instance { get { return s_instance; } }

    /// <summary>ヘッダーメニュー内で制御しているアイテムのシングルトンインスタンス</summary>
    public int display_jewel { get { return m_cache_jewel_num; } }
    private void Awake()
    {
        // The most recent Awake wins, and instance stays null until some header has woken.
        s_instance = this;
        // The header starts hidden; callers show it through SetActive.
        this.SetActive(false);
        // Prepares the orb effect's child references and spline before its first use; SetupObject
        // returns early if it already ran.
        m_move_orb_ctrl.SetupObject();

        Transform tfm = transform;

        // ヘッダーとフッターのオープンクローズを制御するアニメーション取得
        Transform ttt = tfm.FindChild("Panel(90)CommonUi/Header");
        if (ttt != null) {
            m_header_anim = ttt.GetComponent<Animator>();
        }
        ttt = tfm.FindChild("Panel(90)CommonUi/Footer");
        if (ttt != null) {
            m_footer_anim = ttt.GetComponent<Animator>();
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Only a drop is corrected here. A display above the server value is reloaded on the next
        // frame, while a display below it waits for an explicit Jewel update.
        if( display_jewel > ServerCache.cacheUserData.jewel ) {
            RequestUpdate(StatusMenu.eUpdateMask.Jewel);
        }
    }
    //----------------------------------------
    #endregion


    #region ゲームイベント処理
    //----------------------------------------
    /// <summary>
    /// 初期化処理
    /// </summary>
    public void Initialize()
    {
        // 詳細設定を行う前に初期アクティブ化のみしておく
        if ( m_user_status != null ) {
            // Both panels are initialized, but only the user panel is left visible, which matches
            // the initial m_current_status_type of USER.
            m_user_status.Init();
            m_user_status.gameObject.SetActive(true);
        }

        // 詳細設定を行う前に初期アクティブ化のみしておく
        if ( m_town_status != null ) {
            m_town_status.Init();
            m_town_status.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// シーン変更時コールバック
    /// </summary>
    public void OnSceneChanged()
    {
        // Reloads the cached jewel count, then asks each panel that is present to redraw
        // everything.
        m_cache_jewel_num = ServerCache.cacheUserData.jewel;
        if ( m_user_status != null ) {
            m_user_status.RequestUpdateDisplay(StatusMenu.eUpdateMask.All);
        }

        if ( m_town_status != null ) {
            m_town_status.RequestUpdateDisplay(StatusMenu.eUpdateMask.All);
        }
    }

    /// <summary>
    /// ステータスのアクティブ状態変更処理
    /// </summary>
    public void ChangeStatusActive( eStatusType _type, bool isUpdate, bool _is_force = false )
    {
        // Example: with the current type USER, ChangeStatusActive(USER, true) returns at once
        // without a refresh. Passing _is_force as true reapplies visibility and runs the refresh.
        if( m_current_status_type == _type && _is_force == false ){ return; }    // トップで使用しているが、リジュームの処理でスルー
        m_current_status_type = _type;

        if( m_user_status != null )
        {
            // Only the matching panel is shown; NONE hides both.
            m_user_status.gameObject.SetActive( _type == eStatusType.USER );
        }

        if( m_town_status != null )
        {
            m_town_status.gameObject.SetActive( _type == eStatusType.TOWN );
        }

        if ( isUpdate )
        {
            OnSceneChanged();
        }
    }
    public void ChangeStatusActive(eStatusType _type)
    {
        ChangeStatusActive(_type, true);
    }

    /// <summary>
    /// ヘッダーメニュー再描画要求
    /// </summary>
    public void RequestUpdate(StatusMenu.eUpdateMask _mask)
    {
        // Only the Jewel mask reloads the cached count; other masks leave it unchanged and only
        // forward the redraw.
        if ( _mask == StatusMenu.eUpdateMask.Jewel )
        {
            m_cache_jewel_num = ServerCache.cacheUserData.jewel;
        }

        if ( m_user_status != null )
        {
            m_user_status.RequestUpdateDisplay(_mask);
        }

        if ( m_town_status != null )
        {
            m_town_status.RequestUpdateDisplay(_mask);
        }
    }

    /// <summary>
    /// オーブ移動の要求
    /// </summary>
    public void RequestMoveOrb( Transform _srcTrans, Vector2 _srcOffset, int _addNum )
    {
        if (_srcTrans == null) { return; }
        if (m_move_orb_ctrl == null) { return; }

        // Uses the overload that restores the effect's recorded local Z.
        m_move_orb_ctrl.StartMove( _srcTrans, _srcOffset, _addNum );
    }
    /// <summary> アイコンは表示しないが任意のTransに合わせて移動する </summary>
    public void RequestMoveOrb(Transform _srcTrans, int _addNum) {
        RequestMoveOrb(_srcTrans, Vector2.zero, _addNum);
    }

    /// <summary> アイコンは表示しないが任意のTransに合わせて移動する </summary>
    public void RequestMoveOrb(Transform _srcTrans, int _addNum, float _ownerZOfs) {
        if (_srcTrans == null) { return; }
        if (m_move_orb_ctrl == null) { return; }

        // Starts from the transform's position with no offset and sets the effect's local Z to
        // _ownerZOfs.
        m_move_orb_ctrl.StartMove(_srcTrans, Vector2.zero, _addNum, _ownerZOfs);
    }

    /// <summary>
    /// A single slot for one pending move request.
    /// </summary>
    struct MoveParam {
        public bool is_valid;
        public Vector3  position;
        public Vector2  offset;
        public int      addNum;
    }
    MoveParam m_stack_param;

    /// <summary> 予約型のMoveOrb </summary>
    public void StackMoveOrb(Transform _srcTrans, Vector2 _srcOffset, int _addNum) {
        // A second call before StartStackedMove overwrites the earlier request.
        m_stack_param.is_valid = true;
        // The world position is copied now, so later movement of _srcTrans does not change the
        // stored start.
        m_stack_param.position = _srcTrans.position;
        m_stack_param.offset = _srcOffset;
        m_stack_param.addNum = _addNum;
    }
    /// <summary> 予約座標から移動開始 </summary>
    public void StartStackedMove() {
        if (m_move_orb_ctrl == null) { return; }
        if (!m_stack_param.is_valid) { return; }
        // Starts with the recorded default Z, then clears the slot so each stacked request runs
        // once.
        m_move_orb_ctrl.StartMove(m_stack_param.position, m_stack_param.offset, m_stack_param.addNum);
        m_stack_param.is_valid = false;
    }

    /// <summary>
    /// オーブ移動の要求が終了したか
    /// </summary>
    public bool IsEndMovingOrb()
    {
        if (m_move_orb_ctrl != null){
            // isEnd is true only once the effect has reached its End phase.
            return m_move_orb_ctrl.isEnd;
        }

        // With no effect controller there is nothing to wait for, so callers treat it as finished.
        return true;
    }

    /// <summary>
    /// アクティブ状態の変更処理
    /// </summary>
    public void SetActive( bool _activate )
    {
        gameObject.SetActive( _activate );
    }

    /// <summary>
    /// ヘッダー有効、無効処理
    /// </summary>
    public void EnableHeader( bool _enable )
    {
        if( m_header_anim != null )
        {
            string animName = "HeaderOpen";
            if( !_enable )
            {
                animName = "HeaderClose";
            }
            // Each call replays from the start of layer 0, even if the same animation is already
            // showing.
            m_header_anim.Play( animName, 0, 0 );
        }
    }

    /// <summary>
    /// フッター有効、無効処理
    /// </summary>
    public void EnableFooter( bool _enable )
    {
        if( m_footer_anim != null )
        {
            string animName = "FooterOpen";
            if( !_enable )
            {
                animName = "FooterClose";
            }
            m_footer_anim.Play( animName, 0, 0 );
        }
    }

    /// <summary>
    /// シーン切替時
    /// </summary>
    public void OnSceneChange()
    {
        // Skip acts only if a move is in AnmWait; it then jumps the jewel display straight to the
        // server value.
        SetActive(false);
        if ( m_move_orb_ctrl != null ) {
            m_move_orb_ctrl.Skip();
        }
    }
    //----------------------------------------
    #endregion


    #region フィールド変数
    //----------------------------------------
    [SerializeField]
    private UserStatus m_user_status = null;

    [SerializeField]
    private TownStatus m_town_status = null;

    [SerializeField]
    private GetOrbController m_move_orb_ctrl = null;

    [SerializeField]
    OptionButton m_option_button = null;

    /// <summary>
    /// Starts as USER, so a first unforced ChangeStatusActive(USER) does nothing.
    /// </summary>
    eStatusType m_current_status_type = eStatusType.USER;

    private Animator m_header_anim = null;

    private Animator m_footer_anim = null;

    // 演出中に表示する所持宝珠値
    int m_cache_jewel_num;
    //----------------------------------------
    #endregion
}
