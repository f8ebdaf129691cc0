/*
 * Pins this object, which sits under another camera, to the screen spot where a point or transform
 * appears in a source camera. Each frame it converts through viewport coordinates and then
 * restores a fixed local z. Init must run before Update; the two-argument form treats the offset
 * itself as the world point to follow.
 */
using UnityEngine;

public class MatchTarget : GMonoBehaviour
{
	private Transform m_parent;
	private Vector3 m_offset;
	private Camera m_before;
	private Camera m_after;

	public void Init(Transform p, Vector3 o, Camera cam)
	{
		m_parent = p;
		m_offset = o;
		m_before = cam;

		m_after = GetComponentInParent<Camera>();
	}
	
	public void Init(Vector3 o, Camera cam)
	{
		m_offset = o;
		m_before = cam;

		m_after = GetComponentInParent<Camera>();
	}

	private void Update()
	{
		Vector3 pos;
		if (m_parent == null) {
			pos = m_before.WorldToViewportPoint( m_offset );
			pos = m_after.ViewportToWorldPoint(pos);
		} else {
			pos = m_before.WorldToViewportPoint( m_parent.position );
			pos = m_after.ViewportToWorldPoint(pos);
			// With a parent, the offset's x and y are added after conversion, in the target
			// camera's world space. In both cases z becomes the offset's z in local space.
			pos.x += m_offset.x;
			pos.y += m_offset.y;
		}
		transformex.position = pos;
		pos = transformex.localPosition;
		pos.z = m_offset.z;
		transformex.localPosition = pos;
	}
}
