// Stands in for NGUI's UIWrapContent: lays its children out itemSize apart along the scroll
// view's direction and carries the ones that have fallen more than half the row away from the
// middle of the view over to the other end, so a short list scrolls without end.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	bool horizontal
	{
		get
		{
			UIScrollView sv = GetComponentInParent<UIScrollView>();
			return sv == null || sv.canMoveHorizontally;
		}
	}

	/// <summary>Orders the children by name and lays them out from the origin.</summary>
	public void SortAlphabetically()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i) list.Add(transform.GetChild(i));
		list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		bool h = horizontal;
		for (int i = 0; i < list.Count; ++i)
		{
			list[i].SetSiblingIndex(i);
			list[i].localPosition = h ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
		}
	}

	public void WrapContent()
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (sv == null || sv.panel == null || transform.childCount == 0) return;
		Vector4 view = sv.panel.finalClipRegion;
		Vector3 center = transform.InverseTransformPoint(sv.transform.TransformPoint(new Vector3(view.x, view.y, 0f)));
		float extents = itemSize * transform.childCount * 0.5f;
		bool h = horizontal;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			Vector3 pos = t.localPosition;
			float distance = h ? pos.x - center.x : pos.y - center.y;
			float shift = distance < -extents ? extents * 2f : distance > extents ? -extents * 2f : 0f;
			if (h) pos.x += shift;
			else pos.y += shift;
			t.localPosition = pos;
		}
	}
}
