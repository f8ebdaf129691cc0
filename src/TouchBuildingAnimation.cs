/*
 * Toggles a building between a start and an end animation on each tap, and can drive a second
 * "grade" animator in step with it. Awake derives the clip names from the prefix of the GameObject
 * name and finds the grade animator under a fixed child path. OnTouch calls AnimationPlay, which
 * flips m_start_flag, restarts the matching clips from time 0 and raises the playing flags. While
 * either flag is set, Update polls NextPlayAnimation, which clears each flag once its animator's
 * layer 0 reaches normalizedTime 1.
 */
using UnityEngine;

public class TouchBuildingAnimation : TouchController
{
    // ===========================================================
    // Constants
    // ===========================================================
	private const string PATH_GRADE_GO = "Build/Animation/Grades/Grade";
	// アニメ名
	private const string ANIM_NAME_NEUTRAL = "Neutral";
	private const string ANIM_NAME_START   = "Start";
	private const string ANIM_NAME_LOOP    = "Loop";
	private const string ANIM_NAME_END     = "End";


    // ===========================================================
    // Fields
    // ===========================================================
	/// <summary>
	/// 建物アニメ再生個体.
	/// </summary>
	private Animator		m_base_animator;
	/// <summary>
	/// グレード(サイン等)アニメ再生個体.
	/// </summary>
	private Animator		m_grade_animator;
    /// <summary>
    /// アニメのタイプ.
    /// </summary>
	private bool			m_start_flag;
	/// <summary>
	/// 再生中のフラグ.
	/// </summary>
	private bool			m_base_anim_play;
	/// <summary>
	/// 再生中のフラグ.
	/// </summary>
	private bool			m_grade_anim_play;
	/// <summary>
	/// 再生予定のアニメ名
	/// </summary>
	private string			m_base_anim_start = string.Empty;
	/// <summary>
	/// 再生済みのアニメ名
	/// </summary>
	private string			m_base_anim_end = string.Empty;
	/// <summary>
	/// 再生予定のアニメ名
	/// </summary>
	private string			m_grade_anim_start = string.Empty;
	/// <summary>
	/// 再生済みのアニメ名
	/// </summary>
	private string			m_grade_anim_end = string.Empty;

    // ===========================================================
    // Getter & Setter
    // ===========================================================
    

    // ===========================================================
    // Methods for/from SuperClass/Interfaces
    // ===========================================================
	private void Awake()
	{
		// Assumes an Animator on this GameObject, since AnimationPlay calls it without a null
		// check.
		m_base_animator				= gameObject.GetComponent<Animator>();
		// 階層中required animatorが足らない場合Null
		var array = gameObject.name.Split( '_');
		// 国別
		m_base_anim_start			= array[0] + "_Base_Start01";
		m_base_anim_end				= array[0] + "_Base_End01";
// グレード
string path = PATH_GRADE_GO			+ "01";
// Without the grade child the method returns here, leaving m_grade_animator null and the grade
// clip names empty; every later use of the grade animator checks for null first.
if( this.transform.FindChild( path) == null)
{
	return;
}
		m_grade_animator =			this.transform.FindChild( path).gameObject.GetComponent<Animator>();
		if( m_grade_animator != null)
		{
			m_grade_anim_start		= array[0] + "_G01_Start01";
			m_grade_anim_end		= array[0] + "_G01_End01";
		}
	}

	private void Update()
	{
		if( m_base_anim_play || m_grade_anim_play)
		{	// isPlayingチェック用
			NextPlayAnimation();
		}
	}

    /// <summary>
    /// Replaces the base handler completely, so the base TappedAnimation, the added delegate and
    /// the forwarding to the parent are not run for this component.
    /// </summary>
    public override void OnTouch(TouchController child, bool _isPlayAnim)
    {
		AnimationPlay();
    }


    // ===========================================================
    // Methods
    // ===========================================================
	/// <summary>
	/// タップされた時のアニメーション設定.
	/// アニメ再生自体はNextPlayAnimation()参照
	/// </summary>
	public void AnimationPlay()
	{
		// The first tap sets the flag and plays the start clips, the next clears it and plays the
		// end clips, and the two alternate from then on.
		m_start_flag = !m_start_flag;

		if( m_start_flag)
		{	// the play animation
			m_base_animator.Play(m_base_anim_start, 0, 0.0f);
			if( m_grade_animator != null)
			{
				m_grade_animator.Play(m_grade_anim_start, 0, 0.0f);
				m_grade_anim_play	= true;
			}
		}
		else
		{	// the play animation
			m_base_animator.Play(m_base_anim_end, 0, 0.0f);
			if( m_grade_animator != null)
			{
				m_grade_animator.Play(m_grade_anim_end, 0, 0.0f);
				m_grade_anim_play	= true;
			}
		}

		m_base_anim_play			= true;
	}

    /// <summary>
    /// Unit固有.アニメーションの再生を設定する。
    /// 交差しない二種類
    /// </summary>
    private void NextPlayAnimation()
    {
		AnimatorStateInfo info = m_base_animator.GetCurrentAnimatorStateInfo(0);

		if( m_start_flag)
		{
			// normalizedTime reaches 1.0 when one pass of the current layer 0 state has finished.
			if( info.normalizedTime >= 1.0f && m_base_anim_play)
			{
				m_base_anim_play	= false;
			}
			
			if( m_grade_animator != null && m_grade_anim_play)
			{
				info = m_grade_animator.GetCurrentAnimatorStateInfo(0);
				
				if( info.normalizedTime >= 1.0f)
				{
					m_grade_anim_play = false;
				}
			}
		}
		else
		{
			if( info.normalizedTime >= 1.0f && m_base_anim_play)
			{
				m_base_anim_play	= false;
			}
			
			if( m_grade_animator != null && m_grade_anim_play)
			{
				info = m_grade_animator.GetCurrentAnimatorStateInfo(0);
				
				if( info.normalizedTime >= 1.0f)
				{
					m_grade_anim_play = false;
				}
			}
		}
    }
}
