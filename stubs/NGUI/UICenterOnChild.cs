// Stands in for NGUI's UICenterOnChild: brings one of its children to the middle of the scroll
// view it is in (at once, no spring) and reports it through onCenter.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	[System.NonSerialized] GameObject m_centered;

	public GameObject centeredObject { get { return m_centered; } }

	UIScrollView scrollView
	{
		get { return GetComponentInParent<UIScrollView>(); }
	}

	/// <summary>Centres on the active child nearest to the middle of the view.</summary>
	public void Recenter()
	{
		UIScrollView sv = scrollView;
		if (sv == null || sv.panel == null) return;
		Vector3 center = ViewCenter(sv);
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
		UIScrollView sv = scrollView;
		if (sv == null || target == null) return;
		Transform panelTrans = sv.transform;
		Vector4 view = sv.panel != null ? sv.panel.finalClipRegion : Vector4.zero;
		Vector3 local = panelTrans.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(local.x - view.x, local.y - view.y, 0f);
		if (!sv.canMoveHorizontally) offset.x = 0f;
		if (!sv.canMoveVertically) offset.y = 0f;
		sv.MoveRelative(-offset);
		m_centered = target.gameObject;
		if (onCenter != null) onCenter(m_centered);
	}

	static Vector3 ViewCenter(UIScrollView sv)
	{
		Vector4 view = sv.panel.finalClipRegion;
		return sv.transform.TransformPoint(new Vector3(view.x, view.y, 0f));
	}
}
