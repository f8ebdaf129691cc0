// Stands in for NGUI's UIToggle: a check box whose value a click flips; toggles sharing a group
// number other than 0 act as radio buttons, so checking one clears the others.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	static readonly List<UIToggle> s_list = new List<UIToggle>();

	public int group = 0;
	public UIWidget activeSprite;
	[SerializeField] bool startsActive = false;

	public bool value
	{
		get { return startsActive; }
		set
		{
			if (value && group != 0)
			{
				foreach (UIToggle t in s_list)
				{
					if (t != this && t.group == group) t.Show(false);
				}
			}
			Show(value);
		}
	}

	void Show(bool state)
	{
		startsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
	}

	void OnEnable() { if (!s_list.Contains(this)) s_list.Add(this); }
	void OnDisable() { s_list.Remove(this); }

	void OnClick()
	{
		if (!enabled) return;
		// A checked radio button stays checked when clicked again.
		if (group != 0 && value) return;
		value = !value;
	}
}
