// Stands in for NGUI's UIScrollBar: a progress bar that shows and sets a scroll view's
// position; barSize is the visible part of the content.
using UnityEngine;

public class UIScrollBar : UISlider
{
	[SerializeField] float mSize = 1f;

	/// <summary>The old name of value.</summary>
	public float scrollValue
	{
		get { return value; }
		set { this.value = value; }
	}

	public float barSize
	{
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}
}
