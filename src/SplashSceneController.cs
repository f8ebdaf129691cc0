/*
 * Runs the splash screen: on start it cancels and clears local notifications, plays a logo sound
 * and marks the game as played. Each frame it steps a phase machine that fades the overlay texture
 * out, holds the logo, fades the texture back in and then loads the Game scene. ChangePhase is the
 * only place the phase changes, and it zeroes m_elapse, so each phase times itself from zero.
 * Touches shorten or end the logo hold.
 */
using UnityEngine;


/// <summary>
/// スプラッシュシーン制御
/// </summary>
public class SplashSceneController : MonoBehaviour {

    // Hammyサウンド再生有無で出し分けを行うため、ゲーム起動有無フラグに使うKeyを作る
    private const string HAS_PLAYED_GAME = "HasPlayedGame";
    // 再生サウンドの2種類をパスで作っておく
    private const string SOUND_LOGO_PATH = "Sounds/SE/SoundLogo/SE_SoundLogo";
    private const string SOUND_LOGO_HAMMY_PATH = "Sounds/SE/SoundLogo/SE_SoundLogo_Hammy";
    // Hammy出現確率(%)
    private const int HAMMY_PROB = 3;


    [SerializeField]
    private UITexture m_tex_fade;

    //フェード時間
    [SerializeField]
    private float m_fade_time = 0.4f;

    /// <summary>
    /// Hold time in seconds for LOGO_WAIT; a touch during FADE_IN overwrites it with 0.5.
    /// </summary>
    [SerializeField]
    private float m_logo_wait_time = 1.0f;

    //経過時間
    private float m_elapse;

    /// <summary>
    /// The phase holds START_WAIT, the default 0, until Start switches to FADE_IN. Update has no
    /// case for START_WAIT or END, so END leaves the controller idle.
    /// </summary>
    private enum ePhase
    {
        START_WAIT = 0,
        FADE_IN,
        LOGO_WAIT,
        FADE_OUT,
        NEXT_SCENE,
        END,
    }

    //段階
    private ePhase m_phase;


	// Use this for initialization
	void Start () 
    {
		//プッシュ通知をキャンセルする
        LocalNotificationUtil.CancelAllNotification_Native();

		LocalNotificationUtil.ClearAllNotification_Native();

		//フェードイン
		ChangePhase( ePhase.FADE_IN );

        // ロゴサウンドをここで鳴らす。
        bool isPlayedBefore = PlayerPrefs.GetInt(HAS_PLAYED_GAME) == 1;                                   // プレイ経験有り判定
        // Random.Range with ints excludes 100, so 0..2 pass the check: HAMMY_PROB of 100 values,
        // on runs after the first.
        bool isHammySound   = isPlayedBefore && Random.Range(0, 100) < HAMMY_PROB;                       // 普通のサウンド or Hammyサウンドの判定
        // isPlayedBefore is false on a first launch because GetInt returns 0 for an absent key, so
        // that launch loads the normal logo path.
        AudioClip audioClip = Resources.Load(isHammySound ? SOUND_LOGO_HAMMY_PATH : SOUND_LOGO_PATH, typeof(AudioClip)) as AudioClip;   // ロゴサウンド読み込み

        //ロゴSE音を取得してAudioクリップ化する
        if ( audioClip != null )
        {
            // The AudioSource is added at runtime only when the clip loaded, so a failed load
            // plays nothing.
            AudioSource audio = this.gameObject.AddComponent<AudioSource>();
            audio.clip = audioClip;
            audio.Play();
        }

        // 経験フラグを立てる。
        PlayerPrefs.SetInt(HAS_PLAYED_GAME, 1);


    }
	
	// Update is called once per frame
	void Update () {

        //経過時間を進める
        m_elapse += Time.fixedDeltaTime;

        //お触りがあった？
        bool is_touch = ( Input.touchCount > 0 );

        //段階
        switch( m_phase )
        {
            case ePhase.FADE_IN:
                {
                    //不透明度を変更

                    float a = Mathf.Clamp01( m_elapse / m_fade_time );

                    if (m_tex_fade != null)
                    {
                        // Alpha runs from 1 to 0 over m_fade_time: with 0.4 s and m_elapse at 0.2,
                        // a is 0.5 and alpha is 0.5.
                        m_tex_fade.alpha = 1.0f - a;
                    }

                    //お触りがあったら待ち時間を短くする
                    if (is_touch)
                    {
                        // This changes only the hold used later by LOGO_WAIT; the fade keeps its
                        // length.
                        m_logo_wait_time = 0.5f;
                    }

                    if (m_elapse >= m_fade_time)
                    {
                        this.ChangePhase(ePhase.LOGO_WAIT);
                    }
                }
                break;

            case ePhase.LOGO_WAIT:
                {
                    if( is_touch )
                    {
                        // Adding the whole hold time makes m_elapse at least m_logo_wait_time, so
                        // a touch moves to FADE_OUT on the same frame: with a hold of 1.0 s, an
                        // elapse of 0.1 becomes 1.1.
                        m_elapse += m_logo_wait_time;
                    }

                    if (m_elapse >= m_logo_wait_time)
                    {
                        this.ChangePhase(ePhase.FADE_OUT);

                    }

                }
                break;

            case ePhase.FADE_OUT:
                {
                    //不透明度を変更
                    float a = Mathf.Clamp01(m_elapse / m_fade_time);

                    if (m_tex_fade != null)
                    {
                        // This mirrors FADE_IN: alpha rises from 0 to 1 and covers the logo before
                        // the scene load.
                        m_tex_fade.alpha = a;
                    }

                    if (m_elapse >= m_fade_time)
                    {
                        this.ChangePhase(ePhase.NEXT_SCENE);
                    }
                }
                break;
            case ePhase.NEXT_SCENE:
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
                    // Moving to END right after LoadScene stops later frames from requesting the
                    // load again.
                    this.ChangePhase(ePhase.END);
                }
                break;

        }
	}

    /// <summary>
    /// 段階を変更
    /// </summary>
    /// <param name="phase"></param>
    private void ChangePhase( ePhase _phase )
    {
        m_phase = _phase;
        // Resetting here is what lets every phase compare m_elapse against its own duration.
        m_elapse = 0.0f;
    }

}
