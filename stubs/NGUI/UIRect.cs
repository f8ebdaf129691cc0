// Stands in for NGUI's UIRect: the base of widgets and panels, holding the alpha and the four
// edge anchors (a target transform plus a relative and an absolute offset for each edge).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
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

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	/// <summary>Anchors all four edges to the target's edges, with no offset.</summary>
	public void SetAnchor(Transform t)
	{
		leftAnchor.Set(t, 0f, 0f);
		rightAnchor.Set(t, 1f, 0f);
		bottomAnchor.Set(t, 0f, 0f);
		topAnchor.Set(t, 1f, 0f);
		UpdateAnchors();
	}

	public void SetAnchor(GameObject go)
	{
		SetAnchor(go != null ? go.transform : null);
	}

	/// <summary>Moves the anchored edges to their targets now.</summary>
	public virtual void UpdateAnchors() { }

	/// <summary>The target's left, bottom, right and top edges in the given transform's local space;
	/// a target without a widget counts as a point.</summary>
	static protected Vector4 GetEdges(Transform target, Transform space)
	{
		UIWidget w = target.GetComponent<UIWidget>();
		Vector3 a, b;
		if (w != null)
		{
			Vector3[] c = w.worldCorners;
			a = c[0];
			b = c[2];
		}
		else
		{
			a = b = target.position;
		}
		if (space != null)
		{
			a = space.InverseTransformPoint(a);
			b = space.InverseTransformPoint(b);
		}
		return new Vector4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
	}
}
