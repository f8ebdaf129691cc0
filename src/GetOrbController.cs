/*
 * Plays a reward effect in which an icon flies along a spline from a screen position given by the
 * caller to its resting spot, while this object's Animator plays a "Get" state that updates the
 * shown jewel count. A StartMove overload places the object; _StartMove then seeds the spline,
 * labels and animation and sets the phase to AnmWait. Each Update advances the flight through
 * OnUpdateMoving and _UpdatePosition, and watches the animation in OnUpdateAnmWait. Halfway
 * through "Get", HeaderMenuController's cached jewel value is refreshed and copied to the label
 * and the optional callback. At 90 percent, or when Skip is called during AnmWait, _ChangePhaseEnd
 * finishes the run, which HeaderMenuController polls through isEnd.
 */
using UnityEngine;

/// <summary>
/// 宝珠付与
/// </summary>
public class GetOrbController : MonoBehaviour
{
    #region フィールド変数
    //----------------------------------------
    /// <summary>処理フェーズ</summary>
    enum ePhase
    {
        Wait = 0,   // 待機
        AnmWait,    // アニメーション待ち
        End,        // 終了
    }

    // 演出設定値
    const float MOVE_TIME = 0.5f;   // 移動に掛ける時間
    /// <summary>
    /// The scale lerps from this value down to zero over the move but is clamped to at most 1. The
    /// icon therefore keeps full size until 60 percent of MOVE_TIME (2.5 × 0.4 = 1.0) and then
    /// shrinks, for example to 0.5 at 80 percent.
    /// </summary>
    const float SCALE_MAX = 2.5f;   // 移動開始時に見えてる画像の大きさ

    Animator        m_animator;         // 演出再生用
    /// <summary>
    /// Also acts as the setup flag: SetupObject returns at once while this is non-null.
    /// </summary>
    Transform       m_cache_trans;
    UILabel         m_label_orb_num;    // 表示する宝珠の値
    UILabel         m_label_plus_num;   // 付与数値
    Transform       m_icon_move;        // 動かすORBアイコン
    UISprite        m_sprite_icon_move; // スケール操作用
    ReassignedMat   m_reassign;         // マテリアルの再アサイン用

    // 内部ステータス
    ePhase  m_phase;        // 処理フェーズ
    float   m_elapse_time;  // 経過時間
    /// <summary>
    /// Set once the halfway label refresh has run for the current move, so it fires only once;
    /// _StartMove clears it again.
    /// </summary>
    bool    m_is_reset;     // リセット用フラグ

    /// <summary>
    /// With the default false, _ChangePhaseEnd deactivates this GameObject at the end; when true,
    /// the object stays active.
    /// </summary>
    private bool m_root_activate_on_end = false;// 演出終了時に自身のルートもOFFにする

    // ウィンドウ用動作制御
    public bool isEnd { get { return m_phase == ePhase.End; } }// 終了判定
    public bool rootActivateOnEnd { set { m_root_activate_on_end = value; } }// 演出終了時に自身のルートもOFFにする

    // 移動終了判定
    bool    m_is_arrived;

    // オブジェクトの位置をカメラにあわせる際のデフォルトZ座標
    float   m_own_default_LPosZ;

    // 移動用
    Vector2   m_default_end_pos = Vector2.zero;             // デフォルトの終点
    /// <summary>
    /// The spline's shape is computed once in SetupObject; each move only replaces its start and
    /// end points through SetPosition.
    /// </summary>
    Spline  m_spline = new Spline();                        // 移動に使用するスプライン
    //----------------------------------------
    #endregion

    #region 外部通知用
    //----------------------------------------
    /// <summary>数値表示更新用関数デリゲート型の定義</summary>
    public delegate void LabelUpdateFunc();
    /// <summary>
    /// Optional callback, run right after the displayed jewel count is refreshed, both at the
    /// halfway point and in Skip.
    /// </summary>
    LabelUpdateFunc m_label_update_func;

    /// <summary>数値表示更新用関数をセットするプロパティ</summary>
    public LabelUpdateFunc labelUpdateFunc { set { m_label_update_func = value; } }
    //----------------------------------------
    #endregion

    #region ゲームイベント処理
    //----------------------------------------
    /// <summary>
    /// 初期化
    /// </summary>
    void Awake ()
    {
        // SetupObject guards itself, so if HeaderMenuController.Awake already called it, this call
        // does nothing.
        SetupObject();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update ()
    {
        // 終了していたら処理しない
        if (isEnd) {
            return;
        }

        // Flight and animation are tracked separately each frame; the phase is ended from the
        // animation side, not on arrival.
        OnUpdateMoving();
        OnUpdateAnmWait();
    }

    /// <summary>
    /// 移動処理
    /// </summary>
    void OnUpdateMoving()
    {
        // OnArrived hides the icon, so after arrival this returns early and the flight stops
        // updating.
        if( !m_icon_move.gameObject.activeSelf ){ return; }
        
        // 経過時間更新
        m_elapse_time += Time.fixedDeltaTime;

        _UpdatePosition ();

        // 移動終了
        if (m_elapse_time >= MOVE_TIME && !m_is_arrived) {
            // m_is_arrived keeps OnArrived to one call per move, even though the elapsed time
            // stays above MOVE_TIME on later frames.
            OnArrived();
            m_is_arrived = true;
        }
    }

    /// <summary>
    /// アニメーション待ち処理
    /// </summary>
    void OnUpdateAnmWait()
    {
        // Without an Animator there is nothing to wait for, so the run ends on the first Update.
        if (m_animator == null) {
            _ChangePhaseEnd();
            return;
        }

        AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        // Only the "Get" state counts; while layer 0 is in any other state, such as "Idle" after
        // the end, nothing here fires.
        if (stateInfo.IsName("Get")) {
            float normaizeTime = stateInfo.normalizedTime;
            // 前半50％で数字変更
            if (!m_is_reset && normaizeTime >= 0.5f) {
                m_is_reset = true;
                // The Jewel mask makes HeaderMenuController reload its cached count from
                // ServerCache before the label reads it through display_jewel.
                HeaderMenuController.instance.RequestUpdate(StatusMenu.eUpdateMask.Jewel);
                if (m_label_orb_num != null) {
                    m_label_orb_num.text = HeaderMenuController.instance.display_jewel.ToString();
                }
                if (m_label_update_func != null) {
                    m_label_update_func();
                }
            }

            // 後半90％で終了
            if (normaizeTime >= 0.9f) {
                // A second refresh at the end, so the header matches the server value even if it
                // changed after the halfway update.
                HeaderMenuController.instance.RequestUpdate(StatusMenu.eUpdateMask.Jewel);
                _ChangePhaseEnd();
            }
        }

    }

    /// <summary>
    /// スキップ処理
    /// </summary>
    public void Skip()
    {
        // Outside AnmWait this does nothing. Otherwise it performs the halfway refresh at once and
        // ends without waiting for arrival or the animation.
        if( m_phase == ePhase.AnmWait )
        {
            m_is_reset = true;
            HeaderMenuController.instance.RequestUpdate(StatusMenu.eUpdateMask.Jewel);
            if ( m_label_orb_num != null ) {
                m_label_orb_num.text = HeaderMenuController.instance.display_jewel.ToString();
            }
            if ( m_label_update_func != null ) {
                m_label_update_func();
            }
            _ChangePhaseEnd();
        }
    }
    //----------------------------------------
    #endregion

    #region ケルムのみ使用
    //----------------------------------------
    /// <summary>
    /// 終了フェーズに移行
    /// </summary>
    void _ChangePhaseEnd()
    {
        m_phase = ePhase.End;
        // Deactivating stops further Update calls; passing true through rootActivateOnEnd keeps
        // the object active instead.
        gameObject.SetActive(m_root_activate_on_end);

        if( m_animator != null )
        {
            // Leaving "Get" keeps OnUpdateAnmWait idle until the next StartMove plays it again.
            m_animator.Play( "Idle", 0, 0 );    // 初期状態に戻す
        }
    }
    //----------------------------------------
    #endregion


    #region public
    //----------------------------------------
    /// <summary>
    /// オブジェクトの再取得処理
    /// </summary>
    public void SetupObject()
    {
        if (m_cache_trans != null){ return; }

        // オブジェクトのセットアップ
        m_cache_trans = this.transform;

        // Each child lookup is optional; a missing child leaves its field null, and the later
        // steps that use it are skipped.
        var tfm = m_cache_trans.FindChild("Orb/Lbl1_Orb");
        if ( tfm != null ) {
            m_label_orb_num = tfm.GetComponent<UILabel>();
        }

        tfm = m_cache_trans.FindChild("Orb/Lbl1_OrbPlus");
        if (tfm != null ) {
            m_label_plus_num = tfm.GetComponent<UILabel>();
        }

        m_icon_move = m_cache_trans.FindChild("Icon_Move");
        if (m_icon_move != null ) {
            // The icon's authored local position is taken once as the end point of every flight.
            m_default_end_pos = m_icon_move.transform.localPosition;
            m_sprite_icon_move = m_icon_move.GetComponentInChildren<UISprite>(true);
            m_reassign = m_icon_move.GetComponentInChildren<ReassignedMat>(true);
        }

        // Recorded so the Vector3 StartMove overload can restore this Z after the float overload
        // has changed it.
        m_own_default_LPosZ = m_cache_trans.localPosition.z;

        m_animator = GetComponent<Animator>();

        // 二次元スプラインの計算
        m_spline.CalcSelect( MOVE_TIME, 20.0f, -50.0f );
    }

    /// <summary>
    /// 到着時処理
    /// </summary>
    protected virtual void OnArrived()
    {
        // Virtual: an override replaces both the arrival sound and the hiding of the icon unless
        // it calls the base method.
        SoundUtil.PlaySE( SoundInfo.eSeId.UI_SHIORI_ARRIVE );
        if (m_icon_move != null)
        {
            m_icon_move.gameObject.SetActive(false);
        }
    }

    /// <summary> 開始 </summary>
    public void StartMove(Transform _srcTrans, Vector2 _srcOffset, int _addNum)
    {
        StartMove(_srcTrans.position, _srcOffset, _addNum);
    }

    public void StartMove(Vector3 _srcPos, Vector2 _srcOffset, int _addNum) {
        // Activated first so that Update runs; the local Z goes back to the value recorded in
        // SetupObject.
        gameObject.SetActive(true);
        Vector3 pos = m_cache_trans.localPosition;
        pos.z = m_own_default_LPosZ;
        m_cache_trans.localPosition = pos;
        _StartMove(_srcPos, _srcOffset, _addNum);
    }

    public void StartMove(Transform _srcTrans, Vector2 _srcOffset, int _addNum, float _owerZofs)
    {
        gameObject.SetActive(true);
        Vector3 pos = m_cache_trans.localPosition;
        // Unlike the other overloads, this one sets the local Z to the given value rather than the
        // recorded default.
        pos.z = _owerZofs;
        m_cache_trans.localPosition = pos;
        _StartMove(_srcTrans.position, _srcOffset, _addNum);
    }

    /// <summary>
    /// 移動開始
    /// </summary>
    private void _StartMove(Vector3 _srcPos, Vector2 _srcOffset, int _addNum)
    {
        Vector2 srcPos = Vector2.zero;
        if (m_icon_move != null)
        {
            // Moving the icon to the world source point, while keeping its own Z, and then reading
            // localPosition converts the source into the same local space as the end point.
            // Without an icon, the start stays at zero.
            Vector3 worldpos = _srcPos;
            worldpos.z = m_icon_move.position.z;
            m_icon_move.position = worldpos;
            srcPos = m_icon_move.localPosition;

            // マテリアルの再設定
            if (m_reassign != null)
            {
                m_reassign.Reassign();
            }

            m_icon_move.gameObject.SetActive(true);
        }

        // 移動用の計算
        m_spline.SetPosition(srcPos + _srcOffset, m_default_end_pos);

        m_elapse_time = 0f;
        // Entering AnmWait makes isEnd false until the animation or Skip ends the run.
        m_phase = ePhase.AnmWait;

        // 初期化
        m_is_reset = false;     // 終了フラグ
        if ( m_label_orb_num != null ) {
            // Shows the cached value from before the reward until the halfway refresh replaces it.
            m_label_orb_num.text = HeaderMenuController.instance.display_jewel.ToString();
        }
        if (m_label_plus_num != null ) {
            m_label_plus_num.text = "+" + _addNum.ToString();
        }
        if (m_animator != null) {
            // Restarting "Get" at normalized time 0 on layer 0 makes the 50 and 90 percent checks
            // measure this run.
            m_animator.Play("Get",0,0);
        }

        // 位置セットアップ
        _UpdatePosition();

        // Cleared after the initial placement, so the first Update past MOVE_TIME can detect
        // arrival.
        m_is_arrived = false;

        // SE再生
        SoundUtil.PlaySE(SoundInfo.eSeId.UI_SHIORI_FLY);
    }

    /// <summary>
    /// 位置を更新
    /// </summary>
    void _UpdatePosition()
    {
        if (m_icon_move == null) { return; }

        // 移動割合算出
        float delta = Mathf.Clamp01(m_elapse_time / MOVE_TIME);

        // スプラインを使用した移動
        Vector2 result = m_spline.GetBSplineDataPlane(delta);
        // The spline gives a 2D point in the icon's parent space; the implicit conversion to
        // Vector3 sets local Z to zero.
        m_icon_move.transform.localPosition = result;

        // スケール調整
        if ( m_sprite_icon_move != null ) {
            // Example: delta 0.5 gives Lerp(2.5, 0, 0.5) = 1.25, which is clamped to 1; delta 0.9
            // gives 0.25; delta 1 gives 0, so the icon vanishes on arrival.
            float _s = Mathf.Clamp01(Mathf.Lerp(SCALE_MAX, 0f, delta));
            m_sprite_icon_move.transform.localScale = new Vector3(_s, _s, 1f);
        }
    }
    //----------------------------------------
    #endregion
}
