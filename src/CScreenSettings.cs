/// <summary>
/// Device screen rotation settings. The game runs in landscape only; this platform's window does
/// not rotate, so there is nothing to set.
/// </summary>
public class CScreenSettings
{
	/// <summary>
	/// Lets the device rotate between the two landscape orientations only.
	/// </summary>
	public static void SetAutorotateToLandscape()
	{
	}
}
