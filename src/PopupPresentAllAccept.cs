/*
 * Asks for confirmation, then deletes all received presents on the server. A small state machine
 * lets only one action start from IDLE: cancel and back move to CLOSE and close the popup, and
 * confirm moves to REQ_WAIT and starts the request coroutine. On success the cached presents and
 * the open present box are refreshed, this popup closes and an OK-only notice opens. On failure an
 * error popup offers a retry and the state returns to IDLE.
 */
using System.Collections;
using UnityEngine;

public class PopupPresentAllAccept : PopupController
{
	/// <summary>
	/// IDLE accepts taps, REQ_WAIT lasts while the delete request runs, and CLOSE is set once
	/// closing starts, so double taps are ignored.
	/// </summary>
	private enum e_State
	{
		IDLE,
		REQ_WAIT,
		CLOSE
	}

	private PopupPresentAllAccept.e_State m_eState = PopupPresentAllAccept.e_State.IDLE;

	[SerializeField]
	private global::UILabel label_title;

	[SerializeField]
	private global::UILabel label_contents;

	[SerializeField]
	private global::PopupCommonWindow popup_commo_message;

	protected override void Load()
	{
		base.Load();
		this.Draw();
	}

	private void Draw()
	{
		this.label_title.text = StaticTextLoader.GetCommonTextByKey("RecievedDeleteConfirm_Title");
		this.label_contents.text = StaticTextLoader.GetCommonTextByKey("RecievedDeleteConfirm_Desc");
	}

	public void OnClickCancel()
	{
		if (this.m_eState != PopupPresentAllAccept.e_State.IDLE)
		{
			return;
		}
		this.m_eState = PopupPresentAllAccept.e_State.CLOSE;
		global::SoundUtil.PlaySE_NegativeButton();
		base.Close(false, null);
	}

	public override bool OnPushBackButton()
	{
		// Returns false so that the back key is not consumed while the popup is unopened or busy.
		if (!base.IsOpened())
		{
			return false;
		}
		if (this.m_eState != PopupPresentAllAccept.e_State.IDLE)
		{
			return false;
		}
		this.m_eState = PopupPresentAllAccept.e_State.CLOSE;
		global::SoundUtil.PlaySE_NegativeButton();
		base.Close(false, null);
		return true;
	}

	public void OnClickReceivedPresentDelete()
	{
		if (this.m_eState != PopupPresentAllAccept.e_State.IDLE)
		{
			return;
		}
		this.m_eState = PopupPresentAllAccept.e_State.REQ_WAIT;
		global::SoundUtil.PlaySE_PositiveButton();
		base.StartCoroutine(this.ServerAccessReceivedPresentDelete());
	}

	private IEnumerator ServerAccessReceivedPresentDelete()
	{
		ServerManagerSingleton<ServerManager.ReceivedPresentDelete>.instance.Request(global::GlobalObject.Instance.user_guid);
		// Polls the request once per frame until it finishes.
		while (!ServerManagerSingleton<ServerManager.ReceivedPresentDelete>.instance.IsFinished())
		{
			yield return null;
		}
		if (ServerManagerSingleton<ServerManager.ReceivedPresentDelete>.instance.isSuccess)
		{
			ServerCache.cacheGameData.userPresents.ReceivedPresentDelete();
			// Passing true makes the present box recompute its page count and return to the first
			// page, since the number of presents has changed.
			global::PopupPresentBox.DrawOrder(true);
			string title = StaticTextLoader.GetCommonTextByKey("RecievedDeleteComp_Title");
			string message = StaticTextLoader.GetCommonTextByKey("RecievedDeleteComp_Desc");
			base.Close(false, null);
			GameObject popupGachaNotShioriObject = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance();
			this.popup_commo_message = popupGachaNotShioriObject.GetComponent<PopupCommonWindow>();
			this.popup_commo_message.SetData(new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, title, message));
			// The notice's OK button calls "Close" on the notice itself.
			this.popup_commo_message.SetOkButtonEvent(this.popup_commo_message, "Close", null);
		}
		else
		{
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.ReceivedPresentDelete>.instance.GetErrorData(), ServerErrorManager.eButtonType.RETRY, new PopupServerError.RetryMethod(this.RetryReceivedPresentDelete), null);
			// Returning to IDLE lets confirm be tapped again. The retry button reruns this
			// coroutine directly.
			this.m_eState = PopupPresentAllAccept.e_State.IDLE;
		}
		yield break;
	}

	private void RetryReceivedPresentDelete()
	{
		base.StartCoroutine(this.ServerAccessReceivedPresentDelete());
	}
}
