/*
 * Shows the scenario background on two panels, CurrentBG and NextBG, that sit under an animated
 * transform. The first LoadBG puts its object straight into the current panel. Later loads go into
 * the next panel, and UpdateBG raises that panel's alpha each frame until ShiftBG destroys the old
 * background and moves the new one into the current panel. UpdateBG also counts down a timed
 * background animation and stops it at zero. Start must run first, because it finds the Animator,
 * transform and panels that the other methods use.
 */
using UnityEngine;

//-----------------------------
// ビューワの背景周りのもの
//-----------------------------
public class ScenarioBGController : MonoBehaviour
{
    public enum eFadeType
    {
        NORMAL = 0,     // 通常のフェードイン。
        BOX = 1,    // テキストボックスの表示と同時に背景のフェードが始まる.
    };

	// 背景
	private GameObject m_next_bg;				//次の背景
	private GameObject m_current_bg;			//表示中の背景

	private UIPanel m_next_bg_panel;			//次の背景
	private UIPanel m_current_bg_panel;		//表示中の背景

	private float m_bg_switch_time;			//背景切り替え時間

    private ScenarioViewer m_viewer;        // ビューワの参照

	// bg_anim
	private Transform m_anim_transform;
	private Animator m_bg_anim;
	private bool m_is_animation;
	private float m_bg_anim_time;
	private bool m_bg_anim_infinit;

	// Use this for initialization
	void Start()
	{
		m_bg_anim = Common.ComponentFindChild<Animator>(this.gameObject, "Anim");
		m_anim_transform = Common.ComponentFindChild<Transform>(this.gameObject, "Anim/AnimTransform");

		m_bg_anim_infinit = false;
		m_bg_anim_time = 0.0f;
		m_is_animation = false;

		if (m_next_bg_panel == null)
		{
			m_next_bg_panel = Common.ComponentFindChild<UIPanel>(this.gameObject, "Anim/AnimTransform/NextBG");
		}
		if (m_current_bg_panel == null)
		{
			m_current_bg_panel = Common.ComponentFindChild<UIPanel>(this.gameObject, "Anim/AnimTransform/CurrentBG");
		}
	}

	public void LoadBG(string path, float switch_time = 1.0f, eFadeType e_fade_type = eFadeType.NORMAL)
	{
		GameObject rt = ScenarioViewer.Load<GameObject>(path);
		if (rt == null)
		{
			return;
		}

		GameObject o = UnityEngine.Object.Instantiate(rt) as GameObject;
		o.SetActive(true);
		GameObject pivotTransform = Common.GoFindChild(o, "Pivot");
		Common.GoSetLocalPos(pivotTransform, Vector3.zero);

		GameObject parent;
		if (m_current_bg == null)
		{
			parent = m_current_bg_panel.gameObject;
		}
		else
		{
			parent = m_next_bg_panel.gameObject;
		}
		Common.GoSetParent(o, parent);
		// A NaN time makes the next FadeBG swap at once with no fade. At 60 fps, a time of 0.5
		// raises alpha by about 0.033 per frame.
		m_bg_switch_time = switch_time;

		if (m_current_bg == null)
		{
			m_current_bg = o;
		}
		else
		{
			// A new load while a fade runs replaces m_next_bg and removes the old object from the
			// scene.
			if (m_next_bg != null) Object.Destroy(m_next_bg);
			m_next_bg = o;
		}
	}

    //-----------------------------------------------
    // 背景のアニメ処理をアップデート
    //-----------------------------------------------
	public void UpdateBG(float _deltaTime)
	{
		FadeBG(_deltaTime);
		UpdateBGAnim(_deltaTime);
	}

    // 次の背景がNULLだったら、何もせず変える速度の処理をしとく
	private void FadeBG(float _deltaTime)
	{
		if (m_next_bg == null) {
			return;
		}
		if (float.IsNaN (m_bg_switch_time)) {
			ShiftBG ();
			return;
		}

		// 次の背景のアルファ値をちょっとずつFade
		float porc = m_next_bg_panel.alpha;
		// Starts from the panel's current alpha, which ShiftBG sets back to 0 after each swap.
		porc += _deltaTime/m_bg_switch_time;

		if (porc >= 1.0f)
		{
			ShiftBG();
		}
		else
		{
			m_next_bg_panel.alpha = porc;
		}
	}

	private void UpdateBGAnim(float _deltaTime)
	{
		if ( m_is_animation == false || m_bg_anim_infinit ) return;
		m_bg_anim_time -= _deltaTime;
		if ( m_bg_anim_time <= 0.0f )
		{
            // アニメーションが終わった
			StopBGAnim();
		}
	}

	private void ShiftBG()
	{
		Object.Destroy(m_current_bg);

        // 次にいく
		Common.GoSetParent(m_next_bg,m_current_bg_panel.gameObject);
		m_current_bg_panel.alpha = 1.0f;
		m_current_bg = m_next_bg;
		// Turning the object off and on again after it is reparented runs its components'
		// OnDisable and OnEnable handlers.
		m_current_bg.SetActive(false);
		m_current_bg.SetActive(true);
		m_next_bg_panel.alpha = 0f;
		m_next_bg = null;
	}

	/// <summary>
	/// 背景消去命令。
	/// </summary>
	public void ClearBg()
	{
		if (m_current_bg != null)
		{ 
			UnityEngine.Object.Destroy(m_current_bg);
			m_current_bg = null;
		}
		if (m_next_bg != null)
		{
			UnityEngine.Object.Destroy(m_next_bg);
			m_next_bg = null;
		}

	}

	public void PlayAnim( string anim_name, float time = 0.5f )
	{
		m_bg_anim.Play(anim_name);
		// A time of zero or below makes the animation run until it is stopped, because
		// UpdateBGAnim skips the countdown.
		if ( time <= 0.0f )
		{
			m_bg_anim_infinit = true;	// この場合、アニメーションは永遠に続く
		}
		else
		{
			m_bg_anim_infinit = false;
			m_bg_anim_time = time;
		}
		m_is_animation = true;
	}
	public void StopAnim()
	{
		m_bg_anim.Stop();
		m_bg_anim_time = 0.0f;
		m_is_animation = false;
		m_bg_anim_infinit = false;
	}

	public Vector2 GetBGPosition()
	{
		// Converting to Vector2 drops the z part of the local position.
		return m_anim_transform.localPosition;
	}

	public void StopBGAnim()
	{
		// Unlike StopAnim, this also moves AnimTransform back to the origin, so GetBGPosition
		// returns zero afterwards. It leaves m_bg_anim_infinit unchanged.
		m_bg_anim_time = 0.0f;
		m_bg_anim.Stop();
		m_anim_transform.localPosition = Vector3.zero;
		m_is_animation = false;
	}
}
