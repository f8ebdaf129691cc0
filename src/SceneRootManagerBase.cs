/*
 * Base for per-scene managers that SceneRoot notifies once the announce data has loaded. On that
 * notice it registers OnPushBackButton with BackButtonDispatcher and keeps the returned id for
 * subclasses, and it can open a confirm popup whose OK button quits the application.
 */
using UnityEngine;

public class SceneRootManagerBase : GMonoBehaviour {
	/*===============================================
	 * それアリシーンルートで使うプライベート変数群
	===============================================*/
	uint m_back_btn_id;
	protected uint backBtnId {
		get {
			return m_back_btn_id;
		}
	}

	public virtual void OnSceneLoaded() {
		// An override that skips this base call registers no back handler, and backBtnId stays 0.
		m_back_btn_id = BackButtonDispatcher.Add(OnPushBackButton);
	}
	
	public virtual bool OnPushBackButton() {
		return true;
	}

	/// <summary>
	/// All popup texts come from localized keys, and the OK event calls Application.Quit.
	/// </summary>
	protected PopupCommonWindow OpenAppKillConfirm() {
		PopupCommonWindow popup = PopupListManager.instance.Open<PopupCommonWindow>();
		popup.Init(PopupCommonWindow.eButtonType.OK_CANCEL);
		popup.SetTitle(StaticTextLoader.GetLocalTextByKey("Close_Title"));
		popup.SetComment(StaticTextLoader.GetLocalTextByKey("Close_Desc"));
		popup.SetOkButtonLabel(StaticTextLoader.GetLocalTextByKey("Close_End"));
		popup.SetOkButtonEvent( new EventDelegate(()=>{
				Application.Quit();
			})
		);
		popup.SetCancelButtonLabel(StaticTextLoader.GetLocalTextByKey("Close_Cancel"));
		popup.SetCommentAlignment(NGUIText.Alignment.Center);

		return popup;
	}
}
