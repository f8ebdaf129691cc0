using UnityEngine;

/// <summary>
/// Attaching this script to a camera will make it maintain the specified point in world coordinates.
/// Screen size is used to automatically determine if the points should be aligned horizontally or vertically.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour {

	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			// Only topLeft's active state decides whether this camera is shown.
			if(topLeft.gameObject.activeInHierarchy){
				Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Screen points are turned into a 0–1 viewport rect. For example, on a 1000x500
				// screen with tl at (100,400) and br at (600,100), the rect is x 0.1, y 0.2, w
				// 0.5, h 0.6.
				Rect rect = new Rect(
					tl.x / Screen.width,
					br.y / Screen.height,
					(br.x - tl.x) / Screen.width,
					(tl.y - br.y) / Screen.height);
	
				// The ortho size scales with the rect height, so fullSize 1 and height 0.6 give
				// 0.6.
				float adjustY = fullSize * rect.height;
	
				// Values are assigned only when they change, so the camera is not touched every
				// frame.
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != adjustY) mCam.orthographicSize = adjustY;
				mCam.enabled = true;
			}else{
				mCam.enabled = false;
			}
		}
	}
}
