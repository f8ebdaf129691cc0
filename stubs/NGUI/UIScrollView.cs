// Stands in for NGUI's UIScrollView: moves its content inside its panel's clipping rectangle.
// The content moves by moving this transform and shifting the panel's clipOffset back, so the
// window stays put on the screen; the position is kept until it is moved again. Moves are made
// at once (no spring, no momentum).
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

	/// <summary>True while a touch holds the content (see Press).</summary>
	public bool isDragging { get { return m_pressed; } }

	internal bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	internal bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>True when the content is wider than the view and the view may move sideways.</summary>
	public bool shouldMoveHorizontally
	{
		get { return canMoveHorizontally && NGUIMath.CalculateRelativeWidgetBounds(transform, false).size.x > View().z; }
	}

	/// <summary>The view's rectangle (centre x, y and size z, w) in this transform's space.</summary>
	Vector4 View()
	{
		return panel != null ? panel.finalClipRegion : Vector4.zero;
	}

	void Start()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, new EventDelegate(UpdatePosition));
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, new EventDelegate(UpdatePosition));
	}

	/// <summary>Moves the content by the given amount.</summary>
	public void MoveRelative(Vector3 relative)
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

	/// <summary>Shows the content from 0 (left / top edge) to 1 (right / bottom edge) along each axis it may move on.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
		Vector4 view = View();
		Vector3 move = Vector3.zero;
		if (canMoveHorizontally)
		{
			float wantLeft = b.min.x + x * Mathf.Max(0f, b.size.x - view.z);
			move.x = view.x - view.z * 0.5f - wantLeft;
		}
		if (canMoveVertically)
		{
			float wantTop = b.max.y - y * Mathf.Max(0f, b.size.y - view.w);
			move.y = view.y + view.w * 0.5f - wantTop;
		}
		MoveRelative(move);
		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Back to the start: the left and top edges of the content in view.</summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, true);
	}

	/// <summary>Moves the content to where the scroll bars stand.</summary>
	public void UpdatePosition()
	{
		if (m_ignore_bars) return;
		float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
		float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
		SetDragAmount(x, y, false);
	}

	public void UpdateScrollbars()
	{
		UpdateScrollbars(true);
	}

	/// <summary>Sets the scroll bars from where the content stands.</summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
		Vector4 view = View();
		m_ignore_bars = true;
		try
		{
			if (horizontalScrollBar != null)
			{
				float range = b.size.x - view.z;
				horizontalScrollBar.value = range > 0f ? (view.x - view.z * 0.5f - b.min.x) / range : 0f;
			}
			if (verticalScrollBar != null)
			{
				float range = b.size.y - view.w;
				verticalScrollBar.value = range > 0f ? (b.max.y - view.y - view.w * 0.5f) / range : 0f;
			}
		}
		finally
		{
			m_ignore_bars = false;
		}
	}

	/// <summary>Stops a spring motion; none runs here, as moves are made at once.</summary>
	public void DisableSpring()
	{
	}

	/// <summary>A touch going down on (true) or up from (false) the content.</summary>
	public void Press(bool pressed)
	{
		m_pressed = pressed && enabled;
	}

	/// <summary>Scrolls like a mouse wheel: each notch of delta moves a quarter of the view.</summary>
	public void Scroll(float delta)
	{
		if (!enabled || delta == 0f) return;
		Vector4 view = View();
		if (canMoveVertically) MoveRelative(new Vector3(0f, delta * 0.25f * view.w, 0f));
		else if (canMoveHorizontally) MoveRelative(new Vector3(delta * 0.25f * view.z, 0f, 0f));
	}
}
