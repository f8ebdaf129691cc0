// Stands in for NGUI's UIGrid: places its active children in cells of cellWidth by cellHeight,
// left to right and top down, maxPerLine to a line (0: one line), when Reposition is called, at
// Start, and on the next Update after it is enabled or repositionNow is set.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Set to have the children placed on the next Update.</summary>
	public bool repositionNow = false;

	/// <summary>The children that are placed (the active ones), in their order in the grid.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic)
		{
			// Stable, so equal names keep their sibling order.
			List<Transform> order = new List<Transform>(list);
			list.Sort((a, b) =>
			{
				int c = string.CompareOrdinal(a.name, b.name);
				return c != 0 ? c : order.IndexOf(a).CompareTo(order.IndexOf(b));
			});
		}
		return list;
	}

	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; ++i)
		{
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			Transform t = list[i];
			t.localPosition = new Vector3(x * cellWidth, -y * cellHeight, t.localPosition.z);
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
