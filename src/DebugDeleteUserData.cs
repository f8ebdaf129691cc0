/*
 * Asks for confirmation in an OK/Cancel popup. On OK it deletes the save file, rebuilds config
 * data, clears scenario events, ends the tutorial and returns to the splash scene.
 */
using UnityEngine;

/// <summary>
/// ユーザーデータ削除コマンド
/// </summary>
public class DebugDeleteUserData : GMonoBehaviour {

	public void OnPressDeleteUserData()
	{
		PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_CANCEL, string.Empty, string.Empty );
		param.title = "注意！！！";
		param.comment = "本当にデータを削除しますか？";
	    PopupCommonWindow commonPopup = PopupListManager.instance.Open<PopupCommonWindow>( param, null );
		if ( commonPopup != null )
		{
			// The delete runs only from the OK button; if the popup failed to open, nothing is
			// deleted.
			commonPopup.SetOkButtonEvent( new EventDelegate( _DeleteProc ) );
		}
	}

	public void OnPressTestNotification()
	{
	}

	private void _DeleteProc()
	{
		// データを削除する
		GlobalObject.Instance.DeleteSaveFile();
		// Config is rebuilt from the current sound volumes, so deleting data keeps the player's
		// volume levels.
		GlobalObject.Instance.user.CreateConfigData( GlobalObject.Instance.soundManager.GetBgmVolume(), GlobalObject.Instance.soundManager.GetSeVolume(), GlobalObject.Instance.soundManager.GetVoiceVolume(), true, true, true, false, 0 );
		GlobalObject.Instance.scenarioEventManager.Clear();
		UITutorialManager.Instance.End();

		// シーンをスタートにする
		SceneManager sceneManager = GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>();
		sceneManager.ChangeSceneWithAnimation( "SplashScenes", BlinderPanel.eBlindType.BLIND, string.Empty );

		// シーンが初期化される前にユーザ情報を初期化
	    GlobalObject.Instance.ReloadGuidAndInitialize();
	}

}
