/*
 * Shows and hides a cannon control panel with an eased scale-and-rotation transition, and fills a
 * progress bar from the cannon's unit-setting animation. Init must run first: it looks up the
 * child objects and the Cannon on a "CannonMock" object, and leaves the panel and button hidden.
 * Display and Hide flip m_is_displayed at once and enter MOVE. Each Run then advances the
 * transition through Move and refreshes the bar. The panel is deactivated only when a hide
 * transition finishes, and the button appears only when no battle tutorial controller is active.
 */
using UnityEngine;


public class UICannonMode : GMonoBehaviour
{
	/// <summary>
	/// Length of one show or hide transition, in seconds.
	/// </summary>
	private readonly float MOVE_EFFECT_TIME				= 0.8f;
	private readonly Vector3 DISPLAY_SIZE				= new Vector3(1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Showing goes from scale 1.4 and 90 degrees about Z down to scale 1.0 and 0 degrees; hiding
	/// runs the reverse.
	/// </summary>
	private readonly Vector3 HIDE_SIZE					= new Vector3(1.4f, 1.4f, 1.4f);
	private readonly float DISPLAY_ROTATION				= 0.0f;
	private readonly float HIDE_ROTATION				= 90.0f;

	enum eState : int
	{
		IDLE	= 0,
		MOVE	= 1,
	}

	// ============================================================.
	// メンバ変数.
	// ============================================================.
	private eState m_state			= eState.IDLE;		// 状態.

	private Vector3 m_start_scale	= Vector3.zero;			//開始時のスケール.
	private Vector3 m_target_scale	= Vector3.zero;			//目標のスケール.
	private float m_start_rot		= 0.0f;					//開始時の回転.
	private float m_target_rot		= 0.0f;					//目標の回転.
	private float m_elapsed_time	= 0.0f;					//経過時間.

	private GameObject m_trans_obj;							//移動先のオブジェクト.
	private UISprite m_bar_sprite;							//バースプライト.
	private GameObject m_bar_back;							//バー背景オブジェクト.
	private GameObject m_button;							//押下ボタン.

	private Cannon m_cannon;								//大砲.

	private Transform m_frame;								//親になるTransform.

	private bool m_is_displayed	= false;

	/// <summary>
	/// 大砲を取得.
	/// </summary>
	/// <returns>The cannon.</returns>
	public Cannon GetCannon()
	{
		return m_cannon;
	}

	/// <summary>
	/// 表示されているか取得プロパティ.
	/// </summary>
	/// <value><c>true</c> if this instance is displayed; otherwise, <c>false</c>.</value>
	public bool IsDisplayed
	{
		get { return m_is_displayed; }
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		// 初期化.
		m_state	= eState.IDLE;
		m_cannon = GameObject.Find("CannonMock").GetComponent<Cannon>();

		// オブジェクトを探索して設定.
		m_trans_obj	= transformex.transform.FindChild("Transform").gameObject;

		m_bar_sprite	= transformex.transform.FindChild("Transform/BarFront").GetComponent<UISprite>();
		m_bar_back		= transformex.transform.FindChild("Transform/BarBack").gameObject;

		m_frame			= transformex.transform.FindChild("Transform/Frame");

		m_button		= transformex.transform.FindChild("Transform/Button").gameObject;

		// 隠しておく.
		m_trans_obj.SetActive(false);

		m_is_displayed	= false;

		// ボタンオブジェクトも隠しておく.
		m_button.SetActive(false);
	}

	/// <summary>
	/// 実行.
	/// </summary>
	public void Run()
	{
		// 状態で分岐.
		switch(m_state)
		{
			case eState.IDLE:
				break;
			case eState.MOVE:
				Move();
				break;
		}

		UpdateProgress();
	}

	/// <summary>
	/// UIを表示する.
	/// </summary>
	public void Display()
	{
		// Repeated calls while shown are ignored, so a transition is restarted only by a real
		// change of state.
		if (m_is_displayed) { return; }

		m_is_displayed	= true;

		// 状態を移動に.
		m_state	= eState.MOVE;

		// Always starts from the fixed hidden pose. Reversing a half-finished hide therefore jumps
		// to HIDE_SIZE instead of continuing from the current pose.
		m_elapsed_time	= 0.0f;

		// 移動情報を設定.
		m_start_scale	= HIDE_SIZE;
		m_target_scale	= DISPLAY_SIZE;
		m_start_rot		= HIDE_ROTATION;
		m_target_rot	= DISPLAY_ROTATION;

		// ゲージ部分はゼロに.
		m_bar_sprite.fillAmount	= 0.0f;

		// オブジェクトを表示.
		m_trans_obj.SetActive(true);

		// バー部分は表示.
		m_bar_sprite.gameObject.SetActive(true);
		m_bar_back.SetActive(true);

		// チュートリアル中はボタンを表示しない.
		if (BattleTutorialManager.activeTutorialController == null)
		{
			// ボタンオブジェクトを表示.
			m_button.SetActive(true);

			// ボタンのアニメーション再生.
			Animator anim = m_button.GetComponent<Animator>();

			anim.Play("ButtonOn", 0, 0.0f);
		}
	}

	/// <summary>
	/// UIを隠す.
	/// </summary>
	public void Hide()
	{
		if (!m_is_displayed) { return; }

		m_is_displayed	= false;

		// 状態を移動に.
		m_state	= eState.MOVE;

		m_elapsed_time	= 0.0f;

		// 移動情報を設定.
		m_start_scale	= DISPLAY_SIZE;
		m_target_scale	= HIDE_SIZE;
		m_start_rot		= DISPLAY_ROTATION;
		m_target_rot	= HIDE_ROTATION;

		// ボタンのアニメーション再生.
		Animator anim = m_button.GetComponent<Animator>();

		// The panel and bar stay active here; Move deactivates them once the transition ends.
		anim.Play("ButtonOff", 0, 0.0f);
	}

	/// <summary>
	/// 大砲のUI表示管理.
	/// </summary>
	/// <param name="_isActive">If set to <c>true</c> is active.</param>
	public void CannonUIDisplay(bool _isActive, bool _isRedisplay)
	{
		// The panel is toggled only while it counts as displayed, and activating it also asks the
		// battle camera to focus on this cannon.
		if (m_is_displayed){
			m_trans_obj.SetActive( _isActive );
			if( _isActive ){
				m_cannon.battleCamera.StateChangeEeee( BattleCamera.eState.FOCUS_CANNON, m_cannon );
			}
		}

		// With _isRedisplay false the panel is marked hidden without a transition, so the next
		// Display call runs fully again.
		if (!_isRedisplay){
			m_is_displayed	= false;
		}

	}

	/// <summary>
	/// 移動.
	/// </summary>
	private void Move()
	{
		m_elapsed_time += Time.deltaTime;

		// time/total_timeの割合で算出.
		float t = Mathf.Clamp01(m_elapsed_time/MOVE_EFFECT_TIME);

		// スケール.
		Vector3 set_scale	= Easing.Ease(m_start_scale, m_target_scale, t, Easing.EASING_TYPE.OUT);
		Vector3 set_euler	= new Vector3(0.0f, 0.0f, Easing.Ease(m_start_rot, m_target_rot, t, Easing.EASING_TYPE.OUT));

		m_frame.localScale			= set_scale;
		m_frame.localEulerAngles	= set_euler;

		// 時間がきたら.
		if (m_elapsed_time >= MOVE_EFFECT_TIME)
		{
			// 状態を戻す.
			m_state = eState.IDLE;

			// m_is_displayed was already set by Display or Hide, so this tells a finished hide
			// apart from a finished show.
			if (!m_is_displayed)
			{
				m_trans_obj.SetActive(false);

				m_bar_sprite.gameObject.SetActive(false);
				m_bar_back.SetActive(false);
			}
		}
	}

	/// <summary>
	/// 進捗状況更新.
	/// </summary>
	private void UpdateProgress()
	{
		if (!m_is_displayed) { return; }

		float norm = m_cannon.GetSetUnitAnimationNormalizeTime();

		m_bar_sprite.fillAmount = norm;
		// The bar is hidden once full while the panel stays displayed. Display sets the bar back
		// to active and to zero fill.
		if (m_bar_sprite.fillAmount >= 1.0f)
		{
			m_bar_sprite.gameObject.SetActive(false);
			m_bar_back.SetActive(false);
		}
	}

	/// <summary>
	/// 射撃中断.
	/// </summary>
	public void CancelShot()
	{
		m_cannon.OnReleaseSettingUnit();
	}

	/// <summary>
	/// バーが最大値に達しているか取得.
	/// </summary>
	/// <returns>The bar max.</returns>
	public bool IsBarMax()
	{
		if (!m_is_displayed) { return false; }

		// Updates fillAmount the same way UpdateProgress does, so the answer reflects the cannon's
		// current animation progress.
		float norm = m_cannon.GetSetUnitAnimationNormalizeTime();
		m_bar_sprite.fillAmount = norm;

		// 最大に達しているか判定.
		if (m_bar_sprite.fillAmount >= 1.0f)
		{
			return true;
		}
		return false;
	}
}
