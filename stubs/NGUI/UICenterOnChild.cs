// Stands in for NGUI's UICenterOnChild: brings one of its children to the middle of the scroll
// view it is in (at once, no spring) and reports it through onCenter.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	[System.NonSerialized] GameObject m_centered;

	public GameObject centeredObject { get { return m_centered; } }

	/// <summary>Centres on the active child nearest to the middle of the view.</summary>
	public void Recenter()
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (sv == null || sv.panel == null) return;
		Vector4 view = sv.panel.finalClipRegion;
		Vector3 center = sv.transform.TransformPoint(new Vector3(view.x, view.y, 0f));
		Transform closest = null;
		float best = float.MaxValue;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - center).sqrMagnitude;
			if (d < best)
			{
				best = d;
				closest = t;
			}
		}
		if (closest != null) CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (sv == null || sv.panel == null || target == null) return;
		Vector4 view = sv.panel.finalClipRegion;
		Vector3 local = sv.transform.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(sv.canMoveHorizontally ? local.x - view.x : 0f, sv.canMoveVertically ? local.y - view.y : 0f, 0f);
		sv.MoveRelative(-offset);
		m_centered = target.gameObject;
		if (onCenter != null) onCenter(m_centered);
	}
}
