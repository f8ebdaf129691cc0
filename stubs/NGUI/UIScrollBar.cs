// Stands in for NGUI's UIScrollBar: a slider that shows and sets a scroll view's position.
public class UIScrollBar : UISlider
{
	/// <summary>The old name of value.</summary>
	public float scrollValue
	{
		get { return value; }
		set { this.value = value; }
	}
}
