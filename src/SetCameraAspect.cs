/*
 * Keeps the camera's viewport at a centered 16:9 area, adding bars top and bottom or left and
 * right; the rect is recomputed only when the screen size changes.
 */
using UnityEngine;

public class SetCameraAspect : MonoBehaviour
{
	private const float SCREEN_WIDTH = 16;
	private const float SCREEN_HEIGHT = 9;

	private float mScreenWidth;
	private float mScreenHeight;	

	[SerializeField]private Camera mCamera;

	void Awake ()
	{
		if(mCamera == null) {
			mCamera = transform.GetComponent<Camera>();
		}
		SetAspect();
	}


	void Update ()
	{
		SetAspect();
	}

	private void SetAspect() {
		// Both fields start at 0, so the first call computes the rect unless the screen reports
		// 0x0.
		if(mScreenWidth == Screen.width && mScreenHeight == Screen.height) return;

		mScreenWidth = Screen.width;
		mScreenHeight = Screen.height;

		const float targetAspect = SCREEN_WIDTH / SCREEN_HEIGHT;
		float windowaspect = mScreenWidth / mScreenHeight;
		// At 1920x1200 the window aspect is 1.6 and scaleheight is about 0.9, which gives y 0.05
		// and height 0.9, that is, bars top and bottom.
		float scaleheight = windowaspect / targetAspect;

		Rect rect = new Rect (0.0f, 0.0f, 1.0f, 1.0f);

		if (scaleheight < 1.0f) {
			rect.x = 0;
			rect.y = (1.0f - scaleheight) / 2.0f;
			rect.width = 1.0f;
			rect.height = scaleheight;
		} else {
			float scalewidth = 1.0f / scaleheight;
			rect.x = (1.0f - scalewidth) / 2.0f;
			rect.y = 0;
			rect.width = scalewidth;
			rect.height = 1.0f;
		}
		
		if(mCamera != null) {
			mCamera.rect = rect;
		}
	}

}
