using UnityEngine;
using System;
using System.Collections.Generic;

public class ScenarioInfo {

	public const int MAX_CHARS = 5;			// 最大キャラクタ数.
	public const int MAX_SELECTOR = 4;		// 最大選択肢数.

	/// <summary> 実行する関数の形式. </summary>
	public delegate int	Func(ScenarioInfo _info);

	/// <summary> コマンドのインデックス. </summary>
	public enum eCommand {
		INVALID = -1,				// 無効値.
		SET_TEXT,					// テキスト設定.
		PAUSE,						// ポーズ.
		SPLITTER,					// スプリッタ.
		PAGE_CHANGE,				// ページ変更.
		SELECTABLE,					// 選択可能.
		JUMP_POINT,					// ジャンプポイント.
		TAG,						// タグ.
		PREFIX,						// プレフィックス.
		LOAD_IMAGE,					// 画像ロード.
		MOVE_ANIMATON,				// 移動アニメーション.
		CLEAR_IMAGE,				// ビジュアル解放.
		TEXT_ALL_CLEAR,				// テキスト全クリア.
		CLEAR_BG,					// 背景クリア.
		PLAY_SE,					// SE再生.
		STOP_SE,					// SE停止.
		SOUND_BGM,					// BGM変更.
		SET_CHAR,					// キャラクタ設定.
		SET_CHAR_SE,				// キャラクタ音声設定.
		SET_FADE,					// フェード設定.
		FADE_EXEC,					// フェード実行.
		CHANGE_SCENE,				// シーン遷移.
		CHANGE_SCENARIO,			// シナリオ遷移.
		SET_WINDOW,					// ウィンドウ設定.
		VIEW_TITLE,					// タイトル表示.
		WAIT_TIME,					// 一時停止.
		PLAY_BG_ANIM,				// 背景アニメ再生.
		STOP_BG_ANIM,				// 背景アニメ停止.
		EFFECT,						// エフェクト.
		CHAR_SHAKE,					// キャラ画像振動.
		PLAY_EMO,					// 感情アニメ再生.
		LOAD_BG,					// 背景ロード.
		RESERVE_CLOSE_WINDOW,		// Windowの削除（Time reserve）.
		PLAY_ANIM,					// アニメ再生.
		STOP_ANIM,					// アニメ停止.
		NAME_ENTRY,					// 名前入力.
		PLAY_VOICE,					// ボイス再生.
		IMAGE_SELECT,				// 画像選択.
		SCENARIO_SELECT,			// シナリオ選択（カード回収）.

		COMMAND_END,
	};

	/// <summary> データクラス. </summary>
	public float			time;		// 実行時間.
	public eCommand			command;	// コマンド.
	public string			text;		// テキスト情報.
	public bool				flag;		// 特定用のオン・オフ情報。追加情報をもたせるかは２つ目のプロパティ次第.
	public Vector3			pos;		// 位置.
	public int				ivalue;		// 整数値.
	public float			fvalue;		// 実数値.

	/// <summary> 関数対応クラス. </summary>
	/// <remarks>
	/// 基本的には、文章表示、一時停止、遷移等の
	/// メニュー上で選択するものと判断してよい
	/// </remarks>
	public interface IScenarioViewer {
		int	SetText(ScenarioInfo _info);		//  0.文章（phrase）
		int	Pause(ScenarioInfo _info);			//  1.一時停止（pause）
		int Splitter(ScenarioInfo _info);		//  2.Splitter（splitter）
		int PageChange(ScenarioInfo _info);		//  3.ページ変更（page_change）
		int ShowSelect(ScenarioInfo _info);		//  4.選択選択肢（selectable）
		int Jump(ScenarioInfo _info);			//  5.ジャンプポイント.
		int Tag(ScenarioInfo _info);			//  6.タグ.
		int Prefix(ScenarioInfo _info);			//  7.プレフィックス.
		int LoadImage(ScenarioInfo _info);		//  8.画像ロード.
		int MoveImage(ScenarioInfo _info);		//  9.	移動アニメーション.
		int ClearImage(ScenarioInfo _info);		// 10.ビジュアル解放.
		int ClearBg(ScenarioInfo _info);		// 11.背景クリア.
		int PlaySE(ScenarioInfo _info);			// 12.SE再生.
		int StopSE(ScenarioInfo _info);			// 13.SE停止.
		int SoundBGM(ScenarioInfo _info);		// 14.BGM変更.
		int SetTalker(ScenarioInfo _info);		// 15.キャラクタ設定.
		int SetTalkSE(ScenarioInfo _info);		// 16.キャラクタ音声設定.
		int SetFade(ScenarioInfo _info);		// 17.フェード設定.
		int FadeExec(ScenarioInfo _info);		// 18.フェード実行.
		int GotoScene(ScenarioInfo _info);		// 19.シーン遷移.
		int LoadScenario(ScenarioInfo _info);	// 20.シナリオ遷移.
		int SetWindow(ScenarioInfo _info);		// 21.ウィンドウ設定.
		int ViewTitle(ScenarioInfo _info);		// 22.タイトル表示.
		int SetWait(ScenarioInfo _info);		// 23.一時停止.
		int PlayBGAnim(ScenarioInfo _info);		// 24.背景アニメ再生.
		int StopBGAnim(ScenarioInfo _info);		// 25.背景アニメ停止.
		int Effect(ScenarioInfo _info);			// 26.エフェクト.
		int PlayEmo(ScenarioInfo _info);		// 27.感情アニメ再生.
		int LoadBG(ScenarioInfo _info);			// 28.背景ロード.
		int TextAllClear(ScenarioInfo _info);	// 29.テキスト全体クリア（text_all_clear）
		int PlayAnim(ScenarioInfo _info);		// 30.アニメ再生.
		int StopAnim(ScenarioInfo _info);		// 31.アニメ停止.
		int NameEntry(ScenarioInfo _info);		// 32.名前入力.
		int PlayVoice(ScenarioInfo _info);		// 33.ボイス再生.
		int SelectImage(ScenarioInfo _info);	// 34.画像選択.
		int SelectScenario(ScenarioInfo _info);	// 35.シナリオ選択.
	}

	/// <summary> 実行するコマンドの対応表クラス. </summary>
	public class CommandDict {
		/// <summary>
		/// Stays null until SetCommand is called.
		/// </summary>
		public Dictionary<eCommand, Func> dict = null;

		public CommandDict()
		{
		}

		/// <summary> コマンドの設定処理. </summary>
		public void SetCommand(IScenarioViewer _viewer)
		{
			// Filled only once; later calls with another viewer keep the first viewer's methods.
			if(this.dict != null) {
				return;
			}

			this.dict = new Dictionary<eCommand, Func>();

			this.dict[eCommand.SET_TEXT] =				_viewer.SetText;		//  0.文章（phrase）
			this.dict[eCommand.PAUSE] =					_viewer.Pause;			//  1.一時停止（pause）
			this.dict[eCommand.SPLITTER] =				_viewer.Splitter;		//  2.Splitter（splitter）
			this.dict[eCommand.PAGE_CHANGE] =			_viewer.PageChange;		//  3.ページ変更（page_change）
			this.dict[eCommand.SELECTABLE] =			_viewer.ShowSelect;		//  4.選択選択肢（selectable）
			this.dict[eCommand.JUMP_POINT] =			_viewer.Jump;			//  5.ジャンプポイント.
			this.dict[eCommand.TAG] =					_viewer.Tag;			//  6.タグ.
			this.dict[eCommand.PREFIX] =				_viewer.Prefix;			//  7.プレフィックス.
			this.dict[eCommand.LOAD_IMAGE] =			_viewer.LoadImage;		//  8.画像ロード.
			this.dict[eCommand.MOVE_ANIMATON] =			_viewer.MoveImage;		//  9.	移動アニメーション.
			this.dict[eCommand.CLEAR_IMAGE] =			_viewer.ClearImage;		// 10.ビジュアル解放.
			this.dict[eCommand.CLEAR_BG] =				_viewer.ClearBg;		// 11.背景クリア.
			this.dict[eCommand.PLAY_SE] =				_viewer.PlaySE;			// 12.SE再生.
			this.dict[eCommand.STOP_SE] =				_viewer.StopSE;			// 13.SE停止.
			this.dict[eCommand.SOUND_BGM] =				_viewer.SoundBGM;		// 14.BGM変更.
			this.dict[eCommand.SET_CHAR] =				_viewer.SetTalker;		// 15.キャラクタ設定.
			this.dict[eCommand.SET_CHAR_SE] =			_viewer.SetTalkSE;		// 16.キャラクタ音声設定.
			this.dict[eCommand.SET_FADE] =				_viewer.SetFade;		// 17.フェード設定.
			this.dict[eCommand.FADE_EXEC] =				_viewer.FadeExec;		// 18.フェード実行.
			this.dict[eCommand.CHANGE_SCENE] =			_viewer.GotoScene;		// 19.シーン遷移.
			this.dict[eCommand.CHANGE_SCENARIO] =		_viewer.LoadScenario;	// 20.シナリオ遷移.
			this.dict[eCommand.SET_WINDOW] =			_viewer.SetWindow;		// 21.ウィンドウ設定.
			this.dict[eCommand.VIEW_TITLE] =			_viewer.ViewTitle;		// 22.タイトル表示.
			this.dict[eCommand.WAIT_TIME] =				_viewer.SetWait;		// 23.一時停止.
			this.dict[eCommand.PLAY_BG_ANIM] =			_viewer.PlayBGAnim;		// 24.背景アニメ再生.
			this.dict[eCommand.STOP_BG_ANIM] =			_viewer.StopBGAnim;		// 25.背景アニメ停止.
			this.dict[eCommand.EFFECT] =				_viewer.Effect;			// 26.エフェクト.
			this.dict[eCommand.PLAY_EMO] =				_viewer.PlayEmo;		// 27.感情アニメ再生.
			this.dict[eCommand.LOAD_BG] =				_viewer.LoadBG;			// 28.背景ロード.
			this.dict[eCommand.TEXT_ALL_CLEAR] =		_viewer.TextAllClear;	// 29.テキスト全体クリア（text_all_clear）
			this.dict[eCommand.PLAY_ANIM] =				_viewer.PlayAnim;		// 30.アニメ再生.
			this.dict[eCommand.STOP_ANIM] =				_viewer.StopAnim;		// 31.アニメ停止.
			this.dict[eCommand.NAME_ENTRY] =			_viewer.NameEntry;		// 32.名前入力.
			this.dict[eCommand.PLAY_VOICE] =			_viewer.PlayVoice;		// 33.ボイス再生.
			this.dict[eCommand.IMAGE_SELECT] =			_viewer.SelectImage;	// 34.画像選択.
			this.dict[eCommand.SCENARIO_SELECT] =		_viewer.SelectScenario;	// 35.シナリオ選択.
		}
	}

	/// <summary> コンストラクタ. </summary>
	public ScenarioInfo(float _time, Vector3 _pos, eCommand _command = eCommand.SET_TEXT, string _text = null, bool _flag = false, int _ivalue = 0, float _fvalue = 0.0f)
	{
		this.time = _time;
		this.command = _command;
		this.text = _text;
		this.flag = _flag;
		this.pos = _pos;
		this.ivalue = _ivalue;
		this.fvalue = _fvalue;
	}
	/// <summary>
	/// Copies every field; text is a string reference, shared but immutable.
	/// </summary>
	public ScenarioInfo(ScenarioInfo _info)
	{
		this.time = _info.time;
		this.command = _info.command;
		this.text = _info.text;
		this.flag = _info.flag;
		this.pos = _info.pos;
		this.ivalue = _info.ivalue;
		this.fvalue = _info.fvalue;
	}
}
