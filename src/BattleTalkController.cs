/*
 * Plays a sequence of talk lines across the left and right balloons. Each line is shown for a time
 * that grows with its text length. StartTalk stores the lines and shows the first at once. Run
 * then counts the timer down each frame, advances to the next line when it reaches zero, and steps
 * both balloons. Once the lines run out, both balloons are closed. IsFinishTalk reports completion
 * only after both have returned to idle. Init must run before StartTalk or Run.
 */
using UnityEngine;


/// <summary>
/// バトルトークコントローラ
/// </summary>
public class BattleTalkController : BattleBehaviour
{
	public enum eTalkUnitType
	{
		PC = 0,
		NPC
	}

	public enum eUnitFaceType
	{
		NORMAL,
		ANGRY,
		ENJOY,
		SMILE,
		WORRY,
	}


	private GameObject m_right_talk_obj;
	private GameObject m_left_talk_obj;
	private BattleTalk m_right_talk;
	private BattleTalk m_left_talk;
	private GameClass.BattleTalkInfo[] m_talk_infos;
	private float m_elapsed_time;
	private int m_talk_index;
	private bool m_visual;	// ビジュアル演出も行うか
	private bool m_sound;	// サウンドの演出も行うか
	/// <summary>
	/// Display time per line is TALK_DISP_TIME plus TALK_LENGTH_TIME for each character of text.
	/// </summary>
	private readonly float TALK_DISP_TIME = 1.0f;
	private readonly float TALK_LENGTH_TIME = 0.2f;

	private readonly string LEFT_OPEN_ANIM_NAME = "Open_Left";
	private readonly string LEFT_CLOSE_ANIM_NAME = "Close_Left";
	private readonly string RIGHT_OPEN_ANIM_NAME = "Open_Right";
	private readonly string RIGHT_CLOSE_ANIM_NAME = "Close_Right"; 



	/// <summary>
	/// 初期化
	/// </summary>
	public void Init()
	{
		m_right_talk_obj = transform.FindChild( "Right/ScenarioFrame" ).gameObject;
		m_left_talk_obj = transform.FindChild( "Left/ScenarioFrame" ).gameObject;
		m_right_talk = m_right_talk_obj.AddComponent<BattleTalk>();
		m_left_talk = m_left_talk_obj.AddComponent<BattleTalk>();
		m_right_talk.Init( BattleTalk.eType.RIGHT );
		m_left_talk.Init( BattleTalk.eType.LEFT );

		m_talk_index = 0;
		// A full display time is loaded here so nothing advances before StartTalk supplies lines.
		m_elapsed_time = TALK_DISP_TIME;
	}
	
	/// <summary>
	/// 会話開始
	/// </summary>
	public void StartTalk( GameClass.BattleTalkInfo[] _talk_infos, bool visual = false, bool sound = false )
	{
		m_talk_infos = _talk_infos;
		m_elapsed_time = TALK_DISP_TIME;
		m_talk_index = 0;
		m_visual = visual;
		m_sound = sound;

		// The first line is shown immediately; Next also reloads the timer for that line.
		Next();
	}

	/// <summary>
	/// 会話が終了したかどうかを返す
	/// </summary>
	public bool IsFinishTalk()
	{
		return !m_right_talk.IsTalking() && !m_left_talk.IsTalking();
	}

	/// <summary>
	/// 会話を終了する
	/// </summary>
	public void EndTalk()
	{
		m_elapsed_time = 0.0f;
		if( m_talk_infos != null )
		{
			// Pushing the index past the end makes the next Next call close both balloons rather
			// than show another line.
			m_talk_index = m_talk_infos.Length;
		}
	}

	/// <summary>
	/// 実行
	/// </summary>
	public void Run()
	{
		if( UITutorialManager.IsPlaying() ) return;

		// The advance check comes before the decrement, so a timer that reaches zero this frame
		// advances on the following Run.
		if( IsCanGoNext() )
		{
			Next();
		}
		m_elapsed_time = Mathf.Max( m_elapsed_time - Time.deltaTime, 0 );

		m_right_talk.Run();
		m_left_talk.Run();
	}
	
	/// <summary>
	/// 次のチークに進む
	/// </summary>
	private void Next()
	{
		// チーク情報がない場合
		if( m_talk_infos == null )
		{
			return;
		}

		// 最後のチークを表示し終わったら
		if( m_talk_infos.Length <= m_talk_index )
		{
			// チークを閉じる
			CloseTalk();
			return;
		}

		GameClass.BattleTalkInfo info = m_talk_infos[m_talk_index];

		if( info.side == BattleTalk.eType.LEFT )
		{
			m_left_talk.SetTalkInfo( info );

		}
		else
		{
			m_right_talk.SetTalkInfo( info );
		}

		// ビジュアルかサウンドの演出を行う場合
		if( m_visual || m_sound )
		{
			// Talking states are only applied to player units whose id matches the speaker, and
			// not to units in player standby.
			if( info.unit_type == GameClass.BattleTalkInfo.eUnitType.PC )
			{
				for( int i=0;i<unitManager.playerUnits.Count;i++ )
				{
					if( unitManager.playerUnits[i] != null &&
						unitManager.playerUnits[i].unitId == info.unit_id &&
						!unitManager.playerUnits[i].IsStatePlyStandBy() )
					{
						( unitManager.playerUnits[i] as TelvaTixBase ).StateTalking( m_visual, m_sound );
					}
				}
			}
		}

		m_talk_index++;
		// For example, a 20-character line stays for 1.0 + 0.2 × 20 = 5.0 seconds before the next
		// one.
		m_elapsed_time = TALK_DISP_TIME + TALK_LENGTH_TIME * info.text.Length;
	}

	/// <summary>
	/// 次のチークに進めるかどうかを返す
	/// </summary>
	private bool IsCanGoNext()
	{
		return m_elapsed_time <= 0.0f;
	}

	/// <summary>
	/// 会話を閉じる
	/// </summary>
	private void CloseTalk()
	{
		m_left_talk.Close();
		m_right_talk.Close();
	}

	/// <summary>
	/// 表示の制御
	/// </summary>
	/// <param name="on"></param>
	public void Show( bool on )
	{
		// Hiding deactivates the balloon objects but leaves their state machines and timers
		// untouched.
		m_left_talk.gameObject.SetActive( on );
		m_right_talk.gameObject.SetActive( on );

		// UI アニメのフェードによってUI表示が非アクティブの状態で呼ばれアニメ再生ができないためケア
		if( on )
		{
			// 左
			string playAnim = string.Empty;
			if( m_left_talk.IsTalkOpen() ) playAnim = LEFT_OPEN_ANIM_NAME;
			else if( m_left_talk.IsTalkClose() ) playAnim = LEFT_CLOSE_ANIM_NAME;

			if( playAnim != string.Empty )
			{
				m_left_talk_obj.GetComponent<Animator>().Play( playAnim, 0, 0.0f );
			}

			// 右
			playAnim = string.Empty;
			if( m_right_talk.IsTalkOpen() ) playAnim = RIGHT_OPEN_ANIM_NAME;
			else if( m_right_talk.IsTalkClose() ) playAnim = RIGHT_CLOSE_ANIM_NAME;
			
			if( playAnim != string.Empty )
			{
				m_right_talk_obj.GetComponent<Animator>().Play( playAnim, 0, 0.0f );
			}
		}
	}

	/// <summary>
	/// 会話をスキップする
	/// </summary>
	public void Skip()
	{
		if( m_elapsed_time > 0.0f )
		{
			// Instead of advancing instantly, a skip leaves 0.1 seconds, so the next line appears
			// a few frames later through the normal Run path.
			m_elapsed_time = 0.1f;
		}
	}
}
