// Stands in for NGUI's UIToggle: a check box whose value a click flips.
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	[SerializeField] bool startsActive = false;

	public bool value
	{
		get { return startsActive; }
		set { startsActive = value; }
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}
}
