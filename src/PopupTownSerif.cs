/*
 * Speech-balloon popup that plays a sequence of talk records for a town unit, positioned over that
 * unit on screen. A setup method loads the records by talk id and stores the target unit;
 * IsFinishLoad then picks the top or under balloon layout and starts the TALK state, or goes
 * straight to END when there are no records. A state machine run from Update reveals text over
 * time in TALK, shows the full text in TALK_WAIT, and in END stops the voice and closes. TapClose
 * either completes the current reveal or advances to the next record or to END.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameClass;

public class PopupTownSerif : PopupController
{
	private enum eSerifState
	{
		IDLE,
		TALK,
		TALK_WAIT,
		END,
	}
	
	private const string TEXT_TALK_DUMMY	= "Lbl1_ContentDummy";
	private const string TEXT_TALK			= "Lbl1_Content";
	private const string UNIT_NAME_BALOON	= "Lbl1_Name";
	private const string FONT_FRAME			= "BackGround/FontFrame";
	private const string FRAME_TAIL_BOTTOM	= "BackGround/FrameTail";
	private const string FRAME_TAIL_TOP		= "BackGround/FrameTail_Top";
	/// <summary>
	/// Added to the balloon's y when the lifted position lies above the parent's origin, moving the
	/// balloon down; see AdjustPosition.
	/// </summary>
	private const float OFFSET_Y			= -100f;
	/// <summary>
	/// Space kept beyond half the balloon width when asking the camera for the offset that keeps
	/// the balloon off the screen edge.
	/// </summary>
	private const float EDGE_CHECK_MARGIN	= 30f;

	private const string PREFAB_POPUP_TOWN_SERIF = "Popup/PopupTownSerif";

	/// <summary>
	/// Filled and reused by the Instance property.
	/// </summary>
	private static PopupTownSerif _instance = null;

	private Transform			m_cache_trans			= null;
	private UnityEngine.Camera	m_main_camera			= null;
	/// <summary>
	/// Index of the record being shown; m_talk_text_index counts revealed visible characters within
	/// it.
	/// </summary>
	private int					m_talk_index			= 0;
	private TownUnitBase		m_target_unit			= null;
	private Transform			m_transform_obj			= null;
	private UISprite			m_spr_font_frame		= null;
	private UILabel				m_main_baloon			= null;
	private UILabel				m_baloon_text			= null;
	private UILabel				m_unit_name_baloon		= null;
	private UISprite			m_tail_bottom			= null;
	private UISprite			m_tail_top				= null;
	private float				m_timer					= 0f;
	private int					m_talk_text_index		= 0; 
	/// <summary>
	/// Horizontal shift from the camera edge check; cleared by _SetTargetTransform and recomputed
	/// on each TALK entry.
	/// </summary>
	private float				m_offset_X				= 0f;
	private float				m_target_posX			= 0f;
	private float				m_tail_top_defaultX		= 0f;
	private float				m_tail_btm_defaultX		= 0f;
	private bool				m_is_loaded				= false;
	private bool				m_is_quest_req			= false;
	private string				m_unit_name				= string.Empty;
	private s_town_unit_talks.Record	m_playing_talk_data		= null;
	public bool 				isEnd 					{get{return this.m_sm.stateCur == eSerifState.END;} }

	private StateMachine<eSerifState> m_sm = new StateMachine<eSerifState> (eSerifState.IDLE);
	private List<s_town_unit_talks.Record> m_talk_data = new List<s_town_unit_talks.Record>();

	protected override void Awake()
	{
		base.Awake();

		this.m_cache_trans	= this.transform;
		// Needs an object tagged MainCamera carrying a Camera; it projects the unit's world
		// position to screen space.
		this.m_main_camera = UnityEngine.GameObject.FindWithTag("MainCamera").GetComponent<UnityEngine.Camera>();

		// Only TALK, TALK_WAIT and END have enter callbacks: starting a record, showing its full
		// text, and stopping the voice then closing.
		this.m_sm.Add (eSerifState.IDLE, StmIdleUpdate);
		this.m_sm.Add (eSerifState.TALK, StmTalkUpdate, null, null, StmTalkEnter);
		this.m_sm.Add (eSerifState.TALK_WAIT, StmTalkWaitUpdate, null, null, StmTalkWaitEnter);
		this.m_sm.Add (eSerifState.END, StmEndUpdate, null, null, StmEndEnter);
	}
	public override void Update()
	{
		base.Update ();

		// Nothing here runs until IsFinishLoad sets m_is_loaded, so the balloon neither moves nor
		// changes state while loading.
		if (!this.m_is_loaded)
			return;

		this.AdjustPosition ();
		this.m_sm.ExecUpdate ();
	}

	protected override bool IsFinishLoad()
	{
		// 親呼び出し.
		base.IsFinishLoad();

		// With no records END is entered at once and its enter callback closes the popup; the
		// layout fields stay unset.
		if (this.m_talk_data.Count == 0)
		{
			this.m_sm.ChangeState (eSerifState.END);
			this.m_is_loaded = true;
			return true;
		}

		this.m_transform_obj = this.transform.Find ("TransformObject");
		Transform _top_transform = this.m_transform_obj.Find ("Top");
		Transform _under_transform = this.m_transform_obj.Find ("Under");
		// AdjustPosition returns true when the lifted y is at or below the parent's origin; that
		// selects the Top layout and the bottom tail, otherwise Under with the top tail; with no
		// target unit it is always true.
		bool _new_type = this.AdjustPosition ();
		if (_top_transform != null && _under_transform != null)
		{
			_top_transform.gameObject.SetActive (_new_type);
			_under_transform.gameObject.SetActive (!_new_type);
			Transform _select_type = _new_type ? _top_transform : _under_transform;
			// All balloon parts come from the chosen layout; the dummy label holds the whole text
			// for measuring width while the other label receives the revealed part.
			this.m_main_baloon = _select_type.Find (PopupTownSerif.TEXT_TALK_DUMMY).gameObject.GetComponent<UILabel>();
			this.m_baloon_text = _select_type.Find (PopupTownSerif.TEXT_TALK).gameObject.GetComponent<UILabel>();
			this.m_spr_font_frame = _select_type.Find (PopupTownSerif.FONT_FRAME).gameObject.GetComponent<UISprite>();
			this.m_unit_name_baloon = _select_type.Find (PopupTownSerif.UNIT_NAME_BALOON).gameObject.GetComponent<UILabel>();

			this.m_tail_bottom = _select_type.Find (PopupTownSerif.FRAME_TAIL_BOTTOM).GetComponent<UISprite> ();
			if (this.m_tail_bottom != null)
				this.m_tail_btm_defaultX = this.m_tail_bottom.transform.localPosition.x;

			this.m_tail_top = _select_type.Find (PopupTownSerif.FRAME_TAIL_TOP).GetComponent<UISprite> ();
			if (this.m_tail_top != null)
				this.m_tail_top_defaultX = this.m_tail_top.transform.localPosition.x;
			this.m_tail_top.gameObject.SetActive (!_new_type);
			this.m_tail_bottom.gameObject.SetActive (_new_type);
		}
		
		this.m_is_loaded = true;
		this.m_sm.ChangeState (eSerifState.TALK);

		return true;
	}


	private bool AdjustPosition()
	{
		bool _result_position = true;

		// 位置の再設定.
		if (this.m_target_unit != null)
		{
			// Main camera world to screen, then popup camera screen to world, then into the
			// parent's local space, so the balloon tracks the unit as the town camera moves.
			UnityEngine.Vector3 _screen_position = this.popCamera.ScreenToWorldPoint (this.m_main_camera.WorldToScreenPoint (this.m_target_unit.trans.position));
			UnityEngine.Vector3 _local_position = this.m_cache_trans.parent.InverseTransformPoint (_screen_position);
			_local_position.x += this.m_offset_X;
			// Lifts 110 above the unit; if that lands above the origin it drops by 100 and returns
			// false, for example y 50 becomes 160 and then 60.
			_local_position.y += 110f;
			_local_position.z = 0f;
			if (_local_position.y > 0)
			{
				_local_position.y += PopupTownSerif.OFFSET_Y;
				_result_position = false;
			}
			this.m_transform_obj.localPosition = _local_position;
		}

		return _result_position;
	}

	// アイドル.
	private void StmIdleUpdate()
	{
		// 何もしない.
	}

	// トーク時.
	private void StmTalkEnter()
	{
		// トーク内容を設定し、タイマーをリセット.
		this.m_main_baloon.text = this.m_talk_data[m_talk_index].text;
		this.m_main_baloon.ProcessText ();
		this.m_baloon_text.text = string.Empty;
		this.m_unit_name_baloon.text = this.m_unit_name;
		// Balloon width is the measured text width plus the frame's right and left anchor insets,
		// for example 300 + 20 - (-20) = 340; half of it plus 30 goes to the edge check.
		float _font_width = this.m_main_baloon.width + this.m_spr_font_frame.rightAnchor.absolute + -this.m_spr_font_frame.leftAnchor.absolute;
		this.m_offset_X = TownCamera.instance.GetOffsetInEdge (this.m_target_posX, _font_width * 0.5f + PopupTownSerif.EDGE_CHECK_MARGIN);
		this.m_timer = 0;
		this.m_talk_text_index = 0;
		if (this.m_tail_top != null)
		{
			UnityEngine.Vector3 _tail_pos = this.m_tail_top.transform.localPosition;
			// Tails shift opposite to the balloon offset so they keep pointing at the unit.
			_tail_pos.x = this.m_tail_top_defaultX - this.m_offset_X;
			this.m_tail_top.transform.localPosition = _tail_pos;
		}
		if (this.m_tail_bottom != null)
		{
			UnityEngine.Vector3 _tail_pos = this.m_tail_bottom.transform.localPosition;
			_tail_pos.x = this.m_tail_btm_defaultX - this.m_offset_X;
			this.m_tail_bottom.transform.localPosition = _tail_pos;
		}
		this.AdjustPosition ();

		// ボイス再生.
		this.m_playing_talk_data = this.m_talk_data[this.m_talk_index];
		// unit_type 0 plays a unit voice and any other value an NPC voice; the record is kept so
		// END can stop that same voice.
		if (this.m_playing_talk_data.unit_type == 0)
		{
			SoundUtil.PlayUnitVoiceById(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id, true);
		}
		else
		{
			SoundUtil.PlayNpcVoiceById(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id, true);
		}

		//モーション再生
		if (this.m_target_unit != null)
		{
			this.m_target_unit.ChangeAnim(this.m_playing_talk_data.motion_id, false);
		}
	}
	private void StmTalkUpdate()
	{
		// 文字送り.
		string   _talk_text = this.m_talk_data[this.m_talk_index].text;
		this.m_timer += UnityEngine.Time.deltaTime;
		// Reveals 12 visible characters per second, for example 0.5 s gives index 6.
		this.m_talk_text_index = (int)(this.m_timer * 12f);	// ☆とりあえず 1文字 0,08秒ごとに表示する.
		_talk_text = this.GetTextString (this.m_talk_data [this.m_talk_index].text, this.m_talk_text_index);
		// Wraps the revealed part in a black color tag and its [-] reset.
		this.m_baloon_text.text = "[000000]" + _talk_text + "[-]";
		// GetTextString never returns more than the whole text, so once enough time has passed the
		// prefix equals it and TALK_WAIT begins.
		if (_talk_text == this.m_talk_data [this.m_talk_index].text)
		{
			this.m_sm.ChangeState (eSerifState.TALK_WAIT);
		}
	}

	// トーク文字送り待ち.
	private void StmTalkWaitEnter()
	{
		// Shows the whole text without the black color wrapper added during the reveal.
		this.m_baloon_text.text = this.m_talk_data [this.m_talk_index].text;
	}
	private void StmTalkWaitUpdate()
	{
		// 何もしない.
	}

	// 終了.
	private void StmEndEnter()
	{
		// ボイス停止.
		if (this.m_playing_talk_data != null)
		{
			if (this.m_playing_talk_data.unit_type == 0)
			{
				if (SoundUtil.IsPlayingUnitVoice(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id))
				{
					SoundUtil.StopPlayingUnitVoice(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id);
				}
			}
			else
			{
				if (SoundUtil.IsPlayingNpcVoice(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id))
				{
					SoundUtil.StopPlayingNpcVoice(this.m_playing_talk_data.unit_id, this.m_playing_talk_data.voice_id);
				}
			}
		}

		// ポップアップを閉じる.
		this.Close();
	}
	private void StmEndUpdate()
	{
		// 何もしない.
	}

	// 指定文字までの文字列を取得.
	private string GetTextString(string _all_text, int _text_index)
	{
		// Returns the prefix holding _text_index visible characters, stepping over [RRGGBB] and
		// [-] tags without counting them so a tag is never cut; for example "[FF0000]ab[-]c" with
		// index 2 gives "[FF0000]ab".
		int _result_end_index = 0;
		for (int _i = 0; _i < _text_index; _i++)
		{
			if (_all_text.Length <= _result_end_index)
			{
				break;
			}
			string _check_text = _all_text.Substring(_result_end_index, 1);
			if (_check_text == "[")
			{
				// 名前付きカラーコードの判定.
				if (_all_text.Length > (_result_end_index + 7) && _all_text.Substring(_result_end_index + 7, 1) == "]" && this.CheckColorCode(_all_text.Substring(_result_end_index + 1, 6)))
				{
					_result_end_index += 8;
					// Undoing the increment means the skipped tag does not use up one of the
					// requested characters.
					_i--;
					continue;
				}
				
				// カラーコードのリセットの判定.
				if (_all_text.Length > (_result_end_index + 1) && _all_text.Substring(_result_end_index + 1, 1) == "-" && _all_text.Substring(_result_end_index + 2, 1) == "]")
				{
					_result_end_index += 3;
					_i--;
					continue;
				}
			}
			_result_end_index++;
		}
		return _all_text.Substring(0, _result_end_index);
	}

	// カラーコードとしての判定.
	private bool CheckColorCode(string _str)
	{
		string[] _check_string = new string[] {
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
		
		// Checks each of the first six characters, upper-cased, against hex digits; any other
		// character rejects the tag.
		for (int i = 0; i < 6; i++)
		{
			string hex = _str.Substring(i, 1);
			if (Array.IndexOf (_check_string, hex.ToUpper()) < 0)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// A tap during the reveal only completes the text; in TALK_WAIT it advances; taps before
	/// loading or after END are ignored.
	/// </summary>
	public void TapClose()
	{
		// 正常に読み込めていなければ動きません.
		if (!this.m_is_loaded)
		{
			return;
		}

		// 終わっていたら動かない.
		if (this.isEnd)
		{
			return;
		}

		if (this.m_sm.stateCur == eSerifState.TALK)
		{
			// 文字送り中であればそれを止める.
			this.m_sm.ChangeState (eSerifState.TALK_WAIT);
		}
		else
		{
			// 次のトーク内容へ.
			this.m_talk_index++;

			// 全てのトーク内容を終えていれば終了へ.
			if (this.m_talk_data.Count <= this.m_talk_index)
			{
				this.m_sm.ChangeState (eSerifState.END);

				// 依頼要求でない場合は効果音再生
				if(m_is_quest_req == false){
					SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FACILITY_CLOSE);
				}
			}
			else
			{
				this.m_sm.ChangeState (eSerifState.TALK);

				SoundUtil.PlaySE(SoundInfo.eSeId.SCENARIO_NEXT_PAGE);
			}
		}
	}

	/// トーク初期化
	private void _SetupTalkCommon(string _unit_name, int _talk_id, TownUnitBase _target_unit )
	{
		// トーク情報を設定.
		this.m_unit_name = _unit_name;
		this.m_talk_data = TownUtility.GetUnitTalkDatasByTalkId(_talk_id);
		
		// 対象ユニットの設定.
		this.m_target_unit = _target_unit;
		
		// トーク対象のTransform情報を設定.
		this._SetTargetTransform ();
	}

	/// ★セットアップ:依頼し要求
	public void SetupRequestTalk( UserTownQuest _townQuest, TownUnitBase _target_unit )
	{
		if (_townQuest == null) return;

		this._SetupTalkCommon(_townQuest.unit_name, _townQuest.request_talk_id, _target_unit);
		// Only this setup sets the request flag, which mutes the closing sound in TapClose; it is
		// set after the common setup.
		m_is_quest_req = true;
	}
	/// ★セットアップ:依頼内容の問い合わせ
	public void SetupInformationTalk( UserTownQuest _townQuest, TownUnitBase _target_unit )
	{
		if (_townQuest == null) return;

		this._SetupTalkCommon(_townQuest.unit_name, _townQuest.information_talk_id, _target_unit);
	}

	/// ★セットアップ:依頼クリアへコメント
	public void SetupClearTalk(UserTownQuest _townQuest, TownUnitBase _target_unit)
	{
		if (_townQuest == null) return;

		this._SetupTalkCommon(_townQuest.unit_name, _townQuest.clear_talk_id, _target_unit);
	}

	/// ★セットアップNormalタップ
	public void Setup( UserTownUnitAction _unitAction, TownUnitBase _target_unit )
	{
		Setup(_unitAction, _target_unit, false);
	}

	/// ★セットアップNormalタップ
	public void Setup( UserTownUnitAction _unitAction, TownUnitBase _target_unit, bool isGetMedal )
	{
		if (_unitAction == null) return;

		int _talkId		= _unitAction.talk_id;

		// With isGetMedal the medal talk id replaces the normal one.
		if (isGetMedal)
		{
			_talkId = _unitAction.medal_talk_id;

		}
		
		this._SetupTalkCommon(_unitAction.name, _talkId, _target_unit);
	}

	/// ★セットアップ:talk_idプロットから入力する場合
	public void SetupDirectTalkId( int _talkId, UserTownUnitAction _unitAction, TownUnitBase _target_unit )
	{
		// _unitAction supplies only the displayed name; the talk id comes from the caller.
		this._SetupTalkCommon(_unitAction.name, _talkId, _target_unit);
	}
	
	private void _SetTargetTransform()
	{
		if (this.m_target_unit != null)
		{
			// Stores the unit's local x for the edge check and clears any earlier offset.
			this.m_target_posX = this.m_target_unit.trans.localPosition.x;
			this.m_offset_X = 0f;
		}
	}

	//backボタン無効
	public override bool OnPushBackButton()
	{		
		// The back key is never handled here; taps drive this popup.
		return false;
	}

    public static PopupTownSerif Instance {
        get {
            // Loads the prefab on first access and caches its component; later calls return the
            // cached one.
            if (_instance == null) {
                UnityEngine.GameObject resource = ResourceManager.LoadToLocal<UnityEngine.GameObject>(PREFAB_POPUP_TOWN_SERIF);
                _instance = resource.GetComponent<PopupTownSerif>();
            }
            return _instance;
        }
    }

}
