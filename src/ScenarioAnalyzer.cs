/*
 * Turns a scenario text asset into an ordered list of ScenarioInfo entries that the viewer plays
 * back. ScenarioAnalyze resets the list, and Analyze loads the asset, splits it into lines and
 * sends each one through LineAnalyze. LineAnalyze skips blank lines and lines starting with "//"
 * or ";", sends bracket or "@" commands to CommandAnalyze, and sends everything else to
 * TextAnalyze. Plain text builds up in work_text until a command arrives, and that command first
 * adds it as a single SET_TEXT entry. Command arguments are read as key="value" tokens; a missing
 * float gives NaN, a missing int 0 and a missing bool false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ノベルシナリオ解析
/// </summary>
public class ScenarioAnalyzer
{
    /// <summary>
    /// Callback taken by ScenarioAnalyze. CommandAnalyze calls it for a [title] whose jit is false,
    /// in place of adding that entry to the list.
    /// </summary>
    public delegate void ForceExecute(ScenarioInfo _info);

	private string m_file_path;                 // ファイルパス
	private TextAsset m_text_asset;             // 解析対象データ
	private List<ScenarioInfo> m_scenario;      // シナリオ解析結果
    /// <summary>
    /// Replaced on every ScenarioAnalyze call. While it is null, every [title] entry goes into the
    /// list.
    /// </summary>
    private ForceExecute m_func = null;

	/// <summary>
	/// Text taken from plain lines and from the part of a line before its first '['. Lines are
	/// joined with no separator until a command adds the whole text as one SET_TEXT entry.
	/// </summary>
	private string work_text;                   // t2002: TEXT、作業テキスト
	/// <summary>
	/// Speaker from the latest "#name:" prefix. It is set back to null whenever work_text is added
	/// as an entry.
	/// </summary>
	private string m_char_name;                 // t2002: TEXT、現在の話者
	/// <summary>
	/// Sent as the index of each SET_TEXT entry. In this class it is only ever assigned -1, at the
	/// start of a parse and after each such entry.
	/// </summary>
	private int m_char_index;                   // t2002: TEXT、現在の場所
	/// <summary>
	/// Five slots filled by set_char. A name already in another slot is blanked there first, and
	/// remove_image sets its slot to null.
	/// </summary>
	private string[] m_char_names = new string[5]; //現在登場中のキャラ名
	//----------
	private bool m_1st_bgm = true;              // t2002: PLAY_BGM、最初の曲発動

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ScenarioAnalyzer()
    {
        Debug.Log("ScenarioAnalizer instanciated");
    }

    /// <summary>
    /// Creates an empty list on first read, so callers get a list even before any parse. After that
    /// it returns the latest result.
    /// </summary>
    public List<ScenarioInfo> scenario
    {
        get{
            if (m_scenario == null)
            {
                m_scenario = new List<ScenarioInfo>();
            }

            return m_scenario;
        }
    }

    /// <summary>
    /// シナリオ構文解析
    /// </summary>
	public List<ScenarioInfo> ScenarioAnalyze(string _path = null, ForceExecute _func = null)
	{
        // A null path returns null here, before m_func or the last result is touched, so the
        // scenario property keeps giving the previous list.
        m_file_path = _path;	//シナリオファイルのパス

        if (m_file_path == null)
        {
            return null;
        }

        // Stored before parsing because CommandAnalyze reads it while it handles [title].
        m_func = _func;

		//前回解析データを排除
		m_scenario = new List<ScenarioInfo>();

        // Every parse step appends to m_scenario, so the fresh list made above must exist before
        // this call. Analyze returns that same list.
        m_scenario = Analyze (m_file_path);

		return m_scenario;
	}


    /// <summary>
    /// 解析実行
    /// </summary>
	private List<ScenarioInfo> Analyze(string _path)
	{
		Debug.Log(Time.realtimeSinceStartup + " Load scenario "+_path+ " start");
				
		// Load splits the path on '/' into a folder and an asset name. For example, "a/b/c" loads
		// asset "c" from folder "a/b".
		m_text_asset = Load<TextAsset>(_path);
		
		string text = m_text_asset.text;
		string[] line_split = new string[]{"\n"};
		// Splits only on "\n". The "\r" that Windows line endings leave behind is removed from
		// each line before it is parsed.
		string[] texts = text.Split (line_split, System.StringSplitOptions.None);	//改行ごとに分割.

        // Clears the text state for each parse. m_char_names and m_1st_bgm are not cleared here.
        work_text = string.Empty;
        m_char_name = null;
        m_char_index = -1;

        int m = 0;

        foreach (var line in texts)
        {
            // A line that throws is logged and dropped, and parsing goes on with the next line, so
            // one bad line never aborts the whole script.
            try
            {
                LineAnalyze(line.Replace("\r", string.Empty));
            }
            catch (System.Exception e)
            {
                Debug.LogError("ScenarioAnalyze Error :" + line + "\ne : " + e);
            }              
            m++;
        }

        //シナリオ終了
        m_scenario.Add(new ScenarioInfo(0f, new Vector3(float.NaN, float.NaN, float.NaN),ScenarioInfo.eCommand.CHANGE_SCENE, string.Empty, false, 0,0f));

		// The CHANGE_SCENE entry added above (empty name, NaN position) always closes the list, so
		// an empty file still gives one entry.
		return m_scenario;
	}

    /// <summary>
    /// 行単位解析
    /// </summary>
	private void LineAnalyze(string line, bool no_trim = false)
    {
        // Recursive calls pass no_trim as true, so a leftover that is only spaces, such as " "
        // after "[l] ", still reaches TextAnalyze and is added to work_text.
        if (line == string.Empty)
        {
        }
        else if (!no_trim && line.Trim().Length <= 0)
        {
        }
		//改行コード
		else
		{
			// Done before any other check, so "[r]" never reaches the command path. For example,
			// "Hi[r]there" becomes one text with a line break in it.
			line = line.Replace("[r]", Environment.NewLine);

			if(line.StartsWith("//"))
			{
			}
			else if(line.StartsWith(";"))
			{
			}
			else if(line.StartsWith("@"))
			{
				// For example, @wait time="1" becomes [wait time="1"]. GetString reads only
				// between the quotes, so the "]" added to the last token is dropped.
				CommandAnalyze( "[" + line.Substring(1) + "]");
			}
			else if(line.StartsWith("["))
			{
				CommandAnalyze(line);
			}
			else
			{
				TextAnalyze (line);
			}
		}
	}

	private void TextAnalyze(string line)
	{
		// For example, "#Ann:Hello" adds a PREFIX entry with "Ann" and then treats "Hello" as
		// text.
		if (line.StartsWith("#")) 
		{
			int index = line.IndexOf(":");
			m_char_name = line.Substring(1,index-1);
			line = line.Substring(index+1);

			ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.PREFIX, m_char_name, false, 0, 0);
			m_scenario.Add(info);
		}
		// Splits the line at the first '['. For example, "Hello[l]World" gives SET_TEXT "Hello"
		// and PAUSE, then leaves "World" waiting in work_text.
		int command_index = line.IndexOf("[");

		//埋め込みコマンド無し
		if (command_index < 0)
		{
            work_text = work_text + line;
        }
		//含む
		else
		{
			// ３Dと２Dどちらもこいつの機能。
			Vector3 pos = Vector3.zero;
			work_text = work_text + line.Substring(0, command_index);

			//直前にwork_textがあったらまずSET_TEXT
			if (work_text.Length > 0)
			{
				// This SET_TEXT has a zero position, while the one added in CommandAnalyze has a
				// NaN position.
				ScenarioInfo info = new ScenarioInfo
					(0.0f, pos, ScenarioInfo.eCommand.SET_TEXT, work_text, false, m_char_index, 0);

				//残りは初期化して、
				work_text = string.Empty;
				m_char_name = null;
				m_char_index = -1;

				m_scenario.Add(info);
			}

            // line から、上で work_text に入れた部分を除いた文を、
            string commands = line.Substring(command_index);

            // 解析に回す。
			LineAnalyze( commands, true );
		}
	}

    /// <summary>
    /// シナリオコマンド解析
    /// </summary>
	private void CommandAnalyze(string line)
	{
        // An exception here is logged and the command adds no more entries. Entries already added,
        // such as the SET_TEXT for pending text, stay in the list.
        try
		{ 
			// NaN in all parts marks "no position". Commands that read pos replace it; the others
			// pass it on unchanged.
			Vector3 pos = new Vector3(float.NaN, float.NaN, float.NaN);

			// 前可能性あり
			if(work_text.Length > 0)
			{
				//直前にwork_textがあったらまずSET_TEXT
				ScenarioInfo info = new ScenarioInfo
					(0.0f, pos, ScenarioInfo.eCommand.SET_TEXT, work_text, false, m_char_index,0);

				//残りは初期化して、
				work_text = string.Empty;
				m_char_name = null;
				m_char_index = -1;

				m_scenario.Add(info);
			}

			char[] split = new char[]{' '};

			// The three-character commands are matched exactly, and the rest of the line is parsed
			// again. So "[l][p]" gives PAUSE and then PAGE_CHANGE. Every other command uses the
			// whole rest of the line.
			if(line.StartsWith("[l]"))
			{
				ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.PAUSE);
				m_scenario.Add(info);
				LineAnalyze( line.Substring(3), true );
                return;			
			}
			if(line.StartsWith("[p]"))
			{
				ScenarioInfo info = new ScenarioInfo(0.0f,  pos,ScenarioInfo.eCommand.PAGE_CHANGE);
				m_scenario.Add(info);
				LineAnalyze( line.Substring(3), true );
                return;
            }
			if(line.StartsWith("[s]"))
			{
				ScenarioInfo info = new ScenarioInfo(0.0f,  pos,ScenarioInfo.eCommand.SPLITTER);
				m_scenario.Add(info);
				LineAnalyze( line.Substring(3), true );
                return;            
			}

            // Splits on single spaces. Token 0 is the command name, and each later token must be
            // key="value" with no space inside the value. A command that matches none of the
            // checks below adds nothing beyond the pending text. Checks written with a trailing
            // space, such as "[wait ", need something after the name.
            string[] split_command = line.Split(split);
            //===== コマンドは細分化しています =====

			//画像移動
			if(line.StartsWith("[move_image"))
			{
				// Each missing part of pos stays NaN, and a missing index gives 0.
				string anim = GetString(split_command,"anim");
                int index = GetInt(split_command, "index");
                bool fade = GetBool(split_command, "fade");
                pos = GetVector3(split_command, "pos" );
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.MOVE_ANIMATON, anim, fade, index);
                m_scenario.Add(info);
				return;	
			}
			//キャラエモーション
			if(line.StartsWith("[play_emo "))
			{
				// The pattern number goes in the float slot and the index in the int slot.
				int emo = GetInt(split_command,"pattern");
				int index  = GetInt(split_command,"index");

				ScenarioInfo info = new ScenarioInfo(emo, pos, ScenarioInfo.eCommand.PLAY_EMO, null, false, index);
				m_scenario.Add(info);
                return;
            }
			//画像振動
			if(line.StartsWith("[char_shake "))
			{
				string pattern = GetString(split_command,"pattern",true);
				int index = GetInt(split_command,"index");

				ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.CHAR_SHAKE, pattern, false, index);
				m_scenario.Add(info);
                return;
            }
            if (line.StartsWith("[play_se"))
            {
                // The SE id goes in the int slot and loop in the bool slot.
                int id = GetInt(split_command, "id");
                bool loop = GetBool(split_command, "loop");
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.PLAY_SE, null, loop, id);
                m_scenario.Add(info);
				return;	
			}
			if(line.StartsWith("[play_voice"))
			{
				int category = GetInt(split_command,"category");
				int chara = GetInt(split_command,"chara");
				int adrs = GetInt(split_command,"id");
				// Category 0 sets the bool flag, and chara and id fill the two numeric slots. For
				// example, category="0" chara="3" id="12" gives true, 3, 12.
				bool se_fade = (category == 0);                
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.PLAY_VOICE, null, se_fade, chara, adrs);
                m_scenario.Add(info);
                return;
            }
			//SE停止
			if(line.StartsWith("[stop_se"))
			{
				int id = GetInt(split_command,"id");
				ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.STOP_SE,null,false,id);
				m_scenario.Add(info);
				return;
			}
			//画像表示
			if(line.StartsWith("[show_image"))
			{
				// Adds two entries in this order: a PREFIX whose bool carries reverse, then
				// LOAD_IMAGE. A missing time or target gives NaN.
				string path = GetString(split_command,"storage");
                int index = GetInt(split_command, "index");
				pos = GetVector3 (split_command, "pos");

                float target = GetFloat(split_command, "target");
				bool fade = GetBool (split_command, "fade");
				float time = GetFloat (split_command, "time");
				bool reverse = GetBool (split_command, "reverse");

                ScenarioInfo wait = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.PREFIX,null, reverse);
                m_scenario.Add(wait);

                //dynamic load image
                ScenarioInfo info = new ScenarioInfo(time, pos, ScenarioInfo.eCommand.LOAD_IMAGE, path, fade, index, target);
				m_scenario.Add(info);

				return;
			}
			//背景を登録
			if(line.StartsWith("[set_bg"))
			{
				// fade_wait goes in the bool slot and type in the int slot.
				string path = GetString(split_command,"storage");
                float time = GetFloat (split_command, "time");
				int type = GetInt (split_command, "type");
                bool is_wait = GetBool(split_command, "fade_wait");
				ScenarioInfo info = new ScenarioInfo(time, pos, ScenarioInfo.eCommand.LOAD_BG, path,is_wait, type);
				m_scenario.Add(info);
				return;				
			}
			//選択肢
			if(line.StartsWith("[show_select"))
			{
				//ここも特殊処理なんだけど、ScenarioInfoをそのまま使っちゃえって感じで活用。
				//選択肢をやるときに選択肢だけだとまずいので、
				//FloatにAnser値、SetTextにItem部分に対応した値を>区切りで持たせて、
				//間もJumpという名前でタグを打つ。飛んでいく先。
				string content = GetString(split_command,"select");
				// A missing value gives a jump of 0.
				int  jump = GetInt(split_command, "value");
				ScenarioInfo selectable = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.SELECTABLE, content, false, jump);
				m_scenario.Add(selectable);
				return;
			}
			//ジャンプ命令
			if(line.StartsWith("[tag"))
			{
				//ここも特殊処理なんだけど、ScenarioInfoをそのまま使っちゃえって感じで活用
				//飛んでいく先も、ScenarioInfoを使って持たせる。SetTextのとこに文字列Tagをとっておいて、
				//Floatにインデックスを取っておく。
				string name = GetString(split_command,"name");
				ScenarioInfo tag = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.TAG, name);
				m_scenario.Add(tag);
				return;
			}
			//ジャンプ命令
			if(line.StartsWith("[jump"))
			{
				//これは分岐にて登場するジャンプ命令。
				//SetTextに、Tag文字列を入れておいて、
				//Floatのとこに、ItemのValueをいれておく
				string command = GetString(split_command,"name");
				ScenarioInfo tag = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.JUMP_POINT, command);
				m_scenario.Add(tag);
				return;
			}
			//キャラセット
			if(line.StartsWith("[set_char"))
			{
				// Adds a PREFIX carrying the talk text, then SET_CHAR with the name, index and the
				// "wait" value in the float slot.
				string name = GetString(split_command,"name");
				int index = GetInt(split_command,"index");
                string talk = GetString(split_command, "talk");

                pos = GetVector3(split_command, "pos");
				float target = GetFloat (split_command, "wait");

                ScenarioInfo talk_prefix = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.PREFIX, talk, false, 0, 0);
                m_scenario.Add(talk_prefix);

                ScenarioInfo info = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.SET_CHAR, name, false, index, target);
				m_scenario.Add(info);

                // Blanks any other slot that holds this name, using an empty string rather than
                // null. For example, moving "Ann" from slot 1 to slot 3 leaves slot 1 empty.
                for (int i = 0; i < 5; i++)
				{
					if(m_char_names != null && m_char_names[i] != null && m_char_names[i].CompareTo(name) == 0)
					{
						m_char_names[i] = string.Empty;
					}
				}
				m_char_names[index] = name; 

				return;
			}
            if (line.StartsWith("[play_bgm"))
            {
                int id = GetInt(split_command, "id");
                float vol = GetFloat(split_command, "vol");

                //最初の曲再生はフェードインで再生
                if (m_1st_bgm)
                {
                    GlobalObject.Instance.soundManager.IsBGMPlaying(id);
                    // Only for the first play_bgm, a WAIT_TIME entry with 0.5 in its float slot
                    // comes before SOUND_BGM.
                    ScenarioInfo waitInfo = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.WAIT_TIME,
                    null, true, 0, 0.5f);
                    m_scenario.Add(waitInfo);
                }
                // A missing vol gives NaN in the float slot.
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.SOUND_BGM, null, false, id, vol);
                m_scenario.Add(info);
                m_1st_bgm = false;
                return;
            }
            //画像の消去
            if (line.StartsWith("[remove_image"))
            {
                int index = GetInt(split_command,"index");
                float target = GetFloat(split_command, "target");
                float time = GetFloat(split_command, "time");

                // A missing, zero or negative time becomes 0.3. For example, time="0" gives 0.3.
                if (float.IsNaN(time) || time <= 0)
                {
                    //immedeate delete
                    time = 0.3f;
                }

                ScenarioInfo info = new ScenarioInfo(time, pos, ScenarioInfo.eCommand.CLEAR_IMAGE, null, false, index, target);
                m_scenario.Add(info);
                // The slot is set to null so that a later set_char sees it as free.
                m_char_names[index] = null;
				return;
			}
			//アニメ再生
			if(line.StartsWith("[play_anim"))
			{
				string anim = GetString(split_command,"anim");
                int index = GetInt(split_command, "index");
                float time = GetFloat(split_command, "time");
				int count = GetInt(split_command,"count");
				bool infinity = true;
				// A count above 0 puts the count in the float slot and sets the bool false. For
				// example, count="2" time="5" gives 2 and false. Otherwise the bool stays true and
				// the float is time, or 0 when time is missing.
				if(count > 0)
				{
					infinity = false;
					time = count;
				}
				//秒数未設定の場合は、最後まで再生してくれたらええねんやで。
				else if (float.IsNaN(time))
				{
					//defaultはシーケンサーの最大時刻で再生終了を判断する
					time = 0.0f;
				}
				ScenarioInfo info = new ScenarioInfo(time, Vector3.zero, ScenarioInfo.eCommand.PLAY_ANIM, anim, infinity, index);
				m_scenario.Add(info);
				return;
			}
			//アニメ停止
			if(line.StartsWith("[stop_anim"))
			{
                int index = GetInt(split_command, "index");
                ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.STOP_ANIM, null, false, index);
				m_scenario.Add(info);
				return;			
			}
			//名前入力M
			if(line.StartsWith("[name_entry"))
			{
                ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.NAME_ENTRY);
                m_scenario.Add(info);
                return;
            }
            //背景解除
            if (line.StartsWith("[remove_bg"))
            {
                ScenarioInfo info = new ScenarioInfo(0f, Vector3.zero, ScenarioInfo.eCommand.CLEAR_BG);
                m_scenario.Add(info);
                return;
            }

			//bgm
			if(line.StartsWith("[stop_bgm"))
			{
                // Uses the same SOUND_BGM command as play_bgm, but carries only the time; a
                // missing time gives 0.
                float time = GetFloat(split_command, "time");
				if(float.IsNaN(time))
				{
					time = 0.0f;
				}

				ScenarioInfo info = new ScenarioInfo(time, pos, ScenarioInfo.eCommand.SOUND_BGM);
				m_scenario.Add(info);

				return;
			}

			//暗転の画像指定
			if (line.StartsWith ("[set_fade")) {
				// Packs storage and color as "path:hex". A missing part is joined as empty, so
				// storage="img" alone gives "img:".
				string path = GetString (split_command, "storage");
				string hex = GetString (split_command, "color");
				float size = GetFloat (split_command, "size");
				ScenarioInfo info = new ScenarioInfo (0.0f, pos, ScenarioInfo.eCommand.SET_FADE, path + ":" + hex, false, 0, size);
				m_scenario.Add (info);
				return;
			}

			//フェードイン
			if (line.StartsWith ("[fadein")) {
				// fadein and fadeout share FADE_EXEC; fadein has bool false and fadeout bool true.
				// A missing time gives NaN.
				float time = GetFloat (split_command, "time");
				ScenarioInfo info = new ScenarioInfo (0.0f, pos, ScenarioInfo.eCommand.FADE_EXEC, null, false, 0, time);
				m_scenario.Add (info);
				return;
			}
			//フェードアウト
			if (line.StartsWith ("[fadeout")) {
				float time = GetFloat (split_command, "time");
				ScenarioInfo info = new ScenarioInfo (0.0f, pos, ScenarioInfo.eCommand.FADE_EXEC, null, true, 0, time);
				m_scenario.Add (info);
				return;
			}

            //ゲームシーン終了命令
            if (line.StartsWith("[scene"))
            {
                string path = GetString(split_command,"name");
                ScenarioInfo info = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.CHANGE_SCENE, path, false);
                m_scenario.Add(info);

                return;
            }
            //シナリオ変更命令
            if (line.StartsWith("[scenario "))
            {
                // The trailing space in the check above keeps "[scenario_select " lines out of
                // this branch.
                int index = GetInt(split_command,"index");
                string name = GetString(split_command, "name");
                ScenarioInfo info = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.CHANGE_SCENARIO, name, false, index);
                m_scenario.Add(info);

                return;
            }
            if (line.StartsWith("[set_window "))
            {
                ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.SET_WINDOW, null, true);
                m_scenario.Add(info);
                return;
            }
            if (line.StartsWith("[reset_window "))
            {
                ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.SET_WINDOW, null, false);
                m_scenario.Add(info);
                return;
            }

            //章タイトル

            if (line.StartsWith("[title "))
            {
                string chapter = GetString(split_command, "chapter");
                string name = GetString(split_command, "name");
                string tips = GetString(split_command, "tips");
                bool jit = GetBool(split_command, "jit");

                // Text is "chapter:first char of name:rest of name:tips". For example, chapter="1"
                // name="Dawn" tips="x" gives "1:D:awn:x". A missing name throws, and the catch
                // below drops the command.
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.VIEW_TITLE, chapter + ":" + name.Substring(0, 1) + ":" + name.Substring(1) + ":" + tips, jit, 0);
                // With a callback set and jit false, the entry goes only to the callback, not into
                // the list.
                if (m_func != null && jit == false)
                {
                    m_func(info);
                }
                else
                {
                    m_scenario.Add(info);
                }

                return;
            }

            //画像選択肢のステルス命令

            if (line.StartsWith("[image_select "))
            {
                int index = GetInt(split_command, "index");
                pos = GetVector3(split_command, "pos");
                float value = GetFloat(split_command, "target");
                bool enable = GetBool(split_command, "enable");
                // Adds an entry only when enable is "true"; a missing enable adds nothing.
                if (enable)
                {
                    ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.IMAGE_SELECT, string.Empty, enable, index, value);
                    m_scenario.Add(info);
                }
                return;
            }

            if (line.StartsWith("[scenario_select "))
            {
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.SCENARIO_SELECT, string.Empty);
                m_scenario.Add(info);
                return;
            }

            //時間経過命令

            if (line.StartsWith("[wait "))
            {
                // The time goes in the float slot, NaN if missing, with the bool set to true.
                float value = GetFloat(split_command, "time");
                ScenarioInfo info = new ScenarioInfo(0.0f, pos, ScenarioInfo.eCommand.WAIT_TIME, null, true, 0, value);
                m_scenario.Add(info);
                return;
            }
            // 背景アニメ
            if (line.StartsWith("[play_bg_anim"))
            {
                string anim = GetString(split_command, "anim");
                float time = GetFloat(split_command,"time");
                // A missing time becomes 0, the same default play_anim uses.
                if (float.IsNaN(time))
                {
                    //defaultはシーケンサーの最大時刻で再生終了を判断する
                    time = 0.0f;
                }
                ScenarioInfo info = new ScenarioInfo(time, Vector3.zero, ScenarioInfo.eCommand.PLAY_BG_ANIM, anim, false, 0);
                m_scenario.Add(info);

                return;
            }
            //背景アニメ停止
            if (line.StartsWith("[stop_bg_anim"))
            {
                ScenarioInfo info = new ScenarioInfo(0.0f, Vector3.zero, ScenarioInfo.eCommand.STOP_BG_ANIM, null, false);
                m_scenario.Add(info);
                return;
            }
            if (line.StartsWith("[view_effect "))
            {
                string type = GetString(split_command, "type");
                ScenarioInfo info = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.EFFECT, type);
                m_scenario.Add(info);
                return;
            }

            //会話をオールクリア
            if (line.StartsWith("[text_all_clear"))
            {
                ScenarioInfo info = new ScenarioInfo(0, pos, ScenarioInfo.eCommand.TEXT_ALL_CLEAR);
                m_scenario.Add(info);
                return;
            }

        }
		catch(Exception e)
		{
			Debug.LogError ("ScenarioAnalyze Error :" + line + "\ne : " + e);
		}
    }

    #region 引数取得系
    //指定のキーとなる文字列を指定してそれに該当するデータを文字列として取得
    private string GetString(string[] _col, string key, bool log = true)
	{
		// Returns the value of the first token after the command name that begins with key, taken
		// from between its first two quotes. Because matching is by prefix, a key also matches a
		// longer key that starts with it. For example, in `index="2"]`, key "index" gives "2".
		string ret = null;
		if (_col == null)
		{
			return ret;
		}
		for(int i = 1; i < _col.Length; i++)
		{
			if(_col[i] == null) {continue;}
			if(!_col[i].StartsWith(key)) {continue;}
			int index = _col[i].IndexOf("\"");		    // "を探す
			string sub = _col[i].Substring(index+1);	//その直後から、
			index = sub.IndexOf("\"");				    //2つ目の"を探し
			ret = sub.Substring(0, index);			    //keyが指す値を取り出す。
			break;
		}
		return ret;
	}
	//文字列データを単精度浮動小数点数に変える
	private float GetFloat(string[] _col, string key, bool log = true)
	{
		// NaN marks a missing argument; callers test it with float.IsNaN.
		float ret = float.NaN;
		string val = GetString(_col, key, false);
		if (val == null)
		{
			return ret;
		}
		// float.Parse reads "." as the decimal mark whatever the device's culture; a parse error
		// goes up to CommandAnalyze's catch.
		ret = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
		return ret;
	}
	//文字データを、整数にする
	private int GetInt(string[] _col, string key)
	{
		// A missing key gives 0, the same as an explicit "0".
		int ret = 0;
		string val = GetString(_col, key, false);
		if (val == null)
		{
			return ret;
		}
		ret = int.Parse(val);
		return ret;
	}
	//bool値を取り出す
	private bool GetBool(string[] _col, string key)
	{
		// bool.Parse accepts "true" or "false" in any letter case. Any other text throws to
		// CommandAnalyze's catch; a missing key gives false.
		bool ret = false;
		string val = GetString(_col, key,false);
		if (val == null)
		{
			return ret;
		}
		ret = bool.Parse(val);
		return ret;
	}
	//Vectorをとりだすよ。
	private Vector3 GetVector3(string[] _col, string key)
	{
		// Parses up to three comma-separated numbers; parts not given stay NaN. For example,
		// "10,20" gives (10, 20, NaN), and "1,2,3,4" uses only 1, 2 and 3.
		Vector3 ret = new Vector3(float.NaN, float.NaN, float.NaN);
		string val = GetString(_col, key,false);
		char[] charspl = new char[]{','};
		if (val == null)
		{
			return ret;
		}
		string[] vec = val.Split(charspl);
		List<float> pos = new List<float>();
		for (int i = 0; i < Mathf.Min(3, vec.Length); i++)
		{
			pos.Add(float.Parse(vec[i], System.Globalization.CultureInfo.InvariantCulture));
		}
		switch (pos.Count)
		{
		case 1:
			ret = new Vector3(pos[0], float.NaN, float.NaN);
			break;
		case 2:
			ret = new Vector3(pos[0], pos[1], float.NaN);
			break;
		case 3:
			ret = new Vector3(pos[0], pos[1], pos[2]);
			break;
		}
		return ret;
	}
    #endregion


    public static T Load<T>(string _path) where T : UnityEngine.Object
    {
        // The last segment is the asset name and the rest is the folder. For example,
        // "scenario/ch1/s01" gives folder "scenario/ch1" and asset "s01". A path with no '/' uses
        // the same string as both folder and name.
        string[] split = _path.Split(new char[] { '/' });
        string path = split[0];

        for (int i = 1; i < split.Length - 1; i++)
        {
            path = path + "/" + split[i];
        }
        return ABLoader.Load<T> (path, split [split.Length - 1], true);
	}
}
