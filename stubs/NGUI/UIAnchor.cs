// Stands in for NGUI's UIAnchor: keeps its object at a side of the screen or of a container
// widget. runOnlyOnce makes it place the object once and then switch itself off.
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

	public Camera uiCamera;
	public GameObject container;
	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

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
			pos.x = Mathf.Lerp(min.x, max.x, fx + relativeOffset.x) + pixelOffset.x;
			pos.y = Mathf.Lerp(min.y, max.y, fy + relativeOffset.y) + pixelOffset.y;
			transform.localPosition = pos;
		}
		if (runOnlyOnce) enabled = false;
	}
}
