// Stands in for NGUI's UIGrid: places its children in cells of cellWidth by cellHeight, line
// after line of maxPerLine (0: one line), when Reposition is called, at Start, and on the next
// Update after it is enabled or repositionNow is set.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	/// <summary>Set to have the children placed on the next Update.</summary>
	public bool repositionNow = false;

	/// <summary>The children that are placed, in their order in the grid.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic: Sort(list, (a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: Sort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
			case Sorting.Vertical: Sort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
		}
		return list;
	}

	// A stable sort, so equal keys keep the sibling order.
	static void Sort(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> order = new List<Transform>(list);
		list.Sort((a, b) =>
		{
			int c = cmp(a, b);
			return c != 0 ? c : order.IndexOf(a).CompareTo(order.IndexOf(b));
		});
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int count = list.Count;
		if (count == 0) return;

		int perLine = maxPerLine > 0 ? maxPerLine : count;
		int lines = (count + perLine - 1) / perLine;
		int cols = arrangement == Arrangement.Horizontal ? Mathf.Min(count, perLine) : lines;
		int rows = arrangement == Arrangement.Horizontal ? lines : Mathf.Min(count, perLine);

		// The block of cells is shifted so that its pivot point sits at the grid's origin.
		Vector2 po = NGUIMath.GetPivotOffset(pivot);
		float shiftX = -po.x * (cols - 1) * cellWidth;
		float shiftY = (1f - po.y) * (rows - 1) * cellHeight;

		for (int i = 0; i < count; ++i)
		{
			int x = arrangement == Arrangement.Horizontal ? i % perLine : i / perLine;
			int y = arrangement == Arrangement.Horizontal ? i / perLine : i % perLine;
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			pos.x = x * cellWidth + shiftX;
			pos.y = -y * cellHeight + shiftY;
			t.localPosition = pos;
		}
	}

	void Start()
	{
		Reposition();
	}

	void OnEnable()
	{
		repositionNow = true;
	}

	void Update()
	{
		if (repositionNow) Reposition();
	}
}
