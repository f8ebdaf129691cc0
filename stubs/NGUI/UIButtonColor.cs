// Stands in for NGUI's UIButtonColor: follows presses on its object into a Normal / Hover /
// Pressed / Disabled state and tints the target widget with the colour of that state.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] bool m_default_color_set;
	[System.NonSerialized] Color m_default_color;

	/// <summary>The colour of the Normal state; taken from the target widget the first time it is needed.</summary>
	public Color defaultColor
	{
		get
		{
			if (!m_default_color_set)
			{
				UIWidget w = targetWidget;
				m_default_color = w != null ? w.color : Color.white;
				m_default_color_set = true;
			}
			return m_default_color;
		}
		set
		{
			m_default_color = value;
			m_default_color_set = true;
		}
	}

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected UIWidget targetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	public virtual void SetState(State state, bool instant)
	{
		if (mState == state && !instant) return;
		Color c = defaultColor;
		mState = state;
		switch (state)
		{
			case State.Hover: c = hover; break;
			case State.Pressed: c = pressed; break;
			case State.Disabled: c = disabledColor; break;
		}
		UIWidget w = targetWidget;
		if (w != null) w.color = c;
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	protected virtual void OnDisable()
	{
		if (mState != State.Disabled) SetState(State.Normal, true);
	}
}
