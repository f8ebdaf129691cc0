/*
 * Shows a server-error dialog and runs its own popup lifecycle. Init fills the title and message
 * labels. Through _Init it also activates the button group for the button type and stores optional
 * OK and retry callbacks, which the click handlers run before closing. Update advances a state
 * machine once per frame: it plays Open, and once fully open it registers a back-button handler.
 * It then plays Close and runs the close event when that animation ends. After m_destroy_waitframe
 * more Updates it removes itself from the FakeScene under the SceneManager object, runs the
 * completion event and destroys its GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupServerError : GMonoBehaviour
{
    [SerializeField] UILabel m_title_label;
    [SerializeField] UILabel m_message_label;

	[SerializeField] Transform m_only_ok_object; // [OK]の時
	[SerializeField] Transform m_only_retry_object; // [RETRY]の時
    [SerializeField] Transform m_only_title_object;
    [SerializeField] Transform m_ok_retry_object; // [OK・RETRY]の時
    [SerializeField] Transform m_app_quit_object;

    /// <summary>
    /// Stored by _Init; either may be null, in which case the matching click only closes the popup.
    /// </summary>
    private OkMethod okMethod;
    private RetryMethod retryMethod;

    public void Init(ServerErrorManager.ErrorData _error_data, ServerErrorManager.eButtonType _btn_type, RetryMethod _retryMethod = null, OkMethod _okMethod = null)
    {
        _Init(_btn_type, _retryMethod, _okMethod);

        if (m_title_label != null) { m_title_label.text = _error_data.error_title; }
        if (m_message_label != null) { m_message_label.text = _error_data.error_message; }
    }
    public void Init(string _title, string _msg, ServerErrorManager.eButtonType _btn_type, RetryMethod _retryMethod = null, OkMethod _okMethod = null)
    {
        _Init(_btn_type, _retryMethod, _okMethod);

        if (m_title_label != null) { m_title_label.text = _title; }
        if (m_message_label != null) { m_message_label.text = _msg; }
    }
    /// <summary>
    /// Only activates the chosen group and never deactivates the others, so groups not chosen keep
    /// whatever active state the prefab gives them.
    /// </summary>
    private void _Init(ServerErrorManager.eButtonType _btn_type, RetryMethod _retryMethod = null, OkMethod _okMethod = null)
    {
        retryMethod = _retryMethod;
        okMethod = _okMethod;

        switch (_btn_type)
        {
            case ServerErrorManager.eButtonType.YES:
                // The !! applies UnityEngine.Object's bool conversion, which is false for an
                // unassigned or destroyed object, so such a group is skipped.
                if (!!m_only_ok_object) { m_only_ok_object.gameObject.SetActive(true); }
                break;

            case ServerErrorManager.eButtonType.RETRY:
                if (!!m_only_retry_object) { m_only_retry_object.gameObject.SetActive(true); }
                break;

            case ServerErrorManager.eButtonType.YES_RETRY:
                if (!!m_ok_retry_object) { m_ok_retry_object.gameObject.SetActive(true); }
                break;

            case ServerErrorManager.eButtonType.APP_RESTART:
                if (!!m_only_title_object) { m_only_title_object.gameObject.SetActive(true); }
                break;

            case ServerErrorManager.eButtonType.APP_QUIT:
                if (!!m_app_quit_object) { m_app_quit_object.gameObject.SetActive(true); }
                break;

            // Any button type not listed above falls back to the OK-only group.
            default: m_only_ok_object.gameObject.SetActive(true); break;
        }
    }

    /// <summary>
    /// The callback runs before Close, while the popup is still open; the sound plays after the
    /// close animation has been started.
    /// </summary>
    public void OnClickOk()
    {
        if (okMethod != null) { okMethod(); }
        Close();
        SoundUtil.PlaySE_PositiveButton();
    }

    public void OnClickRetry()
    {
        if (retryMethod != null) { retryMethod(); }
        Close();
        SoundUtil.PlaySE_PositiveButton();
    }

    /// <summary>
    /// Starts the animated close, then asks GlobalObject to restart the app, passing false.
    /// </summary>
    public void OnClickTitle()
    {
        Close();
		GlobalObject.Instance.AppRestart(false);
        SoundUtil.PlaySE_PositiveButton();
    }
    /// <summary>
    /// Quits without closing the popup or playing a sound.
    /// </summary>
    public void OnClickAppQuit()
    {
        //アプリ終了
        Application.Quit();
    }

    #region Popup関係

    public enum eState
    {
        LOAD = 0,       // 読み込み前
        LOAD_WAIT,      // 読み込み中
        OPEN_STANDBY,   // 読み込み直後に開く前の準備
        OPENNNG,        // 開き途中
        OPEN_DONE,      // 開ききった
        CLOSING,        // 閉じ途中
        CLOSE_DONE,     // 閉じきった
        LOAD_SCENE_USE, // シーン側で読み込んでPrefabをそのまま使うようの場合
        SCENE_USE,      // シーン側で読み込んでPrefabをそのまま使う場合のステート
    }
    public delegate void OkMethod();
    public delegate void RetryMethod();

    protected object m_arg;
    protected EventDelegate m_event = null;

    int m_param_int1;
    int m_param_int2;
    bool m_param_bool1;
    bool m_param_bool2;

    /// <summary>
    /// Starts at LOAD, the enum's zero value, unless an Open method or OpenStandBy sets it first;
    /// Update advances it from there.
    /// </summary>
    eState m_state;
    public eState state { get { return m_state; } }

    FakeScene m_scene_root;
    [HideInInspector]
    public FakeScene scene
    {
        get 
        {
            if (m_scene_root == null)
            {
                m_scene_root = GameObject.FindGameObjectWithTag("SceneManager").transform.Find("UIRoot/Camera(95)ErrorPop").GetComponent<FakeScene>();
            }

            if (m_scene_root == null)
            {
                m_scene_root = GameObject.FindGameObjectWithTag("SceneManager").transform.Find("UIRoot/Camera(95)ErrorPop").gameObject.AddComponent<FakeScene>();
            }
            return m_scene_root; 
        } 
    }

    Animator m_anmator;
    /// <summary>
    /// updateMode is set to UnscaledTime on every access, so the Open and Close animations keep
    /// playing while Time.timeScale is 0.
    /// </summary>
    Animator animator
    {
        get
        {
            if (m_anmator == null)
            {
                m_anmator = GetComponent<Animator>();
            }
            m_anmator.updateMode = AnimatorUpdateMode.UnscaledTime;
            return m_anmator;
        }
    }

    /// <summary>
    /// m_close_event runs once when the close animation ends; m_complete_closed_event runs when the
    /// popup is removed from the scene.
    /// </summary>
    EventDelegate m_close_event;
    EventDelegate m_complete_closed_event;

    /// <summary>
    /// Id returned by BackButtonDispatcher.Add once the popup is fully open; zero means nothing is
    /// registered.
    /// </summary>
    private uint m_backbtn_dispatcher_id = 0;

    /// <summary>
    /// インスタンスを破棄するまでのフレーム数
    /// </summary>
    private int m_destroy_waitframe = 1;

    /// <summary>
    /// Resolved lazily from SceneRoot.popCamera and cached by popCamera.
    /// </summary>
    private Camera m_pop_camera;
    /// <summary>
    /// ポップアップ表示、非表示用のカメラ
    /// </summary>
    public Camera popCamera
    {
        get
        {
            if (m_pop_camera == null)
            {
                m_pop_camera = SceneRoot.popCamera.GetComponent<Camera>();
            }
            return m_pop_camera;
        }
    }

    /// <summary>
    /// Lets callers change how many Updates CLOSE_DONE waits before destroying; see the CLOSE_DONE
    /// case in Update.
    /// </summary>
    public int destroyInvokeWaitFrame
    {
        get { return m_destroy_waitframe; }
        set { m_destroy_waitframe = value; }
    }

    public bool paramBool1 { get { return m_param_bool1; } }
    public bool paramBool2 { get { return m_param_bool2; } }

    //----------------------------------------------------------------------------------------------
    protected virtual void Load() { }
    protected virtual bool IsFinishLoad() { return true; }      // 読み込みが終わったか
    //----------------------------------------------------------------------------------------------
    public void Open()
    {
        // Skips the load states and goes straight to OPENNNG. The four open methods differ only in
        // the flag passed to OpenPopup and in whether the returned GameObject is handed back.
        m_state = eState.OPENNNG;
        scene.OpenPopup(this.name, true);
    }
    public GameObject OpenAndGetInstance()
    {
        m_state = eState.OPENNNG;
        return scene.OpenPopup(this.name, true);
    }
    // Initialize実行後に呼ぶ必要が有る
    public void OpenByChild()
    {
        m_state = eState.OPENNNG;
        scene.OpenPopup(this.name, false);
    }
    // Initialize実行後に呼ぶ必要が有る
    public GameObject OpenByChildAndGetInstance()
    {
        m_state = eState.OPENNNG;
        return scene.OpenPopup(this.name, false);
    }

    //----------------------------------------------------------------------------------------------
    // シーン側に置いてあるPopupを表示する場合
    //----------------------------------------------------------------------------------------------
    /// <summary>
    /// シーン側に置いてあるPopupを表示する場合ここを呼ぶ
    /// </summary>
    public void OpenStandBy()
    {
        // 読み込まない場合はそのまま使う
        m_state = eState.LOAD_SCENE_USE;
    }

    //----------------------------------------------------------------------------------------------
    // 閉じた時のイベント
    //----------------------------------------------------------------------------------------------
    public void SetCloseEvent(EventDelegate _close_event)
    {
        // Replaces any earlier close event; Close with a non-null callback also overwrites it.
        m_close_event = _close_event;
    }
    public void SetCompleteClosedEvent(EventDelegate _event)
    {
        m_complete_closed_event = _event;
    }
    void OnCompleteClosed()
    {
        if (m_complete_closed_event != null)
        {
            m_complete_closed_event.Execute();
        }
    }
    //----------------------------------------------------------------------------------------------
    public void Close(bool realClose, EventDelegate _callback)
    {
        // A null callback keeps the event set earlier by SetCloseEvent.
        if (_callback != null)
        {
            m_close_event = _callback;
        }

        m_state = eState.CLOSING;
        OnPopupCloseBegin();
        // With realClose the popup is removed at once and the completion event runs, with no
        // animation and no Destroy. Otherwise the Close animation plays and Update finishes the
        // close.
        if (realClose)
        {
            scene.ClosePopup(this.gameObject);
            OnCompleteClosed();
        }
        else
        {
            animator.Play("Close");
        }
    }

    private void Close()
    {
        Close(false, null);
    }

    public void CloseAll()
    {
        // Plays this popup's Close animation and asks the scene to close all popups in the same
        // call.
        m_state = eState.CLOSING;
        animator.Play("Close");

        scene.ClosePopupAll();
    }
    //----------------------------------------------------------------------------------------------
    virtual public void OnPopupOpenBegin()
    {
    }
    virtual public void OnPopupCloseBegin()
    {
        // Unregisters the back-button handler as soon as closing begins; Remove is called even
        // when the id is zero.
        BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
        m_backbtn_dispatcher_id = 0;
    }
    virtual public void OnPopupOpenDone()
    {
        // The guard registers the back-button handler once per open, even if this is called again.
        if (m_state != eState.OPEN_DONE)
        {
            m_state = eState.OPEN_DONE;
            m_backbtn_dispatcher_id = BackButtonDispatcher.Add(this.OnPushBackButton);
        }
    }
    virtual public void OnPopupCloseDone()
    {
        // The guard makes the close event run at most once, even if this is called again.
        if (m_state != eState.CLOSE_DONE)
        {
            m_state = eState.CLOSE_DONE;
            if (m_close_event != null)
            {
                m_close_event.Execute();
            }
        }
    }

    //----------------------------------------------------------------------------------------------
    virtual public void Update()
    {
        switch (m_state)
        {
            case eState.LOAD:
                Load();
                m_state = eState.LOAD_WAIT;
                break;
            case eState.LOAD_WAIT:
                if (IsFinishLoad())
                {
                    m_state = eState.OPEN_STANDBY;
                }
                break;
            case eState.OPEN_STANDBY:
                m_state = eState.OPENNNG;
                animator.Play("Open");
                OnPopupOpenBegin();
                break;
            case eState.OPENNNG:
                // IsName is checked first because Play takes effect on a later animator update,
                // and until then the animator still reports the previous state. normalizedTime
                // above 1 means the clip has played through once.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
                    {
                        OnPopupOpenDone();
                    }
                }
                break;
            case eState.OPEN_DONE:
                break;
            case eState.CLOSING:
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
                    {
                        OnPopupCloseDone();
                    }
                }
                break;
            case eState.CLOSE_DONE:
                {
                    // With the default wait of 1, the first Update in CLOSE_DONE decrements to 0
                    // and the next one removes and destroys. A wait of 0 or less destroys on the
                    // first Update.
                    if (m_destroy_waitframe <= 0)
                    {
                        //削除呼び出し
                        scene.ClosePopup(this.gameObject);

                        //終了時のコールバック呼び出し（インスタンス削除の前じゃないと324は終了時の処理が呼ばれない
                        OnCompleteClosed();

                        //インスタンス削除
                        GameObject.Destroy(this.gameObject);
                    }
                    else
                    {
                        --m_destroy_waitframe;
                    }
                    break;
                }

            case eState.LOAD_SCENE_USE:
                // Scene-placed popups skip loading and opening: they play PopupStandby once and
                // then stay in SCENE_USE, where Update does nothing.
                animator.Play("PopupStandby");
                m_state = eState.SCENE_USE;
                break;

            case eState.SCENE_USE:
                break;
        }
    }

    //----------------------------------------------------------------------------------------------
    protected bool IsClosingPopup()
    {
        // Always false, so IsOpeningOrClosingPopup also always returns false.
        return false;
    }
    protected bool IsOpeningPopup()
    {
        return false;
    }
    protected bool IsOpeningOrClosingPopup()
    {
        if (IsOpeningPopup() || IsClosingPopup()) { return true; }
        return false;
    }
    public bool IsOpened()
    {
        // True only after the Open animation has finished and before any close starts.
        return state == eState.OPEN_DONE;
    }

    //----------------------------------------------------------------------------------------------
    public void SetParam(int param)
    {
        // Only the first int slot changes; the second keeps its earlier value.
        m_param_int1 = param;
    }
    public void SetParam(int param1, int param2)
    {
        m_param_int1 = param1;
        m_param_int2 = param2;
    }
    public void SetParam(bool param)
    {
        m_param_bool1 = param;
    }
    public void SetParam(bool param1, bool param2)
    {
        m_param_bool1 = param1;
        m_param_bool2 = param2;
    }
    virtual public void SetData(object _arg)
    {
        m_arg = _arg;
    }
    virtual public void SetEvent(EventDelegate _event)
    {
        m_event = _event;
    }
    virtual public void OnActivePopup()
    {
    }

    //バックボタンが押せたら
    public bool OnPushBackButton()
    {
        //開いた状態なら
        if (IsOpened())
        {
            // Handled only when fully open: plays the negative sound, starts the animated close
            // and returns true. In any other state it returns false.
            SoundUtil.PlaySE_NegativeButton();
            Close();
            return true;
        }
        //開いてないなら何もしない
        else
        {
            return false;
        }
    }

    #endregion
}
