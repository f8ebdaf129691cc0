/*
 * Base class for notice detail views. It holds the template parts and tables that a
 * ContentsFactory turns a description string into, handles link clicks from that content, and lays
 * its three tables out over successive frames. Subclasses override SetData and may call
 * CreateContents; Dispose destroys everything generated under the description table. Clicks pass
 * through EventClickURL, which ignores further clicks until OnClickEventURL finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InformationDetailItem : MonoBehaviour 
{
	[SerializeField]
	protected UITable m_contents_table;

	[SerializeField]
	protected UILabel m_title_label;

	[SerializeField]
	protected UITable m_description_table;

	[SerializeField]
	protected UITable m_title_table;

	[SerializeField]
	protected UILabel m_description_label_parts;
	[SerializeField]
	protected UIContentImage m_description_sprite_parts;
	[SerializeField]
	private GachaInfoPickUp m_gachainfo_pickup_parts;

	protected UIContentsMaker.ContentsFactory m_contents_factory;

	/// <summary>
	/// Set while a link action runs and cleared at the end of OnClickEventURL, so clicks during the
	/// action are ignored.
	/// </summary>
	protected bool m_event_click_url = false;

	protected void EventClickURL(string state, string param, string sub_state, string sub_param)
	{
		if (m_event_click_url)
		{
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		m_event_click_url = true;
		StartCoroutine(OnClickEventURL(state, param, sub_state, sub_param));
	}

	protected IEnumerator OnClickEventURL(string state, string param, string sub_state, string sub_param)
	{
		// "scene" changes scene to param, "stage" opens a stage's quest list and "info" opens
		// another notice's detail; any other state only releases the click guard.
		switch (state)
		{
			case "scene":
			{
				GameObject.FindGameObjectWithTag("SceneManager").GetComponent<SceneManager>().ChangeSceneWithAnimation(param,BlinderPanel.eBlindType.BLIND,string.Empty);
				break;
			}
			case "stage":
			{
				// param, and sub_param below, must parse as integers; int.Parse throws otherwise.
				int stage_id = int.Parse(param);
				GameClass.Stage stage = GameClass.WorldMapQuestInfo.FindStage(stage_id);

				// A wrong sub_state only logs an error; sub_param is still parsed as the
				// difficulty when the stage exists.
				if (sub_state != "difficulty")
				{
					Debug.LogError("sub_stateが不正です。difficultyを正しく設定してください。state:" + sub_state + " param:" + sub_param);
				}
				if (stage != null)
				{
					GameClass.Quest.eBattleDifficultyMode difficulty = (GameClass.Quest.eBattleDifficultyMode)int.Parse(sub_param);

					WorldMapDataGetter getter = new WorldMapDataGetter();
					// The quest list popup is requested only after the map change coroutine has
					// finished.
					yield return WorldMapSelectQuest.ChangeCoroutine(stage, getter, difficulty, null, true);
					
					// 利用しやすいようにワールドマップのページを切り替えました
					WorldMapManager.instance.RequestOpenQuestListPopup(stage, difficulty);
				}

				// The active popup closes whether or not the stage was found.
				PopupController popup = PopupListManager.instance.activePopup;
				if (popup != null)
				{
					popup.Close();
				}
				break;
			}
			case "info":
			{
				int notice_id = int.Parse(param);
				// The game information popup is checked first, and the gacha popup only when no
				// game popup instance is set; an id with no matching row opens nothing.
				if (PopupGameInformation.Instance != null)
				{
					GameInformationListItem information_item = PopupGameInformation.Instance.FindItem(notice_id);
					if (information_item != null)
					{
						PopupGameInformation.Instance.OpenDetail(information_item);
					}
				}
				else if (PopupGachaInformation.Instance != null)
				{
					GachaInformationListItem information_item = PopupGachaInformation.Instance.FindItem(notice_id);
					if (information_item != null)
					{
						PopupGachaInformation.Instance.OpenDetail(information_item);
					}
				}
				break;
			}
		}

		m_event_click_url = false;
	}

	protected IEnumerator ServerRequestGetNotice(int _notice_id)
	{
		// Sends the request, then polls once per frame until the server call finishes.
		ServerManagerSingleton<ServerManager.GetNotice>.instance.Request(_notice_id);
		
		while (!ServerManagerSingleton<ServerManager.GetNotice>.instance.IsFinished())
		{
			yield return null;
		}
		
		if (ServerManagerSingleton<ServerManager.GetNotice>.instance.isSuccess)
		{
			GameClass.NoticeInfo notice = ServerManagerSingleton<ServerManager.GetNotice>.instance.GetResult();
			// A successful call with no notice shows a dialog saying the article cannot be viewed;
			// a found notice needs no action here.
			if (notice != null)
			{}
			else
			{
				PopupCommonWindow.CommonWindowParam popup_param = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, "閲覧できない記事", "この記事は閲覧できません。\n");
				GameObject popup_gacha_not_shiori_object = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance();
				PopupCommonWindow popup_gacha_not_shiori = popup_gacha_not_shiori_object.GetComponent<PopupCommonWindow>();
				popup_gacha_not_shiori.SetData(popup_param);
			}
		}
		else
		{
			// The error dialog's retry restarts this coroutine with the same id.
			ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.GetNotice>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES_RETRY, () =>
			{
				StartCoroutine(ServerRequestGetNotice(_notice_id));
			}, null);
		}
	}

	protected void CreateContents(string description, GameClass.GachaInfo.Gacha[] _all_gachas = null)
	{
		// A new factory is built on every call; _all_gachas defaults to null.
		m_contents_factory = new UIContentsMaker.ContentsFactory(m_description_table, m_description_label_parts, m_description_sprite_parts, m_gachainfo_pickup_parts, _all_gachas);
		
		// 解析
		m_contents_factory.Analyze(description);
		m_contents_factory.SetClickURLEvent(EventClickURL);
		// 作成
		m_contents_factory.Create();
	}

	/// <summary>
	/// Title, description and contents tables are laid out in that order, one frame apart, so each
	/// later table repositions after the earlier ones had a frame to update.
	/// </summary>
	public IEnumerator Reposition()
	{
		this.m_title_table.Reposition();
		yield return null;
		this.m_description_table.Reposition();
		yield return null;
		this.m_contents_table.Reposition();
	}

	public IEnumerator Reposition(EventDelegate _end_delegate)
	{
		yield return Reposition();
		yield return null;
		// The delegate runs one frame after layout, and only when it is set and valid.
		if(_end_delegate != null && _end_delegate.isValid)
		{
			_end_delegate.Execute();
		}
	}

	public virtual void SetData(GameClass.AbstractNoticeInfo.AbstractNotice _notice)
	{ }

	public virtual void Dispose()
	{
		NGUITools.DestroyChildren(m_description_table.transform);
	}
}
