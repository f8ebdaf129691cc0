/*
 * Sends the entered serial code to the server. The static TransmissionSerialCode starts a
 * coroutine on the live instance. That coroutine requests a check with the user guid and
 * OtherInputCodeManager.serialCode, then polls each frame until the request finishes. On success
 * it shows a reward notice; on failure it shows the server error dialog, whose retry repeats the
 * same request.
 */
using UnityEngine;

public class OtherInputCodeServerControl : MonoBehaviour
{
    static OtherInputCodeServerControl _instance;

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
        GlobalObject.RequestGC();
    }

    System.Collections.IEnumerator ServerAccessCheckSerialCode()
    {
        ServerManagerSingleton<ServerManager.CheckSerialCode>.instance.Request(
            GlobalObject.Instance.user_guid,
            OtherInputCodeManager.serialCode
            );

        while (!ServerManagerSingleton<ServerManager.CheckSerialCode>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.CheckSerialCode>.instance.isSuccess)
        {
            // The notice opens only when this object's popup is the active one or no popup is
            // active. Otherwise a success passes without any message.
            if (PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(transform)) == false)
            {
                yield break;
            }

            PopupCommonWindow.CommonWindowParam param = new PopupCommonWindow.CommonWindowParam(
                PopupCommonWindow.eButtonType.OK_ONLY,
                "プレゼントゲット",
                "報酬をプレゼントボックスに送りました。"
                );
            PopupListManager.instance.Open<PopupCommonWindow>(param);
        }
        else
        {
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.CheckSerialCode>.instance.GetErrorData(), 
                ServerErrorManager.eButtonType.RETRY, CheckSerialCode);
        }
    }

    void CheckSerialCode()
    {
        StartCoroutine(ServerAccessCheckSerialCode());
    }

    static public void TransmissionSerialCode()
    {
        // Calls made before Awake or after OnDestroy are ignored.
        if (_instance != null)
        {
            _instance.CheckSerialCode();
        }
    }
}
