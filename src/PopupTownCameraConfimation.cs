/*
 * Shows a captured town screenshot in a photo frame, lets the player save it as a PNG under the
 * app's persistent data folder, then offers to share it and reports the share to the server. A
 * caller must set textureData, and normally textureDataName, before loading can finish;
 * IsFinishLoad then stamps the server date, builds the save folder path, opens the frame and
 * attaches the texture. Saving switches between the save, album-full and share panels. Starting a
 * share moves m_ePhase out of IDLE, so further share taps and the back button no longer act.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class PopupTownCameraConfimation : PopupController
{
	// ========================================================
	// 定数
	// ========================================================

	// Animeのパス
	private const string PATH_PHOTO = "Photo";

	// 写真が開いてくるアニメーション
	private const string ANIMATION_NAME_PHOTO_OPEN = "PhotoOpen";

	// 写真を閉じていくアニメーション
	private const string ANIMATION_NAME_PHOTO_CLOSE = "PhotoClose";

    // ========================================================
    // インスペクタ参照
    // ========================================================
    // フォトオブジェクト
    [SerializeField]
    private GameObject m_go_photo;

	// 本当に保存しますか？
	[SerializeField]
	private GameObject m_go_save_confimation;

	// 保存できません
	[SerializeField]
	private GameObject m_go_save_over;

	// ＳＮＳに写真をアップしますが
	[SerializeField]
	private GameObject m_go_share_confimation;

    // スクリーンショットを差し込むオブジェクト
    [SerializeField]
    private GameObject m_go_attach_screen_shot;
    // ========================================================
    // メソッド
    // ========================================================
    // テクスチャーデータ
    private Texture2D m_texture_data = null;
    /// <summary>
    /// Write-only; IsFinishLoad waits until this is non-null, and the same texture is both
    /// displayed and encoded to PNG when saved.
    /// </summary>
    public Texture2D textureData
    {
        set { m_texture_data = value; }
    }

    // テクスチャー名
    private string m_texture_data_name = string.Empty;   
    /// <summary>
    /// Joined to the save folder with a slash; TapSavePhoto writes under this combined path and
    /// TapShareYes shares the same path.
    /// </summary>
    public string textureDataName
    {
        set { m_texture_data_name = value; }
    }

    // 城カメラでフォトを保存するパス
    private string m_town_camera_path = string.Empty;

	// フェーズ
	enum ePhase
	{
		/// <summary>
		/// Only IDLE lets TapShareYes and the back button act; TapShareYes switches to REQ.
		/// </summary>
		IDLE = 0,
		REQ,
		CLOSE,
	}

    // フェーズ
    private ePhase m_ePhase = ePhase.IDLE;

    // ロード
    protected override void Load()
    {
        base.Load();
    }

    // ロード終わったら
    protected override bool IsFinishLoad()
    {
        // The base result is ignored; readiness here depends only on m_texture_data being set.
        base.IsFinishLoad();

        // テクスチャーが取得できてなきゃ何もしない
        if ( m_texture_data == null )
        {
            // Returning false means nothing below runs (date, save path, animation, texture) until
            // a texture has been assigned.
            return false;
        }

        // 写真に日付を表示
        if( m_go_photo )
        {
            // 日付
            UILabel label = m_go_photo.transform.Find( "Info/Lbl1_Day" ).GetComponentInChildren<UILabel>( true );
            // Uses the server's date rather than the device clock, zero-padded to four, two and
            // two digits, so a month of 3 prints as 03.
            label.text = string.Format("{0,0:D4}/{1,0:D2}/{2,0:D2}", GlobalObject.Instance.serverTime.serverDateTime.Year, GlobalObject.Instance.serverTime.serverDateTime.Month, GlobalObject.Instance.serverTime.serverDateTime.Day);
        }

        // フォトを保存するパス
        m_town_camera_path = Application.persistentDataPath + "/" + OKUtility.PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER;

        // フォトウィンドウを開く
        PlayAnimePhotoWindow(true);

        // スクリーンショット差し込み
        AttachTexture();

        return true;
    }

    void OnDestroy()
    {

    }
    //***********************************************
    //  PhotoWindow
    //***********************************************
    // PhotoWindowを開く、閉じるアニメーション
    private void PlayAnimePhotoWindow(bool open_flag)
    {
        // The child is looked up by name on each call and activated before playing, so the clip
        // runs even if the object was hidden.
        GameObject go = transform.FindChild(PATH_PHOTO).gameObject;

        // オンオフオブジェクトに設定
        go.SetActive(true);
        Animator animator = go.transform.GetComponent<Animator>();

        if (open_flag)
        {
            // Layer 0 from normalized time 0 restarts the clip even if it is already playing.
            animator.Play(ANIMATION_NAME_PHOTO_OPEN, 0, 0.0f);
        }
        else
        {
            animator.Play(ANIMATION_NAME_PHOTO_CLOSE, 0, 0.0f);
        }

    }
    #region スクリーンショットを差し込む
 
    /// <summary>
    /// スクリーンショットを差し込む
    /// </summary>
    private void AttachTexture()
    {
        // Adds a new UITexture component on each call and shows it at a fixed 280x210 (4:3) size,
        // whatever the source texture's dimensions.
        UITexture texture = m_go_attach_screen_shot.AddComponent< UITexture >();
        texture.mainTexture = m_texture_data;
        texture.width = 280;
        texture.height = 210;
    }
    #endregion
    //
    public void TapSavePhoto()
    {
        SoundUtil.PlaySE_PositiveButton();
        // 路に保存してあるスクリーンショットで指定のディレクトリにあるのを検出して何枚あるかを検出する
        DirectoryInfo _info = new DirectoryInfo(m_town_camera_path);
        // Only PNGs directly in the save folder are scanned; GetFiles throws if that folder does
        // not exist, and the path is only set once IsFinishLoad has succeeded.
        FileInfo[] _files = _info.GetFiles("*.png", SearchOption.TopDirectoryOnly);

        int _num = 0;
        // A file counts toward the album only if its full path contains
        // OKUtility.SCREEN_SHOT_NAME, so other PNGs in the folder are ignored.
        foreach (FileInfo file in _files)
        {
            // 指定の文字列が入っていたら
            if (file.FullName.IndexOf(OKUtility.SCREEN_SHOT_NAME) >= 0)
            {
                // カウント
                _num++;
            }
        }       
        
        // 保存可能枚数より少なかったら保存
        if(_num >= OKUtility.TOWN_CAMERA_SCREENSHOT_NUM_MAX )
        {
            // The test is >=, so reaching the limit exactly already blocks saving; the album-full
            // panel replaces the confirmation.
            m_go_save_confimation.SetActive(false);
            m_go_save_over.SetActive(true);
        }
        else
        {
            // Texture2DをByte配列に変換して保存
            byte[] bytes = m_texture_data.EncodeToPNG();
            // Written as folder/name; TapShareYes later shares this exact path, so sharing depends
            // on this save having happened.
            File.WriteAllBytes(string.Format("{0}/{1}", m_town_camera_path, m_texture_data_name), bytes);

            m_go_save_confimation.SetActive(false);
            // A successful save moves straight on to the share question.
            m_go_share_confimation.SetActive(true);

        }
    }

    public void TapCancelSavePhoto()
    {
        _CloseProc();
    }

    public void TapShareCancel()
    {
        _CloseProc();
    }

    public void TapDeleteScreenshotYes()
    {
        SoundUtil.PlaySE_PositiveButton();


        Debug.Log("アルバムがいっぱいの時の写真削除を行う");
    }

    public void TapDeleteScreenshotNo()
    {
        SoundUtil.PlaySE_NegativeButton();
        // Declining on the album-full panel returns to the save confirmation so the player can
        // still cancel from there.
        m_go_save_confimation.SetActive(true);
        m_go_save_over.SetActive(false);

    }



    public void TapShareNo()
    {
        _CloseProc();
    }

    // 終了処理
    private void _CloseProc()
    {
        SoundUtil.PlaySE_NegativeButton();
        // The close animation is started and Close is called at once, without waiting for the clip
        // to finish.
        PlayAnimePhotoWindow(false);
        Close();
    }

    //***********************************************
    // デバイスのバックボタンが押された
    //***********************************************
    public override bool OnPushBackButton()
	{
		// Returning false leaves the back press unhandled by this popup.
		if (!IsOpened())
		{
			return false;
		}

		switch (m_ePhase)
		{
			case ePhase.IDLE:
				break;

			default:
				// While a share request is under way the back press is not consumed.
				return false;
		}

        _CloseProc();

		return true;
	}

	//***********************************************
	//  SNS
	//***********************************************
	public void TapShareYes()
	{
		// Once set to REQ, m_ePhase stays there for the life of this popup, so later share taps do
		// nothing.
		if ( m_ePhase != ePhase.IDLE )
		{
			return ;
		}

		SoundUtil.PlaySE_PositiveButton();
		m_ePhase = ePhase.REQ;

        // The server report and the share call start in the same frame; the share does not wait
        // for the server result.
        StartCoroutine(ServerTownShare());

        sns.Share(string.Empty, string.Empty, string.Format("{0}/{1}", m_town_camera_path, m_texture_data_name));
	}

    #region シェア処理共通化
    /// <summary>
    /// 城でのシェア処理
    /// </summary>
    /// <returns></returns>
    IEnumerator ServerTownShare()
    {
        // Reports a share made from the town, then polls for completion once per frame.
        ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.Reqest(ServerManager.ServerSnsShare.ePlace.TOWN);
        // 終わるまで待つ
        while (!ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.IsFinished())
        {
            yield return null;
        }

        // 成功
        if (ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.isSuccess)
        {
            // 終了処理
            Close();

            // 反映処理
            ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.Reflection();

            // リワードがあったら表示
            if (ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.getReceiveData != null)
            {
                // Close and Reflection have already run by this point; a reward popup opens only
                // when the response carries receive data.
                PopupListManager.instance.Open<PopupCommonRewardRecieve>(ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.getReceiveData);
            }
        }
        // 失敗
        else
        {
            // エラー表示
            ServerErrorManager.Setup(
                ServerManagerSingleton<ServerManager.ServerSnsShare>.instance.GetErrorData(), 
                ServerErrorManager.eButtonType.YES_RETRY,
                delegate
                {
                    // Retry reruns the whole coroutine, which sends the request again and polls
                    // anew.
                    StartCoroutine(ServerTownShare());
                },
                null
                );
        }

    }
    #endregion
}
