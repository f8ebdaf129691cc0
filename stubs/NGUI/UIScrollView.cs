// Stands in for NGUI's UIScrollView: moves its content inside its panel's clipping rectangle.
// The content is moved by moving this transform and shifting the panel's clipOffset back, so
// the window stays put on the screen; the position is kept until it is moved again.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public bool disableDragIfFits = false;
	public float scrollWheelFactor = 0.25f;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;

	[System.NonSerialized] UIPanel m_panel;
	[System.NonSerialized] bool m_ignore_bars;
	[System.NonSerialized] bool m_pressed;

	public UIPanel panel
	{
		get
		{
			if (m_panel == null) m_panel = GetComponent<UIPanel>();
			return m_panel;
		}
	}

	/// <summary>True while a touch holds the content; this stand-in has no dragging, so a press is all it sees.</summary>
	public bool isDragging { get { return m_pressed; } }

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>The content's bounds, in this transform's space.</summary>
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, false); }
	}

	/// <summary>True when the content is wider than the view (and the view may move sideways).</summary>
	public bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			if (panel != null && panel.clipping == UIPanel.Clipping.SoftClip) size += panel.clipSoftness.x * 2f;
			return canMoveHorizontally && size > ViewSize().x + 0.001f;
		}
	}

	public bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (panel != null && panel.clipping == UIPanel.Clipping.SoftClip) size += panel.clipSoftness.y * 2f;
			return canMoveVertically && size > ViewSize().y + 0.001f;
		}
	}

	Vector2 ViewSize()
	{
		return panel != null ? panel.GetViewSize() : Vector2.zero;
	}

	/// <summary>The view's rectangle (centre x, y and size z, w) in this transform's space.</summary>
	Vector4 ViewRect()
	{
		return panel != null ? panel.finalClipRegion : Vector4.zero;
	}

	void Start()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
	}

	void OnScrollBar()
	{
		if (m_ignore_bars) return;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	/// <summary>Moves the content by the given amount.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			panel.clipOffset = co;
		}
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>Shows the content from 0 (left/top edge) to 1 (right/bottom edge) along each axis it may move on.</summary>
	public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Bounds b = bounds;
		Vector4 view = ViewRect();
		Vector3 move = Vector3.zero;
		if (canMoveHorizontally)
		{
			float viewLeft = view.x - view.z * 0.5f;
			float wantLeft = b.min.x + x * Mathf.Max(0f, b.size.x - view.z);
			move.x = viewLeft - wantLeft;
		}
		if (canMoveVertically)
		{
			float viewTop = view.y + view.w * 0.5f;
			float wantTop = b.max.y - y * Mathf.Max(0f, b.size.y - view.w);
			move.y = viewTop - wantTop;
		}
		if (move != Vector3.zero) MoveRelative(move);
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Back to the start: left and top edges of the content in view.</summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
		UpdateScrollbars(false);
	}

	/// <summary>Moves the content to where the scroll bars say.</summary>
	public void UpdatePosition()
	{
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	public void UpdateScrollbars()
	{
		UpdateScrollbars(true);
	}

	/// <summary>Sets the scroll bars from the content's position.</summary>
	public virtual void UpdateScrollbars(bool recalculateBounds)
	{
		Bounds b = bounds;
		Vector4 view = ViewRect();
		m_ignore_bars = true;
		try
		{
			if (horizontalScrollBar != null)
			{
				float range = b.size.x - view.z;
				float left = view.x - view.z * 0.5f;
				horizontalScrollBar.value = range > 0f ? Mathf.Clamp01((left - b.min.x) / range) : 0f;
				UIScrollBar sb = horizontalScrollBar as UIScrollBar;
				if (sb != null) sb.barSize = b.size.x > 0f ? Mathf.Clamp01(view.z / b.size.x) : 1f;
			}
			if (verticalScrollBar != null)
			{
				float range = b.size.y - view.w;
				float top = view.y + view.w * 0.5f;
				verticalScrollBar.value = range > 0f ? Mathf.Clamp01((b.max.y - top) / range) : 0f;
				UIScrollBar sb = verticalScrollBar as UIScrollBar;
				if (sb != null) sb.barSize = b.size.y > 0f ? Mathf.Clamp01(view.w / b.size.y) : 1f;
			}
		}
		finally
		{
			m_ignore_bars = false;
		}
	}

	/// <summary>A touch going down on (true) or up from (false) the content.</summary>
	public void Press(bool pressed)
	{
		m_pressed = pressed && enabled;
	}

	/// <summary>Stops a spring motion; this stand-in moves the content at once, so none runs.</summary>
	public void DisableSpring()
	{
	}

	/// <summary>Scrolls like a mouse wheel: delta notches, each a scrollWheelFactor of the view.</summary>
	public void Scroll(float delta)
	{
		if (!enabled || delta == 0f) return;
		Vector2 size = ViewSize();
		Vector3 move = Vector3.zero;
		if (canMoveVertically) move.y = delta * scrollWheelFactor * size.y;
		else if (canMoveHorizontally) move.x = delta * scrollWheelFactor * size.x;
		MoveRelative(move);
	}
}
