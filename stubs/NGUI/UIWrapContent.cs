// Stands in for NGUI's UIWrapContent: lays its children out itemSize apart along the scroll
// view's direction and, as the view moves, carries the ones that fall off one end over to the
// other, so a short list scrolls without end.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	List<Transform> m_children = new List<Transform>();

	UIScrollView scrollView
	{
		get { return GetComponentInParent<UIScrollView>(); }
	}

	bool horizontal
	{
		get
		{
			UIScrollView sv = scrollView;
			return sv == null || sv.movement == UIScrollView.Movement.Horizontal
				|| (sv.movement == UIScrollView.Movement.Custom && sv.customMovement.x != 0f);
		}
	}

	/// <summary>Orders the children by name and lays them out from the origin.</summary>
	public void SortAlphabetically()
	{
		m_children.Clear();
		for (int i = 0; i < transform.childCount; ++i) m_children.Add(transform.GetChild(i));
		m_children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		bool h = horizontal;
		for (int i = 0; i < m_children.Count; ++i)
		{
			m_children[i].localPosition = h ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
		}
		WrapContent();
	}

	/// <summary>Moves each child that is more than half the row's length from the view's centre to the other end.</summary>
	public void WrapContent()
	{
		if (m_children.Count == 0)
		{
			for (int i = 0; i < transform.childCount; ++i) m_children.Add(transform.GetChild(i));
		}
		UIScrollView sv = scrollView;
		if (sv == null || sv.panel == null || m_children.Count == 0) return;
		Vector4 view = sv.panel.finalClipRegion;
		Vector3 center = transform.InverseTransformPoint(sv.transform.TransformPoint(new Vector3(view.x, view.y, 0f)));
		float extents = itemSize * m_children.Count * 0.5f;
		bool h = horizontal;
		foreach (Transform t in m_children)
		{
			if (t == null) continue;
			Vector3 pos = t.localPosition;
			float distance = h ? pos.x - center.x : pos.y - center.y;
			if (distance < -extents) distance += extents * 2f;
			else if (distance > extents) distance -= extents * 2f;
			else continue;
			if (h) pos.x = center.x + distance;
			else pos.y = center.y + distance;
			t.localPosition = pos;
		}
	}
}
