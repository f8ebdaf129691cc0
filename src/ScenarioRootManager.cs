/*
 * Scene root for scenario playback. Start marks the scene as loaded and makes sure a
 * ScenarioViewer sits on the same GameObject; OnSceneChanged then gives the viewer the player name
 * and loads either a fixed debug scenario or the event manager's active one. UI buttons and the
 * back button pass clicks, backlog and fast play on to the viewer. Skipping goes straight to the
 * next scene after a completed quest; otherwise it goes through a confirmation popup that holds
 * the viewer until the popup is answered.
 */
using UnityEngine;

public class ScenarioRootManager : SceneRootManagerBase 
{
    /// <summary> Scenarioビュワー. </summary>
	ScenarioViewer sv = null;
	
	/// <summary>シーンが読み込み終了しているか調べるプロパティ</summary>
	bool isLoaded = false;
	public bool IsLoaded{
		get{
			return isLoaded;
		}
		set{
			// Only a true value sends OnAnnounceLoaded through SendMessage to the components on
			// this GameObject.
			if (value) {
			    // SceneChangeManagerまでロードが終了したことを伝える
				SendMessage("OnAnnounceLoaded");
			}
			isLoaded = value;
		}
	}

	void Start () 
    {
		Debug.Log( "Start Called @ScenarioRootManager" );
		
		// Loading is announced before the viewer is looked up or added.
		IsLoaded = true;
		
        //シナリオビュワーを設定
		this.sv = this.gameObject.GetComponent<ScenarioViewer>();
		if (this.sv == null) {
			this.sv = this.gameObject.AddComponent<ScenarioViewer>();
		}

		HeaderMenuController.instance.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Kept from OnSceneChanged for ExecSkip; it stays null in debug mode, which sends skips to
	/// WorldMap.
	/// </summary>
	GameClass.ScenarioEvent scenario_event;
	
	void OnSceneChanged(){
		// プレイヤーの名前（ニックネーム）を設定
		this.sv.SetPlayerName(ServerCache.cacheUserData.nickname);

		// Scenarioをロード
		if (this.m_debug)
        {
			this.sv.LoadScenario( "Scenario/selector", 0 );
		}
        else 
        {
			this.sv.SetScenarioEventManager(GlobalObject.Instance.scenarioEventManager);
			this.scenario_event = GlobalObject.Instance.scenarioEventManager.GetActiveScenario();
            this.sv.LoadScenario(GlobalObject.Instance.scenarioEventManager.GetScenarioPath(), 0);
		}
	}

	bool m_debug = false;
	public void SetDebug( bool _debug )
	{
		this.m_debug = _debug;
	}
	
	public void OnClick()
	{
		this.sv.OnClick();
	}

	/// <summary> バックログを表示 </summary>
	public void EnableBackLog(){
		if(PopupListManager.instance.isOpen){
			return;
		}
		this.sv.EnableBackLog();
	}
	
	/// <summary> バックログを非表示 </summary>
	public void DisableBackLog(){
		this.sv.DisableBackLog();
	}
	
	/// <summary> シナリオ再生を高速化 </summary>
	public void OnClickFastButton(){
		this.sv.ForceSkip();
	}
	
	/// <summary> シナリオのスキップ実行 </summary>
	public void OnClickSkipButton(){
		if (GlobalObject.Instance.questComplete) {
			// After a completed quest, skipping needs no confirmation.
			ExecSkip();
		} else {
			
			if(PopupListManager.instance.isOpen){
				return;
			}
			
			PopupCommonWindow popup = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
			popup.Init(PopupCommonWindow.eButtonType.OK_CANCEL);
			
			s_window_text.Record record = StaticTextLoader.GetWindowText("ScenarioSkip");
			popup.SetTitle(record.title);
			popup.SetComment(record.contents);
			popup.SetOkButtonLabel(record.ok);
			popup.SetOkButtonEvent(new EventDelegate(ExecSkip));
			popup.SetCancelButtonLabel(record.cancel);
			popup.SetCancelButtonEvent(new EventDelegate(CancelSkip));
			popup.isBackButtonIgnoreTutorial = true;
			
            // 一時的に処理を止める(onClickを軽く抑制するテク)
			sv.ForceWait(true);
			
			// The hold placed by ForceWait(true) is released only by CancelSkip; ExecSkip leaves
			// the scene instead.
			PopupListManager.instance.Add(popup);
		}
	}
	void ExecSkip()
	{
		this.sv.GotoScene( scenario_event == null ? "WorldMap" :scenario_event.nextScene);
		GlobalObject.Instance.scenarioEventManager.SkipOn();
	}
	void CancelSkip(){
		sv.ForceWait(false);
	}
	
	/// <summary> シーンロード時処理(Override) </summary>
	public override void OnSceneLoaded()
	{
		base.OnSceneLoaded();
		
		// チュートリアル中はチュートリアルの次のボタンが表示されるのでチュートリアルの時は無視する
		if(UITutorialManager.IsPlaying()){
			BackButtonDispatcher.SetIgnoreTutorialCheck(this.backBtnId);
		}
	}
	
	/// <summary> 戻るボタン押下時処理(On back-button press esc key etc.) </summary>
	public override bool OnPushBackButton()
	{
		// Every branch returns false; the checks only decide what the back button does: nothing
		// during a fade, close an open backlog, or else offer the skip unless skipping is already
		// on.
		if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade ()) {
			return false;
		}
        //BackLogが有効の場合は中止
		if(this.sv.IsEnableBackLog()){
			DisableBackLog();
			return false;
		}
		if (GlobalObject.Instance.scenarioEventManager.IsSkip() == false)
        {
			OnClickSkipButton();
			return false;
		}
		return false;
	}
}
