// Stands in for NGUI's UITable: stacks its children by their measured widget size, top down
// (or in rows of `columns` when that is above 0), with `padding` around each one.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;

	/// <summary>Set to have the children placed on the next Update.</summary>
	public bool repositionNow = false;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int perRow = columns > 0 ? columns : 1;
		float top = 0f;
		for (int start = 0; start < list.Count; start += perRow)
		{
			float left = 0f;
			float rowHeight = 0f;
			for (int i = start; i < list.Count && i < start + perRow; ++i)
			{
				Transform t = list[i];
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, !hideInactive);
				Vector3 scale = t.localScale;
				Vector3 pos = t.localPosition;
				pos.x = left + padding.x - b.min.x * scale.x;
				pos.y = top - padding.y - b.max.y * scale.y;
				t.localPosition = pos;
				left += b.size.x * scale.x + padding.x * 2f;
				rowHeight = Mathf.Max(rowHeight, b.size.y * scale.y);
			}
			top -= rowHeight + padding.y * 2f;
		}
	}

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow) Reposition();
	}
}
