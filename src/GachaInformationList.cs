/*
 * Builds the gacha information screen from a GachaInfo under one UITable inside a scroll view. It
 * adds a cloned row for each gacha that has a notice, then a comment label, then pick-up blocks
 * that merge featured weapon ids by feature type, then an attention label. SetData runs the whole
 * build and must run before FindInfoItem can find anything. Dispose destroys the tracked rows.
 * FadeIn and FadeOut step the UIPanel alpha once per frame as coroutines.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GachaInfo = GameClass.GachaInfo;
using Gacha = GameClass.GachaInfo.Gacha;


public class GachaInformationList : MonoBehaviour
{
	[SerializeField]
	private GachaInformationListItem m_original_list_item;
	[SerializeField]
	private GachaInfoPickUp m_original_pick_up;

	[SerializeField]
	private Transform m_comment_transform;
	[SerializeField]
	private UILabel m_comment_label;

	[SerializeField]
	private Transform m_attention_transform;
	[SerializeField]
	private UILabel m_attention_label;

	[SerializeField]
	private UITable m_grid_table;
	[SerializeField]
	private UIScrollView m_scroll_view;

	/// <summary>
	/// Rows cloned by CreateListItems are kept here so FindInfoItem can search them and
	/// ClearListItems can destroy them; pick-ups are not added here.
	/// </summary>
	private readonly List<GachaInformationListItem> m_gacha_information_list_items = new List<GachaInformationListItem>();

	public void SetData(GachaInfo _gach_info)
	{
		gameObject.SetActive(true);
		// Clones are appended as the grid table's last children in array order, and each later
		// SetAsLastSibling moves its transform behind the siblings created so far, so the call
		// order here sets the layout order.
		this.CreateListItems(_gach_info.gacha_notices);

		// 注意書きの処理
		this.m_comment_label.text = StaticTextLoader.GetCommonTextByKey("GachaInfo_Comment");
		this.m_comment_transform.SetAsLastSibling();
		// The comment shows only when the array holds more than two gachas, counting those without
		// a notice that got no row; three gachas with one notice still show it.
		this.m_comment_transform.gameObject.SetActive(_gach_info.gacha_notices.Length > 2);

		// Pick-ups are cloned after the comment was moved last, so they follow it; the attention
		// label is then moved behind them.
		this.CreatePickUps(_gach_info.gacha_notices);

		// 注意文の処理
		this.m_attention_label.text = StaticTextLoader.GetCommonTextByKey("GachaInfo_Attention");
		this.m_attention_transform.SetAsLastSibling();

		// Reposition lays the table out once every child is in place, then ResetPosition returns
		// the scroll view to its start for the new content.
		this.m_grid_table.Reposition();
		this.m_scroll_view.ResetPosition();
	}

	private void CreateListItems(Gacha[] _gachas)
	{
		this.m_original_list_item.gameObject.SetActive(false);
		foreach(Gacha gacha_event in _gachas)
		{
			// Gachas without a notice get no row, so FindInfoItem can never return them.
			if (gacha_event.notice != null)
			{
				this.m_gacha_information_list_items.Add(this.CreateListItem(gacha_event));
			}
		}
	}

	private GachaInformationListItem CreateListItem(Gacha _gacha_event)
	{
		GachaInformationListItem item = GameObject.Instantiate(this.m_original_list_item,
				this.m_grid_table.transform) as GachaInformationListItem;
		item.gameObject.name = "GachaInformationListItem";
		item.gameObject.SetActive(true);
		// SetData must come before Draw, because Draw formats the dates of the gacha that SetData
		// stored.
		item.SetData(_gacha_event);
		item.Draw();
		return item;
	}

	void ClearListItems()
	{
		foreach (GachaInformationListItem item in m_gacha_information_list_items)
		{
			GameObject.Destroy(item.gameObject);
		}
		m_gacha_information_list_items.Clear();
	}

	private void CreatePickUps(Gacha[] _gacha)
	{
		this.m_original_pick_up.gameObject.SetActive(false);

		// Groups are built in this order: type 1 merged as 1, every other nonzero type merged as
		// 2, then the first gacha with gacha_master_id of zero or less as 0. Types 1 [10,11], 1
		// [12], 3 [20] and 0 give [10,11,12], then [20]; a type-0 gacha joins neither merge.
		int[] first_sum_pickup_ids = this.GetFirstSumPickUp(_gacha);
		int[] normal_sum_pickup_ids = this.GetNormalSumPickUp(_gacha);

		// An empty merge creates no pick-up at all.
		if (first_sum_pickup_ids.Length > 0)
		{
			this.CreatePickUp(first_sum_pickup_ids, 1);
		}
		if (normal_sum_pickup_ids.Length > 0)
		{
			this.CreatePickUp(normal_sum_pickup_ids, 2);
		}

		// FirstOrDefault yields null when no gacha has a master id of zero or less, and only the
		// first match is used.
		Gacha notsum_gacha = _gacha.FirstOrDefault((_gachadatas) => (_gachadatas.gacha_master_id <= 0));
		if (notsum_gacha != null)
		{
			this.CreatePickUp(notsum_gacha.feature_weapon_ids, 0);
		}
	}

	private int[] GetFirstSumPickUp(Gacha[] _gachas)
	{
		var first_pickup_ids = _gachas
			.Where((_notice)=> (_notice.feature_type == 1))
				.Select((_feature_notices) => _feature_notices.feature_weapon_ids)
				.ToArray();

		// Ids are concatenated in gacha order with duplicates kept, so a weapon featured by two
		// gachas appears twice.
		var list = new List<int>();
		foreach (var ids in first_pickup_ids)
		{
			list.AddRange(ids);
		}

		return list.ToArray();
	}

	private int[] GetNormalSumPickUp(Gacha[] _gachas)
	{
		// Every feature type other than 0 and 1 lands here, so types 2, 3 and higher merge into
		// one group.
		var sum_pickup_ids = _gachas
			.Where((_gacha) =>(_gacha.feature_type != 1 &&  _gacha.feature_type != 0))
				.Select((_feature_notices) => _feature_notices.feature_weapon_ids)
				.ToArray();

		var list = new List<int>();
		foreach (var ids in sum_pickup_ids)
		{
			list.AddRange(ids);
		}

		return list.ToArray();
	}

	private GachaInfoPickUp CreatePickUp(Gacha _gacha)
	{
		GachaInfoPickUp item = GameObject.Instantiate(this.m_original_pick_up,
				this.m_grid_table.transform) as GachaInfoPickUp;

		item.gameObject.name = "GachaInfoPickUp";
		item.gameObject.SetActive(true);
		item.SetData(_gacha, false);
		return item;
	}

	private GachaInfoPickUp CreatePickUp(int[] _feature_weapons, int _feature_type)
	{
		GachaInfoPickUp item = GameObject.Instantiate(this.m_original_pick_up,
				this.m_grid_table.transform) as GachaInfoPickUp;

		item.gameObject.name = "GachaInfoPickUp";
		item.gameObject.SetActive(true);
		item.SetData(_feature_weapons, _feature_type);
		return item;
	}

	public void Dispose()
	{
		this.ClearListItems();
	}

	public void OnDestory()
	{
		this.Dispose();
	}

	/// <summary>
	/// Raises alpha by _alpha_speed each frame until it reaches 1, then snaps to exactly 1 because
	/// the last step can overshoot; 0.2 from 0 takes about five frames. _alpha_speed must be
	/// positive or the loop never ends.
	/// </summary>
	public IEnumerator FadeIn(float _alpha_speed, EventDelegate _end_event = null)
	{
		gameObject.SetActive(true);
		UIPanel panel = this.GetComponent<UIPanel>();
		while (1.0f > panel.alpha)
		{
			panel.alpha += _alpha_speed;
			yield return null;
		}

		panel.alpha = 1.0f;
		if (_end_event != null)
		{
			_end_event.Execute();
		}
		yield break;
	}

	/// <summary>
	/// Runs the end event after alpha is clamped to 0 and before the object is deactivated.
	/// </summary>
	public IEnumerator FadeOut(float _alpha_speed, EventDelegate _end_event = null)
	{
		gameObject.SetActive(true);
		UIPanel panel = this.GetComponent<UIPanel>();
		while (0.0f < panel.alpha)
		{
			panel.alpha -= _alpha_speed;
			yield return null;
		}

		panel.alpha = 0.0f;
		if (_end_event != null)
		{
			_end_event.Execute();
		}
		this.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Returns null when no row's notice has this id; rows whose notice is null are skipped rather
	/// than dereferenced.
	/// </summary>
	public GachaInformationListItem FindInfoItem(int _information_id)
	{
		return m_gacha_information_list_items.FirstOrDefault((_item) => (_item.noticeData.notice != null && _item.noticeData.notice.information_id == _information_id));
	}
}
