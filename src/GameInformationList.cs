/*
 * Builds the game information list by cloning a template row for each NoticeInfoSimple under a
 * UITable, then filters rows by category, lays them out and fades the panel. SetData only adds
 * rows, naming them notice0, notice1 and so on in array order. FilterNotice shows or hides the
 * kept rows. Reposition lays out each row's contents before the outer table, and FindInfoItem
 * searches the kept rows by information id.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public class GameInformationList : MonoBehaviour
{
	[SerializeField]
	private GameInformationListItem	m_original_information;
	private readonly List<GameInformationListItem> m_info_list_item = new List<GameInformationListItem>();

	[SerializeField]
	private UIScrollView m_scroll_view;
	[SerializeField]
	private UITable	m_ui_table;

	public void SetData(GameClass.NoticeInfoSimple[] _notices)
	{
		// メインコンテンツの作成
		gameObject.SetActive(true);
		m_original_information.gameObject.SetActive(false);
		for(int i = 0; i < _notices.Length; i++)
		{
			GameInformationListItem item = GameObject.Instantiate(this.m_original_information, 
					this.m_ui_table.transform) as GameInformationListItem;
			item.gameObject.SetActive(true);
			item.SetData(_notices[i]);
			item.name = "notice" + i;
			this.m_info_list_item.Add(item);
		}
	}

	public void FilterNotice(PopupGameInformation.eCategoryType _type)
	{
		gameObject.SetActive(true);
		foreach(GameInformationListItem item in m_info_list_item)
		{
			GameClass.NoticeInfoSimple list = item.noticeData as GameClass.NoticeInfoSimple;
			// Rows whose notice is not a NoticeInfoSimple stay hidden under both categories.
			if (list == null)
			{	
				item.gameObject.SetActive(false);
				continue;
			}

			// NOTICE shows every category except PROBLEM, and ERROR shows only PROBLEM, so each
			// row appears under exactly one tab.
			bool b = (_type == PopupGameInformation.eCategoryType.NOTICE) ? (list.category != GameClass.AbstractNoticeInfo.eInformationCategory.PROBLEM) : list.category == GameClass.AbstractNoticeInfo.eInformationCategory.PROBLEM;
			item.gameObject.SetActive(b);
		}
	}

	public IEnumerator Reposition()
	{
		// A frame is yielded before the rows lay out their contents and again before the outer
		// table does, so the table runs a frame after the rows.
		yield return null;

		foreach (GameInformationListItem information in m_info_list_item)
		{
			information.Reposition();
		}

		yield return null;
		this.m_ui_table.Reposition();
		this.m_scroll_view.ResetPosition();
	}

	public IEnumerator FadeIn(float _alpha_speed)
	{

		UIPanel panel = this.GetComponent<UIPanel>();
		while (1.0f > panel.alpha)
		{
			panel.alpha += _alpha_speed;
			yield return null;
		}

		panel.alpha = 1.0f;
		yield break;
	}

	public IEnumerator FadeOut(float _alpha_speed)
	{

		UIPanel panel = this.GetComponent<UIPanel>();
		while (0.0f < panel.alpha)
		{
			panel.alpha -= _alpha_speed;
			yield return null;
		}

		panel.alpha = 0.0f;
		yield break;
	}

	public GameInformationListItem FindInfoItem(int _information_id)
	{
		// Returns null when no row matches; rows hidden by the filter can still be found.
		return m_info_list_item.FirstOrDefault((_item) => (_item.noticeData.information_id == _information_id));
	}
}
