/*
 * Shows the full terms, filling title and body from system text in the Load hook, and closes with
 * a sound on OnPressClose.
 */
using UnityEngine;

public class PopupTermsContents : PopupController
{
    [SerializeField]
    UILabel m_title;
    [SerializeField]
    UILabel m_desc;

    protected override void Load()
    {
        base.Load();

        m_title.text = StaticTextLoader.GetSystemTextByKey("TermsTitle");
        m_desc.text = StaticTextLoader.GetSystemTextByKey("TermsDesc");
    }

    public void OnPressClose()
    {
        SoundUtil.PlaySE_PositiveButton();
        Close(false, null);
    }
}
