/*
 * Saves profile changes. SetProfileInfo clears the static success flag and starts a coroutine that
 * sends the unit id, weapon id and nickname read from OtherProfileManager. The coroutine waits for
 * completion, applies the response with Reflection, and sets the flag that SceneChange polls. On
 * failure, the error dialog's retry runs the same path again.
 */
using UnityEngine;

public class OtherProfileServerControl : MonoBehaviour
{
    static OtherProfileServerControl _instance;

    /// <summary>
    /// Static, so IsSuccess answers without a live instance; the value persists until the next
    /// UpdateProfile resets it.
    /// </summary>
    static bool m_is_success;

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
        GlobalObject.RequestGC();
    }

    System.Collections.IEnumerator ServerAccess()
    {
        // Request is called again each frame for as long as it returns true; the coroutine moves
        // on once it returns false.
        while (ServerManagerSingleton<ServerManager.SetProfileInfo>.instance.Request(
            GlobalObject.Instance.user_guid,
            OtherProfileManager.selectUserUnitId,
            OtherProfileManager.selectUserWeaponId,
            OtherProfileManager.nickname,
            true))
        {
            yield return null;
        }

        while (!ServerManagerSingleton<ServerManager.SetProfileInfo>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.SetProfileInfo>.instance.isSuccess)
        {
            ServerManagerSingleton<ServerManager.SetProfileInfo>.instance.Reflection();

            m_is_success = true;
        }
        else
        {
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.SetProfileInfo>.instance.GetErrorData(), 
                ServerErrorManager.eButtonType.RETRY, UpdateProfile);
        }
    }

    void UpdateProfile()
    {
        m_is_success = false;
        StartCoroutine(ServerAccess());
    }

    static public void SetProfileInfo()
    {
        if (_instance != null)
        {
            _instance.UpdateProfile();
        }
    }

    static public bool IsSuccess()
    {
        return m_is_success;
    }
}
