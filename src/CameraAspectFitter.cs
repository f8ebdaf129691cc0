/*
 * Scales the camera's object in x and y so that the UI under it follows the visible world width,
 * then lets each child UIAnchor position itself once.
 */
using UnityEngine;

public class CameraAspectFitter : MonoBehaviour
{
	private const float BASE_X_VALUE = 1.77777779f;

	private UIAnchor[] uias;

	private Vector3 defaultLocalScale = Vector3.one;

	private void Awake()
	{
		// Captured before fitting so that later SetUIScale calls multiply the original scale
		// instead of compounding it.
		defaultLocalScale = base.gameObject.transform.localScale;
		FitUIAspect();
		uias = base.gameObject.GetComponentsInChildren<UIAnchor>();
		UIAnchor[] array = uias;
		foreach (UIAnchor obj in array)
		{
			((Behaviour)obj).enabled = true;
			obj.runOnlyOnce = true;
		}
	}

	public void FitUIAspect()
	{
		float num = base.gameObject.GetComponent<Camera>().ViewportToWorldPoint(Vector3.one).x / 1.77777779f;
		SetUIScale(num);
	}

	public void SetUIScale(float scale)
	{
		Vector3 localScale = base.gameObject.transform.localScale;
		localScale.x = defaultLocalScale.x * scale;
		localScale.y = defaultLocalScale.y * scale;
		base.gameObject.transform.localScale = localScale;
	}
}
