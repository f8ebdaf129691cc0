// Stands in for NGUI's UICamera: the event system that turns touches into messages sent to the
// touched object. With no screen here, UICamera.Click delivers a tap on a given object the way
// a touch does: "OnPress" true, "OnPress" false, then "OnClick".
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>The world position of the last touch.</summary>
	static public Vector3 lastWorldPosition = Vector3.zero;

	/// <summary>Taps the object; a touch reaches only an active object whose collider, if it has one, is on.</summary>
	static public bool Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;

		lastWorldPosition = go.transform.position;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (go.activeInHierarchy) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (go.activeInHierarchy) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
