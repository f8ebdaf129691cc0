// Stands in for NGUI's UISlider: a progress bar the player drags.
public class UISlider : UIProgressBar
{
	/// <summary>The old name of value.</summary>
	public float sliderValue
	{
		get { return value; }
		set { this.value = value; }
	}
}
