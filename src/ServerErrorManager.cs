/*
 * Turns a server error into a popup. Setup picks the button type and callbacks from the error
 * code, and the listed codes override the caller's choice. OpenCommonError then instantiates the
 * error popup prefab and initialises it. For a finished data export, the OK button runs
 * OnClickExportComplete, which wipes the local save data, keeps the audio volumes and restarts the
 * app.
 */
using UnityEngine;

/// <summary>
/// サーバーエラーのメッセージを分岐
/// </summary>
public class ServerErrorManager : MonoBehaviour
{
	/// <summary>
	/// 各サーバーエラー情報を格納する構造体
	/// </summary>
	public class ErrorData
	{
		public string error_code;
		public string error_title;
		public string error_message;

		public ErrorData(string code, string title, string message)
		{
			this.error_code = code;
			this.error_title = title;
			this.error_message = message;
		}
	}

	/// <summary>
	/// どのボタンを表示するかのタイプ
	/// </summary>
	public enum eButtonType
	{
		YES = 0,
		RETRY,
		YES_RETRY,
		APP_RESTART,
		APP_QUIT,
	}



	/// <summary>
	/// サーバーエラーをセットアップするメソッド
	/// この関数からエラーコードをみて処理を分岐させる
	/// 
	/// _method引数にnull渡しとけばデフォルトのメソッド(リトライもしくはアプリの再起動)が自動的に割りあたる
	/// </summary>
	public static PopupServerError Setup(ErrorData error_data, eButtonType btn_type, PopupServerError.RetryMethod _retryMethod = null, PopupServerError.OkMethod _yesMethod = null)
	{
		//errorDataがnullなら適当な値でエラーを吐く
		if( error_data == null )
		{
			// The code FAILED matches no case below, so this fallback ends up with the caller's
			// btn_type and callbacks.
			error_data = new ErrorData(
				"FAILED",
				StaticTextLoader.GetLocalTextByKey("ConnectFailure_Title"),
				StaticTextLoader.GetLocalTextByKey("ConnectFailure_Desc")
			);
		}

		//===== サーバーのエラーコードごとに分岐する =====
		switch( error_data.error_code )
		{
			//メンテナンス
			case "MAINTENANCE":
				// Maintenance and bans discard both caller callbacks and show only the quit
				// button.
				return OpenCommonError( error_data, eButtonType.APP_QUIT,		null				   , null );

			//BAN
			case "IS_BANNED":
				return OpenCommonError( error_data, eButtonType.APP_QUIT,		null				   , null );

			//OKでウィンドウが閉じてNO_OPERATION
			case "FRIEND_APPLY_SELF":
			case "ERROR_FOLLOW_MAX":
			case "TARGET_FRIEND_MAX":
			case "ERROR_REGISTERED":
			case "FAILED_UPDATE_USER":
			case "FAILED_APPLY_USER":
			case "DB_ERROR_NOT_SERIAL_CODE":
			case "DB_ERROR_REGISTERED_SERIAL_CODE":
			case "JEWEL_SHORTAGE":
			case "STAMINA_SHORTAGE":
			case "MONEY_SHORTAGE":
			case "COMPANION_PREVIOUSLY_APPLIED":
			case "LIMIT_OVER_JEWEL":
			case "NOT_ELAPSED_TIME":
			case "TODAY_LIMIT_OVER":
			case "CAN_NOT_PLAY_QUEST":
			case "NEED_GAURD_RANK_SHORTAGE":
			case "PRESENT_FAILURE_RECEIVE":
			case "NOT_CLEAR_ACHIEVEMENT":
			case "NOT_FOUND_EXCHANGE_DATA":
				// Only the caller's OK callback is passed on, and any retry callback is dropped.
				return OpenCommonError( error_data, eButtonType.YES, null, _yesMethod );

			/// OKでリスタート
			case "LIMIT_OVER":
			case "EVENT_DURATION_OVER":
			case "ACHIEVEMENT_LIMIT_OVER":
			case "GACHA_EVENT_LIMIT_OVER":
			case "TUTORIAL_ERROR":
				return OpenCommonError( error_data, eButtonType.APP_RESTART, _retryMethod, _yesMethod );

			//データ引継ぎ成功したらもう一回目を終了する
			case "USER_EXPORT_COMPLETE":
				// Any caller callbacks are replaced, so the OK button for this code always runs
				// OnClickExportComplete.
				return OpenCommonError( error_data, eButtonType.YES, null, OnClickExportComplete );
		}

		// Codes not listed above fall back to the button type and callbacks the caller chose.
		return OpenCommonError( error_data, btn_type, _retryMethod, _yesMethod );
	}


	/// <summary>
	/// 共通のサーバーエラー生成処理を色々付与して生成
	/// </summary>
	static PopupServerError OpenCommonError(ErrorData _error_data, eButtonType _btn_type, PopupServerError.RetryMethod _retryMethod, PopupServerError.OkMethod _yesMethod)
	{
		//重複して出さない用の処理と初期化だけしてオブジェクト撒く
		PopupServerError prefab = ResourceManager.LoadToLocal<PopupServerError>(OKUtility.PATH_ERROR_POPUP_PREFAB);
		GameObject view = prefab.OpenByChildAndGetInstance();
		// The component is taken from the opened instance, not from the prefab, so Init configures
		// the popup that is actually shown.
		PopupServerError component = view.GetComponent<PopupServerError>();
		component.Init(_error_data, _btn_type, _retryMethod, _yesMethod);		

		return component;
	}


	public static void OnClickExportComplete()
	{
		//SE
		SoundUtil.PlaySE_PositiveButton();

		//データ削除
		GlobalObject.Instance.user.DeleteSaveFile();

		//データ再保存
		GameClass.ConfigData data = GlobalObject.Instance.user.CreateConfigData(
			GlobalObject.Instance.soundManager.GetBgmVolume() ,		//BGM
			GlobalObject.Instance.soundManager.GetSeVolume() ,		//SE
			GlobalObject.Instance.soundManager.GetVoiceVolume() ,	//VOICE
			true, true, true, false, 0	//（pushFlgなど諸々初期化）
			);

		// The config is saved after the save file is deleted, so the rebuilt settings with the
		// current BGM, SE and voice volumes survive. The restart comes last.
		GlobalObject.Instance.SaveConfigData(data);

		//アプリケーション再起動
		GlobalObject.Instance.AppRestart( true );
	}
	
}
