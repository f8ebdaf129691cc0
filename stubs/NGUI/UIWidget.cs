// Stands in for NGUI's UIWidget: a rectangle on the screen, centred on its object, that keeps
// its colour, alpha, depth, size and material. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Material mMat;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(value, 2); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(value, 2); }
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	/// <summary>Bottom-left, top-left, top-right, bottom-right in the widget's own space.</summary>
	internal Vector3[] localCorners
	{
		get
		{
			float x0 = -mWidth * 0.5f;
			float y0 = -mHeight * 0.5f;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	internal Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	/// <summary>Asks for the widget to be rebuilt; there is no mesh to rebuild here.</summary>
	public void MarkAsChanged()
	{
	}

	/// <summary>Fits the box collider on the object, if any, to the widget's rectangle.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		box.center = new Vector3(0f, 0f, box.center.z);
		box.size = new Vector3(mWidth, mHeight, box.size.z);
	}

	/// <summary>Puts the widget on whole pixels; sprites also take their own size.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		transform.localPosition = pos;
	}

	public override void UpdateAnchors()
	{
		if (leftAnchor.target == null && rightAnchor.target == null && bottomAnchor.target == null && topAnchor.target == null) return;
		Transform space = transform.parent;
		Vector3 pos = transform.localPosition;
		float left = pos.x - mWidth * 0.5f;
		float bottom = pos.y - mHeight * 0.5f;
		float right = left + mWidth;
		float top = bottom + mHeight;

		if (leftAnchor.target != null)
		{
			Vector4 e = GetEdges(leftAnchor.target, space);
			left = Mathf.Lerp(e.x, e.z, leftAnchor.relative) + leftAnchor.absolute;
		}
		if (rightAnchor.target != null)
		{
			Vector4 e = GetEdges(rightAnchor.target, space);
			right = Mathf.Lerp(e.x, e.z, rightAnchor.relative) + rightAnchor.absolute;
		}
		if (bottomAnchor.target != null)
		{
			Vector4 e = GetEdges(bottomAnchor.target, space);
			bottom = Mathf.Lerp(e.y, e.w, bottomAnchor.relative) + bottomAnchor.absolute;
		}
		if (topAnchor.target != null)
		{
			Vector4 e = GetEdges(topAnchor.target, space);
			top = Mathf.Lerp(e.y, e.w, topAnchor.relative) + topAnchor.absolute;
		}

		mWidth = Mathf.Max(Mathf.RoundToInt(right - left), 2);
		mHeight = Mathf.Max(Mathf.RoundToInt(top - bottom), 2);
		pos.x = (left + right) * 0.5f;
		pos.y = (bottom + top) * 0.5f;
		transform.localPosition = pos;
	}
}
