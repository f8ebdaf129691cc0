/*
 * Plays a scripted scenario on screen. A ScenarioEngine added in Awake runs the script and calls
 * back into this component's int-returning command methods for text, speakers, images,
 * backgrounds, sound, fades and choices, while Update moves everything on frame by frame. Text is
 * revealed one character at a time into the narration window, a character's bubble or the
 * full-screen window, and each SetText line is also appended to a backlog label. Flags such as
 * m_pause, m_split_wait, m_page_wait and m_page_clear hold the engine back: UpdateExec calls
 * m_engine.GoNext when a split wait's conditions are met, and OnClick calls it on player clicks. A
 * Prefix command parks its info in m_pre_info for the next speaker, text or image command, which
 * consumes and clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Implements ScenarioInfo.IScenarioViewer so the command dictionary built in Awake can route each
/// script command to the matching public method here.
/// </summary>
public class ScenarioViewer : MonoBehaviour, ScenarioInfo.IScenarioViewer {
	private const string ANIM_PATH = "Emotion/ScenarioEmotion/Prefab/ScenarioCharacterAction";
	private const string EMOTE_PATH = "Emotion/ScenarioEmotion/Prefab/ScenarioEmotionIcon";
	private const float BGM_MAX_VOL = 5f;
	private const float FORCE_SKIP = 3e+08f;
	private const float RECT_CAMERA_OFFSET = -100f;
	public const string DEFAULT_PATH = "Scenario/selector";
	/// <summary>
	/// Closes a colour tag opened in label text; it is appended after the coloured player name and
	/// after each backlog entry.
	/// </summary>
	private const string COLOR_FOOTER = "[-]";

	/// <summary>
	/// ボタン状態
	/// </summary>
	private enum eButtonState {
		PLAY,
		AUTO,
		FAST,
	}
	/// <summary>
	/// Decides which of the play and auto buttons ActiveButton shows: PLAY shows the auto button,
	/// AUTO shows the play button.
	/// </summary>
	private eButtonState m_button_state;
	/// <summary>
	/// Countdown in Update frames before the buttons are shown; FadeInCallback sets it to 3, and
	/// UpdateExec shows the buttons when it reaches 1, then lowers it to 0.
	/// </summary>
	private int m_button_active_delay;

	//全体処理管理
	private ScenarioEngine m_engine;

	//文章出力管理
	private ScenarioInfo m_pre_info;

	//システム系制御

	private bool m_pause;
	/// <summary>
	/// True while choice buttons are on screen; OnClick ignores clicks and UserSelecterUpdate
	/// drives the buttons during this time.
	/// </summary>
	private bool m_select_mode;
	private bool m_page_clear;
	/// <summary>
	/// Set by Splitter, SetWait and a valid name entry; UpdateExec clears it and calls GoNext once
	/// fades, waits and character updates have all finished and no title is open.
	/// </summary>
	private bool m_split_wait;
	/// <summary>
	/// Skip mode from ForceSkip; UpdateExec then replaces the frame time with m_skip_time and
	/// clicks the engine on by itself.
	/// </summary>
	private bool m_force_skip;
	public float alpha;
	private bool m_title;
	private bool m_force_wait;

	private string m_work_text;

	/// <summary>
	/// Index in m_work_text up to which text has been revealed; it can run past the end, so every
	/// Substring clamps it with Mathf.Min.
	/// </summary>
	private int m_text_counter;

	/// <summary>
	/// Extra delay added once, after a character that is followed by a full stop, then reset to 0.
	/// </summary>
	private float m_text_speed_period_cur;

	/// <summary>
	/// A copy instantiated in Start and parented under the character camera; SetTalker clones this
	/// copy for each new speaker.
	/// </summary>
	private ScenarioCharaController m_character_prefab;

	private SpriteRenderer[] bg_srs;
	/// <summary>
	/// Stays false until EnableUpdate is called, so Update does nothing before then.
	/// </summary>
	private bool update_enable;

	//パラメータ
	private bool m_period_enable = true;

	/// <summary>
	/// Seconds per revealed character, with the current countdown and the extra full-stop delay;
	/// SetTextSpeed restores these values and SetTextSpeedFast sets them all to 0.
	/// </summary>
	private float m_text_speed = 0.1f;
	private float m_text_speed_cur = 0.1f;
	private float m_text_speed_period = 0.01f;
	private bool m_jit;
	private float m_wait;
	private string m_player_name = "プレイヤーガード";
	private string m_player_color = "[4169F1]";
	/// <summary>
	/// Countdown in skip mode before UpdateExec clicks the engine on by itself; reset to 1 each
	/// time it fires or text finishes.
	/// </summary>
	private float m_skip_wait = 1.0f;

	/// <summary>
	/// Index of the speaking character; -1 means the narration window, and -99 marks no speaker, so
	/// the next SetText always sees a change from it and reopens the right window.
	/// </summary>
	private int m_active_chara_index;
	private int m_back_chara_index = 0;

	/// <summary>
	/// Set once the text of a page has been shown; OnClick only moves to the next page when this
	/// and m_page_clear are both set.
	/// </summary>
	private bool m_page_wait;
	private bool m_text_steping;

	/// <summary>
	/// Set by SetWindow and used by the next LoadImage that finds its character, which then clears
	/// it.
	/// </summary>
	private bool m_reserve_up_view;

	/// <summary>
	/// Screen aspect divided by 1280:720; for 2560x1080 this gives 2.370 / 1.778 = 1.333, and for
	/// 1920x1080 it gives 1.
	/// </summary>
	private float m_aspect_scaling;

	private bool m_user_select_wait;

	/// <summary>
	/// ユーザの選択肢の制御用
	/// </summary>
	private string m_jump_tag;

	/// <summary>
	/// While true, UpdateExec only pumps m_connect_ctrl and returns, and OnClick ignores clicks.
	/// </summary>
	private bool m_is_connecting;

	private ServerConnectController	m_connect_ctrl = new ServerConnectController();
	private bool isConnecting { get { return m_is_connecting; } }

	//SplitString用パラメータ
	private char[] NORMAL_SPLITTER = new char[]{ ';' };

	private char[] SUB_SPLITTER = new char[] { ':' };
	private char[] SPACE = new char[] { '　' };

	/// <summary>
	/// 選択した中で表示するタグリスト
	/// </summary>
	private List<string> m_selected_tags =new List<string>();

	/// <summary>
	/// 現在お話ししているキャラ
	/// </summary>
	private List<ScenarioCharaController> m_character_list;

	/// <summary>
	/// Characters queued by RemoveCharacter; UpdateExec removes and destroys them after its loop
	/// over m_character_list, so that list is not changed while it is being enumerated.
	/// </summary>
	private List<ScenarioCharaController> m_remove_character_list;

	private	List<ScenarioSelectButton> m_select_buttons;

	//Sepia
	private SepiaTone[] sepias;

	//オブジェクトキャッシュ
	private ScenarioEventManager m_sem;

	private Animator m_title_anim;
	private UILabel m_title_chapter;
	private UILabel m_title_capital;
	private UILabel m_title_text;

	private ScenarioBGController m_bg_controller;

	private ScenarioNarrationWindow m_narration_window;
	private ScenarioFullScreenWindow m_full_screen_window;

	private Camera m_chara_stand_camera;
	private Camera m_ui_camera;

	private PopupOtherChangeName m_popup_name_entry;

	private UIButton m_fast_button;
	private UIButton m_play_button;
	private UIButton m_auto_button;
	private UIButton m_skip_button;
	private UIButton m_backlog_button;
	private UISprite m_wrap_skip;

	private UIScrollBar m_bar;
	private GameObject m_serif_attach_parent;
	private UILabel m_label_backlog;

	private GameObject m_backlog_panel;

	/// <summary>
	/// 選択肢のグリッドコンポーネント
	/// </summary>
	private UIGrid selectGrid;

	private ScreenMask mask;

	private bool fade_finish;

	#region リソース再生用
	private GameObject file_select_obj;

	private ScenarioInfo file_select_info;

	public enum eSelectMode
	{
		IMAGE,
		SCENARIO,
		MAX
	}
	private eSelectMode select_mode;
	#endregion

	#region 価値し測定
	private UnityEngine.Vector3 select_button_start_pos;

	private float time_count;
	#endregion

	/// <summary>
	/// Time step used in skip mode: 3000000 from SetTextSpeedFast, so every timer ends within one
	/// frame, or the frame time taken by SetTextSpeed.
	/// </summary>
	private float m_skip_time;

	/// <summary>
	/// Binds the command dictionary to this viewer before the engine gets it, then finds the
	/// backlog label and attaches a ScreenMask, so Start and any command can use both.
	/// </summary>
	void Awake(){
		ScenarioInfo.CommandDict commandDict = new ScenarioInfo.CommandDict();
		commandDict.SetCommand(this);

		m_engine = gameObject.AddComponent<ScenarioEngine>();
		m_engine.SetCommand(this, commandDict);
		commandDict = null;

		m_label_backlog = transform.Find("Camera(10)UI/Panel(02)UI/BackLog/ScrollView/Lbl1_Title").GetComponent<UILabel>();

		var mask_obj = Common.GoFindChild(gameObject, "Camera(10)UI/Panel(60)Mask");
		mask = mask_obj.AddComponent<ScreenMask>();
	}

	/// <summary>
	/// 初期設定
	/// </summary>
	void Start () {
		// Lists are created here, before Init and ScenarioStart, because later code such as
		// ClearWindows and FindCharaObjByIndex reads their Count without null checks.
		m_select_buttons = new List<ScenarioSelectButton>();

		m_character_list = new List<ScenarioCharaController>();
		m_remove_character_list = new List<ScenarioCharaController>();

		//UIオブジェクト取得
		m_bg_controller = Common.ComponentFindChild<ScenarioBGController>(gameObject, "Camera(-20)BackGround");
		m_serif_attach_parent = Common.GoFindChild(gameObject, "Camera(10)UI/Panel(02)UI/CharacterSerif/Attach");
		//キャラクター収納用コンポーネント
		m_full_screen_window = Common.ComponentFindChild<ScenarioFullScreenWindow>(gameObject,"Camera(10)UI/Panel(02)UI/CharacterSerif/FullScreen");
		m_narration_window = Common.ComponentFindChild<ScenarioNarrationWindow>(gameObject,"Camera(10)UI/Panel(02)UI/CharacterSerif/Narration");
		m_title_anim = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Title").GetComponent<Animator>();
		m_title_chapter = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Title/Title/Text/Lbl1_Count").GetComponent<UILabel>();
		m_title_capital = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Title/Title/Text/Lbl1_TitleMain").GetComponent<UILabel>();
		m_title_text = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Title/Title/Text/Lbl1_TitleSub").GetComponent<UILabel>();
		m_character_prefab = Resources.Load<ScenarioCharaController>("Ui/Scenario/Prefab/ScenarioCharaObject");
		m_character_prefab = UnityEngine.Object.Instantiate<ScenarioCharaController>(m_character_prefab);
		Common.GoSetParent(m_character_prefab.gameObject, Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(99)_CharacterStand/CharaAttach"));
		//ボタン
		m_auto_button = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/Auto").GetComponent<UIButton>();
		//ボタン
		m_fast_button = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/Fast").GetComponent<UIButton>();
		//ボタン
		m_play_button = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/Play").GetComponent<UIButton>();
		//ボタン
		m_skip_button = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/Skip").GetComponent<UIButton>();
		//ボタン
		m_backlog_button = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/BackLog").GetComponent<UIButton>();


		m_wrap_skip = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/Buttons/NotSkip").GetComponentInChildren<UISprite>(true);
		m_bar = gameObject.transform.Find("Camera(10)UI/Panel(02)UI/BackLog/ScrollBar").GetComponent<UIScrollBar>();

		// With no cached user data or no nickname, SkipControl(false) shows the NotSkip cover over
		// the skip button; NameEntry hides it again after a valid name.
		if(ServerCache.cacheUserData != null)
		{
			if(string.IsNullOrEmpty(ServerCache.cacheUserData.nickname))
			{
				SkipControl(false);
			}

		}
		else
		{
			SkipControl(false);
		}

		selectGrid = transform.Find("Camera(10)UI/Panel(02)UI/UserSelect/Grid").GetComponent<UIGrid>();

		m_backlog_panel = Common.GoFindChild(gameObject, "Camera(10)UI/Panel(02)UI/BackLog");

		// Reference aspect of 1280x720, compared with the real screen to scale character images in
		// LoadImage.
		float ratio = 1280f / 720f;

		float now_ratio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;

		m_aspect_scaling = now_ratio / ratio;

		m_chara_stand_camera = Common.ComponentFindChild<Camera>(gameObject, "CameraRoot_Characters/Camera(99)_CharacterStand");
		m_ui_camera = Common.ComponentFindChild<Camera>(gameObject, "Camera(10)UI");

		mask.SetScreenMask("Ui/Scenario/Prefab/ScenarioMask", m_ui_camera, Color.black, float.NaN);

		// Sepia effects start off; the Effect command turns them all on or off together.
		sepias = GetComponentsInChildren<SepiaTone>(true);
		foreach (var item in sepias)
		{
			item.enabled = false;
		}
		// Loads every sound effect of category 5 into the sound manager's cache before the
		// scenario starts.
		var see_data = SoundUtil.GetSeDataListByCategory(5);
		foreach(var item in see_data)
		{
			GlobalObject.Instance.soundManager.AddClipCache(item.path, item.name, item.is_bundle == 1);
		}

		// Init resets the play flags and hides the buttons, and ScenarioStart clears the text and
		// choice state, so that a freshly loaded viewer starts with no speaker.
		Init();

		ScenarioStart();
	}

	/// <summary>
	/// Passing true hides the NotSkip cover and passing false shows it.
	/// </summary>
	private void SkipControl(bool _flag){
		m_wrap_skip.gameObject.SetActive(!_flag);
	}

	/// <summary>
	/// Resets per-scenario state: no speaker (-99), empty text and backlog, no pending prefix,
	/// choice or name popup.
	/// </summary>
	public void ScenarioStart(){
		m_active_chara_index = -99;
		m_work_text = string.Empty;
		m_selected_tags.Clear();
		m_pre_info = null;

		m_user_select_wait = false;
		m_jump_tag = null;

		m_reserve_up_view = false;

		m_popup_name_entry = null;

		m_label_backlog.text = string.Empty;
	}

	public float GetASpectScale() {
		return m_aspect_scaling;
	}

	/// <summary>
	/// Unity Update
	/// </summary>
	void Update () {
		// m_force_wait, set by ForceWait, freezes all per-frame work, including text, fades and
		// skip mode, until it is released.
		if (!this.update_enable || this.m_force_wait) {
			return;
		}
		UpdateExec(Time.deltaTime);
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="_deltaTime">Delta time.</param>
	void UpdateExec(float _deltaTime) {

		// A running server request blocks everything else; the controller is reset and the flag
		// cleared once it reports isEnd.
		if (this.m_is_connecting) {
			this.m_connect_ctrl.Update();

			if (this.m_connect_ctrl.isEnd) {
				this.m_connect_ctrl.Reset();
				this.m_is_connecting = false;
			}

			return;
		}

		// Trace from 3: the first frame lowers it to 2, the second to 1, and the third shows the
		// buttons and lowers it to 0.
		if (this.m_button_active_delay != 0) {
			if (this.m_button_active_delay == 1) {
				ActiveButton(true);
			}
			this.m_button_active_delay--;
		}

		// After a title has been closed by OnClick (m_title false, m_jit still true), the engine
		// moves on once layer 0's current animation state reaches normalizedTime 1.
		if (this.m_jit && !this.m_title) {
			if (this.m_title_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) {
				this.m_jit = false;
				this.m_engine.GoNext();
			}
		}


		// In skip mode every timer below gets the same large step, so fades, waits and character
		// moves finish at once.
		if(this.m_force_skip){
			_deltaTime = m_skip_time;
		}

		UserSelecterUpdate();

		MoveImage(_deltaTime);
		FadeImage(_deltaTime);
		TextStep(_deltaTime);
		CalcWait(_deltaTime);

		this.m_bg_controller.UpdateBG (_deltaTime);
		this.mask.ExecFade (_deltaTime);

		// All characters are updated each frame; one unfinished update is enough to hold back the
		// split wait below.
		bool stand_finish = true;
		if (this.m_character_list.Count > 0) {
			foreach (var item in this.m_character_list) {
				if (!item.CharacterUpdate (_deltaTime)) {
					stand_finish = false;
				}
			}
		}

		// Characters queued by RemoveCharacter are dropped and destroyed here, after the update
		// loop.
		if (m_remove_character_list.Count > 0) {
			foreach (var item in m_remove_character_list) {
				this.m_character_list.Remove (item);

				item.Destroy ();
			}

			m_remove_character_list.Clear ();
		}

		// TextFinished and MoveFinished always return true, so a split waits on the fade, on
		// m_wait, on character updates and on an open title.
		if (this.m_split_wait && FadeFinished() && TextFinished() && WaitFinished() && MoveFinished() && stand_finish && !m_title) {
			m_split_wait = false;
			m_engine.GoNext();

		}
		// In skip mode a pause or page wait is clicked through by itself: m_skip_wait drops by
		// m_skip_time, which goes below 0 within one frame at 3000000, then the engine's OnClick
		// runs and the countdown resets to 1.
		if (this.m_force_skip) {
			if (this.m_pause || this.m_page_wait || this.m_page_clear) {
				m_skip_wait -= m_skip_time;
				if (m_skip_wait <= 0.0f) {
					m_skip_wait = 1.0f;
					this.m_engine.OnClick();
				}
			} 
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(){
		// Leaves every gating flag off and the button state at PLAY, and hides the buttons until a
		// fade-in or other caller shows them again.
		this.fade_finish = false;
		this.m_pause = false;
		this.m_select_mode = false;
		this.m_page_clear = false;
		this.m_period_enable = true;
		this.m_split_wait = false;
		this.m_force_skip = false;
		this.m_force_wait = false;

		this.m_button_state = eButtonState.PLAY;
		this.m_button_active_delay = 0;
		ActiveButton(false);
	}

	/// <summary>
	/// Reveals m_work_text by moving m_text_counter forward against a countdown, and writes the
	/// revealed prefix into the current speaker's window.
	/// </summary>
	private void TextStep(float _deltaTime, bool skip = false){
		if (string.IsNullOrEmpty (this.m_work_text)) {
			return;
		}
		if (!this.m_text_steping) {
			return;
		}

		// Skip reveals the whole text at once, shows the period marker and waits for a page click;
		// OnClick uses this except in skip mode.
		if(skip){
			this.m_text_counter = this.m_work_text.Length;
			SetActiveTalkerLabel(this.m_active_chara_index, this.m_work_text, true);
			m_text_steping = false;
			m_page_wait = true;
			m_skip_wait = 1.0f;
			return;
		}

		// The countdown carries debt across frames; at 0.1 s per character and a 0.25 s frame it
		// drops to -0.15, one character is revealed, and it ends at -0.05, so at most one visible
		// character comes per call.
		this.m_text_speed_cur = this.m_text_speed_cur - _deltaTime;

		while(true){
			if(this.m_text_speed_cur > 0.0f){
				break;
			}

			string next_word = this.m_work_text.Substring (Mathf.Min (this.m_work_text.Length, this.m_text_counter));
			this.m_text_counter++;

			// Line breaks and the full-width space cost no time, so the next character is shown in
			// the same call.
			if(next_word.StartsWith(System.Environment.NewLine)){
				continue;
			}
			if(next_word.StartsWith("　")){
				continue;
			}
			// A colour tag is skipped whole: for next_word "[FF0000]ab" at counter c, the counter
			// is already c+1 and IndexOf gives 7, so it becomes c+8, just past the ']'.
			if(next_word.StartsWith("[")){
				this.m_text_counter = this.m_text_counter + next_word.IndexOf ("]");
				continue;
			}
			// Adds one character's delay plus any pending full-stop delay to the countdown, then
			// clears the pending delay.
			this.m_text_speed_cur = this.m_text_speed_cur + this.m_text_speed + this.m_text_speed_period_cur;
			this.m_text_speed_period_cur = 0.0f;

			// Looks at the character after the one just revealed; if it is a full stop, and one
			// was not just handled, the next step waits an extra m_text_speed_period.
			if(next_word.Length > 0 && next_word.Substring(1).StartsWith("。")){
				if (this.m_period_enable) {
					this.m_period_enable = false;
					this.m_text_speed_period_cur = this.m_text_speed_period;
					break;
				}
			} else {
				this.m_period_enable = true;
				this.m_page_wait = true;
				this.m_skip_wait = 1.0f;
			}
			break;
		}

		// The visible part of the text; once it equals the whole text, stepping stops, the page
		// waits for a click and the period marker is shown.
		string nokori = this.m_work_text.Substring (0, Mathf.Min (this.m_work_text.Length,this.m_text_counter));
		bool is_period = false;

		if(this.m_work_text == nokori){
			this.m_page_wait = true;
			this.m_text_steping = false;
			is_period = true;
			this.m_skip_wait = 1.0f;
		}
		SetActiveTalkerLabel(this.m_active_chara_index, nokori, is_period);
	}

	/// <summary>
	/// 文章をキャラポインタのラベルにセットする
	/// </summary>
	/// <param name="active_chara">Active chara.</param>
	/// <param name="text">Text.</param>
	void SetActiveTalkerLabel(int active_chara, string text, bool is_period = false){
		// Index -1 writes to the narration window; a character index writes to the full-screen
		// window if that character talks full-screen, otherwise to its own bubble.
		if (active_chara == -1) {
			this.m_narration_window.SetText (text);
			if (is_period) {
				this.m_narration_window.ActivePeriod (true);
			}
			
		}
		var target = FindCharaObjByIndex (active_chara);
		if (target == null) {
			return;
		}
		if (target.IsFullScreenTalk ()) {
			this.m_full_screen_window.SetText (text);
			if (is_period) {
				this.m_full_screen_window.ActivePeriod (true);
			}
		} else {
			target.SetText (text);
			if (is_period) {
				target.ActiveSerifPeriod (true);
			}
		}
	}

	/// <summary>
	/// 画像フェードの実行
	/// </summary>
	/// <param name="_deltaTime">Delta time.</param>
	private void FadeImage (float _deltaTime) {

		// Fading is finished only if FadeImageBG reports it; FadeFinished also requires the screen
		// mask to be done.
		this.fade_finish = true;

		this.fade_finish = this.fade_finish && this.FadeImageBG (_deltaTime);
	}

	public void SetParamBG(GameObject _obj, bool _flag, float _fade_time){
	}

	public bool FadeImageBG(float _deltaTime){
		return true;
	}

	/// <summary>
	/// キャラクターの移動処理
	/// </summary>
	/// <param name="_deltaTime">Delta time.</param>
	private void MoveImage(float _deltaTime){
	}

	/// <summary>
	/// Counts the SetWait time down and clamps it at 0, so WaitFinished is true from then on; at 60
	/// frames per second 1.5 s takes about 90 frames.
	/// </summary>
	private void CalcWait(float _deltaTime){
		m_wait -= _deltaTime;
		m_wait = Mathf.Max (0, m_wait);
	}

	/// <summary>
	/// 座標補正
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="_pos">Position.</param>
	float toPos(float _pos){
		// Scales a script coordinate into camera units, for example 0.5 becomes 320 and -1 becomes
		// -640.
		return _pos * 640;
	}

	/// <summary>
	/// 座標補正
	/// </summary>
	/// <returns>The position.</returns>
	/// <param name="_pos">Position.</param>
	Vector3 toPos(Vector3 _pos){
		return new Vector3 (toPos(_pos.x),toPos(_pos.y),_pos.z);
	}

	private bool TextFinished() {
		return true;
	}

	private bool FadeFinished() {
		// Both the screen mask fade and the image fade must be done before a split wait can end.
		return this.mask.FadeFinished() && this.fade_finish;
	}

	private bool WaitFinished() {
		return this.m_wait <= 0.0f;
	}

	private bool MoveFinished() {
		return true;
	}

	//--------------------------------------------

	/// <summary>
	/// UI枠組みのリセットを行います
	/// </summary>
	private void ClearAllWindows(){
		ClearWindows ();
		ClearNotCharWindow ();
	}

	/// <summary>
	/// キャラの枠を閉じます
	/// </summary>
	private void ClearWindows(){
		// Ends the talk on every character on stage; the narration window is closed separately by
		// ClearNotCharWindow.
		if (m_character_list.Count > 0) {
			foreach (var item in m_character_list) {
				item.TalkEnd ();
			}
		}
	}

	/// <summary>
	/// キャラ以外の枠を閉じます
	/// </summary>
	private void ClearNotCharWindow(){
		this.m_narration_window.Close ();
	}

	/// <summary>
	/// タイトル表示を閉じます
	/// </summary>
	private void CloseTitle(){
		this.m_title_anim.Play ("End");
	}

	/// <summary>
	/// ボタン表示の有効かしますh
	/// </summary>
	/// <param name="_flag">If set to <c>true</c> _flag.</param>
	private void ActiveButton(bool _flag) {
		// At most one of play and auto is visible, chosen by m_button_state; the fast button is
		// always hidden, and skip and backlog follow the flag.
		this.m_play_button.gameObject.SetActive (_flag && this.m_button_state == eButtonState.AUTO);
        this.m_auto_button.gameObject.SetActive (_flag && this.m_button_state == eButtonState.PLAY);
      
        this.m_fast_button.gameObject.SetActive(false);

        this.m_skip_button.gameObject.SetActive(_flag);
		this.m_backlog_button.gameObject.SetActive (_flag);
	}

	/// <summary>
	/// クリックイベントです
	/// </summary>
	public void OnClick(){
		//ポップアップ中はクリックを無効にします
		if(this.m_select_mode){
			return;
		}

		// An open name popup blocks clicks until its close event clears m_popup_name_entry.
		if(this.m_popup_name_entry != null){
			return;
		}

		if (isConnecting) {
			return;
		}

		// The first click while text is being revealed completes it; in skip mode it only steps,
		// since skip is passed as false.
		if(this.m_text_steping){
			TextStep(0,!m_force_skip);
			return;
		}

		// A click while the title is open plays its End animation; the m_jit check in UpdateExec
		// then moves the engine on when it finishes.
		if(this.m_title){
			m_title = false;
			CloseTitle();
		}
		// A click clears a pause and moves the engine on; a split moves on through the split check
		// in UpdateExec.
		if(this.m_pause || this.m_split_wait){
			if(this.m_pause){
				this.m_engine.GoNext();
			}
			this.m_pause = false;
		} else {
			// A new page needs both the page wait from TextStep and the page clear from the
			// PageChange command; in skip mode it also waits for any voice to stop, otherwise it
			// cuts the voice off.
			if(this.m_page_wait && this.m_page_clear) {
				if(!m_force_skip || !GlobalObject.Instance.soundManager.IsVoicePlaying()) {
					this.m_work_text = string.Empty;
					if(GlobalObject.Instance.soundManager.IsVoicePlaying()){
						GlobalObject.Instance.soundManager.StopAllVoice(0f);
					}
					this.m_page_wait = false;
					this.m_page_clear = false;
					this.m_text_counter = 0;
					this.m_engine.GoNext();
				}
			}
		}
	}

	/// <summary>
	/// キャラクター選択ボタンクリックされたときに起動します。
	/// </summary>
	/// <param name="_button_id">Button identifier.</param>
	public void OnClickSelect(int _button_id) {
		// Every other button is told it was not chosen; the chosen one's tag is stored for
		// ExecuteSelectTagJump and its text is added to the backlog in red.
		foreach (var item in this.m_select_buttons) {
			if(_button_id != item.GetButtonId()){
				item.UnSelected();
			} else {
				this.m_jump_tag = item.GetTag();

				this.m_label_backlog.text += "[FF0000]" + item.GetButtonText() +"[-]\n\n\n";
			}
		 }
	}

	public void EnableBackLog(){
		this.m_backlog_panel.SetActive (true);
		// Moves the backlog scroll bar to value 1 on opening, through all three of its value
		// properties.
		this.m_bar.scrollValue = 1.0f;
		this.m_bar.sliderValue = 1.0f;
		this.m_bar.value = 1.0f;
	}
	public void DisableBackLog(){
		this.m_backlog_panel.SetActive (false);
	}
	public bool IsEnableBackLog(){
		return m_backlog_panel.activeSelf;
	}

	/// <summary>
	/// シナリオのロードを行います。
	/// </summary>
	public void LoadScenario() {
		// Loads DEFAULT_PATH from the start, with value 0.
		LoadScenario (DEFAULT_PATH, 0);
	}

	/// <summary>
	/// シナリオのロードを行います。
	/// </summary>
	/// <param name="_str">_str.</param>
	/// <param name="_value">_value.</param>
	public void LoadScenario(string _str, int _value = 0) {
		// An empty path falls back to DEFAULT_PATH; the chosen tags end up as the fresh empty list
		// returned by LoadSelectInfo.
		SaveSelectInfo(m_selected_tags);
		if(string.IsNullOrEmpty(_str)){
			_str = DEFAULT_PATH;
		}

		m_selected_tags.Clear();

		m_engine.LoadScenario(_str, _value);

		m_selected_tags = LoadSelectInfo();

	}

	/// <summary>
	/// シナリオ終了時にこちらを通して終了処理を行います
	/// </summary>
	public void GotoScene(string _str) {
		// Leaves the scenario: stops the music, picks the next scene and starts the scene change.
		SaveSelectInfo(m_selected_tags);

		// ivalue 0 and time 0 make SoundBGM stop the music with its 1 second default.
		SoundBGM(new ScenarioInfo (0f, Vector3.zero, ScenarioInfo.eCommand.SOUND_BGM, null, false, 0, 0f));

		//_str 自体は次に再生するシーンの名前なので、空文字が出ない限りは関係ありません。
		if (string.IsNullOrEmpty (_str)) {
			_str = "WorldMap";
			if(this.m_sem != null){
				if(m_sem.GetActiveScenario() != null && !string.IsNullOrEmpty(m_sem.GetActiveScenario().nextScene)){
					_str = m_sem.GetActiveScenario().nextScene;
				} 
				m_sem.ClearActiveScenario();
			}
		} 
		// Going to the world map, whether named in the script or chosen by default, sets the flag
		// that a quest scenario has ended.
		if(_str == "WorldMap") {
			WorldMapManager.endQuestScenario = true;
		}
		
		GlobalObject.Instance.scenarioEventManager.EndOn();

		GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>().ChangeSceneWithAnimation(_str, BlinderPanel.eBlindType.BLIND, string.Empty);
	}

	public void SetPlayerName(string _str) {
		// Empty or null names are ignored and the current name is kept.
		if (!string.IsNullOrEmpty (_str)) {
			this.m_player_name = _str;
		}
	}

	public void EnableUpdate(){
		this.update_enable = true;
	}

	/// <summary>
	/// スキップボタンのイベント
	/// </summary>
	public void ForceSkip(){
		// Toggles skip mode; the visible auto button means normal play, so a press turns skipping
		// on, clicks the engine once and shows the play button, while a second press restores
		// normal speed and buttons.
		Debug.Log ("Force Skip Called");

		//高速にします。
		if (m_auto_button.gameObject.activeSelf) {
			SetTextSpeedFast ();
			this.m_fast_button.gameObject.SetActive (false);
			this.m_auto_button.gameObject.SetActive (false);
			this.m_play_button.gameObject.SetActive (true);
			this.m_backlog_button.gameObject.SetActive (false);
			this.m_engine.OnClick ();
			this.m_force_skip = true;
			m_button_state = eButtonState.AUTO;
		} else {
			//通常に戻します。
			SetTextSpeed ();
			this.m_fast_button.gameObject.SetActive (false);
			this.m_auto_button.gameObject.SetActive (true);
			this.m_play_button.gameObject.SetActive (false);
			this.m_backlog_button.gameObject.SetActive (true);
			this.m_force_skip = false;
			m_button_state = eButtonState.PLAY;
		}
	}

	public void ForceWait(bool _flag) {
		this.m_force_wait = _flag;
	}

	/// <summary>
	/// Zero delays reveal a character every frame, and the huge m_skip_time finishes all timers in
	/// one frame; m_skip_wait at 0 lets the first auto click come at once.
	/// </summary>
	private void SetTextSpeedFast() {
		this.m_text_speed = 0.0f;
		this.m_text_speed_cur = 0.0f;
		this.m_text_speed_period = 0.0f;
		this.m_text_speed_period_cur = 0.0f;
		m_skip_wait = 0.0f;
		m_skip_time = 3000000.0f;
	}

	/// <summary>
	/// Restores normal speed; m_skip_time keeps the frame time at the moment skip was turned off.
	/// </summary>
	private void SetTextSpeed() {
		this.m_text_speed = 0.1f;
		this.m_text_speed_cur = 0.1f;
		this.m_text_speed_period = 0.01f;
		this.m_text_speed_period_cur = 0.0f;
		m_skip_time = Time.deltaTime;
	}

	/// <summary>
	/// 話者を登録します
	/// </summary>
	/// <param name="_info">Info.</param>
	public int SetTalker(ScenarioInfo _info){
		// Creates the character with this index on first use, or updates its basic parameters; a
		// pending prefix's text is handed over as the previous motion either way.
		var search = FindCharaObjByIndex (_info.ivalue);
		string pre_motion = null;
		if (m_pre_info != null) {
			pre_motion = this.m_pre_info.text;
		}
		if (search == null) {
			search = Instantiate (this.m_character_prefab);

			search.Init (this, _info.ivalue, _info.text, pre_motion);

			m_character_list.Add (search);

			Common.GoSetParent(search.gameObject, Common.GoFindChild(gameObject, "CameraRoot_Characters/Camera(99)_CharacterStand/CharaAttach"));
		} else {
			search.SetBasicParam (_info.text, pre_motion);
		}

		//オブジェクトクリア
		m_pre_info = null;
		return 1;
	}

	public void SetScenarioEventManager(ScenarioEventManager _sem){
		this.m_sem = _sem;
	}

	/// <summary>
	/// 話し方SEの指定(未使用)
	/// </summary>
	/// <returns>The talk SE.</returns>
	/// <param name="_info">Info.</param>
	public int SetTalkSE(ScenarioInfo _info){
		return 1;
	}

	/// <summary>
	/// 文章表示イベント
	/// </summary>
	/// <param name="_info">Info.</param>
	public int SetText(ScenarioInfo _info){
		// Works out the speaker from a pending PREFIX (matched by character name, else narration),
		// switches windows when the speaker changes, starts text stepping and appends the line to
		// the backlog.
		string ac = string.Empty;
		ScenarioCharaController pre_chara = null;
		int pre_index = this.m_active_chara_index;
		string chara_name = null;
		if (this.m_pre_info != null && this.m_pre_info.command == ScenarioInfo.eCommand.PREFIX) {
			chara_name = this.m_pre_info.text;
			pre_chara = this.m_character_list.Find (chara => chara.GetName () == chara_name);
			if (pre_chara != null) {
				this.m_active_chara_index = pre_chara.GetIndex ();
			} else {
				this.m_active_chara_index = -1;
			}
		} else {
			this.m_active_chara_index = -1;
		}

		// Going from -99, or from one speaker to another, counts as a change; a change closes the
		// previous window, steps the previous character back and brings the new one to the front.
		bool is_change = (this.m_active_chara_index != pre_index);

		if (is_change) {
			if (this.m_active_chara_index == pre_index && pre_index < 0) {
				this.m_narration_window.ClearText();
			} else {
				CloseTextWindow (pre_index);
			}
			m_back_chara_index = pre_index;
			CharacterStepBack (m_back_chara_index);
			if (m_active_chara_index >= 0) {
				CharacterSort (m_active_chara_index);
			}
		}

		// The reveal starts again from character 0 with no pending full-stop delay, and the page
		// is not yet waiting for a click.
		m_text_counter = 0;
		m_work_text = string.Empty;
		m_text_steping = true;
		m_period_enable = false;
		this.m_page_wait = false;

		// Angle brackets in the script become square-bracket colour tags, and the fixed token is
		// replaced by the player name in the player colour.
		string base_text = _info.text.Replace ('<', '[').Replace ('>', ']').Replace ("【ななしごんべ】", m_player_color + m_player_name + COLOR_FOOTER);
		this.m_work_text += base_text;

		//現状カラーは白限定で
		string color = "[FFFFFF]";
		// A named line is stored in the backlog as the name, then the text, with each line after a
		// break indented by a full-width space, and two blank lines after it.
		if (!string.IsNullOrEmpty (chara_name)) {
			base_text = chara_name.Replace ('<', '[').Replace ('>', ']') + System.Environment.NewLine + base_text;
			base_text = base_text.TrimStart(SPACE) + ac + System.Environment.NewLine;
			base_text = base_text.Replace("\n", "\n　");
			base_text += System.Environment.NewLine;
			base_text += System.Environment.NewLine;
		} else {
			base_text = base_text.TrimStart(SPACE) + ac + System.Environment.NewLine;
			base_text += System.Environment.NewLine;
			base_text += System.Environment.NewLine;
		}
		// Each backlog entry is wrapped in a white colour tag and closed with COLOR_FOOTER.
		this.m_label_backlog.text += color + base_text + COLOR_FOOTER;

		// With no change of speaker the window is still opened, so an existing speaker simply gets
		// the new text.
		if (is_change) {
			if (!string.IsNullOrEmpty (m_work_text) && is_change) {
				OpenTextWindow (this.m_active_chara_index, this.m_work_text);
			}
		} else {
			OpenTextWindow (this.m_active_chara_index, this.m_work_text);
		}

		//オブジェクトクリア
		m_pre_info = null;
		return 1;
	}

	/// <summary>
	/// 名前入力コマンド。シナリオのフラグの制御について
	/// </summary>
	/// <param name="_info">Info.</param>
	public int NameEntry(ScenarioInfo _info){
		// Opens the single-name popup; while it is open OnClick is ignored, and its close event
		// checks the name that was entered.
		this.m_popup_name_entry = ResourceManager.LoadToLocal<PopupOtherChangeName>("Popup/PopupOtherChangeName").OpenByChildAndGetInstance().GetComponent<PopupOtherChangeName>();
		if(this.m_popup_name_entry != null){
			this.m_popup_name_entry.SetMode(PopupOtherChangeName.eMode.SINGLE);
		}

		// A valid name is stored in the cache and used as the player name, the skip cover is
		// hidden and the name is sent; an invalid name shows an error popup whose button reopens
		// entry.
		this.m_popup_name_entry.SetCloseEvent(new EventDelegate(() => {
			var result = NameValidate.IsValid(PopupOtherChangeName.setName);

			if(result == NameValidate.Result.Valid) {
				ServerCache.cacheUserData.nickname = PopupOtherChangeName.setName;
				m_player_name = ServerCache.cacheUserData.nickname;
				m_popup_name_entry = null;
				SkipControl(true);

				// When the request starts, the split wait lets the engine move on only after the
				// connection ends, because UpdateExec returns early while m_is_connecting is set.
				if(RequestSetProfileInfo()){
					m_split_wait = true;
				} else {
					NameEntry(null);
				}
			} else {
				var _popup = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
				NameValidate.SetupInvalidName(_popup, result);
				_popup.SetEvent(new EventDelegate(()=>{NameEntry(null);}));
				PopupListManager.instance.Add(_popup);
			}
		}));

		PopupListManager.instance.Add(this.m_popup_name_entry);

		return 1;
	}

	//ネーム名の送信
	private bool RequestSetProfileInfo(){
		// Sends the nickname with the cached favourites; if the request starts, m_connect_ctrl is
		// set up with its finish, success and error callbacks and m_is_connecting is set.
		if(ServerManager.SetProfileInfo.instance.Request( GlobalObject.Instance.user_guid
			, ServerCache.cacheUserData.favorite_unit_id
			, ServerCache.cacheUserData.favorite_weapon_id
			, ServerCache.cacheUserData.nickname, false)){
			this.m_connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
			this.m_connect_ctrl.Setup(ServerManager.SetProfileInfo.instance.IsFinished, ServerManager.SetProfileInfo.instance.IsSuccess, ServerManager.SetProfileInfo.instance.GetErrorData);
			this.m_connect_ctrl.reflectFunc = ServerManager.SetProfileInfo.instance.Reflection;
			// Both retry and closing the error reopen name entry; closing also drops the split
			// wait so the engine does not move on.
			this.m_connect_ctrl.retryFunc = () =>{NameEntry(null);};
			this.m_connect_ctrl.closeEvent = new EventDelegate(() =>{
				this.m_split_wait = false;
				NameEntry(null);
			});

			m_is_connecting = true;
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// キャラオブジェクトを指定idから検索します
	/// </summary>
	/// <returns>The object by index.</returns>
	/// <param name="index">Index.</param>
	private ScenarioCharaController FindCharaObjByIndex(int index){
		// Returns null for an empty list or when no character has the index, which includes -1 and
		// -99.
		if (m_character_list.Count <= 0) {
			return null;
		}
		return this.m_character_list.Find ((chara) => chara.GetIndex () == index);
	}

	/// <summary>
	/// A negative index opens the narration window if needed; otherwise the full-screen window or
	/// the character's own bubble is opened with the text.
	/// </summary>
	private void OpenTextWindow(int index, string text) {
		if (index < 0) {
			if (!m_narration_window.IsOpened ()) {
				this.m_narration_window.Open ();
			}
			return;
		}
		var chara = FindCharaObjByIndex (index);
		if (chara == null) {
			return;
		}
		if (chara.IsFullScreenTalk()) {
			m_full_screen_window.Open (text);
		} else {
			chara.SetTargetColor (Color.white,0.3f);
			chara.TalkStart(text);
		}
	}

	/// <summary>
	/// Sends the previous speaker into the background; it does nothing if that character is gone.
	/// </summary>
	private void CharacterStepBack(int step_back_index) {
		var last_chara = FindCharaObjByIndex (step_back_index);
		if (last_chara == null) {
			return;
		}
		last_chara.StepBack ();
	}

	/// <summary>
	/// キャラクターソート
	/// </summary>
	/// <param name="active_index"></param>
	private void CharacterSort(int active_index){
		// Gives the speaker priority 100 so it sorts first, shows it in full colour and steps the
		// rest back, then renumbers the priorities; with three characters they become 6, 4 and 2.
		var chara = FindCharaObjByIndex (active_index);
		if (chara == null) {
			return;
		}
		chara.SetPriority (100);

		this.m_character_list.Sort (CharaSortByPriority);
		for (int i = 0; i < m_character_list.Count; i++) {
			if (i == 0) {
				m_character_list [i].SetTargetColor (Color.white,0.3f);
			} else {
				m_character_list [i].StepBack ();
			}
			// The top character keeps the highest renumbered value, so later sorts keep this order
			// until another speaker is raised to 100.
			m_character_list [i].SetPriority ((m_character_list.Count - i) * 2);
		}
	}

	/// <summary>
	/// Orders by descending priority; equal priorities compare as 0, and List.Sort does not keep
	/// their order.
	/// </summary>
	private int CharaSortByPriority(ScenarioCharaController a, ScenarioCharaController b){
		int pa = a.GetPriority ();
		int pb = b.GetPriority ();
		if (pa > pb) {
			return -1;
		} else if (pa < pb) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A negative index clears and closes the narration window; otherwise the full-screen window or
	/// the character's bubble is closed.
	/// </summary>
	private void CloseTextWindow(int index) {
		if (index < 0) {
			this.m_narration_window.SetText (string.Empty);
			this.m_narration_window.Close ();
			return;
		}

		var chara = FindCharaObjByIndex (index);
		if (chara == null) {
			return;
		}
		if ( chara.IsFullScreenTalk ()) {
			this.m_full_screen_window.Close ();
		} else {
			chara.TalkEnd ();
		}
	}

	/// <summary>
	/// A negative index clears the narration text and hides its period marker.
	/// </summary>
	private void PageChange(int index) {
		if (index < 0) {
			this.m_narration_window.SetText (string.Empty);
			this.m_narration_window.ActivePeriod (false);
			return;
		}
		var chara = FindCharaObjByIndex (index);
		if (chara == null) {
			chara.TalkEnd ();
			return;
		}
		if (chara.IsFullScreenTalk ()) {
			this.m_full_screen_window.Close ();
			chara.TalkEnd ();
		} else {
		}
	}

	/// <summary>
	/// キャラクターのモーションを変更する
	/// </summary>
	/// <param name="_info">Info.</param>
	public int PlayAnim(ScenarioInfo _info){
		// Playing a motion also brings that character to the front.
		var search = FindCharaObjByIndex (_info.ivalue);
		if (search != null) {
			search.PlayAnim (_info.text, _info.time, _info.flag);
			CharacterSort (search.GetIndex ());
		}

		return 1;
	}
		
	/// <summary>
	/// キャラクターのモーションをIdleに戻す
	/// </summary>
	/// <param name="_info">Info.</param>
	public int StopAnim(ScenarioInfo _info) {
		var search = FindCharaObjByIndex (_info.ivalue);
		if (search != null) {
			search.StopAnim ();
		}

		return 1;
	}

	/// <summary>
	/// ポーズイベント。クリックイベント時に指定する
	/// </summary>
	/// <param name="_info">Info.</param>
	public int Pause(ScenarioInfo _info){
		// Holds the engine until the next click; OnClick then calls GoNext and clears the pause.
		this.m_pause = true;
		return 1;
	}

	public int Splitter(ScenarioInfo _info){
		// Holds the engine until UpdateExec finds all fades, waits and character updates done.
		this.m_split_wait = true;
		return 1;
	}

	public int PageChange(ScenarioInfo _info){
		// Marks that the next page click should clear the text; OnClick acts only once the page
		// wait is also set.
		this.m_page_clear = true;
		return 1;
	}

	/// <summary>
	/// 選択イベントです
	/// </summary>
	/// <param name="_info">Info.</param>
	public int ShowSelect(ScenarioInfo _info){
		// Text holds ivalue entries split by ';', each "text:tag"; for "Yes:a;No:b" with ivalue 2,
		// two buttons are made with open delays 0 and 0.3 s, and the engine is paused with OnClick
		// blocked until the choice ends.
		ClearAllWindows ();
		this.m_pause = true;
		this.m_select_mode = true;
		m_active_chara_index = -99;

		string[] args = _info.text.Split(NORMAL_SPLITTER);
		GameObject go = selectGrid.gameObject;
		Common.GoSetActive (Common.GoFindChild(gameObject, "Camera(10)UI/Panel(02)UI/UserSelect/BackGround"), true);
		Common.GoKillChild(go);

		int i = 0;

		var prefab = Load<GameObject>("Ui/Scenario/Prefab/UserSelectObject");
		m_select_buttons.Clear();
		// Only ivalue entries are read, so extra entries are ignored; each entry needs a ':' to
		// give a tag.
		for (; i < _info.ivalue; i++) {
			string [] _args = args [i].Split(SUB_SPLITTER);
			var obj = Instantiate<GameObject>(prefab);
			var _but = obj.GetComponent<ScenarioSelectButton>();
			string _text = _args[0];
			string _tag = _args[1];
			_text = _text.Replace('<','[').Replace('>',']').Replace("【ななしごんべ】", m_player_color + m_player_name + COLOR_FOOTER);
			// Each button's open animation is delayed 0.3 s per position, so they appear one after
			// another.
			_but.Init(i, _text, 0.3f * i, this, _tag);
			//オブジェクト登録
			m_select_buttons.Add(_but);
			_but.gameObject.SetActive(true);
			Common.GoSetParent (_but.gameObject, go);
		}

		selectGrid.Reposition ();

		return 1;
	}

	/// <summary>
	/// 選択ボタンの動きを制御する
	/// </summary>
	private void UserSelecterUpdate(){
		// Works in two phases: first it waits for every open animation and then readies the
		// buttons, and after that it waits in FinishSelectEnd for every button to finish.
		if (!this.m_select_mode) {
			return;
		}
		if (this.m_select_buttons.Count <= 0) {
			return;
		}

		if (!m_user_select_wait) {
			bool b = true;
			foreach (var item in this.m_select_buttons) {
				if (!item.IsOpenAnimationFinished ()) {
					b = false;
					return;
				}
			}

			if (b) {
				foreach (var item in this.m_select_buttons) {
					item.Ready ();
				}
			}
			m_user_select_wait = b;
		} else {
			FinishSelectEnd();
		}
	}

	/// <summary>
	/// Returns until every button reports it has finished; then it hides the choice background,
	/// destroys the buttons, leaves select mode and jumps to the chosen tag.
	/// </summary>
	private void FinishSelectEnd(){
		if (this.m_select_buttons.Count > 0) {
			foreach (var item in this.m_select_buttons) {
				if (!item.IsFinish ()) {
					return;
				}
			}
		}

		Common.GoSetActive (Common.GoFindChild(gameObject, "Camera(10)UI/Panel(02)UI/UserSelect/BackGround"), false);
		foreach (var item in this.m_select_buttons) {
			Destroy(item.gameObject);
		}

		this.m_select_buttons.Clear();
		this.m_select_mode = false;
		m_user_select_wait = false;
		ExecuteSelectTagJump ();
	}

	/// <summary>
	/// The stored tag is cleared before the jump so a later choice cannot reuse it.
	/// </summary>
	private void ExecuteSelectTagJump() {
		string tag = this.m_jump_tag;
		this.m_jump_tag = null;
		m_engine.Select (tag, true);
	}

	/// <summary>
	/// 指定のタグにとぶ（未使用）
	/// </summary>
	/// <param name="_info">Info.</param>
	public int Jump(ScenarioInfo _info){
		return 1;
	}

	/// <summary>
	/// タグ文章です。表示はしません（未使用）
	/// </summary>
	/// <param name="_info">Info.</param>
	public int Tag(ScenarioInfo _info){
		return 1;
	}

	/// <summary>
	/// 後の文章がどのキャラクターが読んでいるか記すタグです
	/// </summary>
	/// <returns>The prefix.</returns>
	/// <param name="_info">Info.</param>
	public int Prefix(ScenarioInfo _info) {
		// Keeps the info for the next SetTalker, SetText, LoadImage or LoadBG, each of which reads
		// it and sets it back to null.
		m_pre_info = _info;
		return 1;
	}

	#region Real Time Control

	/// <summary>
	/// 指定のキャラクターを画像化して表示します。
	/// 現状は指定したキャラクターにキャラクター画像を登録して表示を行います
	/// </summary>
	/// <param name="_info">Info.</param>
	public int LoadImage(ScenarioInfo _info){
		// An empty image path only drops the pending prefix.
		if (string.IsNullOrEmpty (_info.text)) {
			m_pre_info = null;
			return 1;
		}

		Vector3 pos = Vector3.one;

		bool reverse = false;

		// From a PREFIX, only the flag is used here, as the reverse setting for the image.
		if (this.m_pre_info != null && this.m_pre_info.command == ScenarioInfo.eCommand.PREFIX) {
			pos = this.m_pre_info.pos;
			if (float.IsNaN (pos.x)) {
				pos.x = 1.0f;
			}
			if (float.IsNaN (pos.y)) {
				pos.y = 1.0f;
			}
			if (float.IsNaN (pos.z)) {
				pos.z = 1.0f;
			}
			reverse = this.m_pre_info.flag;
		}

		var chara_obj = FindCharaObjByIndex (_info.ivalue);
		if (chara_obj != null) {
			// A pending SetWindow request applies to this image only and is then cleared.
			if(m_reserve_up_view){
				chara_obj.transform.position = new Vector3(0f, m_aspect_scaling,chara_obj.transform.position.z);
			}
			// The image is lowered by 100 units times the aspect scale and scaled by it on x and
			// y; at scale 1 it sits at y -100.
			chara_obj.transform.localPosition = new Vector2(0f, RECT_CAMERA_OFFSET * m_aspect_scaling);
			chara_obj.transform.localScale = new Vector3(m_aspect_scaling, m_aspect_scaling, 0f);

			chara_obj.LoadImage (m_serif_attach_parent, m_chara_stand_camera, Common.ComponentFindChild<Camera>(gameObject, "Camera(10)UI"), (Vector2)toPos (_info.pos), _info.pos.z, m_reserve_up_view, 0f, _info.text, reverse, ScenarioCharaController.eFaceId.NORMAL);
			chara_obj.SetActive (true,0.5f);
			m_reserve_up_view = false;
		}
		// The character is sorted to the front even when it was not found, in which case
		// CharacterSort does nothing.
		CharacterSort (_info.ivalue);
		//オブジェクトクリア
		m_pre_info = null;
		return 1;
	}

	/// <summary>
	/// 背景を表示するコマンド
	/// </summary>
	/// <param name="_info">Info.</param>
	public int LoadBG(ScenarioInfo _info){
		//2フェードでなく、1フェードとする（現状）
		m_bg_controller.LoadBG (_info.text, 1f, ScenarioBGController.eFadeType.NORMAL);
	

		//オブジェクトクリア
		m_pre_info = null;
		return 1;
	}

	/// <summary>
	/// キャラクターを動かします
	/// </summary>
	/// <param name="_info">Info.</param>
	public int MoveImage(ScenarioInfo _info){
		// NaN in a position component means leave it unchanged: x moves the character, y is
		// optional, and z is the target scale.
		if (this.m_character_list.Count > 0) {
			var search = FindCharaObjByIndex (_info.ivalue);
			bool moved = false;
			if (search != null) {
				if (!float.IsNaN (_info.pos.x)) {
					moved = true;
					// Without y only x is moved, for example x 0.5 gives 320.
					if (float.IsNaN (_info.pos.y)) {
						search.SetTargetPosition (toPos(new Vector3 (_info.pos.x, 0f, 0f)).x, 0.5f);
					} else {
						search.SetTargetPosition ((Vector2)toPos (_info.pos), 0.5f);
					}
				}
				if(!float.IsNaN(_info.pos.z)){
					moved = true;
					search.SetTargetScale (_info.pos.z, 0.5f);
				}
				// A numeric text sets the face id over 0.3 s; text that is not an integer is
				// ignored.
				if (!string.IsNullOrEmpty (_info.text)) {
					int face_id = -1;
					if(int.TryParse(_info.text, out face_id)){
						search.SetFace (face_id, 0.3f);
					}
				}
				if (moved) {
					CharacterSort (search.GetIndex ());
				}
			}
		}
		return 1;
	}

	/// <summary>
	/// キャラクターを初期やり方に消します。
	/// </summary>
	/// <param name="_info">Info.</param>
	public int ClearImage(ScenarioInfo _info){
		// Clearing the speaking character resets the speaker to -99, and closes the full-screen
		// window if that character was using it.
		var search = FindCharaObjByIndex (_info.ivalue);
		if (search != null) {
			if (_info.ivalue == m_active_chara_index) {
				m_active_chara_index = -99;
			}
			if(search.IsFullScreenTalk()){
				this.m_full_screen_window.Close ();
			}
			search.RemoveCharacter(_info.time);
		}
		return 1;
	}

	/// <summary>
	/// Only queues the character; UpdateExec removes and destroys it on its next run.
	/// </summary>
	public void RemoveCharacter(ScenarioCharaController remove_chara) {
		if (m_character_list.Count > 0 && remove_chara != null) {
			m_remove_character_list.Add (remove_chara);
		}
	}

	/// <summary>
	/// 背景を初期状態に戻します。
	/// </summary>
	/// <param name="_info">Info.</param>
	public int ClearBg(ScenarioInfo _info){
		m_bg_controller.ClearBg ();
		return 1;
	}

	/// <summary>
	/// 顔アイコンを出します。
	/// </summary>
	/// <param name="_info">Info.</param>
	public int PlayEmo(ScenarioInfo _info) {
		var search = FindCharaObjByIndex (_info.ivalue);
		if (search != null) {
			// The emotion id is carried in the time field and truncated, so 3.0 and 3.7 both give
			// 3.
			search.PlayEmotion((int)_info.time);
		}

		return 1;
	}

	#endregion //real anim

	#region Real Time Control Sound
	/// <summary>
	/// ボイス再生
	/// </summary>
	/// <param name="_info">Info.</param>
	public int PlayVoice(ScenarioInfo _info){
		// The flag chooses a unit voice or an NPC voice, and fvalue is truncated to an int for the
		// extension.
		bool _is_player = _info.flag;
		int _voice_id = _info.ivalue;
		int _extension = (int)_info.fvalue;

		if (_is_player) {
			SoundUtil.PlayUnitVoiceById(_voice_id, _extension, true);
		} else {
			SoundUtil.PlayNpcVoiceById(_voice_id, _extension, true);
		}
		return 1;
	}

	/// <summary>
	/// SE再生
	/// </summary>
	/// <param name="_info">Info.</param>
	public int PlaySE(ScenarioInfo _info){
		GlobalObject.Instance.soundManager.PlaySEById (_info.ivalue, _info.flag, 0f);

		return 1;
	}

	/// <summary>
	/// SE停止
	/// </summary>
	/// <param name="_info">Info.</param>
	public int StopSE(ScenarioInfo _info){
		GlobalObject.Instance.soundManager.StopSEById (_info.ivalue, 0.3f);

		return 1;
	}

	/// <summary>
	/// BGM
	/// </summary>
	/// <param name="_info">Info.</param>
	public int SoundBGM(ScenarioInfo _info){
		// A positive id plays that track at fvalue / 5, for example 2.5 gives 0.5; otherwise the
		// music stops over the given time, or over 1 second when it is 0 or less.
		if (_info.ivalue > 0) {
			GlobalObject.Instance.soundManager.PlayBGM (_info.ivalue, _info.fvalue / 5, 0f);
		} else {
			if (_info.time > 0.0f) {
				GlobalObject.Instance.soundManager.StopBGM(_info.time);
			} else {
				GlobalObject.Instance.soundManager.StopBGM(1f);
			}
		}

		return 1;
	}
	#endregion

	/// <summary>
	/// 画面フェードを行います
	/// </summary>
	/// <param name="_info">Info.</param>
	public int SetFade(ScenarioInfo _info){
		// Text must be "path:colour", with the mask path first; the fade also closes all text
		// windows.
		var split = _info.text.Split (SUB_SPLITTER);
		// The colour is given as a hex number after ":", for example "FF8000" gives 1, 0.5 and 0.
		int color = System.Int32.Parse(split [1],System.Globalization.NumberStyles.HexNumber);
		this.mask.SetScreenMask (split [0], m_ui_camera, new Color (((color >> 16) & 0xFF) / 255f,((color >> 8) & 0xFF) / 255f, (color & 0xFF) / 255f), _info.fvalue);
		ClearAllWindows ();

		return 1;
	}

	/// <summary>
	/// フェード処理を実行（未使用）
	/// </summary>
	/// <param name="_info">Info.</param>
	public int FadeExec(ScenarioInfo _info){
		// A flag of true fades out and hides the buttons when done; false fades in and shows them
		// three Update frames later.
		EventDelegate del = null;
		if (_info.flag) {
			del = new EventDelegate (FadeOutCallback);
		} else {
			del = new EventDelegate (FadeInCallback);
		}
		this.mask.FadeExec (_info.flag, _info.fvalue, del);
		return 1;
	}

	private void FadeOutCallback(){
		ActiveButton (false);
	}

	private void FadeInCallback(){
		// Read by UpdateExec, which shows the buttons when the count reaches 1.
		this.m_button_active_delay = 3;
	}

	/// <summary>
	/// シナリオ終了時にこちらを通して終了処理を行います
	/// </summary>
	/// <param name="_info">Info.</param>
	public int GotoScene(ScenarioInfo _info){
		this.GotoScene (_info.text);
		return 1;
	}

	/// <summary>
	/// シナリオのロードを行います。
	/// </summary>
	/// <param name="_info">Info.</param>
	public int LoadScenario(ScenarioInfo _info){
		this.LoadScenario (_info.text, _info.ivalue);
		return 1;
	}

	/// <summary>
	/// キャラクターが表示される近くに置くか遠くに置くか
	/// </summary>
	/// <returns>The window.</returns>
	/// <param name="_info">Info.</param>
	public int SetWindow(ScenarioInfo _info) {
		// The flag is used by the next LoadImage that finds its character.
		m_reserve_up_view = _info.flag;
		return 1;
	}
	/// <summary>
	/// タイトル表示
	/// </summary>
	/// <returns>The window.</returns>
	/// <param name="_info">Info.</param>
	public int ViewTitle(ScenarioInfo _info) {
		// Text must be "chapter:title:subtitle"; starting the title sets both m_title and m_jit,
		// so the engine waits for a click and then for the End animation.
		var split = _info.text.Split (SUB_SPLITTER);
		this.m_title_chapter.text = split [0];
		this.m_title_capital.text = split [1];
		this.m_title_text.text = split [2];

		this.m_title_anim.gameObject.SetActive (true);
		this.m_title_anim.Play ("Start");
		m_title = true;
		m_jit = true;

		return 1;
	}

	public int SetWait(ScenarioInfo _info) {
		// The split wait ends once CalcWait has counted fvalue seconds down to 0 and the other
		// split conditions are met.
		m_wait = _info.fvalue;
		m_split_wait = true;
		return 1;
	}

	public int PlayBGAnim(ScenarioInfo _info)
	{
		m_bg_controller.PlayAnim (_info.text, _info.time);

		return 1;
	}

	public int StopBGAnim(ScenarioInfo _info)
	{
		m_bg_controller.StopAnim ();
		return 1;
	}

	public int Effect(ScenarioInfo _info)
	{
		// Any text containing "sepia" turns on every sepia effect; any other text turns them all
		// off.
		if (_info.text.Contains ("sepia")) {
			foreach (var item in sepias)
			{
				item.enabled = true;
			}
		} else {
			foreach (var item in sepias)
			{
				item.enabled = false;
			}
		}
		return 1;
	}
	/// <summary>
	/// Closes the windows and resets the reveal, but leaves the backlog as it is.
	/// </summary>
	public int TextAllClear(ScenarioInfo _info)
	{
		ClearAllWindows ();
		this.m_work_text = string.Empty;
		m_text_counter = 0;

		return 1;
	}

	public int SelectImage(ScenarioInfo _info)
	{
		CreateFileSelector (eSelectMode.IMAGE);
		file_select_obj.SetActive (true);

		// Keeps a copy so OpenFile can later fill in the chosen image path and pass it to
		// LoadImage.
		file_select_info = new ScenarioInfo (_info);
		file_select_info.flag = false;

		return 1;
	}
	public int SelectScenario(ScenarioInfo _info)
	{
		CreateFileSelector (eSelectMode.SCENARIO);
		return 1;
	}

	#region リソース再生用メソッド
	/// <summary>
	/// ファイルセレクターを開きます
	/// </summary>
	/// <param name="_mode">Mode.</param>
	public void CreateFileSelector(eSelectMode _mode = eSelectMode.IMAGE){
		// The selector is built only once; select_mode is set only then, so later calls reopen the
		// same buttons in the first mode.
		if (this.file_select_obj == null) {
			this.select_mode = _mode;
			GameObject prefab = Resources.Load<GameObject>("Ui/Scenario/Prefab/CharacterSelect_Debug");
			GameObject parent = m_ui_camera.gameObject;
			this.file_select_obj = GL3UIUtility.CreateInstance(prefab, parent.transform);
			GameObject grid = this.file_select_obj.transform.FindChild("Grid").gameObject;
			GameObject baseObj = this.file_select_obj.transform.FindChild ("Grid/Button1").gameObject;
			List<string> name_list = new List<string> ();
			var file_list = ABLoader.getFileInfo(false);
			List<string> emotion_code = new List<string>();
			switch (_mode) {
			case eSelectMode.IMAGE:
				// Names are gathered from Resources only when ABLoader reports no bundle files;
				// otherwise the list stays empty and no buttons are made.
				if (file_list.mAbFiles.Length > 0) {
				} else {
					Object[] prefabs = Resources.LoadAll("Unit/HeroIllust", typeof(GameObject));
					foreach (var item in prefabs)
					{
						// Only HeroIllust prefabs that are not cut-ins are listed, with the prefix
						// removed, so "HeroIllust012" becomes "012".
						if (item.name.EndsWith("_CutIn")) {
							continue;
						}
						if (!item.name.StartsWith("HeroIllust")) {
							continue;
						}
						name_list.Add(string.Empty + item.name.Replace("HeroIllust", string.Empty));
						emotion_code.Add(string.Empty);
					}
				}
				break;
			case eSelectMode.SCENARIO:
			default:
				if (file_list.mAbFiles.Length > 0) {
					string[] file_path = new string[]{"CannonQuest", "CharacterScenario", "World0001Hard", "World0001Normal"};
				} else {
					Object[] prefabs = Resources.LoadAll("Scenario", typeof(TextAsset));
					foreach (var item in prefabs)
					{
						if (item.name.StartsWith ("debug")) {
							continue;
						}
						if (item.name.StartsWith ("selector")) {
							continue;
						}
					
						string emotion_id = string.Empty;
						emotion_code.Add (emotion_id);
						name_list.Add(string.Empty + item.name);
					}
				}
				break;
			}

			int i = 0;
			GameObject buttonObj = baseObj;
			// The first name reuses the template button and each later one clones it; emotion_code
			// is a parallel list, indexed by the same i.
			foreach (var item in name_list) {
				if (i <= 0) {

				} else {
					buttonObj = Instantiate (baseObj);
				}
				buttonObj.transform.parent = grid.transform;
				buttonObj.transform.localScale = Vector3.one;				//これまで同様、スケールを１に
				buttonObj.transform.localPosition = UnityEngine.Vector3.zero;	//最後にローカルポジションを0に
				var comp = buttonObj.transform.GetComponentInChildren<ResourceSelectButton> ();
				comp.SetViewer (this, emotion_code[i]);
				var lab = buttonObj.transform.GetComponentInChildren<UILabel> ();
				lab.text = item;

				i++;
			}
		}
		this.file_select_obj.SetActive (true);
	}

	/// <summary>
	/// 選択されたファイルを開きます
	/// </summary>
	/// <param name="_str">_str.</param>
	public void OpenFile(string _str){
		switch (select_mode) {
		case eSelectMode.IMAGE:
			// Rebuilds the path from the listed name, so "012" becomes
			// "Unit/HeroIllust/HeroIllust012/HeroIllust012".
			string code = "Unit/HeroIllust/HeroIllust" + _str + "/HeroIllust" +_str;
			this.file_select_info.text = code;
			this.LoadImage (this.file_select_info);
			// During a server request the engine is moved on through the split wait, which can
			// only end after the connection.
			if (this.isConnecting) {
				this.m_split_wait = true;
			} else {
				this.m_engine.GoNext ();
			}
			break;
		case eSelectMode.SCENARIO:
		default:
			this.LoadScenario ("Scenario/"+_str,0);
			break;
		}
		this.file_select_obj.SetActive (false);
	}

	/// <summary>
	/// 選択したタグのリストを保存する（未使用）
	/// </summary>
	/// <param name="_tags">Tags.</param>
	private void SaveSelectInfo(List<string> _tags) {
	}

	/// <summary>
	/// 選択したタグのリストを保存する（未使用）
	/// </summary>
	private List<string> LoadSelectInfo() {
		// Returns a new empty list, so LoadScenario starts with no chosen tags.
		List<string> _tags = null;
		if(_tags == null){
			_tags = new List<string>();
		}
		return _tags;
	}

	#endregion

	public static T Load<T>(string _path) where T : UnityEngine.Object
	{
		T _ob;

		// Splits a path into directory and last name: "Ui/Scenario/Prefab/UserSelectObject" gives
		// "Ui/Scenario/Prefab" and "UserSelectObject", and a single segment "abc" is used as both.
		string[] path = _path.Split('/');

		string dir = path[0];

		for (int i=1; i<path.Length-1;i++)
		{
			dir = dir + "/" + path[i];
		}
		
		_ob = ResourceABLoadList.GetLoadObject<T>( dir, path[ path.Length - 1 ] );
		
		return _ob;
	}

	public static void Close(string _path)
	{
		// Splits the path the same way as Load and unloads that object.
		string[] path = _path.Split('/');
		string dir = path[0];
		for (int i=1; i<path.Length-1;i++)
		{
			dir = dir + "/" + path[i];
		}
		
		ResourceABLoadList.UnloadObject ( dir, path[ path.Length - 1 ] );

	}

	/// <summary>
	/// フルパスを分解して、ディレクトリ名とフォルダ名に戻す
	/// </summary>
	/// <returns><c>true</c>, if path was spliten, <c>false</c> otherwise.</returns>
	/// <param name="text">Text.</param>
	/// <param name="path">Path.</param>
	/// <param name="name">Name.</param>
	private bool SplitPath(string text, out string path, out string name){

		path = string.Empty;
		name = string.Empty;
		if (string.IsNullOrEmpty (text)) {
			return false;
		}

		// Returns false for empty text or text without '/'; "a/b/c" gives path "a/b" and name "c".
		var split = text.Split ('/');
		if (split.Length < 2) {
			return false;
		}

		path = split [0];
		for (int i = 1; i < split.Length - 1; i++) {
			path += "/" + split [i];
		}
		name = split [split.Length - 1];

		return true;
	}

}
