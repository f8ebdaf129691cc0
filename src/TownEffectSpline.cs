/*
 * Moves its object along a B-spline in the XY plane as a weight runs from 0 to 1, and ends the
 * effect when the weight reaches 1. By default Update advances the weight by elapsed time divided
 * by m_spline_time. After SetUpdateOuter disables the component, the caller drives the weight
 * through UpdateOuter instead, and ending re-enables the component.
 */
using UnityEngine;


/// <summary>
/// Spline演出
/// </summary>
public class TownEffectSpline : TownEffect
{
	private Spline m_spline = new Spline();

	private float m_elapse;

	private float m_spline_time = 0.5f;

	private float m_spline_weight;

	private bool m_is_update_outer;


	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Update()
	{
		if (isEnd)
		{
			return;
		}

		// Each frame adds fixedDeltaTime: with a splineTime of 0.5 and a 0.02 step, the weight
		// reaches 1 after 25 frames.
		m_elapse += Time.fixedDeltaTime;
		m_spline_weight = m_elapse / m_spline_time;

		_UpdatePosition();

		if (m_elapse >= m_spline_time)
		{
			RequestEnd(false);
		}
	}

	public void UpdateOuter(float splineWeight)
	{
		if (isEnd) 
		{
			return;
		}

		m_spline_weight = splineWeight;

		_UpdatePosition();

		if (splineWeight >= 1f)
		{
			RequestEnd(false);
		}
	}

	private void _UpdatePosition()
	{
		Vector3 pos = (Vector3)m_spline.GetBSplineDataPlane(m_spline_weight);
		pos.z = 0f;
		cacheTrans.localPosition = pos;
	}

	public void SetSplineParam(Vector3 startPos, Vector3 endPos, Vector3 middlePoint, float splineTime)
	{
		m_spline.SetPosition((Vector2)startPos, (Vector2)endPos);
		m_spline.CalcSelect(middlePoint.x, middlePoint.y, middlePoint.z);
		m_spline_time = splineTime;
	}

	public override void RequestStart()
	{
		base.RequestStart();
		m_elapse = 0f;
		m_spline_weight = 0f;
		_UpdatePosition();
	}

	protected override void RequestEnd(bool isForce)
	{
		base.RequestEnd(isForce);

		m_is_update_outer = false;
		enabled = true;
	}

	public void SetUpdateOuter()
	{
		m_is_update_outer = true;
		enabled = false;
	}
}
