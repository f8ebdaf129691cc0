// Stands in for NGUI's UIAnchor: keeps its object at the side of a container widget (the centre
// unless a side is set); with runOnlyOnce it places the object once and then switches itself off.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public GameObject container;
	public Side side = Side.Center;
	public bool runOnlyOnce = true;

	void Update()
	{
		UIWidget w = container != null ? container.GetComponent<UIWidget>() : null;
		if (w != null && transform.parent != null)
		{
			Vector3[] c = w.worldCorners;
			Vector3 min = transform.parent.InverseTransformPoint(c[0]);
			Vector3 max = transform.parent.InverseTransformPoint(c[2]);
			float fx = (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) ? 0f
				: (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) ? 1f : 0.5f;
			float fy = (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) ? 0f
				: (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) ? 1f : 0.5f;
			Vector3 pos = transform.localPosition;
			pos.x = Mathf.Lerp(min.x, max.x, fx);
			pos.y = Mathf.Lerp(min.y, max.y, fy);
			transform.localPosition = pos;
		}
		if (runOnlyOnce) enabled = false;
	}
}
