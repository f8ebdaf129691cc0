/*
 * Form popup that takes two passwords, strips unwanted characters on each edit and enables the
 * export button only while both lengths are in range. Submitting starts a coroutine that sends
 * both values to the user-confirm request and polls it every frame; on success it applies the
 * result, closes this popup and opens the confirmation popup with the returned export user, and on
 * failure it shows an error with a retry and returns to IDLE. The state field blocks the buttons
 * and the back key while a request or close is under way.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;

public class PopupMovePasswordInput : PopupController
{
    private enum e_State
    {
        IDLE,
        REQ,
        CLOSE,
    }
    private e_State m_eState;

    [SerializeField] private UIButton m_btn_export;

    [SerializeField] private UIInput m_input_pass_label;
    [SerializeField] private UIInput m_input_userpass_label;
    /// <summary>
    /// Allowed lengths: the first field 10 to 18 characters, the second 8 to 16; the maxima also
    /// become the inputs' character limits.
    /// </summary>
    private readonly int EXPORT_PASS_LENGTH_MIN = 10;
    private readonly int EXPORT_PASS_LENGTH_MAX = 18;
    private readonly int EXPORT_USER_PASS_LENGTH_MIN = 8;
    private readonly int EXPORT_USER_PASS_LENGTH_MAX = 16;

    protected override void Load()
    {
        base.Load();
        // Both fields share one change handler; it is also run once here to clean the initial
        // values, and the export button is then forced off whatever that check found.
        m_input_pass_label.onChange.Add(new EventDelegate(OnInputChangeValue));
        m_input_userpass_label.onChange.Add(new EventDelegate(OnInputChangeValue));
        OnInputChangeValue();
        m_btn_export.isEnabled = false;
        m_input_pass_label.characterLimit = EXPORT_PASS_LENGTH_MAX;
        m_input_userpass_label.characterLimit = EXPORT_USER_PASS_LENGTH_MAX;
    }

    void OnInputChangeValue()
    {
        // 絵文字の削除
        m_input_pass_label.value = Regex.Replace(m_input_pass_label.value, @"[\u2580-\u2E7F\u20E3\uD800-\uDFFF\uFE00-\uFE0F\s]" , "");
        m_input_userpass_label.value = Regex.Replace(m_input_userpass_label.value, @"[\u2580-\u2E7F\u20E3\uD800-\uDFFF\uFE00-\uFE0F\s]" , "");
        if (IsErrorInputText())
        {
            m_btn_export.isEnabled = false;
        }
        else
        {
            m_btn_export.isEnabled = true;
        }
    }

    public void OnClickMovingCancel()
    {
        if (m_eState != e_State.IDLE)
        {
            return;
        }
        m_eState = e_State.CLOSE;
        SoundUtil.PlaySE_NegativeButton();
        Close();
    }

    public override bool OnPushBackButton()
    {
        if (!IsOpened()) return false;
        if (m_eState != e_State.IDLE)
        {
            return false;
        }
        OnClickMovingCancel();
        return true;
    }

    public void OnClickMovingPassInput()
    {
        if (m_eState != e_State.IDLE)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton();
        // The sound plays even when validation fails; only valid input reaches the server request.
        if (IsErrorInputText())
        {
            return;
        }

        StartCoroutine(ServerMovingPassInput());
    }

    IEnumerator ServerMovingPassInput()
    {
        // Set here rather than in the click handler so a retry from the error dialog also
        // re-enters REQ.
        m_eState = e_State.REQ;
        ServerManager.ReqMovingUserConfirm.instance.Request(m_input_pass_label.value, m_input_userpass_label.value);
        while (!ServerManager.ReqMovingUserConfirm.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManager.ReqMovingUserConfirm.instance.isSuccess)
        {
            ServerManager.ReqMovingUserConfirm.instance.Reflection();
            Close();
            PopupListManager.instance.Open<PopupMovePasswordInputConfirmation>(ServerManager.ReqMovingUserConfirm.instance.GetExportUser);
        }
        else
        {
            ServerErrorManager.Setup(
                ServerManager.ReqMovingUserConfirm.instance.GetErrorData(),
                ServerErrorManager.eButtonType.YES_RETRY,
                () =>
                {
                    StartCoroutine(ServerMovingPassInput());
                });
            // Back to IDLE so the user can edit the fields and submit again.
            m_eState = e_State.IDLE;
        }
        yield return null;
    }

    public void OnClickClose()
    {
        if (m_eState != e_State.IDLE)
        {
            return;
        }
        m_eState = e_State.CLOSE;
        SoundUtil.PlaySE_NegativeButton();
        Close();
    }

    /// <summary>
    /// Returns true when either field is empty or outside its range; for example a 9-character
    /// first password fails, while 10 characters with an 8-character second password passes.
    /// </summary>
    private bool IsErrorInputText()
    {
        if (string.IsNullOrEmpty(m_input_pass_label.value)
        || string.IsNullOrEmpty(m_input_userpass_label.value)
        || m_input_pass_label.value.Length < EXPORT_PASS_LENGTH_MIN
        || m_input_pass_label.value.Length > EXPORT_PASS_LENGTH_MAX
        || m_input_userpass_label.value.Length < EXPORT_USER_PASS_LENGTH_MIN
        || m_input_userpass_label.value.Length > EXPORT_USER_PASS_LENGTH_MAX )
        {
            return true;
        }
        return false;
    }

}
