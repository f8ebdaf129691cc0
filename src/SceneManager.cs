/*
 * Swaps the visible screen by destroying every SceneRoot under this object and loading a prefab
 * from "Scenes/<name>" under the child UIRoot. ChangeSceneWithAnimation only stores the target
 * name, puts a random tip on the blinder panel and plays its animation; a later ChangeScene or
 * ChangeSceneSafe call given no name uses that stored name. Before loading, the scenario event
 * manager may redirect the target to "Scenario", and the flag set by SetDebug reaches only that
 * scene and is then cleared. ChangeSceneSafe runs the coroutine version, which waits a frame and
 * for asset unloading, and drops requests made while one is running.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class SceneManager : MonoBehaviour {
	[HideInInspector] public GameObject				sceneRootObject;
	[HideInInspector] public SceneRoot				sceneRoot;
	private BlinderPanel							bpInstance;			// スクリーン遷移Prefabのインスタンス
	private string									nextSceneName;		// 次の遷移先のシーン名を保持しておく
	private bool									m_debug = false;	// シナリオに飛ばすフラグ

	/// <summary>
	/// True while ChangeSceneAsync runs; ChangeSceneSafe checks it so a second request made during
	/// a transition is dropped, not queued.
	/// </summary>
	private bool m_corutine_cahnge_scene_active = false;



	/// <summary>
	/// ブラインダーのパネルを取得する
	/// </summary>
	public BlinderPanel blinderPanel
	{
		get
		{
			// Looked up by tag on first use and cached; once the cached panel is destroyed,
			// Unity's null comparison makes the next get search again.
			if(bpInstance == null)
			{
				// panelのインスタンスを補完する
				bpInstance = GameObject.FindGameObjectWithTag("BlinderPanel").GetComponent<BlinderPanel>();
			}
			return bpInstance;
		}
	}

	/// <summary>
	/// 起動時の処理
	/// </summary>
	void Awake()
	{

	}

	/// <summary>
	/// 初期化時の処理
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// 描画毎に実行される処理
	/// </summary>
	void Update()
	{
	}

	/// <summary>
	/// シーンマネージャを探す
	/// </summary>
	/// <returns>見つかったシーンマネージャ(無い場合はnull)</returns>
	public static SceneManager Search()
	{
		// Returns null rather than throwing when no object carries the tag, so callers such as the
		// splash screen check the result.
		GameObject sceneManagerObject = GameObject.FindGameObjectWithTag("SceneManager");
		if(sceneManagerObject == null){
			return null;
		}
		
		return sceneManagerObject.GetComponent<SceneManager>();
	}

	/// <summary>
	/// 画面切替（アニメーションあり）
	/// </summary>
	/// <param name="sceneName">遷移先切替後の画面名（enum化?）</param>
	public void ChangeSceneWithAnimation(string sceneName, BlinderPanel.eBlindType _blind_type = BlinderPanel.eBlindType.BLIND, string _tips_scene_name = "")
	{
		// Only recorded here; the swap itself happens in a later ChangeScene or ChangeSceneSafe
		// call, which falls back to this stored name when given null.
		nextSceneName = sceneName;

		// An empty tips scene name draws from all tips, while a non-empty one narrows the pool to
		// the categories FindRandomTipsMessageFromScene maps it to.
		if(_tips_scene_name == string.Empty) {
			blinderPanel.SetBlindContentsText(GetRandomTipsMessage());
		}
		else {
			blinderPanel.SetBlindContentsText(FindRandomTipsMessageFromScene(_tips_scene_name));
		}

		blinderPanel.PlayAnimation(_blind_type);
		// Pending back-button handlers are cleared and the button disabled while the screen is
		// covered.
		BackButtonDispatcher.Clear();
		BackButtonDispatcher.SetEnable(false);
	}

	/// <summary>
	/// 画面切替（アニメーションなし）
	/// </summary>
	/// <param name="sceneName">遷移先切替後の画面名（enum化?）</param>
	public void ChangeScene(string sceneName = null)
	{
		// Null keeps the name stored by ChangeSceneWithAnimation.
		if(sceneName != null) {
			nextSceneName = sceneName;
		}

		if(HeaderMenuController.instance != null) { HeaderMenuController.instance.OnSceneChange(); }
		// If the scenario event manager reports an event for the move from the current root's name
		// to the target, the target becomes the Scenario scene; with no current root this check is
		// skipped.
		if(sceneRoot != null && GameObject.Find("Global").GetComponent<GlobalObject>().scenarioEventManager.Play(sceneRoot.name, nextSceneName)) {
			nextSceneName = "Scenario";
		}

		// The old roots, the sound clip cache and local assets are released before the new prefab
		// is loaded.
		TerminateScene();

		Debug.Log("Scenes/" + nextSceneName);
		// The prefab path and the instance name both come from the target name, e.g. "Title" loads
		// "Scenes/Title" as an object named "Title".
		sceneRootObject = GL3UIUtility.LoadPrefab("Scenes/" + nextSceneName, GetComponentInChildren<UIRoot>().transform, nextSceneName);	//!< instance clear
		sceneRootObject.transform.localScale = Vector3.one;
		sceneRoot = sceneRootObject.GetComponent<SceneRoot>();
		if(nextSceneName.CompareTo("Scenario") == 0) {
			ScenarioRootManager srm = sceneRootObject.GetComponent<ScenarioRootManager>();
			srm.SetDebug(m_debug);
		}
		// The debug flag applies to one transition only.
		m_debug = false;
	
		// 面倒なので遷移先切替のフラグを初期化する（遷移時にも押せる場所にボタンが配置されてしまうため）
		nextSceneName = null;
	}


	/// <summary>
	/// シーン切り替えの非同期関数（重複呼び出しを防止する）
	/// </summary>
	public void ChangeSceneSafe( string sceneName = null )
	{
		if( m_corutine_cahnge_scene_active == false )
		{
			StartCoroutine( ChangeSceneAsync( sceneName ) );
		}
	}




	/// <summary>
	/// 画面切替（アニメーションなし）
	/// </summary>
	/// <param name="sceneName">遷移先切替後の画面名（enum化?）</param>
	IEnumerator ChangeSceneAsync( string sceneName = null )
	{
		m_corutine_cahnge_scene_active = true;

		if(sceneName != null)
		{
			nextSceneName = sceneName;
		}

		// With no name passed and none stored, the coroutine ends at once and releases the guard
		// so later ChangeSceneSafe calls still run.
		if(string.IsNullOrEmpty(nextSceneName))
		{
			m_corutine_cahnge_scene_active = false;
			yield break;
		}

		// シーンの切り替え処理を通知
		{
			if(HeaderMenuController.instance != null)
			{
				HeaderMenuController.instance.OnSceneChange();
			}
			if(sceneRoot != null)
			{
				if(GameObject.Find("Global").GetComponent<GlobalObject>().scenarioEventManager.Play(sceneRoot.name, nextSceneName))
				{
					nextSceneName = "Scenario";
				}
			}
		}
		
		// 切り替わるリソースの初期化
		{
			// １フレーム間を開けて、シーンの切り替え処理（Awake、Start等）を通知したい処理を行う
			yield return null;

			// 遷移元のシーンが歴史的文化の保護の為すべて破棄する（やり直したい・・・）
			yield return StartCoroutine( TerminateSceneAsync() );
		}
		
		// 遷移先のシーンを生成する
		{
			sceneRootObject = GL3UIUtility.LoadPrefab("Scenes/" + nextSceneName, GetComponentInChildren<UIRoot>().transform, nextSceneName);	//!< instance clear
			sceneRootObject.transform.localScale = Vector3.one;
			sceneRoot = sceneRootObject.GetComponent<SceneRoot>();
			
			if( nextSceneName.CompareTo("Scenario") == 0 )
			{
				ScenarioRootManager srm = sceneRootObject.GetComponent<ScenarioRootManager>();
				srm.SetDebug( m_debug );
			}
		}

		m_debug = false;
		nextSceneName = null;

		// Cleared last, so requests arriving during any of the yields above are ignored.
		m_corutine_cahnge_scene_active = false;
	}
	public void ChangeScene_Open() {
		blinderPanel.PlayOpen();
	}
	/// <summary>
	/// Synchronous teardown: clears the clip cache and root references, destroys every SceneRoot
	/// child, then starts the local unload and closes bundles without waiting on the unload's
	/// result.
	/// </summary>
	private void TerminateScene() {
		GlobalObject.Instance.soundManager.ClearClipCache();

		// SceneRoot料の初期化
		sceneRootObject = null;
		sceneRoot = null;

		// SceneRootがいたら確実に破棄する
		SceneRoot[] tmps = GetComponentsInChildren<SceneRoot>();
		if(tmps!=null){
			foreach(SceneRoot tmp in tmps){
				// 子を含め配下を全部消す
				GL3UIUtility.Destroy(tmp.gameObject);
			}
		}
		// AB破棄
		ResourceManager.UnloadLocalAll();
		ResourceManager.CloseABByIgonreList();

		// GarbageCollect発行
		GlobalObject.RequestGC();
	}

	/// <summary>
	/// シーンのGameObjectをすべて破棄するアシンク処理
	/// </summary>
	IEnumerator TerminateSceneAsync()
	{
		// 音に関する参照クリア
		GlobalObject.Instance.soundManager.ClearClipCache();

		// SceneRoot料の初期化
		sceneRootObject = null;
		sceneRoot = null;

		// SceneRootがいたら確実に破棄する
		SceneRoot[] tmps = GetComponentsInChildren<SceneRoot>();
		if(tmps!=null){
			foreach(SceneRoot tmp in tmps){
				// 子を含め配下を全部消す
				GL3UIUtility.Destroy(tmp.gameObject);
			}
		}

		// 確実に破棄されるようにフレームをまたいでから破棄する
		UIDrawCall.ReleaseInactive();
		// Waits one frame so the destroyed UI objects are gone before their assets are unloaded.
		yield return null;

		// AB破棄
		AsyncOperation operation = ResourceManager.UnloadLocalAll();
		// Polls once per frame until the unload operation completes, so bundles are closed only
		// after their assets are released.
		while( false == operation.isDone )
		{
			yield return null;
		}
		ResourceManager.CloseABByIgonreList();

		// GarbageCollect発行
		GlobalObject.RequestGC();

		yield break;
	}

	/// <summary>
	/// シナリオ遷移時のデバッグフラグを設定する
	/// </summary>
	public void SetDebug(bool _debug)
	{
		m_debug = _debug;
	}

	/// <summary>
	/// Picks one tip uniformly; Random.Range with int bounds excludes the upper bound, so the index
	/// runs 0..Length-1, and an empty table yields an empty string for the blinder text.
	/// </summary>
	private string GetRandomTipsMessage()
	{
		s_tips_text.Record[] tips_texts = StaticTextLoader.GetTipsTexts(null);

		if( 0 < tips_texts.Length ) {
			int random_number = Random.Range(0, tips_texts.Length);

			return tips_texts[random_number].text;
		}

		return string.Empty;
	}

	/// <summary>
	/// Maps a menu scene name to the tip categories shown for it, e.g. "OtherFriend" selects
	/// "Friend" tips and "SelectContent" six categories; any unlisted name is used as its own
	/// category.
	/// </summary>
	private string FindRandomTipsMessageFromScene(string _scene_name)
	{
		List<string> related_scene = new List<string>();
		switch(_scene_name) {
			case "SelectContent":
				related_scene.Add("DeckEdit");
				related_scene.Add("ClassUp");
				related_scene.Add("ClassSpecialUp");
				related_scene.Add("HeroPowerUp");
				related_scene.Add("CannonDock");
				related_scene.Add("ItemSale");
				break;
			case "OtherSelect":
				related_scene.Add("Profile");
				related_scene.Add("Friend");
				related_scene.Add("PresentCode");
				related_scene.Add("Config");
				related_scene.Add("Help");
				break;
			// The three power-up screens share the ClassUp tips.
			case "ClassPowerUp":
			case "ClassSpecialPowerUp":
			case "HeroPowerUp":
				related_scene.Add("ClassUp");
				break;
			case "OtherItemSale":
				related_scene.Add("ItemSale");
				break;
			case "OtherProfile":
				related_scene.Add("Profile");
				break;
			case "OtherFriend":
				related_scene.Add("Friend");
				break;
			case "OtherInputCode":
				related_scene.Add("PresentCode");
				break;
			case "OtherOption":
				related_scene.Add("Config");
				break;
			case "OtherHelp":
				related_scene.Add("Help");
				break;
			default:
				related_scene.Add(_scene_name);
				break;
		}

		s_tips_text.Record[] tips_texts = StaticTextLoader.GetTipsTexts(related_scene.ToArray());

		if( 0 < tips_texts.Length ) {
			int random_number = Random.Range(0, tips_texts.Length);

			return tips_texts[random_number].text;
		}

		return string.Empty;
	}
}
