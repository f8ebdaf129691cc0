// Stands in for NGUI's NGUITools: helpers that add and remove children of an object.
using UnityEngine;

public static class NGUITools
{
	/// <summary>A copy of the prefab placed under the parent at its origin, on the parent's layer.</summary>
	static public GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>Takes every child off the transform at once and destroys it.</summary>
	static public void DestroyChildren(Transform t)
	{
		if (t == null) return;
		while (t.childCount > 0)
		{
			Transform child = t.GetChild(t.childCount - 1);
			child.SetParent(null, false);
			Object.Destroy(child.gameObject);
		}
	}
}
