/*
 * Sends the friend-related server requests for the other-player friend screen. Each public static
 * method forwards to the instance registered in Awake and does nothing if none exists. The private
 * starter runs a coroutine that sends one request and polls IsFinished every frame. On success it
 * calls Reflection to update the cache and, where a list changed, has an OtherFriendManager on the
 * same GameObject rebuild it. On failure the error dialog gets that same starter as its retry, and
 * targets come from OtherFriendManager's static userCode and selectUserData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class OtherFriendServerControl : MonoBehaviour
{
    private static OtherFriendServerControl _instance = null;


    //--------------------------------------------------------------------

    private static bool m_is_success = false;


    //--------------------------------------------------------------------

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        // Clearing the registration makes later static calls do nothing instead of starting
        // coroutines on a destroyed object.
        _instance = null;

        GlobalObject.RequestGC();
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// ユーザー検索のサーバー接続
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerAccessSearch()
    {
        // ユーザーをロックしないと普通に他のボタンが同時に押されるので
        GlobalObject.Instance.blinderPanel.SetInputStealer(true);

        // ユーザー検索リクエスト送信
        ServerManagerSingleton<ServerManager.SearchUserCode>.instance.Request(GlobalObject.Instance.user_guid, OtherFriendManager.userCode);

        // 準備が終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.SearchUserCode>.instance.IsFinished())
        {
            // Yields one frame per check, and the input blocker set above stays up throughout.
            yield return null;
        }

        // Each of the three outcomes lifts the input blocker: a found user opens the follow popup,
        // a success without data shows a not-found message, and a failure opens the server error
        // dialog.
        if (ServerManagerSingleton<ServerManager.SearchUserCode>.instance.isSuccess)
        {
            // 反映処理
            OtherFriendManager.selectUserData = ServerManagerSingleton<ServerManager.SearchUserCode>.instance.GetData();
            // ポップアップを表示
            if (OtherFriendManager.selectUserData != null)
            {
                // The popup's OK leads to OnPressPopupFollowOk, which checks the cached follow
                // list before calling FollowUser.
                PopupListManager.instance.Open<PopupOtherFollow>(OtherFriendManager.selectUserData, new EventDelegate(OtherFriendManager.OnPressPopupFollowOk));
                GlobalObject.Instance.blinderPanel.SetInputStealer(false);
            }
            else
            {
                OtherFriendManager v_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<OtherFriendManager>();
                if (v_manager != null)
                {
                    s_window_text.Record v_record = StaticTextLoader.GetWindowText("CouldNotFindUserID");
                    v_manager.OpenPopupCommon(v_record.title, v_record.contents);
                }
                GlobalObject.Instance.blinderPanel.SetInputStealer(false);
            }
        }
        else
        {
            // エラーだったらエラーウィンドウ呼び出し
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.SearchUserCode>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES, Search, null);
            // A retry from the dialog runs Search again, which raises the blocker anew.
            GlobalObject.Instance.blinderPanel.SetInputStealer(false);
        }
    }

    /// <summary>
    /// ユーザー検索リクエスト本体
    /// </summary>
    private void Search()
    {
        // The coroutine runs on this component, so Unity stops it if this object is destroyed or
        // deactivated.
        StartCoroutine(ServerAccessSearch());
    }

    /// <summary>
    /// ユーザー検索リクエストを呼び出す
    /// </summary>
    public static void SearchUser()
    {
        if (_instance != null)
        {
            _instance.Search();
        }
    }


    /// <summary>
    /// ユーザーフォロー依頼のサーバー接続
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerAccessFollow()
    {
        // フォロー依頼リクエスト送信
        ServerManagerSingleton<ServerManager.FriendApply>.instance.Request(GlobalObject.Instance.user_guid, OtherFriendManager.selectUserData.user.id, true);

        // 準備が終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.FriendApply>.instance.IsFinished())
        {
            yield return null;
        }

        // Reflection writes the response into the cache before any rebuild, because the rebuild
        // reads its list from ServerCache.
        if (ServerManagerSingleton<ServerManager.FriendApply>.instance.isSuccess)
        {
            // 反映処理
            ServerManagerSingleton<ServerManager.FriendApply>.instance.Reflection();

            // GetComponent searches only this GameObject, so the list is rebuilt only when the
            // manager sits on the same object; the cache is updated either way.
            OtherFriendManager v_manager = GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                v_manager.CreateFollowerInfoList();
            }
        }
        else
        {
            // エラーだったらエラーウィンドウ呼び出し
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.FriendApply>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES, Follow, null);
        }
    }

    /// <summary>
    /// ユーザーフォローリクエスト本体
    /// </summary>
    private void Follow()
    {
        StartCoroutine(ServerAccessFollow());
    }

    /// <summary>
    /// ユーザーフォローリクエストを呼び出す
    /// </summary>
    public static void FollowUser()
    {
        if (_instance != null)
        {
            _instance.Follow();
        }
    }


    /// <summary>
    /// ユーザー拒否のサーバー接続
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerAccessRefuse()
    {
        // 拒否リクエスト送信
        ServerManagerSingleton<ServerManager.FriendRefuse>.instance.Request(GlobalObject.Instance.user_guid, OtherFriendManager.selectUserData.user.id);

        // 準備が終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.FriendRefuse>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.FriendRefuse>.instance.isSuccess)
        {
            // 反映処理
            ServerManagerSingleton<ServerManager.FriendRefuse>.instance.Reflection();

            OtherFriendManager v_manager = GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                // Refusing changes the follower list, so that list is rebuilt.
                v_manager.CreateFollowerInfoList();
            }
        }
        else
        {
            // エラーだったらエラーウィンドウ呼び出し
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.FriendRefuse>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES, Refuse, null);
        }
    }

    /// <summary>
    /// ユーザー拒否リクエスト本体
    /// </summary>
    private void Refuse()
    {
        StartCoroutine(ServerAccessRefuse());
    }

    /// <summary>
    /// ユーザー拒否リクエストを呼び出す
    /// </summary>
    public static void RefuseUser()
    {
        if (_instance != null)
        {
            _instance.Refuse();
        }
    }


    /// <summary>
    /// ユーザーフォロー解除のサーバー接続
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerAccessDissolve()
    {
        // フォロー解除リクエスト送信
        ServerManagerSingleton<ServerManager.FriendDissolve>.instance.Request(GlobalObject.Instance.user_guid, OtherFriendManager.selectUserData.user.id);

        // 準備が終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.FriendDissolve>.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManagerSingleton<ServerManager.FriendDissolve>.instance.isSuccess)
        {
            // 反映処理
            ServerManagerSingleton<ServerManager.FriendDissolve>.instance.Reflection();

            OtherFriendManager v_manager = GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                // Unfollowing changes the follow list, so the follow list is rebuilt.
                v_manager.CreateFollowInfoList();
            }
        }
        else
        {
            // エラーだったらエラーウィンドウ呼び出し
            ServerErrorManager.Setup(ServerManagerSingleton<ServerManager.FriendDissolve>.instance.GetErrorData(), ServerErrorManager.eButtonType.YES, Dissolve, null);
        }
    }

    /// <summary>
    /// ユーザーフォロー解除リクエスト本体
    /// </summary>
    private void Dissolve()
    {
        StartCoroutine(ServerAccessDissolve());
    }

    /// <summary>
    /// ユーザーフォロー解除リクエストを呼び出す
    /// </summary>
    public static void DissolveUser()
    {
        if (_instance != null)
        {
            _instance.Dissolve();
        }
    }


    /// <summary>
    /// ユーザーフォロワーリストのサーバー接続
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerAccessGetFolloer()
    {
        // ユーザーリスト取得リクエスト送信
        ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.Request(GlobalObject.Instance.user_guid);

        // 準備が終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.IsFinished())
        {
            yield return null;
        }

        // The same request's success flag is what OtherFriendManager.LoadWait watches while the
        // screen loads.
        if (ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.isSuccess)
        {
            // 反映処理
            ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.Reflection();
        }
        else
        {
            // エラーだったらエラーウィンドウ呼び出し
            ServerErrorManager.Setup(
                ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.GetErrorData(),
                ServerErrorManager.eButtonType.YES_RETRY,
                GetFolloer,
                () =>
                {
                    // The non-retry choice finds the manager by path under the scene root and
                    // reserves a forced quit. This lets LoadWait finish without a successful fetch
                    // and makes Update boot the world map.
                    SceneManager.Search().transform.Find("UIRoot/OtherFriend").GetComponent<OtherFriendManager>().ReserveForceQuit();
                }
                );
        }
    }

    /// <summary>
    /// ユーザーフォロワーリストリクエスト本体
    /// </summary>
    private void GetFolloer()
    {
        StartCoroutine(ServerAccessGetFolloer());
    }

    /// <summary>
    /// ユーザーフォロワーリストリクエストを呼び出す
    /// </summary>
    public static void UpdateFolloer()
    {
        if (_instance != null)
        {
            _instance.GetFolloer();
        }
    }
}
