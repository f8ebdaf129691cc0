/*
 * Fires a serialized EventDelegate when a press that starts near one screen edge is dragged across
 * most of the screen. A press on the top tenth (vertical) or the leftmost tenth (horizontal) arms
 * the gesture and records where it began. The release measures the travel against 80% of the
 * screen size, fires if the travel is far enough, and then disarms.
 */
using UnityEngine;

public class DebugSlideEvent : MonoBehaviour
{
	#region Member variables
	#region enum declaration
	[SerializeField]
	private enum eDirection
	{
		VERTICAL = 0,
		HORIZONTAL,
	}
	#endregion
	#region enum member variables
	[SerializeField]
	private eDirection m_direction;
	#endregion
	#region Coroutine parameters
	#endregion
	#region Component parameters
	[SerializeField]
	private EventDelegate m_event_delegate;
	#endregion
	#region Component and Source(prefab etc) variables
	#endregion
	private Vector3 m_touch_begin_pos;
	private Vector3 m_touch_end_pos;
	private bool m_is_enable;
	private float m_enable_down_screen_height_ratio = 0.9f;
	private float m_enable_down_screen_width_ratio = 0.1f;
	private float m_distance_ratio_for_exec_event = 0.8f;

	#endregion // Member variables

	// Update is called once per frame
	void Update ()
	{
		if(Input.GetMouseButtonDown(0))
		{
			var pos = Input.mousePosition;
			switch(m_direction)
			{
				case eDirection.VERTICAL:
				{
					// Screen y grows upward, so on a 1000-pixel-high screen only presses at y 900
					// or above arm the gesture.
					if(pos.y >= Screen.height * m_enable_down_screen_height_ratio)
					{
						m_touch_begin_pos = pos;
						m_is_enable = true;
					}
					break;
				}
				case eDirection.HORIZONTAL:
				{
					if(pos.x <= Screen.width * m_enable_down_screen_width_ratio)
					{
						m_touch_begin_pos = pos;
						m_is_enable = true;
					}
					break;
				}
			}
		}
		if(Input.GetMouseButtonUp(0))
		{
			if(m_is_enable == false)
				return;
			
			// A start of Vector3.zero counts as no recorded gesture; it is the same value the
			// reset at the end of the release leaves behind.
			if(m_touch_begin_pos == Vector3.zero)
				return;
			
			m_touch_end_pos = Input.mousePosition;
			var distance = m_touch_begin_pos - m_touch_end_pos;
			
			switch(m_direction)
			{
                case eDirection.VERTICAL:
                {
                    // Only downward travel counts, because begin minus end must reach 80% of the
                    // height: on a 1000-pixel screen a press at 950 must be released at 150 or
                    // lower.
                    if(distance.y >= Screen.height*m_distance_ratio_for_exec_event)
                    {
                        m_event_delegate.Execute();
                    }
                    break;
                }
                case eDirection.HORIZONTAL:
                {
                    // Horizontal travel is taken as an absolute value, so a drag either way across
                    // 80% of the width fires.
                    if(Mathf.Abs(distance.x) >= Screen.width*m_distance_ratio_for_exec_event)
                    {
                        m_event_delegate.Execute();
                    }
                    break;
                }
			}
			
			m_touch_begin_pos = Vector3.zero;
			m_is_enable = false;
		}
	}

	#region private functions

	#endregion
}
