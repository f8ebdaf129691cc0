/*
 * Runs a popup through a load, open, close and destroy cycle from Update, using Animator states
 * named Open and Close. The state starts at LOAD, the default enum value. Update then calls Load,
 * waits for IsFinishLoad, plays Open, and reaches OPEN_DONE once that animation passes its end.
 * Close plays Close; when it ends, CLOSE_DONE waits destroyInvokeWaitFrame updates before handing
 * the object to the SceneRoot and destroying it. Awake registers OnPushBackButton with
 * BackButtonDispatcher, and beginning a close removes it.
 */
using UnityEngine;

public static class PopupControllerUtil
{
	public static bool IsOpenedEx(this PopupController popup)
	{
		if(popup != null)
		{//AddCallFunc時に開いているかだとSceneUseなので
			var state = popup.state;
			// SCENE_USE also counts as open, because OpenStandBy parks a popup there and it never
			// reaches OPEN_DONE.
			return state == PopupController.eState.OPEN_DONE 
				|| state == PopupController.eState.SCENE_USE;
		}
		return false;
	}

	public static bool IsClosed(this PopupController popup)
	{
		// Unity's overloaded == also treats a destroyed popup as null, so a destroyed popup counts
		// as closed.
		return popup == null || popup.state == PopupController.eState.CLOSE_DONE;
	}
}

public class PopupController : GMonoBehaviour
{
	
	#region PRIVATE_VERIABLE
	
	// SceneRoot カメラを取得,及び 所属するシーンマネージャーは何か
	// キャッシュしているのはsceneManager.sceneRootObject等がnullが多発するため
	private SceneRoot 		m_scene_root;

	private Animator		m_anmator;
	private int				m_param_int1;
	private int				m_param_int2;
	private bool			m_param_bool1;
	private bool			m_param_bool2;
	
	// 現在の状態.
	public enum eState
	{
		LOAD,			// 読み込み開始前.
		LOAD_WAIT,		// 読み込み待ち.
		OPEN_STANDBY,	// 標準状態開始.
		OPENNNG,		// 開始中.
		OPEN_DONE,		// 開始完了.
		CLOSING,		// 終了中.
		CLOSE_DONE,		// 終了完了.
		LOAD_SCENE_USE,
		/// <summary>
		/// Declaration order matters, because IsClosingPopup and IsOpeningPopup compare states with
		/// &gt;= and &lt;=.
		/// </summary>
		SCENE_USE,		// popupが複数あるときは終了してなくてもtrue(PopupAllCloseで使用)
	};
	private eState   m_state;
	public eState state {
		get { return m_state; }
	}
	public bool paramBool1 {
		get { return m_param_bool1; }
	}
	public bool paramBool2 {
		get { return m_param_bool2; }
	}

	protected object m_arg;
	protected EventDelegate yg;
	/// 閉じるときのイベント
	private EventDelegate	m_close_event;

	// ポップアップが閉じられた時のイベントを登録できる様にする.
	private EventDelegate	m_complete_closed_event;

	/// 戻るボタンを押したときの設定
	// 有効なのはポップアップが開いている時のみ
	private uint			m_backbtn_dispatcher_id; // 画面に登録されたコールバック
	private bool			m_is_backbtn_ignore_tutorial = false;

	/// popup_camera
	private Camera			m_pop_camera;
	
	#endregion
	//
	#region PROPEPTY
	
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
	/// With the default of 1, CLOSE_DONE decrements to 0 on its first Update and destroys on the
	/// second; with 0 it destroys on the first.
	/// </summary>
	private int m_destroy_waitframe = 1;
	public int destroyInvokeWaitFrame
	{
		set{ m_destroy_waitframe = value; }
		get{ return m_destroy_waitframe; }
	}

	//親シーンを探査して参照を返す
	//ついのUIRootのためスクリプトからアクセスすると便利
	[HideInInspector]
	public SceneRoot scene
	{
		get 
		{
			if(m_scene_root == null)
			{
				SceneManager sm = GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>();
				m_scene_root = sm.sceneRoot;
			}
			return m_scene_root;
		}
	}



	protected Animator animator
	{
		get
		{
			if(m_anmator == null)
			{
				m_anmator = GetComponent<Animator>();
			}
			// Set on every access so that Open and Close still play and finish while
			// Time.timeScale is 0.
			m_anmator.updateMode = AnimatorUpdateMode.UnscaledTime;
			return m_anmator;
		}
	}
	
	public bool isBackButtonIgnoreTutorial {
		set { m_is_backbtn_ignore_tutorial = value; }
	}

	#endregion
	#region F_PUBLIC
	
	// 初期化.
	protected virtual void Awake() {
		// Add only queues the handler, and returns INVALID_ID while the dispatcher is disabled;
		// the ignore-tutorial flag is read as it stands at this moment.
		if(m_backbtn_dispatcher_id == BackButtonDispatcher.INVALID_ID) {
			m_backbtn_dispatcher_id = BackButtonDispatcher.Add(
				OnPushBackButton, m_is_backbtn_ignore_tutorial);
		}
	}
	
	// 読み込み.
	protected virtual void Load () {
	}
	
	// 読み込みの終了待機
	protected virtual bool IsFinishLoad()
	{
		return true;
	}
		
	// 開く
	public void Open()
	{
		m_state = eState.OPENNNG;
		// Marks this component as opening before SceneRoot.OpenPopup is called with its name; Open
		// passes true and OpenByChild passes false.
		scene.OpenPopup(this.name, true);
	}
	public GameObject OpenAndGetInstance() {
		m_state = eState.OPENNNG;
		return scene.OpenPopup(this.name, true);
	}
	public void OpenByChild()
	{
		m_state = eState.OPENNNG;
		scene.OpenPopup(this.name, false);
	}
	public GameObject OpenByChildAndGetInstance() {
		m_state = eState.OPENNNG;
		return scene.OpenPopup(this.name, false);
	}
	
	//Inst前の追加演出付け
	public void OpenStandBy()
	{
		// On the next Update the popup plays PopupStandby and moves to SCENE_USE, a state that
		// Update never leaves by itself.
		m_state = eState.LOAD_SCENE_USE;
	}
	public void SetCloseEvent(EventDelegate _close_event)
	{
		m_close_event = _close_event;
	}

	// ポップアップが閉じられた時のイベントを登録できる様にする.
	public void SetCompleteClosedEvent(EventDelegate _event)
	{
		m_complete_closed_event = _event;
	}

	private void OnCompleteClosed()
	{
		if(m_complete_closed_event != null) {
			m_complete_closed_event.Execute();
		}
	}

	// 閉じる
	public void Close(bool realClose= false,EventDelegate _callback = null)
	{
        if(_callback != null)
            m_close_event = _callback;
		m_state = eState.CLOSING;
		OnPopupCloseBegin();
		// realClose hands the object to ClosePopup and fires the complete-closed event at once,
		// without playing Close; otherwise Update waits for the Close animation.
		if(realClose) {
			scene.ClosePopup(gameObject);
			OnCompleteClosed();
		} else {
			animator.Play("Close");
		}
	}
	// 開いているポップアップを閉じる
	public void CloseAll()
	{
		m_state = eState.CLOSING;
		animator.Play("Close");
		scene.ClosePopupAll();
	}

	// 開始前コールバック
	public virtual void OnPopupOpenBegin(){
	}

	// 開始前コールバック
	public virtual void OnPopupCloseBegin(){
		// Overrides must call the base so the back handler is dropped. If the dispatcher is
		// running this handler at that moment, Remove only flags it, and PopAndExecute pops it
		// after OnPushBackButton returns true.
		BackButtonDispatcher.Remove(m_backbtn_dispatcher_id);
		m_backbtn_dispatcher_id = BackButtonDispatcher.INVALID_ID;
	}

	// 開始後コールバック
	public virtual void OnPopupOpenDone(){
		if(m_state == eState.OPEN_DONE)	return; //二重チェック
		m_state = eState.OPEN_DONE;
	}

	// 終了後コールバック.
	public virtual void OnPopupCloseDone(){
		// The guard keeps the close event from running twice if this is called again.
		if(m_state == eState.CLOSE_DONE)	return; // 二重チェック
		m_state = eState.CLOSE_DONE;
		if(m_close_event != null) {
			m_close_event.Execute();
		}
	}
	
	public virtual void Update()
	{
		// update
		switch(m_state)
		{
		case eState.LOAD:
			Load();
			m_state = eState.LOAD_WAIT;
			break;
		case eState.LOAD_WAIT:
			//Update関数よりPProrityが高いFixdUpdateで読み込む場合はあるが
			//読み込まれていない場合も多い
			//その場合は演出問わずこの関数でチェック可能
			if(IsFinishLoad())
				m_state = eState.OPEN_STANDBY;
			break;
		case eState.OPEN_STANDBY:
			m_state = eState.OPENNNG;
			animator.Play("Open");
			OnPopupOpenBegin();
			break;
		case eState.OPENNNG:
			// normalizedTime must be above 1, so the popup stays in OPENNNG until the Animator is
			// in Open and past its end.
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
			{
				if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
					OnPopupOpenDone();
			}
			// exit this switch.
			break;
		case eState.OPEN_DONE:
			break;
		case eState.CLOSING:
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
			{
				if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
					OnPopupCloseDone();
			}
			break;
		case eState.CLOSE_DONE:
			if(m_destroy_waitframe <= 0)
			{
				scene.ClosePopup(gameObject);
				OnCompleteClosed();
				Destroy(gameObject);
			}
			else
			{
				m_destroy_waitframe--;
			}
			break;
		case eState.LOAD_SCENE_USE:
			animator.Play("PopupStandby");
			m_state = eState.SCENE_USE;
			break;
		case eState.SCENE_USE:
			break;
		}
	}

	/*
	 * あるPopupが閉じようとしているとき
	 * 前スタックにPopupがあるかチェック
	 * このポップアップがシステムメッセージで
	 * 下層にウインドウを作る必要があるからこの関数を用意
	 * Popup.Txtを参考にしてください
	 */
	protected bool IsClosingPopup()
	{
		// With one entry or none there is no other popup to check; ToArray below iterates over a
		// copy.
		if(scene.popupStack.Count <= 1)
		{
			return false;
		}
		
		// スタック内にClose中のPopupがあるか、Openの前にチェック.
		foreach(GameObject popup in scene.popupStack.ToArray())
		{
			if(popup == null)
				continue;
			if(popup == gameObject)
				continue;
			PopupController pc = popup.GetComponent<PopupController>();
			if(pc == null)
				continue;
			// CLOSING, CLOSE_DONE, LOAD_SCENE_USE and SCENE_USE all count here because of the enum
			// order.
			if(pc.state >= eState.CLOSING)
			{
				return true;
			}
		}
		
		return false;
	}

	//あるPopupが開いているとき、スタックに開く前のPopupがあるかどうか
	protected bool IsOpeningPopup()
	{
		if(scene.popupStack.Count <= 1)
		{
			return false;
		}
		
		// スタック内にClose中のPopupがあるか、Openの前にチェック.
		foreach(GameObject popup in scene.popupStack.ToArray())
		{
			if(popup == null)
				continue;
			if(popup == gameObject)
				continue;
			var pc = popup.GetComponent<PopupController>();
			if(pc == null)
				continue;
			// LOAD, LOAD_WAIT, OPEN_STANDBY and OPENNNG all count as opening.
			if(pc.state <= eState.OPENNNG)
			{
				return true;
			}
		}
		return false;
	}

	protected bool IsOpeningOrClosingPopup()
	{
		if(IsOpeningPopup() == true  ||
		   IsClosingPopup() == true) {
			return true;
		} 
		return false;
	}
	
	public bool IsOpened()
	{
		return state == eState.OPEN_DONE;
	}
	
	public void SetParam(int param)
	{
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

	// 引数を登録.
	public virtual void SetData(object _arg) {
		m_arg = _arg;
	}

	// イベントを登録.
	public virtual void SetEvent(EventDelegate _event) {
		yg = _event;
	}
	
	// ポップアップがアクティブになった
	public virtual void OnActivePopup()
	{
	}

	// 戻るボタンを押した.
	public virtual bool OnPushBackButton() {
		// Only a fully opened popup closes. Returning false while it is still opening or closing
		// makes the dispatcher stop and keep this entry on top for the next press.
		if(IsOpened()) {
			SoundUtil.PlaySE_NegativeButton(); // SE再生.
			Close();
			return true;
		}
		return false;
	}

	public void ReleaseScrollView()
	{	
		// GetComponentsInChildren skips inactive objects, and Press(false) goes only to enabled
		// scroll views.
		UIScrollView[] uis = SceneManager.Search().sceneRoot.GetComponentsInChildren<UIScrollView>();
		foreach(UIScrollView ui in uis)
		{
			if(ui.enabled == true)
			{
				ui.Press(false);
			}
		}
	}
	#endregion
}
