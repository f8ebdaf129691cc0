/*
 * Shows the title and body text of one compliance document, chosen by a PopupHelp.eCOMPLIANCE
 * value passed as the popup's data.
 */
using UnityEngine;

public class PopupHelpTextList : PopupController
{
    [SerializeField]
    private UILabel m_title_label;

    [SerializeField]
    private UILabel m_desc_label;

    public override void SetData(object _arg)
    {
        base.SetData(_arg);
        // Unboxing through int accepts a boxed eCOMPLIANCE or int. Any other boxed type throws
        // InvalidCastException, and null throws NullReferenceException.
        this.Init((PopupHelp.eCOMPLIANCE)((int)_arg));
    }

    public void Init(PopupHelp.eCOMPLIANCE select_compliance)
    {
        switch (select_compliance)
        {
            case PopupHelp.eCOMPLIANCE.TERMS:
            // Unknown values fall back to the terms texts, because default shares the TERMS
            // branch.
            default:
                this.m_title_label.text = StaticTextLoader.GetSystemTextByKey("TermsTitle");
                this.m_desc_label.text = StaticTextLoader.GetSystemTextByKey("TermsDesc");
                break;
            case PopupHelp.eCOMPLIANCE.TOKUSHOU_HOU:
                this.m_title_label.text = StaticTextLoader.GetSystemTextByKey("TOKU_SHOU_HOU_Title");
                this.m_desc_label.text = StaticTextLoader.GetSystemTextByKey("TOKU_SHOU_HOU_Desc");
                break;
            case PopupHelp.eCOMPLIANCE.SIKINKKESAI_HOU:
                this.m_title_label.text = StaticTextLoader.GetSystemTextByKey("SHIKIN_KESSAI_Title");
                this.m_desc_label.text = StaticTextLoader.GetSystemTextByKey("SHIKIN_KESSAI_Desc");
                break;
            case PopupHelp.eCOMPLIANCE.PRIVACY_POLICY:
                this.m_title_label.text = StaticTextLoader.GetSystemTextByKey("PrivacyPolicyTitle");
                this.m_desc_label.text = StaticTextLoader.GetSystemTextByKey("PrivacyPolicyDesc");
                break;
        }
    }

    public void OnPressClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        this.Close(false);
    }
}
