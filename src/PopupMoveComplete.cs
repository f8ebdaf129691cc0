/*
 * Closing popup shown after a move finishes: its close handler plays a confirm sound, asks the
 * global object to restart the app without the flag set, then closes itself, and the back key does
 * the same while it is open.
 */
using UnityEngine;

public class PopupMoveComplete : PopupController
{
	public void OnPressClose()
	{
		SoundUtil.PlaySE_PositiveButton();
		
		// アプリ再起動
		GlobalObject.Instance.AppRestart(false);
		
		// 閉じる
		Close();
	}
	
	//==========================================================================
	// ANDROID BACK MENU BUTTON
	//	基底PopupController.cs
	//	Unityの [Esc] キー
	//==========================================================================
	public override bool OnPushBackButton()
	{
		if( !IsOpened() )return false;
		OnPressClose();
		return true;
	}

}
