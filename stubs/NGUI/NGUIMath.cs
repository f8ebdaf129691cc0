// Stands in for NGUI's NGUIMath: measures the widgets under a transform.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>The bounds of every enabled widget under the transform (itself included), in its
	/// local space; inactive objects count too when considerInactive is set.</summary>
	static public Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool found = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled) continue;
			foreach (Vector3 wc in w.worldCorners)
			{
				Vector3 v = trans.InverseTransformPoint(wc);
				min = found ? Vector3.Min(min, v) : v;
				max = found ? Vector3.Max(max, v) : v;
				found = true;
			}
		}
		if (!found) return new Bounds(Vector3.zero, Vector3.zero);
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
