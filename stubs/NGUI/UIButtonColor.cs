// Stands in for NGUI's UIButtonColor: follows presses on its object into a Normal / Hover /
// Pressed / Disabled state and tints the widget on the object with the colour of that state.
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

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] bool m_default_color_set;
	[System.NonSerialized] Color m_default_color;

	/// <summary>The colour of the Normal state; the widget's own colour until one is set.</summary>
	public Color defaultColor
	{
		get
		{
			if (!m_default_color_set)
			{
				UIWidget w = GetComponent<UIWidget>();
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
		set { SetState(value); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void SetState(State state)
	{
		Color c = defaultColor;
		mState = state;
		if (state == State.Hover) c = hover;
		else if (state == State.Pressed) c = pressed;
		else if (state == State.Disabled) c = disabledColor;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = c;
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal);
	}

	protected virtual void OnDisable()
	{
		if (mState == State.Pressed || mState == State.Hover) SetState(State.Normal);
	}
}
