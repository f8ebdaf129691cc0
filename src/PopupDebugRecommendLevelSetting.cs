/*
 * Debug popup for three static BattleManager settings: the recommend-level check flag, a
 * unit-level offset from -5 to 5 chosen on a slider, and a quest recommend level chosen from
 * toggles named after the level numbers. Load reads the current values into the controls, and
 * Update shows the offset live. Closing writes all three values back, but only the check flag is
 * persisted in PlayerPrefs.
 */
using UnityEngine;

public class PopupDebugRecommendLevelSetting : PopupController
{
	#region Member variables
	#region enum declaration

	#endregion
	#region enum member variables

	#endregion
	#region Coroutine parameters

	#endregion
	#region Component parameters

	#endregion
	#region Component and Source(prefab etc) variables
	private UIToggle m_enable_toggle;
	private UISlider m_level_slider;
	private UIToggle[] m_quest_recommend_level_toggles;
	private UILabel m_current_slider_label;
	
	private readonly string PATH_ENABLE_TOGGLE						= "TransformObject/EnableToggle/Toggle";
	private readonly string PATH_QUEST_RECOMMEND_LEVEL_TOGGLE_PARENT	= "TransformObject/QuestLevelSetting";
	private readonly string PATH_LEVEL_SLIDER						= "TransformObject/UnitLevelSetting/Slider";
	private readonly string PATH_LEVEL_SLIDER_LABEL					= "TransformObject/UnitLevelSetting/CurrentValueLabel";
	private readonly int SLIDER_MAX = 5;
	private readonly int SLIDER_MIN = -5;

	private bool m_open_flag;
	#endregion
	#endregion // Member variables

	protected override void Load()
	{
		base.Load();
		Init();
	}

	protected override bool IsFinishLoad()
	{
		return true;
	}

	//=======================================================
	//  Mono Function
	//=======================================================
	
	public override void Update()
	{
		base.Update();
		m_current_slider_label.text = SliderValueToQuestRecommendLevel(m_level_slider).ToString();

		// Until OnPopupOpenDone sets m_open_flag, the thumb is placed from the slider value by
		// hand, measured from the centre. With a foreground 200 wide and a value of 0.7, the thumb
		// sits at 140 - 100 = 40.
		if(m_open_flag == false)
		{
			float v = m_level_slider.foregroundWidget.localSize.x * m_level_slider.value - m_level_slider.foregroundWidget.localSize.x*0.5f;
			m_level_slider.thumb.localPosition = new Vector3(v, 0f, 0f);
		}
	}

	//=======================================================
	//  Private Function
	//=======================================================
	private void Init()
	{
		// A missing key reads as 0, so the flag starts out false.
		BattleManager.CheckRecommendLevel = (PlayerPrefs.GetInt("CheckRecommendLevel") == 1);

		m_enable_toggle = transform.FindChild(PATH_ENABLE_TOGGLE).GetComponent<UIToggle>();
		m_level_slider = transform.FindChild(PATH_LEVEL_SLIDER).GetComponent<UISlider>();
		m_quest_recommend_level_toggles = transform.FindChild(PATH_QUEST_RECOMMEND_LEVEL_TOGGLE_PARENT).GetComponentsInChildren<UIToggle>();
		m_current_slider_label = transform.FindChild(PATH_LEVEL_SLIDER_LABEL).GetComponent<UILabel>();
		
		m_enable_toggle.value = BattleManager.CheckRecommendLevel;
		int precision = Mathf.Abs(SLIDER_MAX) + Mathf.Abs(SLIDER_MIN);
		// Maps the offset onto 0..1 across a span of 10, so an offset of 2 gives (2 + 5) / 10 =
		// 0.7.
		int normalized_value = BattleManager.AddValueToUnitLevel - SLIDER_MIN;
		m_level_slider.value = (float)normalized_value / (float)precision;
		
		// Needs a toggle named after the current quest level; if none matches, Find returns null
		// and the next line throws.
		var target_toggle = System.Array.Find(m_quest_recommend_level_toggles, toggle=>toggle.name == BattleManager.QuestRecommendLevel.ToString());
		target_toggle.value = true;
	}

	//=======================================================
	//  Handler Function
	//=======================================================
	public override void OnPopupCloseDone ()
	{
		// Writes back only while the state is not yet CLOSE_DONE, before the base handler runs.
		// The write-back throws if no toggle is active or if the active toggle's name is not a
		// number.
		if(state != eState.CLOSE_DONE)
		{
			BattleManager.CheckRecommendLevel = m_enable_toggle.value;
			BattleManager.AddValueToUnitLevel = SliderValueToQuestRecommendLevel(m_level_slider);
			UIToggle t = GetActiveToggle();
			BattleManager.QuestRecommendLevel = int.Parse(t.name);

			PlayerPrefs.SetInt("CheckRecommendLevel", BattleManager.CheckRecommendLevel ? 1 : 0);
		}
		
		base.OnPopupCloseDone ();
	}

	public override void OnPopupOpenDone ()
	{
		if(state != eState.OPEN_DONE)
		{
			m_open_flag = true;
		}

		base.OnPopupOpenDone ();
	}
	
	//=======================================================
	//  Utility Function
	//=======================================================
	private UIToggle GetActiveToggle()
	{
		return System.Array.Find(m_quest_recommend_level_toggles, toggle=>toggle.value == true);
	}
	
	private int SliderValueToQuestRecommendLevel(UISlider _slider)
	{
		int precision = Mathf.Abs(SLIDER_MAX) + Mathf.Abs(SLIDER_MIN);
		// Integer step size: with 11 steps it is 10 / 10 = 1, so a slider value of 0.7 rounds to
		// step 7 and yields -5 + 7 = 2. numberOfSteps must be at least 2, because 1 divides by
		// zero.
		int to_next_val = precision / (_slider.numberOfSteps - 1);
		int normalized_value = Mathf.RoundToInt(_slider.value * (_slider.numberOfSteps-1));
		return SLIDER_MIN + (to_next_val * normalized_value);
	}
}
