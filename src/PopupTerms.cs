/*
 * Asks the player to accept the terms of use. OK opens a confirmation window whose OK calls
 * OnAgree, which saves the current app version in the config and closes. Cancel, or back while
 * open, shows a must-agree notice that can carry m_no_agree_end_event, and closes this popup.
 * CheckTermsVersion tells callers whether the saved version is older than the build's.
 */
using UnityEngine;

using GameClass;

public class PopupTerms : PopupController
{
    [SerializeField]
    UILabel m_title;
    [SerializeField]
    UILabel m_desc;

    EventDelegate m_no_agree_end_event;
    public EventDelegate noAgreeEndEvent
    {
        set { m_no_agree_end_event = value; }
    }

    void Start()
    {
        m_title.text = StaticTextLoader.GetSystemTextByKey("TermsConfirmTitle");
        m_desc.text = StaticTextLoader.GetSystemTextByKey("TermsConfirmDesc");
    }

    public void OnClickTermsOpen()
    {
        // Clicks are ignored unless PopupListManager reports this popup as the active one.
        if (!PopupListManager.instance.IsActivePopup(this))
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupTermsContents>(null, null);
    }

    public void OnClickOk()
    {
        if (!PopupListManager.instance.IsActivePopup(this))
        {
            return;
        }

        SoundUtil.PlaySE_PositiveButton();

        // The title and text are set after opening, so the param carries empty strings.
        PopupCommonWindow.CommonWindowParam param =
            new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, string.Empty, string.Empty);

        PopupCommonWindow pop = PopupListManager.instance.Open<PopupCommonWindow>(param, null);
        if (pop != null)
        {
            pop.SetTitle(StaticTextLoader.GetSystemTextByKey("TermsComfirmCommonTitle"));
            pop.SetComment(StaticTextLoader.GetSystemTextByKey("TermsComfirmCommonText"));

            pop.SetOkButtonEvent(new EventDelegate(OnAgree));
        }
    }

    public void OnClickCancel()
    {
        SoundUtil.PlaySE_NegativeButton();

        PopupCommonWindow.CommonWindowParam param =
            new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, string.Empty, string.Empty);

        PopupCommonWindow pop = PopupListManager.instance.Open<PopupCommonWindow>(param, null);
        if (pop != null)
        {
            pop.SetTitle(StaticTextLoader.GetLocalTextByKey("MustAgree_Title"));

            // The app name always comes from the AppName_JA key and fills the format placeholder
            // in MustAgree_Desc.
            string appNameKey = "AppName_JA";
            string outStr = string.Format(StaticTextLoader.GetLocalTextByKey("MustAgree_Desc"), 
                                          StaticTextLoader.GetLocalTextByKey(appNameKey));

            pop.SetComment(outStr);

            if (m_no_agree_end_event != null)
            {
                pop.SetOkButtonEvent(m_no_agree_end_event);
            }
        }

        // This popup closes right away, leaving the notice open on its own.
        OnClose();
    }

    private void OnAgree()
    {
        //よませた
        //configData更新で保存
        ConfigData config = new ConfigData(GlobalObject.Instance.configData);
        // Storing the build's version makes CheckTermsVersion return false until APP_VERSION
        // grows.
        config.app_version = Constants.APP_VERSION;
        GlobalObject.Instance.SaveConfigData(config);

        //閉じる
        OnClose();
    }

    private void OnClose()
    {
        Close(false, null);
    }

    public override bool OnPushBackButton()
    {
        if (!IsOpened())
        {
            return false;
        }

        OnClickCancel();
        return true;
    }

    //Versionを見て、同意する必要があるかどうかを見る
    public static bool CheckTermsVersion()
    {
        // No config gives false, so consent is not requested. Otherwise the result is true only
        // when the build's version is greater, e.g. build 3 against saved 2.
        ConfigData data = GlobalObject.Instance.configData;
        if (data == null)
        {
            return false;
        }
        else
        {
            if (Constants.APP_VERSION > data.app_version)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
