/*
 * Maps an integer within a min-to-max range onto a 0-to-1 UI slider and mirrors that integer in a
 * label.
 */
using System;
using UnityEngine;

public class DebugSetWeaponLevel_SliderItem : MonoBehaviour
{
	[SerializeField]
	private UILabel m_current_value;
	[SerializeField]
	private UISlider m_slider;

	private int	m_max;
	private int	m_min;
	/// <summary>
	/// Reads slider.value times max, rounded, and raises the result to min if it is lower. With min
	/// 1, max 40 and the slider at 0, round(0) gives 0 and the result is 1. Without a slider the
	/// result is min.
	/// </summary>
	public int current
	{
		get 
		{ 
			int l_result = 0;

			if(m_slider != null)
			{
				l_result = (int)Math.Round(m_slider.value * m_max);
			}

			if(l_result < m_min )
			{
				l_result = m_min;
			}
			return l_result;
		}
		set
		{
			// Writes outside min..max are dropped. The position is value / max, not offset by min,
			// so with min 0 and max 3 a value of 2 sets 0.667, which reads back as round(2.0) = 2.
			if(value <= m_max && value >= m_min)
			{
				if(m_slider != null)
				{
					m_slider.value = ((float)value / (float)m_max);
				}
			}
		}
	}

	public void		OnChangeCurrentValue()
	{
		if(m_current_value != null)
		{
			m_current_value.text = current.ToString();
		}
	}

	/// <summary>
	/// Min and max must be stored before current is assigned, because the setter checks the range
	/// and scales by the new max.
	/// </summary>
	public void		SetValue(int _value, int _min, int _max)
	{
		m_min = _min;
		m_max = _max;

		current = _value;
		if(m_current_value != null)
		{
			m_current_value.text = current.ToString();
		}
	}

	/// <summary>
	/// Reads current, adds one and writes it back; at max the write falls outside the range and is
	/// ignored. The label is not touched here.
	/// </summary>
	public void		OnClickPlusButton()
	{
		current++;
	}
	public void		OnClickMinusButton()
	{
		current--;
	}
}
