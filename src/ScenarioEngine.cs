/*
 * Runs a parsed scenario as a list of ScenarioInfo commands, sending each to a viewer function
 * chosen by its command number. SetCommand must run first to fill the function table and the error
 * entry. LoadScenario then parses the file, caches images and runs commands from a start index
 * until one of them stops the run. Clicks and next requests only set flags, and Update acts on
 * them in the following frame. A paused run resumes through GoNextCore, and tag jumps go through
 * Select, which moves m_index to the entry after the matching TAG.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScenarioEngine : GMonoBehaviour
{
	/// <summary>
	/// Marks a timer event that has fired; ExecuteTimerEvents removes every entry at or below this
	/// value.
	/// </summary>
	private const float			INVALID_VALUE = -99999.0f;	// 無効値.
	/// <summary>
	/// GoNextCore passes this as the tick so every pending timer event drops below zero and fires
	/// at once.
	/// </summary>
	private const float			TIMER_BANG = 99999.0f;		// 一定時間経過後武器を使わせる.
	private const float			TIMER_START = 0.0f;			// 開始.
	/// <summary>
	/// ExecuteEvent returns this to end the ExecuteEvents loop, which only continues while the
	/// index is above -1.
	/// </summary>
	private const int			EXEC_STOP = -1;				// 実行停止.

	private ScenarioAnalyzer	m_analyzer = null;		// アナライザ.
	private string				m_path = null;			// シナリオ保存場所.

	private List<TimeEvent>		m_timer_events = null;	// タイマイベント.

	private ScenarioInfo		m_info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.SET_TEXT, null);	// シナリオ情報.
	private List<ScenarioInfo>	m_infos = new List<ScenarioInfo>();			// 実行情報.
	private List<ScenarioInfo>	m_infos_error = new List<ScenarioInfo>();	// エラー情報.
	/// <summary>
	/// ExecuteEvent advances this by the value each command function returns.
	/// </summary>
	private int					m_index = 0;		// シナリオ実行位置.
	private int					m_start_index = 0;	// 開始ポジション保存.

	private float				m_text_speed = 1.0f;	// テキスト速度.

	private bool				m_pause = false;	// 一時停止.

	private ScenarioViewer		sv = null;			// ビュワーへの参照.
	private bool				m_on_click = false;	// クリックされたのか.
	private bool				m_go_next = false;	// 強制的に進めるのか.

	/// <summary>
	/// Indexed by (int)eCommand, so entries must be added in enum order; SetCommand adds one for
	/// each command below COMMAND_END.
	/// </summary>
	private List<ScenarioInfo.Func> func = new List<ScenarioInfo.Func>();	// 実行する関数群.

	/// <summary>
	/// Lets ExecuteEvent clear all text once a page change is followed by anything other than more
	/// text.
	/// </summary>
	private ScenarioInfo.eCommand m_pre_command = ScenarioInfo.eCommand.INVALID;

	/// <summary>
	/// 時間付きイベント.
	/// </summary>
	protected class TimeEvent
	{
		public float time;				// 時間.
		public ScenarioInfo info;		// 実行コマンド.
	}

	/// <summary>
	/// 起動処理.
	/// </summary>
	private void Awake()
	{
		Debug.Log("Scenario Engine Awake");
		this.m_analyzer = new ScenarioAnalyzer();
	}

	/// <summary> 開始処理. </summary>
	private void Start()
	{
		Debug.Log("Scenario Engine Start");
	}

	/// <summary>
	/// 更新処理.
	/// </summary>
	private void Update()
	{
		float tick_time = Time.deltaTime;

		ExecuteTimerEvents(tick_time);

		// A next request takes priority over a click in the same frame; the click flag then stays
		// set and is handled in a later frame.
		if(this.m_go_next) {
			this.GoNextCore();
			this.m_go_next = false;
		} else if(this.m_on_click) {
			this.sv.OnClick();
			this.m_on_click = false;
		}
	}

	/// <summary> クリック処理. </summary>
	public void OnClick()
	{
		this.m_on_click = true;
	}

	/// <summary> シナリオコマンド分岐. </summary>
	private int ExecuteEvent(ScenarioInfo _info)
	{
		// コマンドを実行.
		if(this.m_pre_command == ScenarioInfo.eCommand.PAGE_CHANGE && _info.command != ScenarioInfo.eCommand.SET_TEXT) {
			func[(int)ScenarioInfo.eCommand.TEXT_ALL_CLEAR](null);
		}

		// The function's return value is the step: DummyFunc returns 1, so an unset command moves
		// on to the next entry. For a PAUSE at index 3 that returns 1, m_index becomes 4, and the
		// run later resumes there.
		this.m_index += this.func[(int)_info.command](_info);
		int next_index = this.m_index;

		switch(_info.command) {
		case ScenarioInfo.eCommand.PAUSE:			//　ポーズ.
		case ScenarioInfo.eCommand.SPLITTER:		//　スプリッタ.
		case ScenarioInfo.eCommand.PAGE_CHANGE:		//　ページ変更.
		case ScenarioInfo.eCommand.SELECTABLE:		//　選択可能.
		case ScenarioInfo.eCommand.NAME_ENTRY:		//　名前入力.
		case ScenarioInfo.eCommand.IMAGE_SELECT:	//　画像選択.
		case ScenarioInfo.eCommand.SCENARIO_SELECT:	//　シナリオ選択.
		case ScenarioInfo.eCommand.VIEW_TITLE:		//　タイトル.
		case ScenarioInfo.eCommand.WAIT_TIME:		//　Wait.
			// 停止.
			this.m_pause = true;
			// Stopping commands leave m_index past themselves and return EXEC_STOP, so
			// ExecuteEvents ends and GoNextCore later resumes from m_index.
			next_index = EXEC_STOP;
			break;
		case ScenarioInfo.eCommand.JUMP_POINT:		//　ジャンプポイント.
			// ジャンプ.
			this.Select(_info.text, false);
			// With _exec false, Select only moves m_index to the entry after the tag and clears
			// the pause, so the loop continues from there; for an unknown tag, m_index keeps the
			// step just taken.
			next_index = this.m_index;
			break;
		}

		this.m_pre_command = _info.command;

		return next_index;
	}

	/// <summary> 強制実行. </summary>
	private void ForceExecuteEvent(ScenarioInfo _info)
	{
		// コマンドを実行.
		this.func[(int)_info.command](_info);

		// Unlike ExecuteEvent, this ignores the return value and changes neither m_index nor
		// m_pre_command; NAME_ENTRY and VIEW_TITLE do not pause here.
		switch(_info.command) {
		case ScenarioInfo.eCommand.PAUSE:          //　ポーズ.
		case ScenarioInfo.eCommand.SPLITTER:       //　スプリッタ.
		case ScenarioInfo.eCommand.PAGE_CHANGE:    //　ページ変更.
		case ScenarioInfo.eCommand.SELECTABLE:     //　選択可能.
		case ScenarioInfo.eCommand.IMAGE_SELECT:   //　画像選択.
		case ScenarioInfo.eCommand.SCENARIO_SELECT://　シナリオ選択.
		case ScenarioInfo.eCommand.WAIT_TIME:      //　Wait.
			// 停止.
			this.m_pause = true;
			break;
		case ScenarioInfo.eCommand.JUMP_POINT:     //　ジャンプポイント.
			// ジャンプ.
			this.Select(_info.text, false);
			break;
		}
	}

	/// <summary> シナリオイベント実行. </summary>
	private int ExecuteEvents(int _index, List<ScenarioInfo> _infos = null)
	{
		if(_infos == null) {
			_infos = this.m_infos;
		}

		// Each pass runs the entry at _index and takes the returned index as the next one,
		// stopping on EXEC_STOP.
		for(; _index > -1; _index = this.ExecuteEvent(_infos[_index])) {
			this.m_index = _index;
			// Bounds are checked against the list being executed.
			if(_infos.Count <= _index) {
				break;
			}
		}

		// Returns m_index rather than _index, so a stop yields the position after the stopping
		// command, not -1.
		return this.m_index;
	}

	/// <summary> タイマイベント実行処理. </summary>
	private void ExecuteTimerEvents(float _tick_time)
	{
		if(this.m_timer_events == null) {
			return;
		}

		int idx = 0;
		// Fired entries are only marked here; removing them inside the foreach would break the
		// enumeration, so RemoveAll runs after it.
		foreach(TimeEvent time_event in this.m_timer_events) {
			if(time_event == null) {
				continue;
			}

			// Each entry counts down by the frame's delta; a timer set to 2.0 fires on the first
			// frame that takes it below zero.
			time_event.time -= _tick_time;
			
			if(time_event.time < 0.0f) {
				this.ExecuteTimerEvent(idx);
				time_event.time = INVALID_VALUE;
			}

			++idx;
		}

		// 使った分は削除.
		this.m_timer_events.RemoveAll((time_event) => time_event.time <= INVALID_VALUE);
	}

	/// <summary> タイマイベント実行. </summary>
	private void ExecuteTimerEvent(int _index)
	{
		// Stores the fired info in m_info before dispatching it; the return value is ignored, so
		// timers never move m_index.
		m_info = m_timer_events[_index].info;
		this.func[(int)m_info.command](m_info);
	}

	/// <summary> 未設定コマンド用のダミー関数. </summary>
	private int DummyFunc(ScenarioInfo _info)
	{
		return 1;
	}

	/// <summary> エラー表示処理. </summary>
	private void Error(string _str)
	{
		// エラー表示.
		Debug.LogWarning(_str);
		// Needs SetCommand to have run first, because SetCommand adds the only entry of
		// m_infos_error.
		this.m_infos_error[0].text = System.Environment.NewLine + _str + System.Environment.NewLine;
		// Runs the error list from index 0 through the same loop, which writes this.m_index as it
		// goes.
		this.ExecuteEvents(0, m_infos_error);
	}

	/// <summary> 実行クラス設定処理. </summary>
	public void SetCommand(ScenarioViewer _sv, ScenarioInfo.CommandDict _dict)
	{
		this.sv = _sv;

		// 関数設定.
		for (int i = 0; i < (int)ScenarioInfo.eCommand.COMMAND_END; ++i) {
			// A command missing from _dict.dict, or a null dict, throws on lookup; the catch puts
			// DummyFunc in that slot so the table keeps one entry per enum value.
			try {
				func.Add(_dict.dict[(ScenarioInfo.eCommand)i]);
			}
			catch (Exception) {
				func.Add(DummyFunc);
			}
		}

		this.m_infos_error.Add(new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.SET_TEXT, System.Environment.NewLine + "Error" + System.Environment.NewLine, false, 0));

	}

	/// <summary> シナリオロード処理. </summary>
	public void LoadScenario(string _path, int _index = 0)
	{
		this.m_index = this.m_start_index = _index;

		// The file is analysed again only when the path changes; reloading the same path reuses
		// m_infos and only resets the start index.
		if(this.m_path == null || this.m_path.CompareTo(_path) != 0) {
			this.m_path = _path;
			// ForceExecuteEvent is handed to the analyzer as its callback.
			this.m_infos = this.m_analyzer.ScenarioAnalyze(
				this.m_path, this.ForceExecuteEvent);
		}

		// sv must already be set by SetCommand, since the next calls go straight to it.
		this.CharacterImageCache();
		this.sv.ScenarioStart();
		this.sv.EnableUpdate();
		this.ExecuteEvents(this.m_start_index);
	}

	/// <summary> Cacheするもの. </summary>
	private void CharacterImageCache()
	{
		//シナリオで利用する画像をすべてキャッシュに格納
		if(this.m_infos != null)
		{
			foreach(ScenarioInfo info in this.m_infos)
			{
				if(info.command == ScenarioInfo.eCommand.LOAD_IMAGE)
				{
					ScenarioViewer.Load<GameObject>(info.text);
				}
			}
		}
	}

	/// <summary> 外部から次へ促す関数（ボタンタップ） </summary>
	public void GoNext()
	{
		this.m_go_next = true;
	}

	/// <summary> 外部から次へ促す関数（オートプレイ） </summary>
	public void GoNextCore()
	{
		// When paused, this clears the pause and resumes from m_index. When not paused, it fires
		// all pending timers at once through TIMER_BANG and sets the pause, so the next request
		// resumes the run.
		if(this.m_pause) {
			this.m_pause = false;
			this.m_index = this.ExecuteEvents(this.m_index);
		} else {
			this.ExecuteTimerEvents(TIMER_BANG);
			this.m_pause = true;
		}
	}

	/// <summary> 特定の場所に移動 </summary>
	public void Select(string _str, bool _exec = true)
	{
		int i = 0;
		bool found = false;
		foreach(ScenarioInfo item in m_infos)
		{
			// i is incremented before the tests, so when the loop breaks, i is the index after the
			// matching TAG; a tag at index 5 gives 6.
			i++;

			if(item.command != ScenarioInfo.eCommand.TAG) {
				continue;
			}
			if (item.text.CompareTo(_str) == 0) {
				found = true;
				break;
			}

		}

		// An unknown tag leaves found false, so the call returns without moving or unpausing.
		if(!found)
		{
			return;
		}

		this.m_pause = false;
		this.m_index = i;
		// With _exec false, the caller's own loop continues from the new m_index.
		if (_exec) {
			this.m_index = this.ExecuteEvents(this.m_index);
		}
	}
}
