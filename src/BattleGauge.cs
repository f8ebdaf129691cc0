/*
 * Base HP gauge. Update does nothing until m_iloaded is true, and this class never sets it; after
 * that it calls the empty UpdateHp hook, shrinks the damage trail and advances m_elapsed_time. The
 * center sprite trails the front one: 0.15 s after SetVisible(true) resets the timer, its fill
 * falls at 2 per second until it meets the front. SetBarSize resizes and repositions each
 * configured part.
 */
using UnityEngine;

public class BattleGauge : GMonoBehaviour {

	[SerializeField]
	protected UISprite m_sprt_gauge_front;

	[SerializeField]
	protected UISprite m_sprt_gauge_center;

	[SerializeField]
	protected GaugePart[] m_gauge_parts;

	[System.Serializable]
	public class GaugePart
	{
		public enum Type
		{
			Gauge,
			Icon,
		}

		public UISprite sprite;
		public float posRatio;
		public float offsetSize;
		public float offsetPos;
		public Type type;

		public void UpdateSize(float size)
		{
			if( sprite )
			{
				if( type == Type.Gauge )
					sprite.width = (int)(size + offsetSize);

				// X座標を変更
				var pos = sprite.transform.localPosition;
				// Position is half the size times posRatio plus offsetPos: size 116, ratio 1 and
				// offset 2 give 60; Gauge parts also get width size plus offsetSize.
				pos.x = ((size * 0.5f) * posRatio) + offsetPos;

				sprite.transform.localPosition = pos;
			}
		}
	}

	protected bool m_iloaded;

	protected const float DISP_TIME = 1.5f;
	protected const float DAMAGE_EFFECT_SPEED = 2f;
	protected const float DAMAGE_EFFECT_WAIT_TIME = 0.15f;

	protected float m_elapsed_time;

	[SerializeField]
	protected float m_gauge_size = 116f;

	protected virtual void Awake()
	{
	}

	public virtual void Update()
	{
		if( !m_iloaded ) return;

		UpdateHp();
		UpdateDamageEffect();

		m_elapsed_time += Time.deltaTime;
	}

	/// <summary>
	/// バーサイズ設定
	/// </summary>
	/// <param name="size"></param>
	public void SetBarSize(float size)
	{
		// Near-zero sizes are ignored and the previous size is kept.
		if( size < 0.001f )
		{
			return;
		}

		m_gauge_size = size;

		if( m_gauge_parts != null )
		{
			foreach( var item in m_gauge_parts )
			{
				item.UpdateSize( size );
			}
		}
	}

	/// <summary>
	/// 表示/非表示
	/// </summary>
	/// <param name="_visible"></param>
	public virtual void SetVisible( bool _visible )
	{
		if( _visible )
		{
			m_elapsed_time = 0f;
		}
		else
		{
			m_elapsed_time = DISP_TIME;
		}
		gameObject.SetActive( _visible );
	}

	protected virtual void UpdateHp()
	{
	}

	protected virtual void UpdateDamageEffect()
	{
		if( m_elapsed_time < DAMAGE_EFFECT_WAIT_TIME ){ return; }

		// From 0.8 down to a front of 0.5 the trail takes 0.15 s, since it falls 2 per second and
		// is then snapped to the front value.
		m_sprt_gauge_center.fillAmount -= Time.deltaTime * DAMAGE_EFFECT_SPEED;
		if( m_sprt_gauge_center.fillAmount <= m_sprt_gauge_front.fillAmount )
		{
			m_sprt_gauge_center.fillAmount = m_sprt_gauge_front.fillAmount;
		}
	}
}
