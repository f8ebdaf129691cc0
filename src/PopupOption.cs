/*
 * Options popup for the BGM, SE and voice volumes and three push notification toggles. Start finds
 * the sliders by path, hooks their events and copies the global config. Every slider or toggle
 * change updates that copy, and volume changes also reach the sound manager at once. The copy is
 * saved through GlobalObject when the popup's close finishes, or in OnDestroy if the close never
 * completed. When the popup is opened from an OtherOption scene, saving is also registered as the
 * scene root callback. Update keeps placing the slider thumbs until the open animation reports
 * done.
 */
using UnityEngine;

public class PopupOption : PopupController
{
	/// <summary>
	/// Found by hierarchy path in Start rather than serialized, so these are null until Start has
	/// run.
	/// </summary>
	private UISlider m_bgm_vol = null;
	private UISlider m_se_vol = null;
	private UISlider m_voice_vol = null;
	[SerializeField]
	private Transform m_push_quest_start;
	[SerializeField]
	private Transform m_push_event_start;
	[SerializeField]
	private Transform m_push_town_info;
	[SerializeField]
	private GameObject m_close_button = null;
	[SerializeField]
	private GameObject m_back_button = null;

	/// <summary>
	/// Set once the close handling has saved, so OnDestroy does not run it a second time.
	/// </summary>
	bool m_has_end_time_operation_done = false;

	GameClass.ConfigData m_config_data;

	// SEのコールバック用
	bool m_open_flag = false;

	//======================================================================
	// public
	//======================================================================
	/// <summary>
	/// 
	/// </summary>
	void Start()
	{
		m_bgm_vol = Common.ComponentFindChild<UISlider>( gameObject, "TransformObject/Option/ScrollView/Grid/Sound/Bgm/Slider"	);
		m_se_vol  = Common.ComponentFindChild<UISlider>( gameObject, "TransformObject/Option/ScrollView/Grid/Sound/Se/Slider"	);
		m_voice_vol = Common.ComponentFindChild<UISlider>(gameObject, "TransformObject/Option/ScrollView/Grid/Sound/Voice/Slider");

		m_bgm_vol.value = GlobalObject.Instance.soundManager.GetBgmVolume();
		m_se_vol.value = GlobalObject.Instance.soundManager.GetSeVolume();
		m_voice_vol.value = GlobalObject.Instance.soundManager.GetVoiceVolume();

		// Clear drops any listeners set in the scene, so each slider reports only to this popup's
		// handlers.
		m_bgm_vol.onChange.Clear();
		m_bgm_vol.onChange.Add(new EventDelegate(() => { OnSlideBgmVolume(); }));
		m_se_vol.onChange.Clear();
		m_se_vol.onChange.Add(new EventDelegate(() => { OnSlideSeVolume(); }));
		// Releasing the SE slider restarts the decide sound so the player hears the new SE volume.
		m_se_vol.onDragFinished = () =>
		{
			SoundUtil.StopSE(SoundInfo.eSeId.UI_DECIDE, 0);
			SoundUtil.PlaySE_PositiveButton();
		};

		m_voice_vol.onChange.Clear();
		m_voice_vol.onChange.Add(new EventDelegate(() => { OnSlideVoiceVolume(); }));
		m_voice_vol.onDragFinished = () =>
		{
			SoundUtil.StopAllVoice(0);
			// Releasing the voice slider stops any playing voice and plays an NPC voice so the new
			// voice volume can be heard.
			SoundUtil.PlayNpcVoiceById(500, 1, true);
		};

		// Configのコピーを作成
		m_config_data = new GameClass.ConfigData(GlobalObject.Instance.configData);

		// The sliders show the copy's stored volumes, replacing the sound manager values set
		// above.
		m_bgm_vol.value = m_config_data.bgm_volume;
		m_se_vol.value = m_config_data.se_volume;
		m_voice_vol.value = m_config_data.voice_volume;
		SetActive( m_push_quest_start, m_config_data.push_quest_flag);
		SetActive( m_push_event_start, m_config_data.push_event_flag);
		SetActive( m_push_town_info, m_config_data.push_town_flag);

		// その他の設定から開いた際は終了時にシーンを削除せず「その他」画面に戻るようにする
		if (scene.name.StartsWith("OtherOption"))
		{
			EventDelegate closeCallback = new EventDelegate(SaveConfigData);
			// Saving runs when SceneRoot invokes this callback, in addition to the save on close.
			SceneRoot.SetCallback(closeCallback);
		}
	}

	//---------------------------------------------------
	// override
	//---------------------------------------------------
	/// <summary>
	/// ロード開始したら
	/// </summary>
	protected override void Load()
	{
		base.Load();

		// Reset each time loading starts, so Update places the thumbs again until the open
		// finishes.
		m_open_flag = false;
	}

	/// <summary>
	/// ロード終了してるか
	/// </summary>
	/// <returns></returns>
	protected override bool IsFinishLoad()
	{
		if ( !base.IsFinishLoad() )
		{
			return false;
		}

		return true;
	}

	//---------------------------------------------------
	// unity
	//---------------------------------------------------
	/// <summary>
	/// 
	/// </summary>
	public override void Update()
	{
		base.Update();

		if ( !m_open_flag )
		{
			// 音量バー位置修正
			float bar_width = m_bgm_vol.foregroundWidget.localSize.x * m_bgm_vol.value - m_bgm_vol.foregroundWidget.localSize.x * 0.5f;
			m_bgm_vol.thumb.localPosition = new Vector3( bar_width, 0.0f, 0.0f );
			bar_width = m_se_vol.foregroundWidget.localSize.x * m_se_vol.value - m_se_vol.foregroundWidget.localSize.x * 0.5f;
			m_se_vol.thumb.localPosition = new Vector3(bar_width, 0.0f, 0.0f);
			bar_width = m_se_vol.foregroundWidget.localSize.x * m_voice_vol.value - m_voice_vol.foregroundWidget.localSize.x * 0.5f;
			m_voice_vol.thumb.localPosition = new Vector3(bar_width, 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// 
	/// </summary>
	void OnDestroy()
	{
		// If the popup is destroyed before its close handling has run, that handling runs here,
		// saving unless state is already CLOSE_DONE, and garbage collection is requested.
		if (!m_has_end_time_operation_done) {
			OnPopupCloseDone ();
			GlobalObject.RequestGC ();
		}
	}

	//------------------------------------------------------------
	//
	//------------------------------------------------------------
	/// <summary>
	/// 閉じるボタン表示切替
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	public void SetActiveCloseButton( bool active )
	{
		if( m_close_button )
		{
			m_close_button.SetActive( active );
		}
	}

	/// <summary>
	/// 戻るボタン表示切替
	/// </summary>
	/// <param name="active">If set to <c>true</c> active.</param>
	public void SetActiveBackButton( bool active )
	{
		if( m_back_button )
		{
			m_back_button.SetActive( active );
		}
	}

	//------------------------------------------------------------
	// コールバック
	//------------------------------------------------------------
	/// <summary>
	/// 
	/// </summary>
	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false, null);
	}

	/// <summary>
	/// 
	/// </summary>
	public void OnPressBack()
	{
		SoundUtil.PlaySE_NegativeButton();
		// Back loads the OtherSelect scene through BootLoader instead of closing the popup.
		BootLoader.SceneBoot( BootLoader.Scenes.OtherSelect );
	}
	
	/// <summary>
	/// Pushs the back button.
	/// </summary>
	/// <returns><c>true</c>, if back button was pushed, <c>false</c> otherwise.</returns>
	public override bool OnPushBackButton()
	{
		if( !PopupControllerUtil.IsOpenedEx(this) ) { return false; }
		
		// Close takes priority over back. If neither button is active, the key is still consumed
		// (returns true) and nothing happens.
		if( m_close_button != null && m_close_button.gameObject.activeSelf )
		{
			OnPressClose();
		}
		else
		if( m_back_button != null && m_back_button.activeSelf )
		{
			OnPressBack();
		}
		
		return true;
	}
	
	/// <summary>
	/// 通知全ボタンon
	/// </summary>
	public void OnPressPushAllOn()
	{
		SoundUtil.PlaySE_PositiveButton();
		SetActive(m_push_quest_start, true);
		SetActive(m_push_event_start, true);
		SetActive(m_push_town_info, true);
	}

	/// <summary>
	/// 
	/// </summary>
	public void OnPressPushAllOff()
	{
		SoundUtil.PlaySE_PositiveButton();
		SetActive(m_push_quest_start, false);
		SetActive(m_push_event_start, false);
		SetActive(m_push_town_info, false);
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="_parent"></param>
	public void OnPressPushOn( Transform _parent )
	{
		SoundUtil.PlaySE_PositiveButton();
		// A press on the On state turns the notification off; the Off handler below turns it on.
		SetActive(_parent, false);
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="_parent"></param>
	public void OnPressPushOff(Transform _parent)
	{
		SoundUtil.PlaySE_PositiveButton();
		SetActive(_parent, true);
	}

	/// <summary>
	/// ボタンアクティブ処理
	/// </summary>
	/// <param name="_parent"></param>
	/// <param name="_flag"></param>
	void SetActive( Transform _parent, bool _flag )
	{
		GameObject obj_on = null;
		GameObject obj_off = null;

		// For true the On child is shown and Off hidden, and for false the roles swap; obj_on
		// always names the child being made visible.
		if (_flag)
		{
			obj_on = _parent.FindChild("On").gameObject;
			obj_off = _parent.FindChild("Off").gameObject;
		}
		else
		{
			obj_off = _parent.FindChild("On").gameObject;
			obj_on = _parent.FindChild("Off").gameObject;
		}

		obj_on.SetActive(true);
		obj_off.SetActive(false);

		//---------------------------
		// 設定
		//---------------------------
		if ( _parent == m_push_quest_start )
		{
			// 任務スタート
			m_config_data.push_quest_flag = _flag;
		}
		else
		if (_parent == m_push_event_start)
		{
			// イベントスタート
			m_config_data.push_event_flag = _flag;
		}
		else
		if (_parent == m_push_town_info)
		{
			// 街の情報
			m_config_data.push_town_flag = _flag;
		}
	}

	//------------------------------------------------------------
	// 音量設定系
	//------------------------------------------------------------
	void OnSlideBgmVolume()
	{
		// The volume is applied at once so it can be heard while dragging, and stored in the copy
		// for saving.
		GlobalObject.Instance.soundManager.SetBgmVolume(m_bgm_vol.value);
		m_config_data.bgm_volume = m_bgm_vol.value;
	}

	/// <summary>
	/// 
	/// </summary>
	void OnSlideSeVolume()
	{
		GlobalObject.Instance.soundManager.SetSeVolume(m_se_vol.value);
		m_config_data.se_volume = m_se_vol.value;
	}

	void OnSlideVoiceVolume()
	{
		GlobalObject.Instance.soundManager.SetVoiceVolume(m_voice_vol.value);
		m_config_data.voice_volume = m_voice_vol.value;
	}

	public override void OnPopupCloseDone()
	{
		// Saves only while state is not yet CLOSE_DONE, and sets the flag so OnDestroy skips its
		// own save.
		if (state != eState.CLOSE_DONE) {
			m_has_end_time_operation_done = true;
			SaveConfigData();
		}

		base.OnPopupCloseDone();
	}

	public override void OnPopupOpenDone()
	{
		// Set true on the first open-done notice, which stops Update from placing the thumbs.
		if( state != eState.OPEN_DONE )
		{
			m_open_flag = true;
		}

		base.OnPopupOpenDone();
	}

	public void SaveConfigData()
	{
		GlobalObject.Instance.SaveConfigData(m_config_data);
	}
}
