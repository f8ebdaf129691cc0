// Stands in for NGUI's UITable: stacks its active children top down by their measured widget
// height, with `padding` around each one, when Reposition is called and at Start.
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public Vector2 padding = Vector2.zero;

	public void Reposition()
	{
		float top = 0f;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, false);
			Vector3 scale = t.localScale;
			t.localPosition = new Vector3(padding.x - b.min.x * scale.x, top - padding.y - b.max.y * scale.y, t.localPosition.z);
			top -= b.size.y * scale.y + padding.y * 2f;
		}
	}

	void Start()
	{
		Reposition();
	}
}
