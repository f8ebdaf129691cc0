/*
 * Abstract base for a tutorial. Subclasses implement Run and the page queries. This class finds
 * the tutorial manager, UI manager and camera by scene tag, and loads the serif, attention, mask
 * and tap objects under the manager's parentHeader, each on first access and then cached. Init
 * must run first. Destroy removes the loaded objects on a scene change.
 */
using UnityEngine;

public abstract class UITutorialController {
	private UITutorialManager m_ui_tutorial_manager = null;
	public UITutorialManager uiTutorialManager {
		get { 
			if (m_ui_tutorial_manager == null) {
				// Needs an object tagged TutorialCamera in the scene; the result is reused after
				// the first lookup.
				m_ui_tutorial_manager = GameObject.FindGameObjectWithTag ("TutorialCamera").GetComponent<UITutorialManager> ();
			}
			return m_ui_tutorial_manager;
		}
	}
	private TutorialSerif m_tutorial_serif = null;
	public TutorialSerif tutorialSerif {
		get {
			if (m_tutorial_serif == null) {
				// First access also triggers the uiTutorialManager lookup, since loading needs its
				// parentHeader.
				m_tutorial_serif = TutorialSerif.Load (uiTutorialManager.parentHeader);
			}
			return m_tutorial_serif;
		}
	}
	private TutorialAttention m_tutorial_attention = null;
	public TutorialAttention tutorialAttention {
		get {
			if (m_tutorial_attention == null) {
				m_tutorial_attention = TutorialAttention.Load (uiTutorialManager.parentHeader);
			}
			return m_tutorial_attention;
		}
	}
	private GameObject m_tutorial_mask = null;
	public GameObject tutorialMask {
		get {
			// Unity's == null is also true for a destroyed GameObject, so after Destroy the next
			// access loads a new mask.
			if (m_tutorial_mask == null) {
				m_tutorial_mask = GL3UIUtility.LoadPrefab ("Ui/Tutorial/Prefab/TutorialMask", uiTutorialManager.parentHeader, null);
			}
			return m_tutorial_mask;
		}
	}
	private TutorialTap m_tutorial_tap = null;
	public TutorialTap tutorialTap {
		get {
			if (m_tutorial_tap == null) {
				m_tutorial_tap = TutorialTap.Load (uiTutorialManager.parentHeader);
			}
			return m_tutorial_tap;
		}
	}
	private AbstractUIManager m_ui_manager = null;
	public AbstractUIManager uiManager {
		get {
			if (m_ui_manager == null) {
				m_ui_manager = GameObject.FindGameObjectWithTag ("SceneRoot").GetComponent<AbstractUIManager> ();
			}
			return m_ui_manager;
		}
	}
	private Camera m_tutorial_camera = null;
	protected Camera tutorialCamera {
		get {
			if (m_tutorial_camera == null) {
				m_tutorial_camera = GameObject.FindGameObjectWithTag ("TutorialCamera").GetComponent<Camera> ();
			}
			return m_tutorial_camera;
		}
	}
	protected readonly float TUTORIAL_SERIF_POS_Y = 150f;
	/// <summary>
	/// チュートリアル終了処理が走ったか？
	/// </summary>
	private bool m_end_flag = false;
	public bool endFlag {
		get { return m_end_flag; }
		set { bool flg = value;
			// Only a false-to-true change calls UpdateTutorialFlag; setting true again, or setting
			// false, does not.
			if (flg && !m_end_flag) {
				uiTutorialManager.UpdateTutorialFlag ();
			}
			m_end_flag = flg;
		}
	}

	/// <summary>
	/// チュートリアル・クエストID
	/// </summary>
	protected int m_quest_id;

	/// <summary>
	/// チュートリアルの走る場所を記述
	/// </summary>
	public abstract void Run ();

	public virtual void Init (int _quest_id) {
		m_quest_id = _quest_id;
		// The mask is loaded here on first use and shown for the whole tutorial.
		tutorialMask.SetActive (true);
	}

	/// <summary>
	/// ポップアップ０マスクの干渉を防ぐ
	/// </summary>
	public void Popup0Mask (PopupController _popup) {
		UIButton tutorial_mask = _popup.transform.FindChild ("0mask").GetComponent<UIButton>();
		// Disabling only the button component stops it taking clicks while the child stays
		// visible.
		tutorial_mask.enabled = false;
	}

	/// <summary>
	/// シーンが変わるときだけ呼んで
	/// </summary>
	public void Destroy () {
		// Each getter loads its object if it was never accessed, so this may create an object only
		// to destroy it.
		Object.Destroy (tutorialSerif.gameObject);
		Object.Destroy (tutorialAttention.gameObject);
		Object.Destroy (tutorialMask.gameObject);
	}

	public virtual void ErrorDestroy () {
		// Subclasses override this to add their own cleanup on errors.
		Destroy ();
	}

	/// <summary>
	/// 何ページ目を表示しているか返してくれるメソッド
	/// </summary>
	public abstract int GetCurrentPage ();

	/// <summary>
	/// 最終ページが何ページ目か返してくれるメソッド
	/// </summary>
	public abstract int GetLastPage ();
}
