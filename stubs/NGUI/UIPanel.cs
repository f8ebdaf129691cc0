// Stands in for NGUI's UIPanel: groups the widgets below it, with an alpha, a depth and an
// optional clipping rectangle that scroll views move through clipOffset.
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		SoftClip,
	}

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	/// <summary>How the panel cuts its content: to baseClipRegion, or not at all (the whole screen).</summary>
	public Clipping clipping = Clipping.None;

	/// <summary>Centre (x, y) and size (z, w) of the clipping rectangle.</summary>
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>The clipping rectangle moved by the offset, in the panel's space.</summary>
	internal Vector4 finalClipRegion
	{
		get
		{
			if (clipping == Clipping.None) return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height);
			return new Vector4(baseClipRegion.x + mClipOffset.x, baseClipRegion.y + mClipOffset.y, baseClipRegion.z, baseClipRegion.w);
		}
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	public Vector2 GetViewSize()
	{
		Vector4 r = finalClipRegion;
		return new Vector2(r.z, r.w);
	}
}
