/*
 * Drives the town sequence that follows tapping a unit: the unit's speech bubble, a server report
 * of the medal pickup, the medal animation, the reward popup and, when the server reports
 * completion, a completion popup. A lazily built StateMachine holds these steps and Update ticks
 * it each frame. SetUnit starts the sequence at TALK_UNIT, and each path returns to STANDBY, which
 * IsEndState reports. Init must run first, because it loads the medal prefab used after a
 * successful server call. Town touch and camera input are turned off when the speech starts and
 * turned back on along the paths that return to STANDBY.
 */
using UnityEngine;


public class UnitMedalController : GMonoBehaviour
{
    // 定数
    const string PATH_TOWN_ACHIEVEMENT = "Ui/TownUi/Prefab/TownAchievement"; // タウン達成状況
    const string PATH_TOWN_GET_MEDAL = "Ui/TownUi/Prefab/GetMedals";         // タウンメダル獲得

    // メンバ変数
    GameObject m_get_medals;         // 獲得メダルプレハブ
    /// <summary>
    /// Set by SetUnit and used by every later state, which assume it is not null.
    /// </summary>
    TownUnitBase m_unit = null;     // 最後に対象となったUnit
    GameObject m_active_popup = null; // 現在の PopupTownPrefab
    Animator m_medal_anm = null;
    bool m_is_get_medal = false;
    bool m_is_comp_flag = false;
    int m_get_exp = 0;
    GameObject m_go_medal_obj = null;
    /// <summary>
    /// Jewel count cached at request time; after success, the difference is shown as the added orb
    /// count.
    /// </summary>
    int m_pre_orb_num = 0;

    // ステートマシン
    enum eState
    {
        STANDBY = 0,    // 待機状態

        TALK_UNIT,      // Unitが喋りかける
        SET_MEDAL,      // メダル獲得
        GET_MEDAL_DIRECTION,    // メダル獲得演出中
        GET_MEDAL_POPUP,    // メダル獲得ポップアップ

        MEDAL_COMPLETE_POPUP,   // メダルコンプリートポップアップ
    }
    StateMachine<eState> m_sm = null;
    /// <summary>
    /// Built on first access, so Init, SetUnit or Update may be the first caller; each state's
    /// update step runs from Update through ExecUpdate.
    /// </summary>
    StateMachine<eState> stateMachine
    {
        get
        {
            if (m_sm == null)
            {
                m_sm = new StateMachine<eState>(eState.STANDBY);
                m_sm.Add(eState.STANDBY, StmStandBy);

                m_sm.Add(eState.TALK_UNIT, StmTalkUnitUpdate, _enter: StmTalkUnitEnter);
                m_sm.Add(eState.SET_MEDAL, StmSetMedalUpdate, _enter: StmSetMedalEnter);
                m_sm.Add(eState.GET_MEDAL_DIRECTION, StmGetMedaldDirection);
                m_sm.Add(eState.GET_MEDAL_POPUP, StmGetMedalPopup);

                m_sm.Add(eState.MEDAL_COMPLETE_POPUP, StmActionMedalComplete);
            }
            return m_sm;
        }
    }



    public void Init()
    {
        m_get_medals = ResourceManager.LoadToLocal<GameObject>(PATH_TOWN_GET_MEDAL);
        m_is_comp_flag = false;

        stateMachine.ChangeState(eState.STANDBY);
    }

    public void SetUnit(TownUnitBase _unit)
    {
        m_unit = _unit;
        m_unit.TapGetMedalUnitAction();

        // Decides at tap time whether the speech ends the sequence or goes on to the server
        // request.
        m_is_get_medal = TownUtility.IsGetMedal(m_unit.unitId, m_unit.actionId);
        stateMachine.ChangeState(eState.TALK_UNIT);
    }

    // サーバー通信部分
    ServerConnectController m_connect_ctrl = null;


    void Update()
    {
        stateMachine.ExecUpdate();
    }

    // 何もしない
    void StmStandBy()
    {
    }

    // キャラが喋る開始
    void StmTalkUnitEnter()
    {
        // 操作不可
        TownUtility.canTouch = false;
        TownUtility.canMoveCamera = false;

        m_active_popup = PopupTownSerif.Instance.OpenAndGetInstance();
        var popup_town_serif = m_active_popup.GetComponent<PopupTownSerif>();
        popup_town_serif.Setup(m_unit.unitAction, m_unit, m_is_get_medal);
    }

    /// <summary>
    /// 現在の UnitMedal の Position (TownUi/IndicatorAttach Ui/Camera Ui/BackCamera に対するローカル座標)
    /// を取得する
    /// </summary>
    Vector3 GetUiLocalPos()
    {
        // Takes a point 0.6 units above the unit and projects it to the screen with the town
        // camera. It maps that screen point back into world space through the UI back camera, then
        // expresses it in indicatorAttach's local space, so a medal object parented there appears
        // over the unit.
        Vector3 v = TownCamera.WorldToScreenPoint(m_unit.trans.position + new Vector3(0f, 0.6f, 0f));

        v = TownManager.instance.backCamera.ScreenToWorldPoint(v);

        return TownManager.instance.indicatorAttach.InverseTransformPoint(v);
    }

    // キャラセリフの動き
    void StmTalkUnitUpdate()
    {
        // Only the x position follows the unit; y keeps its current value.
        if (m_go_medal_obj != null)
        {
            Vector3 v = GetUiLocalPos();
            // キャラの移動に合わせてメダルの位置も変える
            m_go_medal_obj.transform.localPosition = new Vector3(v.x, m_go_medal_obj.transform.localPosition.y, 0f);
        }

        var popup_town_serif = m_active_popup.GetComponent<PopupTownSerif>();

        if (popup_town_serif.isEnd)
        {   // 現在の吹きだしが終了
            // Already collected: input is restored and the unit's tap action ends without
            // contacting the server.
            if (m_is_get_medal)
            {   // 獲得済みの場合
                TownUtility.canTouch = true;
                TownUtility.canMoveCamera = true;

                // 今回触られたUnitは獲得済み
                stateMachine.ChangeState(eState.STANDBY);
                m_unit.TapGetMedalUnitActionEnd();
            }
            else
            {   // メダル獲得処理へ移行
                stateMachine.ChangeState(eState.SET_MEDAL);
            }
        }
    }


    // サーバーに「メダル獲得」報告開始
    void StmSetMedalEnter()
    {
        // The request is sent from the enter step, so the update step only has to poll it. The
        // jewel count is read in the same step and serves as the baseline for the orb difference.
        m_connect_ctrl = ServerManager.TownCollectUnitMedal.instance.Request(GlobalObject.Instance.user_guid, m_unit.unitId, m_unit.actionId);
        m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
        // Taking this path abandons the sequence, restoring input and returning to STANDBY without
        // the medal animation.
        m_connect_ctrl.okFunc = () =>
        {
            TownUtility.canTouch = true;
            TownUtility.canMoveCamera = true;
            stateMachine.ChangeState(eState.STANDBY);
            
        };
        m_connect_ctrl.retryFunc = () =>
        {
            // Forces SET_MEDAL again; its enter step is the one that builds and sends the request.
            stateMachine.ChangeStateForce(eState.SET_MEDAL);
        };

        m_pre_orb_num = ServerCache.cacheUserData.jewel;
    }


    void StmSetMedalUpdate()
    {
        // The connection is advanced once per frame here; while it is busy, or when it has
        // finished without success, this method does nothing further.
        m_connect_ctrl.Update();


        if (m_connect_ctrl.isBusy)
        {   // 通信中
            return;
        }

        if (m_connect_ctrl.isEndSuccess)
        {   // 正常に終了
            var result = m_connect_ctrl.GetResult<ServerManager.TownCollectUnitMedal.Result>();
            // A null result keeps the previous exp and completion values.
            if (result != null)
            {
                m_get_exp = result.get_exp;
                m_is_comp_flag = result.is_comp_flag;
            }
            
            // 演出開始
            Vector3 v = GetUiLocalPos();
            // Parented to indicatorAttach with reset rotation and scale, so the local position
            // from GetUiLocalPos places the medal over the unit.
            m_go_medal_obj = Instantiate(m_get_medals) as GameObject;
            Transform trans = m_go_medal_obj.transform;
            trans.SetParent(TownManager.instance.indicatorAttach);
            trans.localPosition = new Vector3(v.x, v.y, 0f);
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;

            GetMedals get_medals = m_go_medal_obj.GetComponent<GetMedals>();
            get_medals.Init(m_unit.unitAction);

            m_medal_anm = m_go_medal_obj.GetComponent<Animator>();
            m_medal_anm.Play("Get", 0, 0.0f);

            SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_GET_MEDAL);

            stateMachine.ChangeState(eState.GET_MEDAL_DIRECTION);

            // Released once its result has been read; a new controller is created the next time
            // SET_MEDAL is entered.
            ServerConnectControllerUtil.ReleaseSafe(m_connect_ctrl);
        }
    }

    void StmGetMedaldDirection()
    {
        // Waits until the animator is in the Get state and its normalized time has reached 1,
        // meaning one full play of the clip.
        if (!m_medal_anm.GetCurrentAnimatorStateInfo(0).IsName("Get") ||
            m_medal_anm.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {   // 演出中
            return;
        }

        // The medal object is destroyed before the reward popup opens.
        _Destroy();

        // 獲得メダルポップアップ
        var popup = PopupListManager.instance.Open<PopupTownMedalGet>();
        if (popup != null)
        {
            m_active_popup = popup.gameObject;
            // For example, 120 jewels before the request and 150 now shows 30.
            popup.addOrbNum = ServerCache.cacheUserData.jewel - m_pre_orb_num;
            popup.Init(m_unit.unitAction, m_get_exp);
        }
        else
        {
            // Without a popup, GET_MEDAL_POPUP sees null on its next update and returns to STANDBY
            // at once.
            m_active_popup = null;
        }
        stateMachine.ChangeState(eState.GET_MEDAL_POPUP);
    }

    void StmGetMedalPopup() {
        if (m_active_popup == null)
        {
            stateMachine.ChangeState(eState.STANDBY);
            TownUtility.canTouch = true;
            TownUtility.canMoveCamera = true;
            return;
        }
        var popup_town_get = m_active_popup.GetComponent<PopupTownMedalGet>();
        if (!popup_town_get.IsEnd)
        {
            return;
        }

        // コンプリートしているかチェック
        if (!m_is_comp_flag)
        {   // していない
            // Not complete: end the tap action and hand control back.
            m_unit.TapGetMedalUnitActionEnd();
            stateMachine.ChangeState(eState.STANDBY);

            TownUtility.canTouch = true;
            TownUtility.canMoveCamera = true;
            return;
        }

        // 達成ポップアップ
        var popup = PopupListManager.instance.Open<PopupTownMedalComplete>();
        if (popup != null)
        {
            // If Open returns null, m_active_popup still refers to the reward popup's object.
            m_active_popup = popup.gameObject;
            popup.Init(m_unit.unitId, m_unit.unitAction.name);
        }

        stateMachine.ChangeState(eState.MEDAL_COMPLETE_POPUP);
    }

    void StmActionMedalComplete() {
        // Unity's == null is true for a destroyed GameObject, so the wait ends once the referenced
        // popup object has been destroyed.
        if (m_active_popup != null)
        {   // まだ終了しきっていない(待機)
            return;
        }

        TownUtility.canTouch = true;
        TownUtility.canMoveCamera = true;

        m_unit.TapGetMedalUnitActionEnd();
        stateMachine.ChangeState(eState.STANDBY);
    }

    public bool IsEndState()
    {
        return stateMachine.stateCur == eState.STANDBY ? true : false;
    }

    void OnDestroy()
    {
        // Removes the medal object if the controller is destroyed mid-sequence.
        _Destroy();

        GlobalObject.RequestGC();
    }

    void _Destroy()
    {
        // Only drops the reference; the Animator belongs to m_go_medal_obj and is removed with it.
        if (m_medal_anm != null)
        {
            m_medal_anm = null;
        }

        if (m_go_medal_obj != null)
        {
            Destroy(m_go_medal_obj);
            m_go_medal_obj = null;
        }
    }
}
