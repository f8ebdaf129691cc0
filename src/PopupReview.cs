/*
 * Drives a review-request dialog as a chain of separate popup instances. A choice step leads to
 * either a store-review step or a feedback step, and each of those can end in a thank-you step.
 * The static InitReviewPopup loads the prefab, opens an instance and calls SetParamReview.
 * SetParamReview fetches that step's texts, shows the matching button layout through Init, and
 * wires handlers that close the current instance and open the next step. The caller's
 * EventDelegate travels through every step in m_event and is handed to SetCloseEvent only by the
 * exits that end the chain.
 */
using UnityEngine;
using GameClass;

public class PopupReview : PopupController
{
    public enum ePopType
    {
        SELECT_TYPE = 0,
        GO_REVIEW,
        GO_FEEDBACK,
        THANKS,
    }

    [SerializeField]
    UILabel m_title;
    [SerializeField]
    UILabel m_comment;

    [SerializeField]
    GameObject m_button_ok_only;
    [SerializeField]
    GameObject m_button_ok_cancel;

    /// <summary>
    /// Set by Init; it decides which button group is active.
    /// </summary>
    ePopType m_poptype;
    /// <summary>
    /// Resolved by Init from the active button group and null until Init finds the matching child.
    /// The label and event setters act on these references.
    /// </summary>
    UIButton m_ok;
    UIButton m_cancel;

    /// <summary>
    /// The caller's event, stored by SetParamReview. The button lambdas read it at click time, so
    /// it is passed unchanged to each following step.
    /// </summary>
    EventDelegate m_event;

    bool m_ignore_back_button = false;

    /// <summary>
    /// Falls back to the popup's own transform when no OK button was resolved, so callers always
    /// get a transform to position against.
    /// </summary>
    public Transform transOkButton
    {
        get { return (m_ok != null) ? m_ok.transform : this.transform; }
    }

    /// <summary>
    /// The base class stores the argument first. The cast then requires a ReviewWindowParam: any
    /// other type throws InvalidCastException, and null makes param.type throw.
    /// </summary>
    public override void SetData(object _common_window_param)
    {
        base.SetData(_common_window_param);
        ReviewWindowParam param = (ReviewWindowParam)_common_window_param;
        Init(param.type);
        SetTitle(param.title);
        SetComment(param.comment);
    }

    public void SetIgnoreBack()
    {
        m_ignore_back_button = true;
    }

    /// <summary>
    /// THANKS is the only type that shows the OK-only group; every other type shows the OK/Cancel
    /// group. The OK and Cancel buttons are then looked up by child name under whichever group was
    /// chosen. If a child is not found, the earlier reference is left as it was.
    /// </summary>
    public void Init(ePopType _type)
    {
        m_poptype = _type;

        GameObject button = null;

        if (m_poptype == ePopType.THANKS)
        {
            if (m_button_ok_only != null)
            {
                m_button_ok_only.SetActive(true);
            }
            if (m_button_ok_cancel != null)
            {
                m_button_ok_cancel.SetActive(false);
            }
            button = m_button_ok_only;
        }
        else
        {
            if (m_button_ok_only != null)
            {
                m_button_ok_only.SetActive(false);
            }
            if (m_button_ok_cancel != null)
            {
                m_button_ok_cancel.SetActive(true);
            }
            button = m_button_ok_cancel;
        }

        if (button != null)
        {
            // Searches direct children only, by the exact names OK and Cancel.
            Transform okTrans = button.transform.FindChild("OK");
            if (okTrans != null)
            {
                m_ok = okTrans.GetComponent<UIButton>();
            }
            Transform cancelTrans = button.transform.FindChild("Cancel");
            if (cancelTrans != null)
            {
                m_cancel = cancelTrans.GetComponent<UIButton>();
            }
        }
    }

    /// <summary>
    /// Does nothing when Init found no OK button; otherwise the text goes to the child named
    /// Lbl1_Title.
    /// </summary>
    public void SetOkButtonLabel(string _text)
    {
        if (m_ok == null)
        {
            return;
        }

        UILabel label = m_ok.transform.FindChild("Lbl1_Title").GetComponent<UILabel>();
        if (label == null)
        {
            return;
        }

        label.text = _text;
    }

    public void SetCancelButtonLabel(string _text)
    {
        if (m_cancel == null)
        {
            return;
        }

        UILabel label = m_cancel.transform.FindChild("Lbl1_Title").GetComponent<UILabel>();
        if (label == null)
        {
            return;
        }

        label.text = _text;
    }

    /// <summary>
    /// Handlers are appended to onClick, so calling this again adds a second handler instead of
    /// replacing the first.
    /// </summary>
    public void SetOkButtonEvent(MonoBehaviour _target, string _method, GameObject _param = null)
    {
        SetButtonEvent(m_ok, _target, _method, _param);
    }

    public void SetOkButtonEvent(EventDelegate _event)
    {
        SetButtonEvent(m_ok, _event);
    }

    public void SetCancelButtonEvent(MonoBehaviour _target, string _method, GameObject _param = null)
    {
        SetButtonEvent(m_cancel, _target, _method, _param);
    }

    public void SetCancelButtonEvent(EventDelegate _event)
    {
        SetButtonEvent(m_cancel, _event);
    }

    /// <summary>
    /// Keeps the prefab's tint by turning the label colour into an NGUI inline colour tag and
    /// making the label itself white, so the tint comes from the tag. Example: colour (1, 0.5, 0)
    /// gives bytes 255, 127, 0 (the byte cast truncates 127.5), hex FF7F00 and the prefix [FF7F00].
    /// The tint is read from the current label colour, so a second call reads the white set here
    /// and writes [FFFFFF].
    /// </summary>
    public void SetTitle(string _title)
    {
        Color c = m_title.color;

        //文字列と念色にする
        string colorStr;
        byte[] bytes = new byte[] { (byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255) };
        // BitConverter yields text like FF-7F-00; removing the dashes leaves the six hex digits
        // the tag needs.
        colorStr = "[" + System.BitConverter.ToString(bytes).Replace("-", string.Empty) + "]";

        m_title.color = Color.white;
        m_title.text = colorStr + _title;
    }

    /// <summary>
    /// Same colour-tag conversion as SetTitle, applied to the comment label, so the same
    /// single-read rule holds.
    /// </summary>
    public void SetComment(string _comment)
    {
        Color c = m_comment.color;

        //文字列と念色にする
        string colorStr;
        byte[] bytes = new byte[] { (byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255) };
        colorStr = "[" + System.BitConverter.ToString(bytes).Replace("-", string.Empty) + "]";

        m_comment.color = Color.white;
        m_comment.text = colorStr + _comment;
    }

    /// <summary>
    /// Ignores the back button: nothing closes, and false reports the press as not handled.
    /// </summary>
    public override bool OnPushBackButton()
    {
        return false;
    }

    /// <summary>
    /// Builds a delegate that calls _method by name on _target. When _param is given it becomes the
    /// object value of the method's first parameter, so in that case the named method must take at
    /// least one parameter.
    /// </summary>
    private void SetButtonEvent(UIButton _button, MonoBehaviour _target, string _method, GameObject _param = null)
    {
        EventDelegate del = new EventDelegate(_target, _method);
        if (_param != null)
        {
            EventDelegate.Parameter p = del.parameters[0];
            p.obj = _param.gameObject;
        }
        SetButtonEvent(_button, del);
    }

    private void SetButtonEvent(UIButton _button, EventDelegate _event)
    {
        _button.onClick.Add(_event);
    }

    /// <summary>
    /// Each case loads one window-text record, applies its title and body through SetData, calls
    /// Init for the button layout, sets the button labels and attaches the handlers. Example: from
    /// SELECT_TYPE, OK closes this instance and opens GO_REVIEW, while Cancel opens GO_FEEDBACK.
    /// </summary>
    public void SetParamReview(PopupReview.ePopType _type, EventDelegate _event)
    {
        m_event = _event;
        switch (_type)
        {
            case ePopType.SELECT_TYPE:
                // The param variable declared in this case is reused by the later cases, which
                // only reassign it.
                s_window_text.Record param = StaticTextLoader.GetWindowText("ReviewWindow");
                SetData(new ReviewWindowParam(PopupReview.ePopType.SELECT_TYPE, param.title, param.contents));
                Init(PopupReview.ePopType.SELECT_TYPE);
                SetOkButtonLabel(param.ok);
                SetCancelButtonLabel(param.cancel);
                SetOkButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    Close(false, null);
                    // Opens a fresh instance for the next step; m_event is read here at click time
                    // and forwarded.
                    InitReviewPopup(PopupReview.ePopType.GO_REVIEW, m_event);
                }));
                SetCancelButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    Close(false, null);
                    InitReviewPopup(PopupReview.ePopType.GO_FEEDBACK, m_event);
                }));
                break;

            case ePopType.GO_REVIEW:
                param = StaticTextLoader.GetWindowText("ReviewSelect");
                SetData(new ReviewWindowParam(PopupReview.ePopType.SELECT_TYPE, param.title, param.contents));
                Init(PopupReview.ePopType.GO_REVIEW);
                SetOkButtonLabel(param.ok);
                SetCancelButtonLabel(param.cancel);
                SetOkButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();

                    //configを更新しとかないとレビュー画面開いてすぐに戻ってきたとき、次起動時までボタンが出ない
                    //（Gameが落とされる想定）
                    ConfigData config = new ConfigData(GlobalObject.Instance.configData);
                    config.reviewed_flag = true;
                    GlobalObject.Instance.SaveConfigData(config);

                    TapJoyHelper.TrackEvent("Review", "ReviewSelect", "レビュー選択", "レビュー画面に移動");
                    // Opens the store page from the Review_android_URL system text, then replaces
                    // this step with the THANKS step.
                    Application.OpenURL(StaticTextLoader.GetSystemTextByKey("Review_android_URL"));
                    Close(false, null);

                    InitReviewPopup(PopupReview.ePopType.THANKS, m_event);
                }));
                SetCancelButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    // Cancel ends the chain: the caller's event goes to SetCloseEvent before
                    // closing, and no further step opens.
                    SetCloseEvent(m_event);
                    TapJoyHelper.TrackEvent("Review", "ReviewSelect", "レビュー選択", "キャンセル");
                    Close(false, null);
                }));
                break;

            case ePopType.GO_FEEDBACK:
                param = StaticTextLoader.GetWindowText("FeedBackSelect");
                SetData(new ReviewWindowParam(PopupReview.ePopType.SELECT_TYPE, param.title, param.contents));
                Init(PopupReview.ePopType.GO_FEEDBACK);
                SetOkButtonLabel(param.ok);
                SetCancelButtonLabel(param.cancel);
                SetOkButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    //お問い合わせにする
                    Mailer.Open();
                    // Registers an INQUIRY timer due ten minutes after the current server time.
                    TimerManager.instance.registerEvent("INQUIRY", GlobalObject.Instance.serverTime.serverDateTime.Add(new System.TimeSpan(0, 10, 0)), null);
                    TapJoyHelper.TrackEvent("Review", "ReviewSelect", "フィードバック選択", "フィードバック画面に移動");
                    Close(false, null);
                    InitReviewPopup(PopupReview.ePopType.THANKS, m_event);
                }));
                SetCancelButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    SetCloseEvent(m_event);
                    TapJoyHelper.TrackEvent("Review", "ReviewSelect", "フィードバック選択", "キャンセル");
                    Close(false, null);
                }));
                break;
                
            case ePopType.THANKS:
                param = StaticTextLoader.GetWindowText("ReviewThankYou");
                SetData(new ReviewWindowParam(PopupReview.ePopType.SELECT_TYPE, param.title, param.contents));
                // THANKS shows the OK-only group, so no cancel label or handler is set.
                Init(PopupReview.ePopType.THANKS);
                SetOkButtonLabel(param.ok);
                SetOkButtonEvent(new EventDelegate(() =>
                {
                    SoundUtil.PlaySE_PositiveButton();
                    // The thank-you OK is the final exit of the chain and hands the caller's event
                    // to SetCloseEvent.
                    SetCloseEvent(m_event);
                    Close(false, null);
                }));
                break;
        }
    }

    /// <summary>
    /// Carries the popup type and the texts that SetData applies; title and comment default to
    /// empty strings.
    /// </summary>
    public class ReviewWindowParam
    {
        public ePopType type;
        public string title;
        public string comment;
        public ReviewWindowParam(ePopType _type, string _title = "", string _comment = "")
        {
            this.type = _type;
            this.title = _title;
            this.comment = _comment;
        }
    }

    /// <summary>
    /// Every step transition goes through here, so each step is a new instance loaded from
    /// Popup/PopupReviewWindow. The caller gets that instance back already set up by
    /// SetParamReview.
    /// </summary>
    public static PopupController InitReviewPopup(ePopType _type, EventDelegate _event)
    {
        ConfigData config = new ConfigData(GlobalObject.Instance.configData);

        PopupReview popAsset = ResourceManager.LoadToLocal<PopupReview>("Popup/PopupReviewWindow");
        PopupReview pop = popAsset.OpenByChildAndGetInstance().GetComponent<PopupReview>();
        pop.SetParamReview(_type,_event);

        return pop;
    }
}
