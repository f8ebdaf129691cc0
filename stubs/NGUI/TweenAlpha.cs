// Stands in for NGUI's TweenAlpha: tweens the alpha of the widget or panel on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;

	[System.NonSerialized] UIRect m_rect;

	public float value
	{
		get
		{
			if (m_rect == null) m_rect = GetComponent<UIRect>();
			return m_rect != null ? m_rect.alpha : 1f;
		}
		set
		{
			if (m_rect == null) m_rect = GetComponent<UIRect>();
			if (m_rect != null) m_rect.alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}
}
