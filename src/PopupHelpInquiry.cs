/*
 * Inquiry agreement popup that tracks inquiries under the INQUIRY timer key. Awake starts watching
 * the key. OnPressAgree shows a block window once the key's count reaches 3; otherwise, when yg is
 * set, it calls yg.Execute and registers a timer event on the key ten minutes after the current
 * server time.
 */
using System;
using UnityEngine;

public class PopupHelpInquiry : PopupController
{
    private const string INQUIRY_KEY = "INQUIRY";

    private const int BLOCK_HOUR = 0;

    private const int BLOCK_MIN = 10;

    private const int BLOCK_SEC = 0;

    protected override void Awake()
    {
        base.Awake();
        TimerManager.instance.setWatchKey("INQUIRY");
        this.TimerCallBack();
    }

    private void OnDestoroy()
    {
        TimerManager.instance.clearWatchKey("INQUIRY");
    }

    public void OnPressClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        this.Close(false);
    }

    public void OnPressAgree()
    {
        SoundUtil.PlaySE_PositiveButton();
        // At a count of 3 or more, the block window is loaded straight from resources rather than
        // opened through PopupListManager, and its texts come from the InquiryBlock window entry.
        if (TimerManager.instance.getWatchKey("INQUIRY") >= 3)
        {
            PopupCommonWindow component = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow").OpenByChildAndGetInstance().GetComponent<PopupCommonWindow>();
            component.Init(PopupCommonWindow.eButtonType.OK_ONLY);
            s_window_text.Record windowText = StaticTextLoader.GetWindowText("InquiryBlock");
            component.SetTitle(windowText.title);
            component.SetComment(windowText.contents);
            component.SetOkButtonLabel(windowText.ok);
        }
        else if (this.yg != null)
        {
            this.yg.Execute();
            EventDelegate eventDelegate = new EventDelegate(new EventDelegate.Callback(this.TimerCallBack));
            // Each registration sets an event ten minutes after the current server time, the same
            // span as the BLOCK_ constants.
            TimerManager.instance.registerEvent("INQUIRY", GlobalObject.Instance.serverTime.serverDateTime.Add(new TimeSpan(0, 10, 0)), eventDelegate);
            this.TimerCallBack();
        }
    }

    public void TimerCallBack()
    {
    }
}
