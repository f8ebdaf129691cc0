/*
 * Fills a notice detail view. The title is always set, wrapped in NGUI color tags. Category
 * sprite, view date and generated description appear only when the runtime type is exactly
 * NoticeInfo, since GetType equality excludes subclasses; the banner shows only for banner-titled
 * notices.
 */
using UnityEngine;

public class GameInformationDetailItem : InformationDetailItem
{
	[SerializeField]
	private UISprite m_info_sprite;

	[SerializeField]
	private UILabel m_view_date_label;

	[SerializeField]
	private BannerIllust m_banner;

	public override void SetData(GameClass.AbstractNoticeInfo.AbstractNotice _notice)
	{
		this.m_title_label.text = "[000000]" + _notice.title+ "[-]";

		if (_notice.GetType() == typeof(GameClass.NoticeInfo))
		{
			GameClass.NoticeInfo notice_info = (GameClass.NoticeInfo)_notice;

			this.m_info_sprite.spriteName = notice_info.categorySpriteName;
			this.m_view_date_label.text = notice_info.view_date;

			this.CreateContents(notice_info.description);
		}
		else
		{
			this.m_info_sprite.gameObject.SetActive(false);
			this.m_view_date_label.gameObject.SetActive(false);
		}

		if (_notice.isBannerTitle)
		{
			m_banner.Init(_notice.title_banner_path, true);
			this.m_banner.gameObject.SetActive(true);
		}
		else
		{
			this.m_banner.gameObject.SetActive(false);
		}
	}

	public override void Dispose()
	{
		NGUITools.DestroyChildren(m_description_table.transform);
	}
}
