// Stands in for NGUI's UITweener: the base of the tweens. While enabled it moves its factor from
// 0 to 1 (or back, after PlayReverse) over `duration` seconds of the engine's frame loop
// (unscaled time, so a pause does not stop the interface) and hands it to the subclass; at the
// end it switches itself off and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float m_factor = 0f;
	[System.NonSerialized] float m_direction = 1f;

	public float tweenFactor
	{
		get { return m_factor; }
		set { m_factor = Mathf.Clamp01(value); }
	}

	void Update()
	{
		float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
		m_factor = Mathf.Clamp01(m_factor + m_direction * step);
		bool finished = m_direction > 0f ? m_factor >= 1f : m_factor <= 0f;
		Sample(m_factor, finished);
		if (!finished) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	/// <summary>Shows the tween at the given factor (0 start, 1 end).</summary>
	public void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	/// <summary>Plays on towards the end from the current factor.</summary>
	public void PlayForward()
	{
		m_direction = 1f;
		enabled = true;
	}

	/// <summary>Plays back towards the start from the current factor.</summary>
	public void PlayReverse()
	{
		m_direction = -1f;
		enabled = true;
	}

	/// <summary>Back to where the current direction starts, shown at once.</summary>
	public void ResetToBeginning()
	{
		m_factor = m_direction > 0f ? 0f : 1f;
		Sample(m_factor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
