// Stands in for NGUI's UIButton: runs its onClick delegates when its object gets the "OnClick"
// message of a touch (see UICamera.Click), and swaps the target sprite with the state.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick is running.</summary>
	static public UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	[SerializeField] string mNormalSprite;

	[System.NonSerialized] bool m_disabled;

	/// <summary>False when the button is off, or its collider is, so a touch would not reach it.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled || m_disabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			m_disabled = !value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	/// <summary>The sprite shown in the Normal state.</summary>
	public string normalSprite
	{
		get
		{
			if (mNormalSprite == null)
			{
				UISprite sp = targetSprite;
				mNormalSprite = sp != null ? sp.spriteName : null;
			}
			return mNormalSprite;
		}
		set
		{
			mNormalSprite = value;
			if (mState == State.Normal)
			{
				UISprite sp = targetSprite;
				if (sp != null) sp.spriteName = value;
			}
		}
	}

	UISprite targetSprite
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UISprite>();
		}
	}

	public override void SetState(State state, bool instant)
	{
		string normal = normalSprite;
		base.SetState(state, instant);
		UISprite sp = targetSprite;
		if (sp == null) return;
		string name = normal;
		switch (state)
		{
			case State.Hover: if (!string.IsNullOrEmpty(hoverSprite)) name = hoverSprite; break;
			case State.Pressed: if (!string.IsNullOrEmpty(pressedSprite)) name = pressedSprite; break;
			case State.Disabled: if (!string.IsNullOrEmpty(disabledSprite)) name = disabledSprite; break;
		}
		if (name != null) sp.spriteName = name;
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}
