// Stands in for NGUI's UIRect: the base of widgets and panels, holding the alpha and the four
// edge anchors (a target transform plus a relative and an absolute offset for each edge).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	/// <summary>The nearest widget or panel above this one.</summary>
	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			return t != null ? t.GetComponentInParent<UIRect>() : null;
		}
	}

	/// <summary>Anchors all four edges to the target's edges, with no offset.</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		leftAnchor.relative = bottomAnchor.relative = 0f;
		rightAnchor.relative = topAnchor.relative = 1f;
		leftAnchor.absolute = rightAnchor.absolute = bottomAnchor.absolute = topAnchor.absolute = 0;
		UpdateAnchors();
	}

	/// <summary>Moves the anchored edges to their targets now.</summary>
	public virtual void UpdateAnchors() { }

	/// <summary>The target's left, bottom, right and top edges in the given transform's space;
	/// a target without a widget counts as a point.</summary>
	static protected Vector4 GetEdges(Transform target, Transform space)
	{
		UIWidget w = target.GetComponent<UIWidget>();
		Vector3 a = target.position;
		Vector3 b = a;
		if (w != null)
		{
			Vector3[] c = w.worldCorners;
			a = c[0];
			b = c[2];
		}
		if (space != null)
		{
			a = space.InverseTransformPoint(a);
			b = space.InverseTransformPoint(b);
		}
		return new Vector4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
	}
}
