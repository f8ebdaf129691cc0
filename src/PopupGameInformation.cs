/*
 * Popup that shows an array of NoticeInfoSimple as a list with NOTICE and ERROR tabs and opens a
 * full notice in a detail view. m_changing is set before each transition coroutine starts and
 * cleared at its end, so clicks during a fade, server wait or tab switch are ignored;
 * m_scene_state records which view is showing. Detail data comes from ServerCache first, otherwise
 * from a GetNotice request whose result is cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PopupGameInformation : PopupController
{
	private const float ALPHA_SPEED = 0.2f;
	
	[SerializeField]
	private GameInformationList m_information_list = null;
	[SerializeField]
	private GameInformationDetail m_information_detail = null;
	[SerializeField]
	private GameObject m_notice_label_select;
	[SerializeField]
	private GameObject m_error_label_select;

	private GameClass.NoticeInfoSimple[] m_notice_info;

	/// <summary>
	/// Defaults to NOTICE, the first member, so the list opens on the notice tab.
	/// </summary>
	private eCategoryType m_type;
	private eSceneState m_scene_state;
	private bool m_changing;

	public enum eCategoryType
	{
		NOTICE,
		ERROR,
	}
	
	private enum eSceneState
	{
		LIST,
		DETAIL,
	}

	private static PopupGameInformation m_instance;
	public static PopupGameInformation Instance
	{
		get{ return m_instance; }
	}

	protected override void Awake()
	{
		base.Awake();
		m_instance = this;
	}

	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		m_notice_info = (GameClass.NoticeInfoSimple[])_arg;
	}

	public override void OnPopupOpenDone()
	{
		if ( this.state != PopupController.eState.OPEN_DONE )
		{
			m_information_list.SetData(m_notice_info);
			m_information_list.FilterNotice(m_type);
			// m_changing is set before StartList so input waits for the first layout and fade-in;
			// OpenListCol clears it.
			m_changing = true;
			StartCoroutine(this.StartList());
		}
		base.OnPopupOpenDone();
	}
	
	public void OnClickClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close();
	}
	
	public void OpenDetail(GameInformationListItem _item)
	{
		if (m_changing)
		{
			return;
		}

		m_changing = true;
		StartCoroutine(this.OpenDetailCol(_item.noticeData));
		SoundUtil.PlaySE_PositiveButton();
	}

	public void OnClickChangeListType_Info()
	{
		// Selecting the tab that is already active does nothing, not even a sound.
		if (m_type == eCategoryType.NOTICE)
		{
			return;
		}

		if (m_changing)
		{
			return;
		}

		m_changing = true;
		SoundUtil.PlaySE_PositiveButton();
		StartCoroutine(ChangeListCategoryCol(eCategoryType.NOTICE));
	}

	public void OnClickChangeListType_Error()
	{
		if (m_type == eCategoryType.ERROR)
		{
			return;
		}

		if (m_changing)
		{
			return;
		}

		m_changing = true;
		SoundUtil.PlaySE_PositiveButton();
		StartCoroutine(ChangeListCategoryCol(eCategoryType.ERROR));
	}

	public void OpenList()
	{
		if (m_changing)
		{
			return;
		}

		m_changing = true;
		SoundUtil.PlaySE_NegativeButton();
		StartCoroutine(OpenListCol());
	}

	private IEnumerator ChangeListCategoryCol(eCategoryType _category_type)
	{
		m_type = _category_type;
		m_notice_label_select.SetActive(eCategoryType.NOTICE == _category_type);
		m_error_label_select.SetActive(eCategoryType.ERROR == _category_type);

		// Only the view that is showing fades out; the list is then refiltered, laid out and faded
		// in, so a tab switch from the detail view returns to the list.
		if (m_scene_state == eSceneState.LIST)
		{
			yield return m_information_list.FadeOut(ALPHA_SPEED);

		}
		else
		{
			yield return m_information_detail.FadeOut(ALPHA_SPEED);
		}
		m_information_list.FilterNotice(_category_type);
		yield return m_information_list.Reposition();
		yield return m_information_list.FadeIn(ALPHA_SPEED);

		m_scene_state = eSceneState.LIST;
		m_changing = false;
	}

	private IEnumerator OpenDetailCol(GameClass.AbstractNoticeInfo.AbstractNotice _notice)
	{
		// キャッシュに存在するか
		GameClass.NoticeInfo notice_info = ServerCache.cacheNotice.Find(
			(GameClass.NoticeInfo x) =>
			{
				return x.information_id == _notice.information_id;
			}
		);

		// A cache miss fetches the notice, polling each frame, and caches a successful result so
		// later opens skip the request.
		if (notice_info == null)
		{
			ServerManagerSingleton<ServerManager.GetNotice>.instance.Request(_notice.information_id);

			while (!ServerManagerSingleton<ServerManager.GetNotice>.instance.IsFinished())
			{
				yield return null;
			}

			if (ServerManagerSingleton<ServerManager.GetNotice>.instance.isSuccess)
			{
				notice_info = ServerManagerSingleton<ServerManager.GetNotice>.instance.GetResult();
				ServerCache.AddNoticeInfo(notice_info);
			}
			else
			{
				// The coroutine stops here with m_changing still set, so other transitions stay
				// blocked until a retry reaches the end of this coroutine.
				ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetNotice>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, () =>
				{
					StartCoroutine(OpenDetailCol(_notice));
				}, null);
				yield break;
			}
		}

		m_scene_state = eSceneState.DETAIL;

		m_information_detail.SetData(notice_info);
		// The detail is filled before the list fades out and laid out before it fades in.
		yield return m_information_list.FadeOut(ALPHA_SPEED);
		yield return m_information_detail.Reposition();
		yield return m_information_detail.FadeIn(ALPHA_SPEED);

		m_changing = false;
	}

	private IEnumerator OpenListCol()
	{
		m_scene_state = eSceneState.LIST;
		
		yield return m_information_detail.FadeOut(ALPHA_SPEED);
		yield return m_information_list.FadeIn(ALPHA_SPEED);
		
		m_changing = false;
	}

	private IEnumerator StartList()
	{
		// The list is laid out before the first fade so rows appear already in position.
		yield return m_information_list.Reposition();
		yield return OpenListCol();
	}

	public GameInformationListItem FindItem(int _information_id)
	{
		return m_information_list.FindInfoItem(_information_id);
	}
}
