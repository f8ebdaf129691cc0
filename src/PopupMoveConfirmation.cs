/*
 * Menu popup offering move options, guarded by a three-value state so only a tap made in the IDLE
 * state acts. On open it disables two buttons found by child path. Choosing password input closes
 * this popup and opens the password-input popup unless one is already open; choosing password
 * issue opens the user-password popup and closes. The issue coroutine sends a request, polls it
 * every frame until finished, then either applies the result and opens the publish popup or shows
 * a retry error and returns to IDLE.
 */
using System.Collections;
using UnityEngine;

public class PopupMoveConfirmation : PopupController
{
    /// <summary>
    /// IDLE accepts input; REQ and CLOSE make every click handler and the back key ignore input,
    /// and in this class only the failure branch of the issue coroutine sets IDLE again.
    /// </summary>
    enum eState : int
    {
        IDLE,
        REQ,
        CLOSE,
    }
    private eState m_eState;

    protected override void Load()
    {
        base.Load();
    }

    public override void OnPopupOpenBegin()
    {
        Transform tr;
        UIButton moveButton;
        // Button3 and Button4 are switched off before the base open logic runs; a missing child or
        // missing UIButton is skipped without error.
        tr = transform.Find("TransformObject/Buttons/Button3");
        if (tr)
        {
            moveButton = tr.GetComponent<UIButton>();
            if (moveButton)
            {
                moveButton.isEnabled = false;
            }
        }

        tr = transform.Find("TransformObject/Buttons/Button4");
        if (tr)
        {
            moveButton = tr.GetComponent<UIButton>();
            if (moveButton)
            {
                moveButton.isEnabled = false;
            }
        }
        base.OnPopupOpenBegin();
    }

    public void OnClickMovingPassInput()
    {
        if (m_eState != eState.IDLE)
        {
            return;
        }
        m_eState = eState.CLOSE;
        Close();
        SoundUtil.PlaySE_PositiveButton() ;
        // Keeps a second password-input popup from being stacked when one is already open.
        if (!PopupListManager.instance.hasOpenedPopup<PopupMovePasswordInput>())
        {
            PopupListManager.instance.Open<PopupMovePasswordInput>();
        }
    }

    public void OnClickMovingPassIssue()
    {
        if (m_eState != eState.IDLE)
        {
            return;
        }
        m_eState = eState.REQ;
        SoundUtil.PlaySE_PositiveButton();
        PopupListManager.instance.Open<PopupMoveUserPasswordInput>();
        Close();
    }

    IEnumerator ServerMovingPassIsue()
    {
        ServerManager.ReqIssueMovingPassword.instance.Request();

        while (!ServerManager.ReqIssueMovingPassword.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManager.ReqIssueMovingPassword.instance.isSuccess)
        {
            ServerManager.ReqIssueMovingPassword.instance.Reflection();
            Close();
            PopupListManager.instance.Open<PopupMovePasswordPublish>();
        }
        else
        {
            // The retry callback starts this same coroutine again, and the state returns to IDLE
            // so the buttons respond again.
            ServerErrorManager.Setup(
                ServerManager.ReqIssueMovingPassword.instance.GetErrorData(),
                ServerErrorManager.eButtonType.RETRY,
                () =>
                {
                    StartCoroutine(ServerMovingPassIsue());
                });
            m_eState = eState.IDLE;
        }
        yield return null;
    }

    /// <summary>
    /// This handler and the next only play a sound once the state check passes; they change no
    /// state and open nothing.
    /// </summary>
    public void OnClickGooglePlusAutoSave()
    {
        if (m_eState != eState.IDLE)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton() ;
    }

    public void OnClickMoveByGooglePlus()
    {
        if (m_eState != eState.IDLE)
        {
            return;
        }
        SoundUtil.PlaySE_PositiveButton() ;
    }

    public void OnClickClose()
    {
        if (m_eState != eState.IDLE)
        {
            return;
        }
        m_eState = eState.CLOSE;
        SoundUtil.PlaySE_NegativeButton() ;
        Close();
    }

    public override bool OnPushBackButton()
    {
        if (!IsOpened()) return false;
        // Returning false while a request or close is in progress leaves the back press unhandled
        // by this popup.
        if (m_eState != eState.IDLE)
        {
            return false;
        }
        OnClickClose();
        return true;
    }

}
