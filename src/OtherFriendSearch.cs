/*
 * Drives the search panel. It keeps the player's own code and follow counts on screen every frame
 * and checks a typed user code before asking OtherFriendServerControl to look it up. It also runs
 * a share flow: open a screenshot popup, wait in Update until it is fully open, capture the screen
 * to a file, then close the popup and share text, a store link and the image through the Sns
 * component added in Awake.
 */
using UnityEngine;


/// <summary>
/// 他人フレンド検索画面の管理
/// </summary>
public class OtherFriendSearch : MonoBehaviour
{
    private string m_save_path = null;

    [SerializeField]
    private UIInput m_input_user_code = null;
    [SerializeField]
    private UILabel m_my_user_code = null;
    [SerializeField]
    private UILabel m_follow_count = null;
    [SerializeField]
    private UILabel m_follow_max = null;

    [SerializeField]
    private GameObject m_ios_search_button = null;
    [SerializeField]
    private GameObject m_android_search_button = null;


    private Sns m_sns = null;

    /// <summary>
    /// Carries a pending capture from OpenHeroInfo to Update, which takes the shot once the popup
    /// has opened.
    /// </summary>
    private bool m_capture_req = false;
    private PopupSnsScreenShot m_hero_pop = null;
    private CaptureScreen m_capture_screen = null;

    private void Awake()
    {
        // 保存先を取得し保存する
        m_save_path = Application.persistentDataPath + "/CaptureHero.png";

        m_sns = gameObject.AddComponent<Sns>();

        // The iOS button is hidden and the Android one shown on every platform.
        m_ios_search_button.SetActive(false);
        m_android_search_button.SetActive(true);
    }

    private void Update()
    {
        if(ServerCache.cacheGameData == null) return;

        m_my_user_code.text = ServerCache.cacheUserData.user_code.ToString();

        m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
        m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();

        // Waiting for OPEN_DONE on the active popup means the popup is captured fully open.
        if (m_capture_req)
        {
            if (PopupListManager.instance.hasOpenedPopup<PopupSnsScreenShot>() &&
                PopupListManager.instance.activePopup.state == PopupController.eState.OPEN_DONE)
            {
                Capture();
            }
        }
    }


    //--------------------------------------------------------------------

    /// <summary>
    /// ユーザー検索ボタンを押した時
    /// </summary>
    public void OnPressSearchUser()
    {
        if (PopupListManager.instance.isOpen || OtherFriendManager.changePanelFlag) return;

        SoundUtil.PlaySE_PositiveButton();

        string v_input_code = m_input_user_code.value;
        int v_user_code = 0;
        // 不正な文字
        if (!int.TryParse(v_input_code, out v_user_code))
        {
            // The manager is found through the SceneRoot tag; if it has no OtherFriendManager, no
            // message shows but the search still stops here.
            OtherFriendManager v_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                s_window_text.Record v_record = StaticTextLoader.GetWindowText("OtherFrindSearch_NotNumber");
                v_manager.OpenPopupCommon(v_record.title, v_record.contents);
            }
            return;
        }

        // 0以下
        if (v_user_code <= 0)
        {
            OtherFriendManager v_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                s_window_text.Record v_record = StaticTextLoader.GetWindowText("OtherFrindSearch_UnderZero");
                v_manager.OpenPopupCommon(v_record.title, v_record.contents);
            }
            return;
        }

        // 自分のユーザーコード
        if (v_user_code == ServerCache.cacheUserData.user_code)
        {
            OtherFriendManager v_manager = GameObject.FindGameObjectWithTag("SceneRoot").GetComponent<OtherFriendManager>();
            if (v_manager != null)
            {
                s_window_text.Record v_record = StaticTextLoader.GetWindowText("OtherFrindSearch_SameMine");
                v_manager.OpenPopupCommon(v_record.title, v_record.contents);
                return;
            }
        }

        // The code travels through OtherFriendManager's static property, which the search
        // coroutine reads when it sends the request.
        OtherFriendManager.userCode = v_user_code;

        OtherFriendServerControl.SearchUser();
    }

    /// <summary>
    /// Facebook検索ボタンを押した時
    /// </summary>
    public void OnPressSearchFaceBook()
    {
        // The Facebook and LINE buttons both run the same screenshot-and-share flow.
        if (PopupListManager.instance.isOpen || OtherFriendManager.changePanelFlag) return;

        SoundUtil.PlaySE_PositiveButton();

        OpenHeroInfo();
    }

    /// <summary>
    /// LINE検索ボタンを押した時
    /// </summary>
    public void OnPressSearchLine()
    {
        if (PopupListManager.instance.isOpen || OtherFriendManager.changePanelFlag) return;

        SoundUtil.PlaySE_PositiveButton();

        OpenHeroInfo();
    }

    private void OpenHeroInfo()
    {
        // ポップアップを開いた時点でタップのエフェクトを消す
        // ポップアップのベースが消えたときにタップのエフェクト復活させる
        if (!PopupListManager.instance.hasOpenedPopup<PopupSnsScreenShot>())
        {
            // スクショを取るのでタップエフェクト切る
            GlobalObject.Instance.SetTapEffect(false);

            m_capture_req = true;
            m_hero_pop = PopupListManager.instance.Open<PopupSnsScreenShot>(null, null);
        }
    }

    public void Capture()
    {
        // リクエストを止める
        m_capture_req = false;

        // The capture component is added once and reused on later shares.
        if (m_capture_screen == null)
        {
            m_capture_screen = gameObject.AddComponent<CaptureScreen>();
        }

        // Share is passed to ScreenShot as a callback, and it reads the image from this same save
        // path.
        m_capture_screen.ScreenShot(m_save_path, new EventDelegate(), new EventDelegate(Share));
    }

    public void Share()
    {
        // 共有を始めたらタップエフェクトをつける
        GlobalObject.Instance.SetTapEffect(true);
        // The popup opened for the shot is closed here, after the tap effect switched off in
        // OpenHeroInfo has been turned back on.
        if (m_hero_pop != null)
        {
            m_hero_pop.Close(true, null);
            m_hero_pop = null;
        }

        if (m_sns != null)
        {
            string v_url = StaticTextLoader.GetSystemTextByKey("store_to_au_google_play");
            // The share text is a format string filled in with the player's own user code.
            m_sns.Share(string.Format(StaticTextLoader.GetCommonTextByKey("ShareText"), ServerCache.cacheUserData.user_code), v_url, m_save_path);
        }
    }
}
