/*
 * Drives the splash screen through a state machine ticked from Update: wait for the global object
 * to reach standby while showing its setup step, compare the server app version, ask for and run
 * the asset bundle download if needed, then wait for a closing animation and move to Title or
 * WorldMap. States are registered in Start with update and enter handlers, and transitions happen
 * inside those handlers or in popup callbacks. A newer server version opens an update popup and
 * leaves the machine in CheckAppInvoke, whose update does nothing. Download errors park it in
 * ABDownloadError until RetryABDownload, called by the mismatch popup, re-enters the download
 * state.
 */
using UnityEngine;


public class SplashRootManager : SceneRootManagerBase {
	public enum eState {
		AnimWait = 0,
		GlobalSetupWait,
		CheckAppInvoke,
		ConfirmDownload,
		ABDownload,
		ABDownloadError,
		ChangeScene,
		End
	}

	//---------------------------------------
	// プロパティ
	//---------------------------------------
	/// はScene非表示中にTrueになって、Scene表示後にtrueに戻すためのプロパティ
	/// はScene非表示中に無効状態にしたいオブジェクトを登録しておくと、無効状態のオブジェクトに対してSetActive()が実行できないため
	/// SetActive()が必要になった際はSetActive()時にこのプロパティを監視し、Falseの場合に無効化する
	private bool isLoaded;

	//---------------------------------------
	// 内部メンバー
	//---------------------------------------
	[SerializeField]
	private UILabel										m_label_progress;
	[SerializeField]
	private ABDownloadManager							m_downloader;
	[SerializeField]
		private UISprite								m_progress_bar;
	[SerializeField]
	private UILabel										m_label_dl_progress;
	[SerializeField]
	private GameObject									m_tips_root;
	[SerializeField]
	private UILabel										m_label_user_code;

	private TipsController								m_tips_controller = new TipsController();
	private Animator									m_animator;
	/// <summary>
	/// Set by RetryABDownload so the next download entry resumes the existing downloader instead of
	/// starting it and the tips again.
	/// </summary>
	private bool										m_retry_download;
	/// <summary>
	/// Last global setup state shown, so the progress label is rewritten only when it changes.
	/// </summary>
	private GlobalObject.eState							m_global_state;
	private StateMachine<eState>						m_state;
	private string										m_cache_text = string.Empty;
	private PopupCommonWindow							m_common_popup;
	/// <summary>
	/// Last user code shown; a zero code is never displayed.
	/// </summary>
	private int											m_my_id;

	//---------------------------------------
	// プロパティ
	//---------------------------------------
	/// はScene非表示中にTrueになって、Scene表示後にtrueに戻すためのプロパティ
	/// はScene非表示中に無効状態にしたいオブジェクトを登録しておくと、無効状態のオブジェクトに対してSetActive()が実行できないため
	/// SetActive()が必要になった際はSetActive()時にこのプロパティを監視し、Falseの場合に無効化する
	public bool IsLoaded
	{
		get { return isLoaded; }
		set {
			if (value == true)
			{
				// 初期ロード完了したのでScene表示
				SendMessage("OnAnnounceLoaded");		// はScene登録しているオブジェクトにSendMessageを送り、メッセージを受信したNGUIコンポーネントにFalseに保持している無効状態のSetActive()を送りなおす
			}
			isLoaded = value;
		}
	}

	//------------------------------------------------------------------
	// public関数
	//------------------------------------------------------------------	
	void Start()
	{
		// Setting IsLoaded to true sends OnAnnounceLoaded before the rest of the setup below.
		IsLoaded = true;
	
		m_animator = GetComponentInChildren<Animator>(true);
		m_retry_download = false;
		
		m_cache_text = StaticTextLoader.GetLocalTextByKey("BuildingData");

		// Starts in AnimWait, whose update moves on at once, so the setup wait begins on the first
		// Update.
		m_state = new StateMachine<eState>( eState.AnimWait );
		m_state.Add( eState.AnimWait,				StmAnimWaitUpdate,			null,		null,	StmAnimWaitEnter,			null );
		m_state.Add( eState.GlobalSetupWait,		StmGlobalSetupWaitUpdate,	null,		null,	StmGlobalSetupWaitEnter,	null );
		m_state.Add( eState.CheckAppInvoke,			StmCheckAppInvokeUpdate,	null,		null,	StmCheckAppInvokeEnter,		null );
		m_state.Add( eState.ConfirmDownload,		StmConfirmDownloadUpdate,	null,		null,	StmConfirmDownloadEnter,	null );
		m_state.Add( eState.ABDownload,				StmABDownloadUpdate,		null,		null,	StmABDownloadEnter,			null );
		m_state.Add( eState.ABDownloadError,		StmABDownloadErrorUpdate );
		m_state.Add( eState.ChangeScene,			StmChangeSceneUpdate,		null,		null,	StmChangeSceneEnter,		null );
		m_state.Add( eState.End,					StmEndUpdate,				null,		null,	StmEndEnter,				null );
	}


	void Update()
	{
		m_state.ExecUpdate();
	}


	private void StmAnimWaitEnter()
	{
	}
	private void StmAnimWaitUpdate()
	{
		m_state.ChangeState( eState.GlobalSetupWait );
	}


	private void StmGlobalSetupWaitEnter()
	{
		if( m_label_progress != null )
		{
			m_label_progress.gameObject.SetActive( true );
			m_label_progress.enabled = true;
		}

		_UpdateGlobalObjectSetup();
	}
	private void StmGlobalSetupWaitUpdate()
	{
		// The progress label is refreshed only when the global state has moved on since the last
		// display.
		if(GlobalObject.Instance.State != m_global_state) {
			_UpdateGlobalObjectSetup();
		}

		//オーナーコード表示用
		if(ServerCache.cacheUserData.user_code != 0 && m_my_id != ServerCache.cacheUserData.user_code && m_label_user_code != null) {
			m_my_id = ServerCache.cacheUserData.user_code;
			m_label_user_code.text = m_my_id.ToString();
		}

		// Standby is not acted on while the blinder panel is still fading.
		if(BlinderPanel.instance.IsFade()) {
			return;
		}

		if(GlobalObject.Instance.isStandby) {
			m_state.ChangeState( eState.CheckAppInvoke );
		}
	}
	private void _UpdateGlobalObjectSetup()
	{
		if( m_label_progress != null )
		{
			// Shows the setup step as "<text> current/standby" using both enum values as integers.
			m_label_progress.text = m_cache_text + " " + (int)GlobalObject.Instance.State + "/" + (int)GlobalObject.eState.STANDBY;
		}

		m_global_state = GlobalObject.Instance.State;
	}


	private void StmCheckAppInvokeEnter()
	{

		// A newer server version opens the update popup and no transition out of CheckAppInvoke
		// follows.
		if(GlobalObject.Instance.server_app_version > Constants.APP_VERSION) {
			PopupListManager.instance.Open<PopupApplicationUpDate>();
		}
		else {
			_CheckNextStateFromCheckAppInvoke();
		}
	}
	private void StmCheckAppInvokeUpdate()
	{
	}
	private void _CheckNextStateFromCheckAppInvoke()
	{
		eState next_state = eState.ChangeScene;

		// AB更新が必要かどうか確認
		if( GlobalObject.Instance.IsNeedUpdate() )
		{
			next_state = eState.ConfirmDownload;
		}

		// CloseProgress plays only when the download is skipped, because StmChangeSceneUpdate
		// waits for CloseProgress or CloseDL.
		if( ( next_state == eState.ChangeScene ) && ( m_animator != null) )
		{
			m_animator.Play( "CloseProgress" );
		}

		m_state.ChangeState( next_state );
	}

	private void StmConfirmDownloadEnter()
	{
		// OK-only popup that ignores the back button; its OK starts the download, and if it is not
		// created the machine stays in ConfirmDownload.
		m_common_popup = ResourceManager.LoadToLocal<PopupCommonWindow>( "Popup/PopupCommonWindow" ).OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
		if( m_common_popup != null )
		{
			m_common_popup.Init( PopupCommonWindow.eButtonType.OK_ONLY );
			m_common_popup.SetTitle( StaticTextLoader.GetLocalTextByKey( "StartDL_Title" ) );
			m_common_popup.SetComment( StaticTextLoader.GetLocalTextByKey( "StartDL_Desc" ) );
			m_common_popup.SetIgnoreBack();
			m_common_popup.SetEvent( new EventDelegate( () =>
				{
					SoundUtil.PlaySE_PositiveButton();
					m_state.ChangeState( eState.ABDownload );
				} ) );
		}
	}
	private void StmConfirmDownloadUpdate()
	{
	}
	private void StmABDownloadEnter()
	{
		SoundUtil.SeClipCacheByCategory( SoundInfo.eSeCategoryId.SE_CATEGORY_ABDOWNLOAD );

		if( m_downloader != null )
		{
			// The first entry activates the downloader with the cached bundle versions and starts
			// the tips; a retry only asks the downloader to retry.
			if( m_retry_download == false )
			{
				m_downloader.gameObject.SetActive( true );
				m_downloader.StartDownload( ServerCache.cacheGameData.ABVersions );

				m_tips_controller.Setup( m_tips_root, TipsController.eType.FirstInvoke );
				m_tips_controller.Start();
			}
			else
			{
				m_downloader.RetryDownload();
			}
		}
		if( m_animator != null )
		{
			// Switch is not restarted if already playing, so a retry keeps the animation running.
			if( m_animator.GetCurrentAnimatorStateInfo( 0 ).IsName( "Switch" ) == false )
			{
				m_animator.Play( "Switch" );
			}
		}
	}
	private void StmABDownloadUpdate()
	{
		m_tips_controller.Update();

		if( m_downloader != null )
		{
			// Progress is refreshed before the checks so the last value is shown even on error.
			_UpdateUIABDownload();

			// ABダウンロード中のエラーはエラー画面へ
			if( m_downloader.IsError() )
			{
				m_state.ChangeState( eState.ABDownloadError );
				return;
			}

			if( m_downloader.IsFinishDownload() == false )
			{
				return;
			}

			// Finished but unsuccessful: the popup's OK calls RetryABDownload, which sets the
			// retry flag and re-enters ABDownload.
			if( m_downloader.IsSuccessDownload() == false )
			{
				// ダウンロードしたサーバー更新情報ファイルとAB情報が違う場合
				m_common_popup = ResourceManager.LoadToLocal<PopupCommonWindow>( "Popup/PopupCommonWindow" ).OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
				if( m_common_popup != null )
				{
					m_common_popup.Init( PopupCommonWindow.eButtonType.OK_ONLY );
					m_common_popup.SetTitle( StaticTextLoader.GetLocalTextByKey( "MissDL_Title" ) );
					m_common_popup.SetComment( StaticTextLoader.GetLocalTextByKey( "MissDL_Desc" ) );
					m_common_popup.SetEvent( new EventDelegate( RetryABDownload ) );
				}

				m_state.ChangeState( eState.ABDownloadError );
				return;
			}
		}

		// Reached on success, or on the first update when no downloader is assigned, which skips
		// the download.
		m_tips_controller.End();

		// ABコンテナをやり直す
		ABLoader.RefreshIndexData();

		// シーン切り替え
		m_state.ChangeState( eState.ChangeScene );
		if( m_label_progress != null )
		{
			m_label_progress.gameObject.SetActive( false );
		}
		if( m_animator != null )
		{
			// CloseDL is one of the two animations StmChangeSceneUpdate waits on.
			m_animator.Play( "CloseDL");
		}
	}
	public void _UpdateUIABDownload()
	{
		// progressRate serves as a 0–1 fill amount and is shown times 100 with one decimal, e.g.
		// 0.4567 shows "45.7%".
		float count = m_downloader.progressRate;
		float progress_rate = count;

		if( m_progress_bar != null )
		{
			m_progress_bar.fillAmount = progress_rate;
		}

		count *= 100f;
		if( m_label_dl_progress != null )
		{
			m_label_dl_progress.text = count.ToString("0.0") + "%";
		}
	}
	public void RetryABDownload()
	{
		m_retry_download = true;
		m_state.ChangeState( eState.ABDownload );

		SoundUtil.PlaySE_PositiveButton();
	}

	private void StmABDownloadErrorUpdate()
	{
	}

	private void StmChangeSceneEnter()
	{
	}
	private void StmChangeSceneUpdate()
	{
		if( m_animator != null )
		{
			// スプラッシュアニメーションが再生終わるまで待つ
			AnimatorStateInfo state = m_animator.GetCurrentAnimatorStateInfo( 0 );
			// Moves on once either closing animation is 90% through; any other animator state
			// keeps waiting, and with no animator the change happens at once.
			if( state.IsName( "CloseDL" ) || state.IsName( "CloseProgress" ) )
			{
				if( state.normalizedTime < 0.9f )
				{
					return;
				}
			}
			else
			{
				return;
			}
		}

		_ChangeScene();
		
	}
	private void _ChangeScene()
	{
		//シーン遷移
		string nextScene = "Title";
		// Stage icon data loads before the target is chosen; WorldMap is used unless the global
		// object asks for Title.
		GlobalObject.Instance.stageIconDataManager.LoadData();
		//プレイオンかタイトルに飛ばすか
		if(GlobalObject.Instance.IsTransitionToTitle() == false){
			nextScene = "WorldMap";
		}

		// With no scene manager found the transition is skipped, but the machine still moves to
		// End.
		SceneManager mgr = SceneManager.Search();
		if(mgr != null){
			mgr.ChangeSceneWithAnimation(nextScene, BlinderPanel.eBlindType.FADE_IN);
		}

		m_state.ChangeState( eState.End );
	}
	
	private void StmEndEnter()
	{
	}
	private void StmEndUpdate()
	{
	}
	
	/// シーンのロード完了時の処理
	/// SceneManager.csにて呼び出される(シーン切替時)
	public override void OnSceneLoaded()
	{
		// The back button stays disabled once the splash scene is loaded.
		BackButtonDispatcher.SetEnable(false);
	}
	void OnSceneChanged()
	{
	}

}
