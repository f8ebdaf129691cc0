/*
 * Runs a small state machine, started by StartCheck and ticked by Update each frame, that checks
 * whether the client must reload server data or restart before play goes on. CHECK waits until no
 * popup is open. It then fetches version data (UPDATE_CONNECTION), shows a popup whose close
 * restarts the app (WAIT_ERROR_POP), or returns to NONE. A successful fetch applies the data and
 * boots the world map scene again; a failed one shows a retry error.
 */
using UnityEngine;

public class AppUpdateChecker
{

	enum eState
	{
		NONE,
		CHECK,
		UPDATE_CONNECTION,
		WAIT_WORLDMAP_RELOAD,
		WAIT_ERROR_POP,
	}

	/// <summary>
	/// Only CHECK and UPDATE_CONNECTION register per-frame handlers; NONE and both WAIT states have
	/// none, so ExecUpdate does nothing while in them and IsNeedWait stays true until something
	/// else changes the state.
	/// </summary>
	StateMachine<eState> m_state_machine;


	public AppUpdateChecker()
	{
		this.m_state_machine = new StateMachine<eState>(eState.NONE);

		this.m_state_machine.Add(eState.NONE);
		this.m_state_machine.Add(eState.CHECK, this.UpdateCheck);
		this.m_state_machine.Add(eState.UPDATE_CONNECTION, this.UpdateUpdateConnection, null, null, this.EnterUpdateConnection);
		this.m_state_machine.Add(eState.WAIT_WORLDMAP_RELOAD);
		this.m_state_machine.Add(eState.WAIT_ERROR_POP);
	}
	public void Update()
	{
		if( this.m_state_machine != null )
		{
			this.m_state_machine.ExecUpdate();
		}
	}

	//チェック開始
	public void StartCheck()
	{
		this.m_state_machine.ChangeStateImmediate(eState.CHECK);
	}



	//Update系


	//データバージョンチェック
	public void UpdateCheck()
	{
		// While any popup is open the whole check is skipped and retried on the next Update, so
		// these popups are not opened over another one.
		if( PopupListManager.instance.isOpen )
		{
			return;
		}

		// バージョンを取得してきて比較
		if( GlobalObject.Instance.serverDataReloadManager.IsNeedReload( ServerDataReloadManager.ePlace.GAME_VERSION ) )
		{
			// A pending data reload takes first priority; the newer-app-version and IsNeedUpdate
			// branches are reached only when no reload is needed.
			this.m_state_machine.ChangeStateImmediate( eState.UPDATE_CONNECTION );
			//通信して再ロードしてきて、あったら、とめて修正を求める。
		}
		else if( GlobalObject.Instance.server_app_version > Constants.APP_VERSION  )
		{
			var popup = PopupListManager.instance.Open<PopupApplicationUpDate>();
			// Closing this popup restarts the app through ReturnTitle; until then WAIT_ERROR_POP
			// keeps IsNeedWait true.
			popup.SetCompleteClosedEvent( new EventDelegate(this.ReturnTitle) );
			this.m_state_machine.ChangeStateImmediate( eState.WAIT_ERROR_POP );
		}
		else if( GlobalObject.Instance.IsNeedUpdate() )
		{ 
			//使い方変わったよポップアップ

			PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
				PopupCommonWindow.eButtonType.OK_ONLY,string.Empty,string.Empty);

			//文言
			var wnd_text = StaticTextLoader.GetWindowText("ConfirmDataUpdateOnTitle");
			// If the text entry is missing, the window still opens with the empty title and
			// comment given to the constructor.
			if( wnd_text != null )
			{
				param.title = wnd_text.title;
				param.comment = wnd_text.contents;
			}

			var popup = PopupListManager.instance.Open<PopupCommonWindow>( param);
			popup.SetCompleteClosedEvent( new EventDelegate(this.ReturnTitle) );
			this.m_state_machine.ChangeStateImmediate( eState.WAIT_ERROR_POP );	
		}
		else
		{
			//チェック完了！
			this.m_state_machine.ChangeStateImmediate( eState.NONE);	
		}

	}


	/// <summary>
	/// True in CHECK, UPDATE_CONNECTION and both WAIT states, not only while a popup is showing.
	/// </summary>
	public bool IsNeedWait()
	{
		return !(this.m_state_machine.stateCur == eState.NONE );
	}
	
	
	private void EnterUpdateConnection()
	{
		// Sends the request when UPDATE_CONNECTION is entered; UpdateUpdateConnection then polls
		// the same singleton instance until IsFinished.
		ServerManager.GetVerstionDatas server = ServerManagerSingleton<ServerManager.GetVerstionDatas>.instance;
		server.Request( GlobalObject.Instance.user_guid );
	}


	private void UpdateUpdateConnection()
	{

		if( PopupListManager.instance.isOpen )
		{
			return;
		}

		ServerManager.GetVerstionDatas server = ServerManagerSingleton<ServerManager.GetVerstionDatas>.instance;
		if( server.IsFinished() )
		{
			if( server.isSuccess )
			{
				//もう一回だけチェック
				if( PopupListManager.instance.isOpen )
				{
					return;
				}

				//通信終了。アップデートを適応。
				this.m_state_machine.ChangeStateImmediate(eState.WAIT_WORLDMAP_RELOAD);
				// The state is switched before the data is applied, so polling stops first; the
				// recorded check time comes from the server clock, not the device.
				server.Reflection();
				GlobalObject.Instance.serverDataReloadManager.check_verstion_time = GlobalObject.Instance.serverTime.serverDateTime; 
				ReloadWorldMap(); //ワールドマップをリロードする
			}
			else
			{
				//失敗

				this.m_state_machine.ChangeStateImmediate(eState.WAIT_ERROR_POP);
				// Retry puts the machine back into UPDATE_CONNECTION, whose registered enter
				// handler is EnterUpdateConnection.
				ServerErrorManager.Setup(server.GetErrorData(),
				                         ServerErrorManager.eButtonType.RETRY,
				                         () => {
					this.m_state_machine.ChangeStateImmediate( eState.UPDATE_CONNECTION );
				},
				                         null);
			}
		}
	}



	//WORLDMAP再読み込み
	private void ReloadWorldMap()
	{
		// Loads the world map scene prefab and boots its SceneRoot directly; a missing prefab or
		// component makes these lines throw.
		GameObject go = ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap");
		SceneRoot root = go.GetComponent<SceneRoot>();
		root.Boot();
	}
	
	private void ReturnTitle()
	{
		GlobalObject.Instance.AppRestart(false);
		
	}
	
}
