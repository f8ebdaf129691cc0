/*
 * Gives per-axis shadow scales: a positive axis value wins, then a positive shared scale, else 1;
 * the offsets are read directly.
 */
using UnityEngine;

public class ShadowSettings : MonoBehaviour
{
	public float scale;
	public float x_scale;
	public float y_scale;
	public float x_offset;
	public float y_offset;

	public float GetXScale() {
		if( x_scale > 0.0f )
		{
			return x_scale;
		}
		else if( scale > 0.0f )
		{
			return scale;
		}
		return 1.0f;
	}
	public float GetYScale() {
		if( y_scale > 0.0f )
		{
			return y_scale;
		}
		else if( scale > 0.0f )
		{
			return scale;
		}
		return 1.0f;
	}
}
