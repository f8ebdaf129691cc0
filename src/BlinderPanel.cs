/*
 * Drives a panel that covers the screen through named Animator states, and exposes the most
 * recently awakened instance through instance. PlayClose and PlayOpen start the blind and reveal
 * animations. OnCloseEnd asks the scene manager to change scene, and OnOpenEnd switches to Standby
 * and sends OnSceneChanged to the scene root. IsFade lets callers poll whether the last requested
 * animation is still playing.
 */
using UnityEngine;
using System.Collections.Generic;

/// 画面暗転のコントローラ
public class BlinderPanel : MonoBehaviour
{
	[SerializeField]
	private UILabel m_title_label    = null;
	[SerializeField]
	private UILabel m_contents_label = null;
	/// 画面の入力を防ぐオブジェクト(今はObjectRootに.)
	[SerializeField]
	private GameObject m_inputStealer;
	public enum eBlindType
	{
		BLIND,
		TO_SCENE,
		STANDBY,
		//シネマ演出
		FADE_IN,
		FADE_OUT,
		WHITE_IN,
		WHITE_OUT,
		//ローディングのみ(演出も何もナシ)
		LOADING_ONLY,
	}

	/// <summary>
	/// Every eBlindType needs an entry; an enum value without one makes PlayAnimation and
	/// IsCurrentAnimation throw KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<eBlindType, string> m_anima_name = new Dictionary<eBlindType, string>()
	{
		{ eBlindType.BLIND,       "Blind" },
		{ eBlindType.TO_SCENE,    "ToScene" },
		{ eBlindType.STANDBY,     "Standby" },
		{ eBlindType.FADE_IN, "FadeIn" },
		{ eBlindType.FADE_OUT, "FadeOut" },
		{ eBlindType.WHITE_IN, "WhiteIn" },
		{ eBlindType.WHITE_OUT, "WhiteOut" },
		{ eBlindType.LOADING_ONLY, "LoadingOnly" },
	};
	
	private SceneManager smInstance;
	
	public Animator iAnimator;
	
	private string m_current_anm_name;

	// インスタンス取得.
	private static BlinderPanel		s_instance	= null;
	public static BlinderPanel instance {
		get {
			return s_instance;
		}
	}

	public SceneManager sceneManager
	{
		get
		{
			if (smInstance == null)
			{
				smInstance = SceneManager.Search();
			}
			return smInstance;
		}
	}
	
	public Animator animator
	{
		get
		{
			if (iAnimator == null)
			{
				iAnimator = GetComponent<Animator>();
			}
			return iAnimator;
		}
	}
	
	private void Awake()
	{
		s_instance = this;
		SetupFirstFadeout();
	}
	
	private bool IsCurrentAnimation(eBlindType _type)
	{
		return m_current_anm_name == m_anima_name[_type];
	}
	public void PlayAnimation(eBlindType _type)
	{
		m_current_anm_name = m_anima_name[_type];
		animator.Play(m_current_anm_name);
	}
	public void PlayClose()
	{
		PlayAnimation(eBlindType.BLIND);
	}
	public void OnCloseEnd()
	{
		sceneManager.ChangeSceneSafe();
	}
	public void PlayOpen()
	{
		PlayAnimation(eBlindType.TO_SCENE);
	}
	public void OnOpenEnd()
	{
		// Returns when Standby is already the current animation, so OnSceneChanged is sent only
		// once per open; after IsFade clears the name, a later call gets through again.
		if (IsCurrentAnimation(eBlindType.STANDBY))
			return;
		
		PlayAnimation(eBlindType.STANDBY);
		sceneManager.sceneRootObject.SendMessage("OnSceneChanged");
	}
	public void FadeIn()
	{
		PlayAnimation(eBlindType.FADE_IN);
	}
	public void FadeOut()
	{
		PlayAnimation(eBlindType.FADE_OUT);
	}
	public void WhiteIn()
	{
		PlayAnimation(eBlindType.WHITE_IN);
	}
	public void WhiteOut()
	{
		PlayAnimation(eBlindType.WHITE_OUT);
	}

	// フェード中かを判定.
	public bool IsFade()
	{
		// Empty means either that no animation was requested or that the last one already reported
		// finishing.
		if(string.IsNullOrEmpty(m_current_anm_name))
		{
			return false;
		}

		// Until the Animator has entered the requested state, for example just after Play, the
		// state name differs and the fade counts as still running.
		AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
		// 現在のアニメーション確認.
		if(!state.IsName(m_current_anm_name))
		{
			return true;
		}

		// アニメが終了しているか.
		if(state.normalizedTime >= 1.0f)
		{
			// Clearing the name makes later calls return false at once, without asking the
			// Animator.
			m_current_anm_name = string.Empty;
			return false;
		}
		// フェード中.
		return true;
	}

	//TIPSの文字列を設定
	public void SetBlindContentsText(string _tips_contents)
	{	
		// The title label is only checked for text here; it is never assigned.
		if(m_title_label)
		{
			// 一旦更新フラグをセットしないとうまく行かないケースがあるので.
			m_title_label.MarkAsChanged();
			var text = m_title_label.processedText;
			if(string.IsNullOrEmpty(text))
			{
				Debug.LogError("Tipsタイトルが空です！");
			}
		}
		if(m_contents_label)
		{	
			m_contents_label.text = _tips_contents;
			// 一旦更新フラグをセットしないとうまく行かないケースがあるので.
			m_contents_label.MarkAsChanged();
			var text = m_contents_label.processedText;
			if(string.IsNullOrEmpty(text))
			{
				Debug.LogError("Tipsテキストが空です！");
			}
		}
	}

	// 入力を受け付けないオブジェクトを有効or無効にする.
	public void SetInputStealer(bool is_enable)
	{
		if(m_inputStealer == null)
		{
			// Looks the object up by its child path when the field was not set in the Inspector.
			m_inputStealer = Common.GoFindChild(gameObject, "Panel(90)Blinder/InputStealer");
		}
		Common.GoSetActive(m_inputStealer, is_enable);
	}
	
	/// 外部からのチェックのためにヒエラルキー上で有効にしておく
	private void SetupFirstFadeout()
	{
		// Activates a child named Sprite if one exists; otherwise nothing happens.
		Transform t = transform.FindChild("Sprite");
		if(t != null)
		{
			t.gameObject.SetActive(true);
		}
	}
}
