/*
 * Takes a screenshot after the current frame has rendered. It calls capturedCallBack on the next
 * frame, and calls endCallBack half a second after the file appears under persistentDataPath.
 */
using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// スクリーンショットを画面内挙動のタイミングで撮りたい。
/// </summary>
public class CaptureScreen : GMonoBehaviour
{
	/// <summary>
	/// Screens the shot. コールになる処理後に延期をかけても、ファイルが読み終わるので安心
	/// </summary>
	/// <param name="savePath">Save path.</param>
	/// <param name="capturedCallBack">Captured call back.</param>
	/// <param name="endCallBack">End call back.</param>
	public void ScreenShot(string savePath, EventDelegate capturedCallBack, EventDelegate endCallBack)
	{
		// Keeps only the text after the last "/", so "shots/a.png" becomes "a.png"; with no slash,
		// LastIndexOf gives -1 and the whole string is kept.
		string file = savePath.Substring (savePath.LastIndexOf ("/") + 1);
		StartCoroutine(_ScreenShot(file, capturedCallBack, endCallBack));
	}

	/// <summary>
	/// スクリーンショット撮影コルーチン。
	/// </summary>
	System.Collections.IEnumerator _ScreenShot(string file, EventDelegate capturedCallBack,EventDelegate endCallBack)
	{
		if (endCallBack == null) {
			Debug.LogError("終了時のコールバックがありません.");
			yield break;
		}

		yield return new WaitForEndOfFrame();
		string capture_path = string.Empty;
		capture_path = file;
		Application.CaptureScreenshot (capture_path);
		yield return null;

		capturedCallBack.Execute ();

		bool isSuccess = false;
		System.DateTime startTime = System.DateTime.Now;
		// Polls once per frame while the Seconds part of the elapsed time is below 10. If the file
		// never appears, a warning is logged and endCallBack is not called.
		while ((System.DateTime.Now - startTime).Seconds < 10) {
			if (File.Exists (string.Format ("{0}/{1}", Application.persistentDataPath,file))) {
				isSuccess = true;
				break;
			}
			yield return null;
		}
		if (isSuccess == false) {
			Debug.LogWarning ("スクリーンキャプチャに失敗しました: " + capture_path);
			yield break;
		}
		
		yield return new WaitForSeconds(0.5f);

		endCallBack.Execute ();
		yield return null;
	}
}
