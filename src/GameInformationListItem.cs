/*
 * A row of the game information list. SetData stores the notice, shows its category sprite and,
 * when a banner is assigned, toggles it by isBannerTitle. Title and view date are set only when
 * the runtime type is exactly NoticeInfoSimple; for any other type the sprite holder and date
 * label are hidden. SetData ends by laying out the row's contents table.
 */
using UnityEngine;

public class GameInformationListItem : MonoBehaviour
{
	[SerializeField]
	private UISprite m_info_sprite;

	[SerializeField]
	private UILabel m_view_date_label;

	[SerializeField]
	private UITable m_contents_table;

	[SerializeField]
	private BannerIllust m_banner;

	[SerializeField]
	private UILabel m_title_label;

	[SerializeField]
	private GameObject m_active_info_sprite_object;

	[SerializeField]
	private GameObject m_active_banner_object;

	private GameClass.AbstractNoticeInfo.AbstractNotice m_notice;

	public GameClass.AbstractNoticeInfo.AbstractNotice noticeData
	{
		get { return this.m_notice; }
	}


	public void SetData(GameClass.AbstractNoticeInfo.AbstractNotice _notice)
	{
		m_notice = _notice;

		this.m_active_info_sprite_object.gameObject.SetActive(true);
		this.m_info_sprite.spriteName = m_notice.categorySpriteName;
		// A row with no banner reference skips banner handling and leaves its holder as it was.
		if (m_banner != null)
		{
			if (m_notice.isBannerTitle)
			{
				m_banner.Init(m_notice.title_banner_path, true);
				this.m_active_banner_object.SetActive(true);
			}
			else
			{
				this.m_active_banner_object.SetActive(false);
			}
		}

		if (_notice.GetType() == typeof(GameClass.NoticeInfoSimple))
		{
			this.m_title_label.text = "[000000]" + m_notice.title + "[-]";
			GameClass.NoticeInfoSimple notice_info = (GameClass.NoticeInfoSimple)_notice;
			this.m_view_date_label.text = notice_info.view_date;
		}
		else
		{
			this.m_active_info_sprite_object.SetActive(false);
			this.m_view_date_label.gameObject.SetActive(false);
		}

		Reposition();
	}
	
	public void Reposition()
	{
		m_contents_table.Reposition();
	}
}
