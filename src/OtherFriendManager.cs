/*
 * Runs the screen for another player's follows and followers. It fetches follower data on load and
 * cross-fades between a top panel and the follow, follower and search panels. It builds list rows
 * by cloning hidden templates and routes follow and removal confirmations to
 * OtherFriendServerControl. LoadWait keeps the screen out of STANDBY until the fetch ends, and
 * Update fades panels or leaves the scene only in STANDBY. A static _instance, set in Awake and
 * cleared in OnDestroy, backs the static properties and popup callbacks, so those work only while
 * this screen exists.
 */
using UnityEngine;
using System;


/// <summary>
/// 他人フレンド画面の管理
/// </summary>
public class OtherFriendManager : AbstractOtherManager
{
    // 透明度の加算量
    private const float ADD_ALPHA = 0.2f;
    // インスタンス
    private static OtherFriendManager _instance = null;

    /// <summary>
    /// Panels the screen fades between. m_top is current from Awake and is the target of
    /// OnPressReturnTop, and comparisons with m_follow and m_follower decide which list OnPressNext
    /// builds and which removal flow OnPressRemove and OnPressPopupRemoveOk take.
    /// </summary>
    [SerializeField]
    private UIPanel m_top = null;

	[SerializeField]
	private UIPanel m_follow = null;
    [SerializeField]
    private UIPanel m_follower = null;
    [SerializeField]
    private UIPanel m_search = null;

    /// <summary>
    /// Hidden row templates for the follow and follower lists. CreateFriendInfoList clones them
    /// under their own parent and spares them when it deletes old rows, and Load deactivates them
    /// so only the clones show.
    /// </summary>
    [SerializeField]
    private GameObject m_follow_info = null;
    [SerializeField]
    private GameObject m_follower_info = null;

    // 切り替え後のパネル
    private UIPanel m_next_panel = null;
    // 切り替え前のパネル
    private UIPanel m_now_panel = null;

    // パネル切り替え処理中フラグ
    private bool m_change_panel_flag = false;

    // 本画面終了予約
    private bool m_force_quit_flag = false;

    // 検索対象のユーザーコード
    private int m_user_code = 0;

    // パネル切り替え後のスクロールビュー
    private UIScrollView m_next_scroll_view = null;

    // 現在選んでるユーザー情報
    private GameClass.FriendData m_select_user_data = null;

    // 共通ポップウィンドウ
    private PopupCommonWindow m_popup_common = null;


    //--------------------------------------------------------------------

    /// <summary>
    /// 他人ユーザーコード
    /// </summary>
    public static int userCode
    {
        // Static accessors go through _instance, so they throw a NullReferenceException before
        // Awake or after OnDestroy. The search panel writes userCode here, and the search
        // coroutine reads it for its request.
        get { return _instance.m_user_code; }
        set { _instance.m_user_code = value; }
    }

    /// <summary>
    /// 他人ユーザーデータ
    /// </summary>
    public static GameClass.FriendData selectUserData
    {
        // The user that the next follow or removal acts on. It is set by OnPressFollow,
        // OnPressRemove or a successful search, and read by the popup OK handlers and the server
        // coroutines.
        get { return _instance.m_select_user_data; }
        set { _instance.m_select_user_data = value; }
    }

    /// <summary>
    /// パネル切り替え中フラグ
    /// </summary>
    public static bool changePanelFlag
    {
        // Read-only from outside, so other panels can ignore taps while a cross-fade runs.
        get { return _instance.m_change_panel_flag; }
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        _instance = this;
        
        // 値の初期化
        m_force_quit_flag = false;
        // The top panel counts as already shown, so the first fade starts from it.
        m_now_panel = m_top;
        m_next_panel = null;
        m_change_panel_flag = false;
        m_user_code = 0;
        m_select_user_data = null;

        // ヘッダー表示
        HeaderMenuController.instance.SetActive(true);
    }

    /// <summary>
    /// Undoes Load: it releases the frame images cached there, drops the singleton so static
    /// accessors stop reaching this object, and asks for a collection.
    /// </summary>
    private void OnDestroy()
    {
        // フレーム画像解放
        IconWeapon.UnloadFrame();

        _instance = null;

        GlobalObject.RequestGC();
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// データの読み込み
    /// </summary>
    protected override void Load()
    {
        // Until the global object reports standby, this returns before any loading and before
        // base.Load.
        if (!GlobalObject.Instance.isStandby) return;

        // ユーザー紹介画面で使うフレーム画像をキャッシュ
        IconWeapon.LoadFrame();

        m_popup_common = ResourceManager.LoadToLocal<PopupCommonWindow>("Popup/PopupCommonWindow");

        // The templates stay inactive, and each clone is activated on its own when rows are built.
        m_follow_info.SetActive(false);
        m_follower_info.SetActive(false);

        // ユーザーフォロワーリスト取得
        OtherFriendServerControl.UpdateFolloer();

        base.Load();
    }

    /// <summary>
    /// データの読み込みの終了待ち
    /// </summary>
    protected override void LoadWait()
    {
        // Waits until the follower request finishes. After that, failure keeps the screen waiting
        // unless the error dialog's non-retry callback has reserved a forced quit, in which case
        // loading completes so Update can leave the scene.
        if (!ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.IsFinished()) return;
        if (!m_force_quit_flag && !ServerManagerSingleton<ServerManager.FriendGetFolloer>.instance.isSuccess) return;

        base.LoadWait();

        // STANDBY is what unlocks the fade and quit handling in Update.
        m_state = eState.STANDBY;
    }

    /// <summary>
    /// 更新
    /// </summary>
	protected override void Update()
    {
        base.Update();

        if (m_state != eState.STANDBY) return;

        // 動作まで遅れれらないのでここで実装
        if (m_force_quit_flag)
        {
            // The flag is cleared before booting, so the scene change is requested only once even
            // if Update runs again.
            m_force_quit_flag = false;
            BootLoader.SceneBoot(BootLoader.Scenes.WorldMap);
        }
        
        // A cross-fade spans several frames. The current panel loses 0.2 alpha per frame, and only
        // once it reaches 0 does the next panel gain 0.2 per frame. Starting from 1, the old panel
        // takes about five frames to vanish and the new one about five more to reach 1.
        if (!m_change_panel_flag)
        {
            return;
        }

        // 現在表示されているパネルを透過
        m_now_panel.alpha -= ADD_ALPHA;

        // アルファ値が0になったらパネルを入れ替える
        if (m_now_panel.alpha <= 0f)
        {
            // 作成しているパネルを透過
            m_next_panel.alpha += ADD_ALPHA;

            // 更新開始位置
            if (m_next_scroll_view != null) m_next_scroll_view.UpdateScrollbars();

            // The active objects are swapped on the first frame the old panel reaches zero, and
            // again on later fade-in frames. The old alpha is pinned at 0 because the subtraction
            // above pushes it lower every frame.
            m_next_panel.gameObject.SetActive(true);
            m_now_panel.gameObject.SetActive(false);
            m_now_panel.alpha = 0f;
        }

        // 透明度の最大があった場合は補正
        if (m_next_panel.alpha >= 1f)
        {
            // Clamps any overshoot past 1 from the fixed 0.2 steps.
            m_next_panel.alpha = 1f;
        }

        // Both must hold: the new panel fully shown and the old one fully hidden. Only then does
        // the new panel become current and panel taps are accepted again.
        if (m_next_panel.alpha >= 1f && m_now_panel.alpha <= 0f)
        {
            // パネル切り替え終了
            m_now_panel = m_next_panel;
            m_change_panel_flag = false;
        }
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// 戻るボタンを押した時
    /// </summary>
    public void OnPressBack()
    {
        // Back is ignored while a popup is open, but unlike the other handlers it is not blocked
        // during a fade.
        if (PopupListManager.instance.isOpen) return;

        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
    }

    /// <summary>
    /// 次へボタンを押した時
    /// </summary>
	public void OnPressNext(UIPanel _select_panel)
	{
        if (PopupListManager.instance.isOpen) return;
        // A second switch cannot start mid-fade, since it would replace m_next_panel and its
        // scroll view under the running fade.
        if (m_change_panel_flag) return;

        SoundUtil.PlaySE_PositiveButton();

        // 表示されていないパネルの取得
        m_next_panel = _select_panel;
        // Cached so Update can refresh its scrollbars when the panel appears; it is null for
        // panels without a scroll view, which Update checks.
        m_next_scroll_view = m_next_panel.GetComponentInChildren<UIScrollView>();

        // 切り替えパネル処理を開始
        m_change_panel_flag = true;
        // Starting the target at 0 lets Update raise it from fully transparent.
        m_next_panel.alpha = 0f;

        // Lists are rebuilt from the cached friend data each time their panel opens, so they
        // reflect follows or removals made since.
        if (_select_panel == m_follow)
        {
            // フォローパネルの場合はここでフォロー情報リストが必要
            CreateFollowInfoList();
        }
        else if (_select_panel == m_follower)
        {
            // フォロワーパネルの場合はここでフォロワー情報リストが必要
            CreateFollowerInfoList();
        }
    }

    /// <summary>
    /// トップに戻る
    /// </summary>
    public void OnPressReturnTop()
    {
        // Same fade as OnPressNext, but no list is rebuilt.
        if (PopupListManager.instance.isOpen || changePanelFlag) return;

        SoundUtil.PlaySE_NegativeButton();

        // 他人TOPへ
        m_next_panel = m_top;
        m_next_scroll_view = m_next_panel.GetComponentInChildren<UIScrollView>();

        // 切り替えパネル処理を開始
        m_change_panel_flag = true;
        m_next_panel.alpha = 0f;
    }

    /// <summary>
    /// ログイン順で並び替え
    /// </summary>
    /// <param name="_parent_grid"></param>
    public void OnPressSortLogin(UIGrid _parent_grid)
    {
        // A null grid ends the handler before any sound or sorting, and rows are compared by
        // user_login_time in ascending order.
        if (_parent_grid == null) return;

        SoundUtil.PlaySE_PositiveButton();

        // 同列のオブジェクトを取得
        OtherFriendInfo[] v_other_infoArray = _parent_grid.GetComponentsInChildren<OtherFriendInfo>();

        // 並び替え
        System.Array.Sort(v_other_infoArray, (a, b) => a.friendData.user_login_time.CompareTo(b.friendData.user_login_time));

        // 並び替えた順番をセット
        int v_index = 1; // スクロールビューに入っている透明オブジェクトが0番目なのでそれ以降にセットする
        foreach (OtherFriendInfo v_item in v_other_infoArray)
        {
            // 順番入れ替え
            v_item.transform.SetSiblingIndex(v_index);
        }

        _parent_grid.enabled = true;
    }

    /// <summary>
    /// フォローボタンを押した時
    /// </summary>
    /// <param name="_friend_info"></param>
    public void OnPressFollow(OtherFriendInfo _friend_info)
    {
        if (PopupListManager.instance.isOpen) return;
        if (changePanelFlag) return;

        // The tapped row becomes the selected user before the popup opens, because the OK callback
        // reads the user through the static property rather than receiving it.
        selectUserData = _friend_info.friendData;

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupOtherFollowMutual>(selectUserData, new EventDelegate(OnPressPopupFollowOk));
    }

    /// <summary>
    /// 解除ボタンを押した時
    /// </summary>
    public void OnPressRemove(OtherFriendInfo _friend_info)
    {
        if (PopupListManager.instance.isOpen) return;
        if (changePanelFlag) return;

        selectUserData = _friend_info.friendData;

        SoundUtil.PlaySE_PositiveButton();

        // The visible list decides the popup: unfollow on the follow panel, refuse on the follower
        // panel. If neither is active no popup opens, but the selection has already changed.
        if (m_follow.gameObject.activeSelf)
        {
            PopupListManager.instance.Open<PopupOtherFollowRemove>(selectUserData, new EventDelegate(OnPressPopupRemoveOk));
        }
        else if (m_follower.gameObject.activeSelf)
        {
            PopupListManager.instance.Open<PopupOtherFollowerRemove>(selectUserData, new EventDelegate(OnPressPopupRemoveOk));
        }
    }

    /// <summary>
    /// フォローポップアップのOKボタンを押した時
    /// </summary>
    public static void OnPressPopupFollowOk()
    {
        // Static so it can be handed to popups as a callback, including from the search coroutine;
        // it needs _instance and selectUserData to be set.
        SoundUtil.PlaySE_PositiveButton();
        // 対象ユーザーが既にフォロー対象だったらエラーを出す
        if (0 < ServerCache.cacheGameData.userFriends.followCount)
        {
            // Matches the cached follow list by user_code. The count check skips the search when
            // nothing is followed, so a followCount of 0 goes straight to FollowUser.
            GameClass.FriendData resultData = Array.Find(ServerCache.cacheGameData.userFriends.follow_list, data => (data.user.user_code == selectUserData.user.user_code));

            if (resultData != null)
            {
                s_window_text.Record v_record = StaticTextLoader.GetWindowText("AlreadyFollowed");
                // An already-followed user gets only an OK-only message from the text table, and
                // no request is sent.
                _instance.OpenPopupCommon(v_record.title, v_record.contents);
                return;
            }
        }

        // フォローの申請処理を行う
        OtherFriendServerControl.FollowUser();
    }

    /// <summary>
    /// 解除ポップアップのOKボタンを押した時
    /// </summary>
    public static void OnPressPopupRemoveOk()
    {
        // Re-checks the cached lists before contacting the server, branching on the same
        // active-panel test OnPressRemove used to pick its popup.
        SoundUtil.PlaySE_PositiveButton();
        // フォロー解除処理を行う
        if (_instance.m_follow.gameObject.activeSelf)
        {
            // 対象ユーザーがフォロー対象に居なかったらエラーを出す
            GameClass.FriendData resultData = Array.Find(ServerCache.cacheGameData.userFriends.follow_list, data => (data.user.user_code == selectUserData.user.user_code));
            if (resultData == null)
            {
                _instance.OpenPopupCommon("そもそもの問題", "フォローしていません。");
                return;
            }

            // Unfollow from the follow panel; the server control rebuilds the follow list when it
            // succeeds.
            OtherFriendServerControl.DissolveUser();
        }
        else if (_instance.m_follower.gameObject.activeSelf)
        {
            // 対象ユーザーがフォロワー対象に居なかったらエラーを出す
            GameClass.FriendData resultData = Array.Find(ServerCache.cacheGameData.userFriends.follower_list, data => (data.user.user_code == selectUserData.user.user_code));
            if (resultData == null)
            {
                _instance.OpenPopupCommon("悲しい問題", "その人からフォローされていません。");
                return;
            }

            // Refuse from the follower panel; the follower list is rebuilt on success.
            OtherFriendServerControl.RefuseUser();
        }
    }

    /// <summary>
    /// Opens an OK-only common window and registers it with PopupListManager alongside popups
    /// opened through Open.
    /// </summary>
    public void OpenPopupCommon(string _title, string _comment)
    {
        // The window prefab is loaded in Load, so calling this before Load has run fails on a null
        // reference.
        GameObject v_popup = m_popup_common.OpenByChildAndGetInstance();
        PopupCommonWindow v_window = v_popup.GetComponent<PopupCommonWindow>();
        v_window.Init(PopupCommonWindow.eButtonType.OK_ONLY);
        v_window.SetTitle(_title);
        v_window.SetComment(_comment);
        PopupListManager.instance.Add(v_window);
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// フォロー中のユーザーリストの作成
    /// </summary>
    public void CreateFollowInfoList()
    {
        CreateFriendInfoList(m_follow_info, ServerCache.cacheGameData.userFriends.follow_list);
    }

    /// <summary>
    /// フォロワーのユーザーリストの作成
    /// </summary>
    public void CreateFollowerInfoList()
    {
        CreateFriendInfoList(m_follower_info, ServerCache.cacheGameData.userFriends.follower_list);
    }

    /// <summary>
    /// ユーザーリストの作成
    /// </summary>
    /// <param name="_base_obj">基底オブジェクト</param>
    /// <param name="_friend_datas">フレンドデータ</param>
    private void CreateFriendInfoList(GameObject _base_obj, GameClass.FriendData[] _friend_datas)
    {
        // Removes every OtherFriendInfo under the template's parent, inactive ones included,
        // except the template itself. Destroy takes effect at the end of the frame, so old rows
        // still exist while new ones are added.
        OtherFriendInfo[] v_remove_list = _base_obj.transform.parent.GetComponentsInChildren<OtherFriendInfo>(true);
        foreach (OtherFriendInfo v_item in v_remove_list)
        {
            if (v_item.gameObject == _base_obj) continue;

            Destroy(v_item.gameObject);
        }

        // A null or empty array leaves only the hidden template, which shows as an empty list.
        if (_friend_datas == null) return;
        if (_friend_datas.Length <= 0) return;

        int v_count = 0;
        foreach (GameClass.FriendData v_data in _friend_datas)
        {
            GameObject v_obj;
            // Clones start inactive like the template. SetParent keeps the world position, so the
            // local transform is reset to identity afterwards.
            v_obj = Instantiate(_base_obj) as GameObject;
            v_obj.transform.SetParent(_base_obj.transform.parent);
            v_obj.transform.localPosition = Vector3.zero;
            v_obj.transform.localRotation = Quaternion.identity;
            v_obj.transform.localScale = Vector3.one;
            v_obj.SetActive(true);
            // Names run FriendInfo0, FriendInfo1 and so on, in server array order.
            v_obj.name = "FriendInfo" + v_count.ToString();

            OtherFriendInfo v_info = v_obj.GetComponent<OtherFriendInfo>();
            v_info.SetData(v_data);

            v_count++;
        }

        // Enabling the grid after adding rows has it arrange them; this expects a UIGrid on the
        // template's parent.
        UIGrid v_grid = _base_obj.transform.parent.GetComponent<UIGrid>();
        v_grid.enabled = true;
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// 強制退場予約する
    /// </summary>
    public void ReserveForceQuit()
    {
        // Only sets a flag. LoadWait then lets loading finish after a failed fetch, and Update
        // boots the world map once in STANDBY.
        m_force_quit_flag = true;
    }
}
