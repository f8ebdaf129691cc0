/*
 * A per-scene root that starts scene changes and keeps a stack of popups drawn by one shared popup
 * camera. Each Boot variant runs the pending static callback once. It then starts a coroutine on
 * the SceneManager, where the current root's AbstractUIManager can stop the change before
 * ChangeSceneWithAnimation runs. OpenPopup loads the camera while no popup is open and raises
 * popDepth and popupCount; ClosePopup lowers them and destroys the camera once the stack is empty.
 * Start must run before a popup opens, because it creates popupStack and sets popDepth.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SceneRoot : GMonoBehaviour {
	/*===============================================
	 * それアリシーンルートで使う定数群
	===============================================*/
	// 表示オブジェクト間の距離
	private const int DEPTH_DISTANCE = 10;
	/// <summary>
	/// Each popup's local z is MARGIN_Z times the number already open, so the third popup sits at z
	/// -120.
	/// </summary>
	private const int MARGIN_Z = -60;
	
	/*===============================================
	 * それアリシーンルートで使うプライベート変数群
	===============================================*/
	// シーンマネージャーのインスタンス
	private SceneManager smInstance;
	/// <summary>
	/// Null when the object has no SceneRootManagerBase; OnAnnounceLoaded checks for this.
	/// </summary>
	private SceneRootManagerBase m_root_manager;
	/*===============================================
	 * それアリシーンルートで使うプライベート定義群
	===============================================*/
	private static SceneRoot _instance;

	
	/*===============================================
	 * あとパブリック変数
	===============================================*/
	// ポップアップ用のCameraをどの深度から生成するか
	public int popDepthOffset = 20;
	
	// 今の深度
	public int popDepth;

	// ポップアップ用のカメラGameObject
	public static GameObject popCamera;
	
	// ポップアップのスタック
	public List<GameObject> popupStack;

	// ポップアップのスタック数
	private int popupCount;
	
	/// <summary>
	/// Popup name format, for example "Panel(30)Shop" for depth 30 and popup name Shop.
	/// </summary>
	private string panelNameFormat = "Panel({0}){1}";


	/// <summary>
	/// SceneManagerにアクセスできるプロパティ
	/// </summary>
	public SceneManager sceneManager
	{
		get
		{
			if(smInstance == null)
			{
				// The lookup is lazy and repeats on every access while Search keeps returning
				// null.
				smInstance = SceneManager.Search();
			}
			return smInstance;
		}
	}
	

	private void Awake() {
		// The last SceneRoot to run Awake becomes the one GetSceneName reports.
		_instance = this;
		m_root_manager = GetComponent<SceneRootManagerBase>();
	}

	public void Start() {
		// popDepth equal to popDepthOffset means no popup is open; the open and close guards
		// compare against it.
		popDepth = popDepthOffset;
		popupStack = new List<GameObject>();
		GlobalObject.Instance.ReseUserMenuPos();
		GlobalObject.Instance.SetUserFooterMenuActive(true);
		GlobalObject.Instance.InitStatusMenu();
	}

	/// <summary>
	/// Static, so a callback set before a scene loads is run by whichever root boots next; only one
	/// is held at a time.
	/// </summary>
	static EventDelegate m_callback = null;

	/*===============================================
	 * ブート全般
	===============================================*/
	// 画面遷移をGL3_SceneChangeButtonで直接指定する場合のBoot各形
	public void SilentBoot() {
		ExecCallback();

		// The coroutine is hosted by the SceneManager, so its lifetime follows that object rather
		// than this root.
		sceneManager.StartCoroutine(BootAction(BlinderPanel.eBlindType.FADE_IN));
	}

	// 画面遷移イベントで一括管理してる各シーンの場合のBoot各形
	public void Boot() {
		ExecCallback();

		sceneManager.StartCoroutine(BootAction(BlinderPanel.eBlindType.BLIND));
	}
	public void LoadingOnlyBoot() {
		ExecCallback();

		sceneManager.StartCoroutine(BootAction(BlinderPanel.eBlindType.LOADING_ONLY));
	}
	public void DebugBoot() {
		ExecCallback();

		sceneManager.SetDebug(true);
		sceneManager.StartCoroutine(BootAction(BlinderPanel.eBlindType.BLIND));
	}
	
	/*===============================================
	 * 実行系
	===============================================*/
	// 実行すると？アナウンス検索させてからシーンを遷移する
	IEnumerator BootAction(BlinderPanel.eBlindType _blp = BlinderPanel.eBlindType.BLIND) {
		
		if(sceneManager.sceneRoot != null)
		{
			AbstractUIManager uiManager = sceneManager.sceneRoot.GetComponent<AbstractUIManager>();
			if(uiManager != null)
			{
				// Waits for the UI manager's own SceneChange to finish, then gives up when it
				// reports that the change is not allowed.
				yield return sceneManager.StartCoroutine(uiManager.SceneChange());
				if(!uiManager.canSceneChange)
				{
					yield break;
				}
			}
		}

		// The open-popup count is reset before the change starts.
		GlobalObject.Instance.m_open_popup_count = 0;
		sceneManager.ChangeSceneWithAnimation(name, _blp);
	}
	
	// ポップアップ、別カメラ、その他専用カメラをロードする
	public GameObject LoadCamera(string cameraName) {
		// LoadPrefab may return null, in which case the next line throws.
		GameObject cam = GL3UIUtility.LoadPrefab("Camera/" + cameraName, transform);
		cam.transform.localScale = Vector3.one;
		return cam;
	}

	/// <summary>
	/// allCloseでtrueを設定すると、
	/// 開いているポップアップ全てを閉じます。
	/// </summary>
	public GameObject OpenPopup(string popupName, bool _all_close=false)
	{
		if (_all_close)
		{
			ClosePopupAll();
		}

		// Only the first popup loads the camera; later popups reuse popCamera.
		if(popDepth <= popDepthOffset) {
			popCamera = LoadCamera("Camera(20)Pop");
		}
		

		var obj = GL3UIUtility.LoadPrefab("Popup/" + popupName, popCamera.transform,string.Format(panelNameFormat, popDepth, popupName));
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = new Vector3(0, 0, MARGIN_Z * this.popupCount);

		// popDepth rises before SetDepth runs. With offset 20, the first popup is named with 20,
		// and SetDepth then gives it depth 30 and renames it "Panel(30)name". The next popup gets
		// its parent's 30 + 10 = 40.
		popDepth += DEPTH_DISTANCE;
		popupCount++;

		SetDepth(obj, popupName);
		
		// It is added after SetDepth, so SetDepth read the previous top of the stack as the
		// parent.
		popupStack.Add(obj);
		GlobalObject.Instance.m_open_popup_count++;

		return obj;
	}

	/// <summary>
	/// Sets the panel's depth from the top open popup, or from popDepth. It then lifts any child
	/// panel at or below that depth to panel depth + (index + 1), where index is the child's place
	/// in a depth-sorted list that includes the panel. A panel at 30 with children at 0 and 5 gives
	/// 31 and 32.
	/// </summary>
	private void SetDepth(GameObject _panel_obj,string _name, bool _new_depth=false)
	{
		UIPanel parent = null;
		if(popupStack.Count > 0 ) {
			parent = popupStack[popupStack.Count-1].GetComponent<UIPanel>();
		}
		UIPanel panel = _panel_obj.GetComponent<UIPanel>();

		if (_new_depth)
		{
			panel.depth = popDepth;
		}
		else
		{
			if(parent != null )
			{
				panel.depth = parent.depth + DEPTH_DISTANCE;
			}
			else
			{
				panel.depth = popDepth;
			}
		}
		

		// 子要素全て
		var manager = panel.GetComponentsInChildren<UIPanel>(true);
		// Passing true includes inactive children, and the result also contains the panel itself,
		// which the loop skips.
		foreach(var x in manager.OrderBy(p => p.depth).Select((value, index) => new { value, index }))
		{
			if(x.value.gameObject == panel.gameObject){
				continue;
			}

			var gap = x.value.depth - panel.depth;
			if (gap <= 0)
			{
				x.value.depth = (int)panel.depth + (x.index+1);
			}
		}
		panel.name = string.Format(panelNameFormat, panel.depth,_name);
	}
	
	/*===============================================
	 * close系
	===============================================*/
	
	// 個別クローズ
	public void ClosePopup(GameObject _popup, bool allDeleteFlag = false) {
		// Does nothing when no popup is open; _popup itself is not destroyed here.
		if(popDepth <= popDepthOffset) return;
		

		var found = popupStack.Find((GameObject obj) => obj == _popup );

		// If _popup is not in the stack, nothing is removed, but popDepth and popupCount still
		// drop.
		popupStack.Remove(found);
		popDepth -= DEPTH_DISTANCE;
		popupCount--;
		
		if(popupStack.Count == 0) {
			// Destroying the camera also destroys any popups still parented under it, and the next
			// OpenPopup loads a new camera.
			Destroy(popCamera);
			popupStack.Clear();
		}

		GlobalObject.Instance.m_open_popup_count--;
	}

	// 全部のポップアップを閉じる。
	public void ClosePopupAll(){
		if(popDepth <= popDepthOffset) return;

		foreach(var popupObject in popupStack)	
		{
			var popup = popupObject.GetComponent<PopupController>();
			if (popup == null) continue;

			// Closing is delegated to each popup's PopupController; entries without one are
			// skipped and stay open.
			popup.Close(false);
		}
	}
	
	/*===============================================
	 * マネージャーからのキック
	===============================================*/
	// アナウンスストラクチャ読み込み完了通知
	public void OnAnnounceLoaded() {
		// シーンを開く
		sceneManager.ChangeScene_Open();
		
		// バックボタンを有効にする
		BackButtonDispatcher.SetEnable(true);
		
		if(m_root_manager != null){
			m_root_manager.OnSceneLoaded();
		}
	}
	
	public void OnSceneChanged()
	{
	}


	public static string GetSceneName()
	{
		// Unity's bool conversion treats a destroyed instance as missing, so the result is then
		// null.
		return _instance ? _instance.gameObject.name : null;
	}


	/// <summary>
	/// シーンがロードされた後かシーンが変更された時に実行したい処理を設定する。
	/// AnnounceとかNextScene何かで使います。
	/// 1つの処理後、登録された処理は削除されます。
	/// </summary>
	public static void SetCallback(EventDelegate _ed)
	{
		Debug.Log("Set callback @SceneRoot");
		// Replaces any callback still pending.
		m_callback = _ed;
	}

	private void ExecCallback()
	{
		Debug.Log("Exec callback @SceneRoot " + m_callback);
		if(m_callback != null)
		{
			m_callback.Execute();
			// Cleared after it runs, so each callback runs at most once.
			m_callback = null;
		}
	}
}
