/*
 * Popup whose button plays a sound and opens the app store URL held by GlobalObject, falling back
 * to the HomePage_Url system text. The back handler returns true without closing the popup.
 */
using UnityEngine;

/// <summary>
/// アプリケーションのアップデート
/// </summary>
public class PopupApplicationUpDate : PopupController
{
	//=========================================================================
	// メソッド群.
	//=========================================================================
	/// <summary>起動</summary>
	protected override void Load()
	{
		// 初期化処理のみ
		base.Load();
	}

	//=========================================================================
	// MonoBehaviour.
	//=========================================================================
	///<summary>
	///アプリストアを開く
	///</summary>
	public void OnClickOpenStore()
	{
		SoundUtil.PlaySE_PositiveButton();

		// The store URL wins when it is non-empty; otherwise the homepage text is used. If both
		// are empty, the click only plays the sound.
		if (!string.IsNullOrEmpty(GlobalObject.Instance.app_store_url))
		{
			Application.OpenURL(GlobalObject.Instance.app_store_url);
		}
		else if (!string.IsNullOrEmpty(StaticTextLoader.GetSystemTextByKey("HomePage_Url")))
		{
			Application.OpenURL(StaticTextLoader.GetSystemTextByKey("HomePage_Url"));
		}
	}

	/// <summary>
	/// 戻る
	/// </summary>
	/// <returns></returns>
	public override bool OnPushBackButton()
	{
		return true;
	}
}
