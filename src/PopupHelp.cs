/*
 * Help menu popup whose buttons open the help web page, the inquiry popup, or a text popup for one
 * of the four compliance documents. Each content button first asks CanOpenPopup whether this popup
 * may act, so presses made while another popup is active are ignored. The device back button is
 * routed to close or back, depending on which of those two buttons is visible.
 */
using System;
using UnityEngine;

public class PopupHelp : PopupController
{
    [SerializeField]
    private GameObject m_close_button;

    [SerializeField]
    private GameObject m_back_button;

    /// <summary>
    /// Passed to PopupHelpTextList, which picks its title and body text keys from the value.
    /// </summary>
    public enum eCOMPLIANCE
    {
        TERMS,
        TOKUSHOU_HOU,
        SIKINKKESAI_HOU,
        PRIVACY_POLICY
    }

    public void SetActiveCloseButton(bool active)
    {
        if (this.m_close_button)
        {
            this.m_close_button.SetActive(active);
        }
    }

    public void SetActiveBackButton(bool active)
    {
        if (this.m_back_button)
        {
            this.m_back_button.SetActive(active);
        }
    }

    public void OnPressClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        this.Close(false);
    }

    /// <summary>
    /// Leaves by loading the OtherSelect scene instead of closing the popup.
    /// </summary>
    public void OnPressBack()
    {
        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
    }

    /// <summary>
    /// Returns false while this popup is not opened, leaving the press unhandled. Otherwise close
    /// takes priority over back when both are shown, and the press counts as handled even if
    /// neither is visible.
    /// </summary>
    public override bool OnPushBackButton()
    {
        if (!PopupControllerUtil.IsOpenedEx(this))
        {
            return false;
        }
        if (this.m_close_button != null && this.m_close_button.gameObject.activeSelf)
        {
            this.OnPressClose();
        }
        else if (this.m_back_button != null && this.m_back_button.activeSelf)
        {
            this.OnPressBack();
        }
        return true;
    }

    public void OnPressButtonContent()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupExternalConnect>(StaticTextLoader.GetSystemTextByKey("HelpWebPageURL"), null);
    }

    public void OnPressButtonInquiry()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        // The inquiry popup is given a delegate that opens the mailer.
        EventDelegate mail_event = new EventDelegate(delegate ()
        {
            Mailer.Open();
        });
        PopupListManager.instance.Open<PopupHelpInquiry>(null, mail_event);
    }

    public void OnPressButtonTerms()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupHelpTextList>(PopupHelp.eCOMPLIANCE.TERMS, null);
    }

    public void OnPressButtonTOKUSHOUHOU()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupHelpTextList>(PopupHelp.eCOMPLIANCE.TOKUSHOU_HOU, null);
    }

    public void OnPressButtonSHIKINKKESAI()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupHelpTextList>(PopupHelp.eCOMPLIANCE.SIKINKKESAI_HOU, null);
    }

    public void OnPressButtonPrivacyPolicy()
    {
        if (!this.CanOpenPopup())
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupHelpTextList>(PopupHelp.eCOMPLIANCE.PRIVACY_POLICY, null);
    }

    /// <summary>
    /// When the popup list does not contain this instance, actions are allowed only while no popup
    /// is open. When it does contain it, actions are allowed only while this is the active popup.
    /// </summary>
    private bool CanOpenPopup()
    {
        PopupHelp[] array = PopupListManager.instance.FindPopup<PopupHelp>();
        if (array == null)
        {
            return !PopupListManager.instance.isOpen;
        }
        PopupHelp popupHelp = Array.Find<PopupHelp>(array, (PopupHelp x) => x == this);
        if (popupHelp == null)
        {
            return !PopupListManager.instance.isOpen;
        }
        return PopupListManager.instance.IsActivePopup(this);
    }
}
