/*
 * A row of the gacha information list: SetData keeps the gacha and loads its notice's title
 * banner, and Draw then fills the period label from the start and end dates.
 */
using UnityEngine;
using System;
using Gacha = GameClass.GachaInfo.Gacha;

public class GachaInformationListItem : MonoBehaviour
{
	[SerializeField]
	private BannerIllust m_banner;

	[SerializeField]
	private UILabel m_date_label;

	public Gacha noticeData
	{
		get { return this.m_gacha; }
	}

	/// <summary>
	/// _gacha.notice must be non-null; CreateListItems only passes such gachas.
	/// </summary>
	public void SetData(Gacha _gacha)
	{
		this.m_gacha = _gacha;

		this.m_banner.Init(_gacha.notice.title_banner_path, true);
	}

	public void Draw()
	{
		this.m_date_label.text = String.Format("{0}～{1}",
				InformationTools.DateRegex(m_gacha.start_date),
				InformationTools.DateRegex(m_gacha.end_date));
	}

	private Gacha m_gacha;
}
