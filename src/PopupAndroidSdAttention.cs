/*
 * Popup whose only action plays a sound, closes, and quits the application.
 */
using UnityEngine;

public class PopupAndroidSdAttention : PopupController 
{
	public void OnClickAgree()
	{
        SoundUtil.PlaySE_NegativeButton();
		Close(false);
		Application.Quit ();
	}
}
