// Stands in for NGUI's UITweener: the base of the tweens. While enabled it moves its factor from
// 0 to 1 (or back) over `duration` seconds of the engine's frame loop, after `delay`, and hands
// the eased factor to the subclass; a Once tween then switches off and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>The tween whose onFinished is running.</summary>
	static public UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float m_factor = 0f;
	[System.NonSerialized] float m_direction = 1f;
	[System.NonSerialized] float m_waited = 0f;

	public float tweenFactor
	{
		get { return m_factor; }
		set { m_factor = Mathf.Clamp01(value); }
	}

	float amountPerDelta
	{
		get { return duration > 0f ? m_direction / duration : m_direction * 1000f; }
	}

	protected virtual void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (m_waited < delay)
		{
			m_waited += delta;
			if (m_waited < delay) return;
			delta = m_waited - delay;
		}

		m_factor += amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (m_factor > 1f) m_factor -= Mathf.Floor(m_factor);
			else if (m_factor < 0f) m_factor += Mathf.Ceil(-m_factor);
		}
		else if (style == Style.PingPong)
		{
			if (m_factor > 1f)
			{
				m_factor = 1f - (m_factor - 1f);
				m_direction = -m_direction;
			}
			else if (m_factor < 0f)
			{
				m_factor = -m_factor;
				m_direction = -m_direction;
			}
		}

		if (style == Style.Once && (m_factor >= 1f || m_factor <= 0f))
		{
			m_factor = Mathf.Clamp01(m_factor);
			Sample(m_factor, true);
			enabled = false;
			UITweener prev = current;
			current = this;
			try
			{
				EventDelegate.Execute(onFinished);
			}
			finally
			{
				current = prev;
			}
		}
		else
		{
			Sample(m_factor, false);
		}
	}

	/// <summary>Shows the tween at the given factor (0 start, 1 end).</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				break;
			case Method.EaseInOut:
				val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
				break;
		}
		OnUpdate(val, isFinished);
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		m_direction = forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>Back to the start of the current direction, waiting out the delay again.</summary>
	public void ResetToBeginning()
	{
		m_waited = 0f;
		m_factor = m_direction < 0f ? 1f : 0f;
		Sample(m_factor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
