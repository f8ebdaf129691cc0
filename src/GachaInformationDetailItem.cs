/*
 * Fills a reused gacha notice detail item: it clears the previous description content, shows or
 * hides the title banner, writes the title and the start-to-end date range, builds the description
 * contents, then decides whether the pick-up panel appears before relaying out the table. The
 * pick-up choice reads the contents factory that CreateContents leaves behind, so CreateContents
 * must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class GachaInformationDetailItem : InformationDetailItem
{
    [SerializeField]
    private GachaInfoPickUp m_gacha_info_pick_up;
    [SerializeField]
    private UITable m_grid_table;
    [SerializeField]
    private BannerIllust m_banner;



    public IEnumerator SetData(GameClass.GachaInfo.Gacha _gacha)
    {
        gameObject.SetActive(true);

        // Old description children are destroyed first because the same item is filled again for
        // each notice.
        NGUITools.DestroyChildren(m_description_table.transform);


        //新イベント告知バナーの切り替え
        if (_gacha.notice.isBannerTitle)
        {
            m_banner.Init(_gacha.notice.title_banner_path, true);
            m_banner.gameObject.SetActive(true);
        }
        else
        {
            m_banner.gameObject.SetActive(false);
        }


        // Each [000000] and [-] pair is an NGUI colour tag that wraps one line in black.
        m_title_label.text =
            "[000000]" + _gacha.notice.title + "[-]" + "\n" +
            "[000000]" +  string.Format("{0}～{1}", InformationTools.DateRegex(_gacha.start_date), InformationTools.DateRegex(_gacha.end_date))  + "[-]";

        // When the gacha information popup is open, its notice list is passed along with the
        // description; otherwise null is passed.
        CreateContents(_gacha.notice.description, PopupGachaInformation.Instance == null? null : PopupGachaInformation.Instance.gacha_info.gacha_notices);

        if (null != m_contents_factory)
        {
            List<UIContentsMaker.ContentsFactory.IContents> contents = m_contents_factory.GetContentsList();
            UIContentsMaker.ContentsFactory.IContents feature = contents.FirstOrDefault(_content => _content.GetType() == typeof(UIContentsMaker.ContentsFactory.Feature));
            // The pick-up panel is shown only when the description has no Feature content, so
            // featured characters are not listed twice; the reused item hides it otherwise.
            if (null == feature && null != m_gacha_info_pick_up)
            {
                m_gacha_info_pick_up.gameObject.SetActive(true);
                m_gacha_info_pick_up.SetData(_gacha, false);
            }
            else if (null != m_gacha_info_pick_up)
            {
                m_gacha_info_pick_up.gameObject.SetActive(false);
            }
        }
        else if (null != m_gacha_info_pick_up)
        {
            m_gacha_info_pick_up.gameObject.SetActive(true);
            m_gacha_info_pick_up.SetData(_gacha, false);
        }

        m_grid_table.Reposition();
        yield return null;
    }

    public override void Dispose()
    {
        NGUITools.DestroyChildren(m_description_table.transform);
    }
}
