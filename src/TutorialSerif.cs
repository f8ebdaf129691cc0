/*
 * Plays a sequence of tutorial lines loaded by key and number, typing each one out character by
 * character through a small state machine. Setup (advance by tap) or SetupAutoNext (advance by
 * timer, optionally closing at the end) loads the lines, voice ids, speaker name and icon, then
 * enters TEXT. Run must be called each frame to drive the machine. TEXT reveals text until the
 * line is complete, WAIT shows the next marker and waits for a tap or the timer, and FINISH leaves
 * the panel shown or hidden per the setup flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TutorialSerif : GMonoBehaviour {

	private enum eState{
		IDLE,
		TEXT,
		WAIT,
		FINISH,
	}

	/// <summary>
	/// TAP_NEXT advances on Tap. AUTO_NEXT advances on a timer and stays waiting after the last
	/// line. AUTO_NEXT_CLOSE advances on a timer and enters FINISH after the last line.
	/// </summary>
	private enum eMode{
		TAP_NEXT,
		AUTO_NEXT,
		AUTO_NEXT_CLOSE,
	}

	private const string USERNAMECOLOR = "[4169F1]";		//[4169F1] ロイヤルブルー


    private const string PREFAB_PATH = "Ui/Tutorial/Prefab/TutorialSerif";

	[SerializeField] private UILabel	m_scenario_label;
	[SerializeField] private UILabel	m_scenario_label_dummy;
	[SerializeField] private GameObject	m_next_obj;
	private UISprite				m_chara_sprite;
	[SerializeField] private UILabel	m_chara_name_label;
	[SerializeField] private BoxCollider	m_collider;
	[SerializeField] private GameObject m_mask;

	private StateMachine<eState>	m_state_machine;

	private eMode	m_mode;
	/// <summary>
	/// The serif index selects the current line in both lists; the text index counts the visible
	/// characters revealed so far.
	/// </summary>
	private int		m_serif_index;
	private int		m_text_index;
	private List<string> m_serif_list = new List<string>();
	private List<int> m_voice_list = new List<int>();

	private float			m_timer;
	/// <summary>
	/// Set by Tap. In TEXT it shows the whole line at once, and in WAIT under TAP_NEXT it advances
	/// to the next line.
	/// </summary>
	private bool			m_on_tap;
	/// <summary>
	/// Characters revealed per second, so 12 characters show after 0.5 s.
	/// </summary>
	private float 	TEXT_SPEED = 24f;

	private float	m_auto_next_time;
	private float	m_rest_view_time;
	/// <summary>
	/// Remaining time during which Tap is ignored. It counts down only in WAIT, so taps during
	/// typing are dropped for the whole lock.
	/// </summary>
	private float	m_lock_time;

	private bool	m_finish_active_flag;

	private GameObject m_target_transform;

	public GameObject targetTransform {
		get {
			// The child named Transform holds the visible panel; it is looked up once and cached.
			if( m_target_transform == null ){
				m_target_transform = transform.Find( "Transform" ).gameObject;
			}
			return m_target_transform;
		}
	}

	private UISprite charaSprite {
		get {
			if( m_chara_sprite == null ){
				m_chara_sprite = targetTransform.transform.Find("Character").GetComponent<UISprite>();
			}
			return m_chara_sprite;
		}
	}

	// ステートマシンの作成
	StateMachine<eState> stateMachine
	{
		get
		{
			// Built on first use in IDLE. TEXT, WAIT and FINISH also register enter callbacks that
			// reset per-state values.
			if (m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>( eState.IDLE );
				m_state_machine.Add(eState.IDLE, StateIdleUpdate);
				m_state_machine.Add(eState.TEXT, StateTextUpdate, null, null, StateTextEnter);
				m_state_machine.Add(eState.WAIT, StateWaitUpdate, null, null, StateWaitEnter);
				m_state_machine.Add(eState.FINISH, StateFinishUpdate, null, null, StateFinishEnter);
			}
			
			return m_state_machine;
		}
	}

	//============================================================
	//プロパティ
	//============================================================
	public bool tap { get{return m_on_tap;} set{m_on_tap = value;}}

	//============================================================
	//ステートごとの処理
	//============================================================
	//正常
	private void StateIdleUpdate(){

	}

	private void StateTextUpdate(){

		// Unless a tap skipped the typing, the visible prefix grows with elapsed time, while the
		// dummy label always gets the full line. Once the drawn text equals the full line,
		// including after a tap, the machine moves to WAIT.
		string draw_text = m_serif_list[m_serif_index];

		// テキストスキップスイッチ
		if( m_on_tap == false ){
			m_timer += Time.deltaTime;
				
			m_text_index = (int)(m_timer * TEXT_SPEED );
			draw_text = GetTextString(m_serif_list[m_serif_index], m_text_index);
		}

		m_scenario_label.text = "[000000]" + draw_text + "[-]";
		m_scenario_label_dummy.text = m_serif_list[m_serif_index];
		
		if( draw_text == m_serif_list[m_serif_index] )
		{
			stateMachine.ChangeState(eState.WAIT, false);
		}
	}

	//テキストステートの初期化
	private void StateTextEnter(){
		// パラメータのリセット
		m_text_index = 0;
		m_timer = 0.0f;

		// 次必須のマークをオフ
		m_next_obj.SetActive( false );

		// 時間短縮フラグOFF
		m_on_tap = false;

		// 最初から表示
		targetTransform.SetActive( true );


		// ボイスを鳴らす
		int voiceId = m_voice_list[m_serif_index];
		// Only positive voice ids play, and any voice still sounding is stopped first.
		if( 0 < voiceId ){
			GlobalObject.Instance.soundManager.StopAllVoice( 0.0f );
			SoundUtil.PlayNpcVoiceById( 500, voiceId );
		}
	}

	private void StateWaitUpdate(){
		m_lock_time = Mathf.Max( 0.0f, m_lock_time - Time.deltaTime );

		switch( m_mode ){
		case eMode.TAP_NEXT:
			if( m_on_tap == true )
			{
				m_serif_index++;
				// Past the last line, TAP_NEXT moves to FINISH; otherwise it types the next line.
				if( m_serif_list.Count <= m_serif_index )
				{
					stateMachine.ChangeState(eState.FINISH, false);
				}
				else
				{
					stateMachine.ChangeState(eState.TEXT, false);
				}
			}
			break;

		case eMode.AUTO_NEXT:
			m_rest_view_time -= Time.deltaTime;
			if( m_rest_view_time <= 0.0f ){
				m_serif_index++;
				if( m_serif_list.Count <= m_serif_index ){
					// 最後のセリフの後はそのまま待機
				}else{
					stateMachine.ChangeState(eState.TEXT, false);
				}
			}
			break;

		case eMode.AUTO_NEXT_CLOSE:
			m_rest_view_time -= Time.deltaTime;
			if( m_rest_view_time <= 0.0f ){
				m_serif_index++;
				if( m_serif_list.Count <= m_serif_index ){
					stateMachine.ChangeState(eState.FINISH, false);
				}else{
					stateMachine.ChangeState(eState.TEXT, false);
				}
			}
			break;
		}
	}

	private void StateWaitEnter(){
		// 次必須のマークを表示
		m_next_obj.SetActive( true );

		// 時間短縮フラグOFF
		m_on_tap = false;

		// 自動送りのターンは表示時間を設定
		m_rest_view_time = m_auto_next_time;
	}

	private void StateFinishUpdate(){
	}

	private void StateFinishEnter(){
		// FINISH hides the panel unless the setup call passed _active_flag as true.
		targetTransform.SetActive( m_finish_active_flag );
	}

	//============================================================
	//内部メソッド
	//============================================================
	private bool SetSerifParam(string _key, int _number, float _pos_y = 0.0f ){
		// オブジェクトの位置調整
		targetTransform.transform.localPosition = new Vector3(0.0f, _pos_y, 0.0f);

		//チュートリアルのテキスト読み込み
		s_tutorial_text.Record[] data = TutorialTextLoader.GetTextDatasByKeyAndNum(_key, _number);

		// With no records, the tutorial manager is told to end with an error and the caller stops
		// its setup.
		if( data.Length == 0 ){
			// テキストがなければエラー終了
			UITutorialManager.Instance.ErrorEnd();
			return false;
		}

		m_serif_index = 0;//現在のセリフindex

		m_serif_list = new List<string>();
		m_voice_list = new List<int>();
		//1文ずつ改行コード変換
		foreach(s_tutorial_text.Record _d in data){
			// Each record's text has its trailing whitespace removed, literal backslash-n pairs
			// turned into newlines and its tags expanded. The name label and icon are set per
			// record, so the last record's speaker is the one shown.
			m_serif_list.Add(ReplaceColorCode(_d.text.TrimEnd().Replace(@"\n", "\n"), ServerCache.cacheUserData.nickname));
			m_voice_list.Add(_d.voice);
			m_chara_name_label.text = _d.chara_name;
			SetCharacter(_d.chara_sprite);
		}

		return true;
	}

	// 指定の文字数までのストリングを取得する
	// 文字数等はテキストににくっついてくる色コードを除外した値
	private string GetTextString( string _allText, int _textIndex ){

		// i counts visible characters while i_text walks the raw string. A whole code is skipped
		// without counting, either eight characters (bracket, six hex digits, bracket) or the
		// three-character [-], so a cut never splits a tag. For "[ff0000]ab" with index 1, the
		// result is "[ff0000]a".
		int i_text = 0;							// カウント用文字

		for (int i = 0; i < _textIndex; i++){
			if (_allText.Length <= i_text){
				break;
			} else {
				string t_text = _allText.Substring(i_text, 1);

				// 特殊文字開始コード"["
				if ( t_text == "[" ){

					// 色変更の終了
					if (_allText.Length > (i_text + 7) && _allText.Substring(i_text + 7, 1) == "]" && CheckColorCode(_allText.Substring(i_text + 1, 6))){
						i_text += 8;	//色コードの文字数
						i--;						//色コードは文字数に含めない
						continue;
					}

					// サイズ・フラグ変更の終了
					else if (_allText.Length > (i_text + 1) && _allText.Substring(i_text + 1, 1) == "-" && _allText.Substring(i_text + 2, 1) == "]"){
						i_text += 3;	//コードの文字数
						i--;						//コードは文字数に含めない
						continue;
					}
				}
			}

			i_text += 1;
		}

		// The loop stops at the end of the string, so an index past the visible length returns the
		// whole line, which StateTextUpdate uses to detect completion.
		return _allText.Substring(0, i_text);
	}

	// カラーコードとして使える文字だけで構成されているか確認する
	private bool CheckColorCode( string _str ){
		string[] use_color = {
			"0",
			"1",
			"2",
			"3",
			"4",
			"5",
			"6",
			"7",
			"8",
			"9",
			"A",
			"B",
			"C",
			"D",
			"E",
			"F"
		};
		// Each of the six characters, uppercased, must be a hexadecimal digit.
		for( int i = 0; i < 6; ++i ){
			string t_chr = _str.Substring( i, 1 );

			// 使われているかチェック
			if( Array.IndexOf( use_color, t_chr.ToUpper() ) < 0){
				return false;
			}
		}
		return true;
	}

	// キャラクター画像の設定
	private void SetCharacter( int _chara_id ){
		// キャラクターアイコン
		string chara_atlas_path = "IconUnit/Npc/NAtlas/NpcIcon" + _chara_id.ToString("D4");
		string chara_sprite = "NpcIcon" + _chara_id.ToString("D4");
		var atlas = ResourceABLoadList.GetLoadObject<UIAtlas>(chara_atlas_path, chara_sprite);

		if (atlas != null)
		{
			charaSprite.spriteName = chara_sprite;
			charaSprite.atlas = atlas;
		}
	}

	// 文字色変更コードを入れる
	public static string ReplaceColorCode(string _serif, string _username){
		// A null or empty nickname falls back to the common text DefaultName. The [username] tag
		// becomes the nickname in USERNAMECOLOR, followed by the same color tag the labels are
		// wrapped in. The [red], [blue] and [green] tags become six-digit color tags, which
		// GetTextString then skips.
		if( _username == null || _username.Length <= 0 ){
			_username = StaticTextLoader.GetCommonTextByKey("DefaultName");
		}

		// ユーザー名色
		_serif = _serif.Replace("[username]", USERNAMECOLOR + _username + "[000000]");

		// 文字色
		_serif = _serif.Replace("[red]", "[ff0000]");
		_serif = _serif.Replace("[blue]", "[0000ff]");
		_serif = _serif.Replace("[green]", "[00aa00]");

		return _serif;
	}

	//============================================================
	//プロパティ
	//============================================================
	public bool isReady { get { return stateMachine.stateCur == eState.IDLE; } }
	public bool isFinish { get { return stateMachine.stateCur == eState.FINISH; } }

	//============================================================
	//外部メソッド
	//============================================================
	public void Tap(){
		// Taps during the lock time are dropped, not queued.
		if( m_lock_time > 0.0f ){
			return;
		}
		m_on_tap = true;
	}

	public void Setup( string _key, int _number, float _pos_y = 0.0f, float _lock_time = 0.0f, bool _active_flag = false ){

		m_lock_time = _lock_time;

		m_mode = eMode.TAP_NEXT;

		// Colliderを有効にする
		m_collider.enabled = true;

		// On a load failure, the lock, mode and collider settings above remain in place. Setup
		// moves through IDLE into TEXT with ChangeStateImmediate, while SetupAutoNext uses
		// ChangeState.
		bool success = SetSerifParam(_key, _number, _pos_y);

		if( success == false ){
			return;
		}


		//ステートを初期化
		stateMachine.ChangeStateImmediate(eState.IDLE);

		// 最後の表示
		m_finish_active_flag = _active_flag;

		//注視点強調が表示されているならマスクはしない
		if(!UITutorialManager.activeTutorialController.tutorialAttention.gameObject.activeSelf)ActiveMask(true);

		// 最後にテキストステートで起動
		stateMachine.ChangeStateImmediate(eState.TEXT);
	}

	/// <summary>
	/// The collider is disabled so taps cannot advance the lines; advancing comes from the _time
	/// seconds that WAIT counts down. Unlike Setup, the finish flag here is set after the state
	/// change is requested.
	/// </summary>
	public void SetupAutoNext( string _key, int _number, float _time, bool _auto_close, float _pos_y = 0.0f, bool _active_flag = false ){

		// ロックなし
		m_lock_time = 0.0f;

		// モード
		m_mode = (_auto_close) ? eMode.AUTO_NEXT_CLOSE : eMode.AUTO_NEXT;

		// Colliderはカットする
		m_collider.enabled = false;

		// 状態の表示時間
		m_auto_next_time = _time;

		bool success = SetSerifParam(_key, _number, _pos_y);

		if( success == false ){
			return;
		}

		// テキストステートから開始
		stateMachine.ChangeState(eState.TEXT, false);

		// 最後の表示
		m_finish_active_flag = _active_flag;

		if(!UITutorialManager.activeTutorialController.tutorialAttention.gameObject.activeSelf)ActiveMask(true);
	}

	public void Run(){
		// Nothing advances unless the owner calls Run every frame.
		stateMachine.ExecUpdate();
	}

	public void Clear(){
		// Clear requests FINISH, whose enter step shows or hides the panel per the finish flag.
		stateMachine.ChangeState(eState.FINISH, false);
	}

	private void Init(){
	}



	// マスクの表示切替
	public void ActiveMask(bool _is_mask){
		// タウン及びバトル、シーケンスでは実行しない

		if(BattleTutorialManager.activeTutorialController == null && UITutorialManager.UseMask()
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_DESC2 
        && UITutorialManager.currentTutorialFlag != Tutorial.eFlags.BATTLE_CHANGE_AIR
        && UITutorialManager.currentTutorialFlag != Tutorial.eFlags.CANNON_CIRCLE 
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_MATERIALSHOP
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_RESTAURANT
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_GOODS
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_WORKSHOP
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_CAMERA
		&& UITutorialManager.currentTutorialFlag != Tutorial.eFlags.TOWN_FORTUNE
		){
			// The mask follows _is_mask only outside battle tutorials, only when UseMask allows
			// it, and only when the current flag is none of the listed town and battle steps;
			// otherwise it is forced off.
			m_mask.SetActive(_is_mask);
		}else{
			m_mask.SetActive(false);
		}
	}

	public static TutorialSerif Load ( Transform _parent ){

		GameObject prefab = GL3UIUtility.LoadPrefab( PREFAB_PATH, _parent );

		TutorialSerif tutorialSerif = prefab.GetComponent<TutorialSerif>();
		// Init is called right after the prefab loads and does nothing.
		tutorialSerif.Init();

		return tutorialSerif;
	}
}
