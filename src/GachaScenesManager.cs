/*
 * Coordinates the gacha scene. Load caches gacha sounds, fetches gacha info from the server and,
 * on success, finishes loading and readies the top screen. Normal and tutorial draws send a track
 * number, apply the server result, store drawCharacters and bookmarkEffectTypes, then run the
 * caller's enumerator inside a blinder fade. A static instance set in Awake lets the screen
 * classes reach the backgrounds, sub-screens, draw results and the fading flag. m_fading lets only
 * one fade coroutine run at a time. Server failures open a retry dialog that re-enters the same
 * coroutine, and the class also drives the login-bonus open/close transitions and the back button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ガチャシーンの管理.
/// </summary>
public class GachaScenesManager : AbstractGachaManager
{
    /// <summary>
    /// 背景のタイプ.
    /// </summary>
    public enum eBackGroundType
    {
        BG_TOP,      // TOP.
        BG_EFFECT,   // 演出.
    }

    /// <summary>
    /// マスコットの状態.
    /// </summary>
    public enum eMascotState
    {
        IDEL,           // 待機.
        LOGIN_BONUS,    // 報酬受け取りボード.
        SELECT_REWARD,  // 報酬選択ボード.
    }

    /// <summary>
    /// しおりのエフェクトのタイプ
    /// </summary>
    public enum eBookmarkEffectType
    {
        BOOKMARK_SILVER = 0,
        BOOKMARK_GOLD = 1,
        BOOKMARK_RAINBOW = 2,
    }

    /// <summary>
    /// ガチャで降臨した武器の情報.
    /// </summary>
    public class DrawCharacter
    {
        public int weapon_id;                       // 武器ID.
        public bool red_star;                       // レアフラグ.
        public bool overlap;                        // 重複フラグ.
        public int kizuna_level_up_count;           // 絆レベルのアップ数.
        public int unit_level_limit_up_count;       // 上限解放レベルのアップ数.
        public int add_capsule_count;               // 付与した聖晶片の数.

        /// <summary>
        /// 武器データを返す.
        /// </summary>
        public GameClass.WeaponParams weaponData
        {
            get
            {
                // This is a linear search on every read and returns null when no cached user
                // weapon has this weapon_id.
                return Array.Find(ServerCache.cacheGameData.userWeapons, w => w.weapon_id == weapon_id);
            }
        }
    }

    /// <summary>
    /// Awake assigns this field, so it is null until then, and the last instance to wake replaces
    /// any earlier one.
    /// </summary>
    private static GachaScenesManager _instance;
    // Blinder.
    [SerializeField] private TownBlinderPanel m_blinder;
    // 背景（TOP）.
    [SerializeField] private GachaScenesBackGroundTop m_background_top;
    // 背景(演出).
    [SerializeField] private GachaScenesBackGroundEffect m_background_effect;
    // ガチャTOP.
    [SerializeField] private GachaScenesTop m_gacha_top;
    // ガチャ結果.
    [SerializeField] private GachaScenesResult m_gacha_result;
    // ガチャ重複結果.
    [SerializeField] private GachaScenesOverlap m_gacha_overlap;
    // ガチャ演出.
    [SerializeField] private GachaScenesEffect m_gacha_effect;

    // ガチャ情報.
    private ServerManager.GetGachaInfo.Result m_gacha_info_result;
    // ユーザへ送られるガチャ情報.
    private DrawCharacter[] m_draw_characters;
    // ブックマークのエフェクト.
    private eBookmarkEffectType[] m_bookmark_effect_types;
    // 聖晶石が足りませんPopupWindow.
    private PopupCommonWindow m_popup_gacha_not_shiori;
    // フェード演出中か.
    private bool m_fading;
    // 前回のガチャを回した時間.
    private int last_track_number;
    // シーン遷移開始したか
    private bool m_started_scene_change;

    /// <summary>
    /// このクラスのインスタンス.
    /// </summary>
    public static GachaScenesManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// 背景（TOP）のポインタを返す.
    /// </summary>
    public GachaScenesBackGroundTop backGroundTop
    {
        get
        {
            return m_background_top;
        }
    }

    /// <summary>
    /// 背景(演出)のポインタを返す.
    /// </summary>
    public GachaScenesBackGroundEffect backGroundEffect
    {
        get
        {
            return m_background_effect;
        }
    }

    /// <summary>
    /// ガチャTOPのポインタを返す.
    /// </summary>
    public GachaScenesTop gachaTop
    {
        get
        {
            return m_gacha_top;
        }
    }

    /// <summary>
    /// ガチャ結果のポインタを返す.
    /// </summary>
    public GachaScenesResult gachaResult
    {
        get
        {
            return m_gacha_result;
        }
    }

    /// <summary>
    /// ガチャ重複結果のポインタを返す.
    /// </summary>
    public GachaScenesOverlap gachaOverlap
    {
        get
        {
            return m_gacha_overlap;
        }
    }

    /// <summary>
    /// ガチャ演出のポインタを返す.
    /// </summary>
    public GachaScenesEffect gachaEffect
    {
        get
        {
            return m_gacha_effect;
        }
    }

    /// <summary>
    /// ガチャ情報を返す.
    /// </summary>
    public ServerManager.GetGachaInfo.Result gachaInfo
    {
        get
        {
            return m_gacha_info_result;
        }
    }

    /// <summary>
    /// フェードイン/フェードアウト中か.
    /// </summary>
    public bool fading
    {
        get
        {
            return m_fading;
        }
    }

    /// <summary>
    /// シーン遷移開始したか
    /// </summary>
    public bool sceneChange
    {
        get
        {
            return m_started_scene_change;
        }
    }

    /// <summary>
    /// ガチャで降臨したキャラクター.
    /// </summary>
    public DrawCharacter[] drawCharacters
    {
        get
        {
            // Before any draw, a new one-element array is built on every read and never stored, so
            // drawCharacters[0] is always readable.
            if (m_draw_characters != null) return m_draw_characters;
            else
            {
                DrawCharacter dc_ = new DrawCharacter()
                {
                    weapon_id = 56110,
                    red_star = false,
                    overlap = false,
                };
                // Callers that write into this fallback array lose their changes on the next read.
                return new DrawCharacter[] { dc_ };
            }

        }
        set
        {
            m_draw_characters = value;
        }
    }

    /// <summary>
    /// ブックマークのエフェクト.
    /// </summary>
    public eBookmarkEffectType[] bookmarkEffectTypes
    {
        get
        {
            if (m_bookmark_effect_types == null)
            {
                // A new array is returned on each read; its single element is the default 0, which
                // is BOOKMARK_SILVER.
                return new eBookmarkEffectType[1];
            }
            else
            {
                return m_bookmark_effect_types;
            }
        }
        set
        {
            m_bookmark_effect_types = value;
        }
    }

    // 初期化.
    
    private void Awake()
    {
        // This runs in Awake, so other components can reach the manager from their Start onward.
        _instance = this;
    }

    /// <summary>
    /// 開始.
    /// </summary>
	protected override void Start() 
    {
        // Start only forwards to the base class.
        base.Start();
	}
    
    /// <summary>
    /// インスタンス生成と読み込み開始.
    /// </summary>
    protected override void Load()
    {
        // OutGame起動が完了していなければ遷移しない.
        if (GlobalObject.Instance.isStandby == false)
        {
            // Without standby, neither the info request nor base.Load runs, so the scene stays
            // unloaded.
            return;
        }

        // ガチャのSEは生成しておかないと初回遅延のケースがあるため、生成しておく
        SoundUtil.SeClipCacheByCategory(SoundInfo.eSeCategoryId.SE_CATEGORY_GACHA);

        // The info coroutine runs alongside base.Load, and the overridden LoadWait holds back the
        // base wait until it succeeds.
        StartCoroutine(GetGachaInfo());

        base.Load();
	}

    /// <summary>
    /// 読み込み待ち.
    /// </summary>
    protected override void LoadWait()
    {
        // ガチャ情報を取得した後に基底の読み込み待ちを行う.
    }

    /// <summary>
    /// ガチャ情報を取得. 
    /// </summary>
    private IEnumerator GetGachaInfo()
    {
        // サーバーからガチャ情報を取得.
        ServerManager.GetGachaInfo.instance.AnimationType = ConnectingPanel.eType.OUT_SIDE;
        // The request is polled once per frame until IsFinished reports completion.
        ServerManager.GetGachaInfo.instance.Request(GlobalObject.Instance.user_guid);

        while (ServerManager.GetGachaInfo.instance.IsFinished() == false)
        {
            yield return null;
        }
        // The base load wait and gachaTop.Ready happen only on success, and in that order.
        if (ServerManager.GetGachaInfo.instance.isSuccess == true)
        {
            m_gacha_info_result = ServerManager.GetGachaInfo.instance.GetResult();
            // Both gacha entries are just logged; main_gacha.event_time_ids is used later by
            // DrawGachaOneCol.
            Debug.Log(m_gacha_info_result.main_gacha);
            Debug.Log(m_gacha_info_result.event_gacha);

            // 読み込み完了.
            base.LoadWait();

            // 初期化.
            gachaTop.Ready();
        }
        else
        {
            // Retry restarts this whole coroutine, sending a new request.
            ServerErrorManager.Setup(
                    ServerManager.GetGachaInfo.instance.GetErrorData(),
                    ServerErrorManager.eButtonType.RETRY,
                    delegate
                    {
                        StartCoroutine(GetGachaInfo());
                    },
                    null
                );
        }
    }

    /// <summary>
    /// 聖晶石ショップを開く.
    /// </summary>
    public void OpenPopupShioriShip()
    {
        // ショップが開かれていなければ.
        if (PopupListManager.instance.hasOpenedPopup<PopupOrbShop>() == false)
        {
            // 購入された時のイベント設定.
            PopupListManager.instance.Open<PopupOrbShop>(null, new EventDelegate(UpdateJewelCount));
        }
    }

    /// <summary>
    /// 所持聖晶石表示更新.
    /// </summary>
    private void UpdateJewelCount()
    {
        // 結果表示.
        gachaResult.UpdateJewelView();

        // 結果表示(重複).
        gachaOverlap.UpdateJewelView();
    }

    /// <summary>
    /// 足りないなら開く.
    /// </summary>
    public void OpenNotEnoughPopup()
    {
        // A second popup is not opened while any popup is open or while the stored reference still
        // tests true.
        if (!PopupListManager.instance.isOpen && m_popup_gacha_not_shiori == false)
        {
            // 聖晶石が足りません.
            m_popup_gacha_not_shiori = PopupListManager.instance.Open<PopupCommonWindow>(new PopupCommonWindow.CommonWindowParam(
                PopupCommonWindow.eButtonType.OK_CANCEL,
                StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupTitle"),
                StaticTextLoader.GetCommonTextByKey("GachaNotEnoughShioriPopupContents")
                ), null);

            // OKでショップを開く.
            m_popup_gacha_not_shiori.SetOkButtonEvent(new EventDelegate(OpenPopupShioriShip));
        }
    }

    // EventDelegateをコルーチン化する.
    private IEnumerator EventEcecute(EventDelegate _event)
    {
        // A null or invalid delegate ends the enumerator at once, so the fade around it still
        // completes.
        if (_event == null || _event.isValid == false)
        {
            yield break;
        }

        // The delegate runs when the enumerator is first advanced, which is inside
        // StartFadeAnimationCol after the screen has gone dark.
        yield return _event.Execute();
    }

    /// <summary>
    /// ガチャを引く.
    /// </summary>
    public void DrawGachaOne(EventDelegate _event, bool _retry = false)
    {
        // The EventDelegate overload wraps the delegate in an enumerator so both overloads share
        // one coroutine.
        StartCoroutine(DrawGachaOneCol(EventEcecute(_event), _retry));
    }
    public void DrawGachaOne(IEnumerator _event, bool _retry = false)
    {
        StartCoroutine(DrawGachaOneCol(_event, _retry));
    }
    /// <summary>
    /// When gachaInfo has not arrived yet, the coroutine ends without a request or any callback.
    /// </summary>
    private IEnumerator DrawGachaOneCol(IEnumerator _event, bool _retry)
    {
        // 情報を取得したか.
        if (gachaInfo != null)
        {
            // A fresh draw sends the server time in seconds, cast to int, and saves it. A retry
            // sends the saved value again, so a first call at second T and its retry both send T.
            int track_number = last_track_number = _retry ? last_track_number : (int)GlobalObject.Instance.GetServerTimeSec();

            // 通信中.
            ServerManager.DrawGachaScenes.instance.Request(GlobalObject.Instance.user_guid, m_gacha_info_result.main_gacha.event_time_ids, track_number);

            // The draw request is polled once per frame.
            while (ServerManager.DrawGachaScenes.instance.IsFinished() == false)
            {
                yield return null;
            }
            // On success the header is hidden and Reflection applies the result before
            // drawCharacters and bookmarkEffectTypes are read; GachaScenesEffect.Ready later reads
            // both arrays.
            if (ServerManager.DrawGachaScenes.instance.isSuccess == true)
            {
                // ヘッダーメニュー非表示.
                HeaderMenuController.instance.SetActive(false);
                
                // ガチャ結果を反映.
                ServerManager.DrawGachaScenes.instance.Reflection();

                // 回した結果を取得.
                drawCharacters = ServerManager.DrawGachaScenes.instance.GetDrawCharacter();
                // 回した武器のしおりのエフェクトを取得.
                bookmarkEffectTypes = ServerManager.DrawGachaScenes.instance.GetBookmarkEffectTypes();

                // フェードイン/フェードアウト
                yield return StartFadeAnimationCol(_event);
            }
            else
            {
                // The retry passes _retry true and the same enumerator object, so the track number
                // is reused.
                ServerErrorManager.Setup(
                        ServerManager.DrawGachaScenes.instance.GetErrorData(),
                        ServerErrorManager.eButtonType.RETRY,
                        delegate
                        {
                            // This goes through the public IEnumerator overload, which starts a
                            // new coroutine.
                            DrawGachaOne(_event, true);
                        },
                        null
                    );
            }
        }
    }

    /// <summary>
    /// ガチャTutorialを引く.
    /// </summary>
    public void DrawTutorialGacha(EventDelegate _event, bool _retry = false)
    {
        StartCoroutine(DrawTutorialGachaCol(EventEcecute(_event), _retry));
    }
    public void DrawTutorialGacha(IEnumerator _event, bool _retry = false)
    {
        StartCoroutine(DrawTutorialGachaCol(_event, _retry));
    }
    /// <summary>
    /// This follows the same flow as DrawGachaOneCol, but it also plays the button SE and requests
    /// the tutorial draw without event_time_ids.
    /// </summary>
    private IEnumerator DrawTutorialGachaCol(IEnumerator _event, bool _retry)
    {
        // 情報を取得したか.
        if (gachaInfo != null)
        {
            // The track number rule matches the normal draw: a fresh server-second value, or the
            // saved one on retry.
            int track_number = last_track_number = _retry ? last_track_number : (int)GlobalObject.Instance.GetServerTimeSec();

            // ボタンをタップしたSEを鳴らす
            SoundUtil.PlaySE_PositiveButton();

            // 通信中.
            ServerManager.DrawTutorialGacha.instance.Request(GlobalObject.Instance.user_guid, track_number);

            while (ServerManager.DrawTutorialGacha.instance.IsFinished() == false)
            {
                yield return null;
            }
            // The order is the same as in the normal draw: Reflection first, then the stored draw
            // results, then the fade.
            if (ServerManager.DrawTutorialGacha.instance.isSuccess == true)
            {
                // ヘッダーメニュー非表示.
                HeaderMenuController.instance.SetActive(false);

                // ガチャ結果を反映.
                ServerManager.DrawTutorialGacha.instance.Reflection();

                // 回した結果を取得.
                drawCharacters = ServerManager.DrawTutorialGacha.instance.GetDrawCharacter();
                // 回した武器のしおりのエフェクトを取得.
                bookmarkEffectTypes = ServerManager.DrawTutorialGacha.instance.GetBookmarkEffectTypes();

                // フェードイン/フェードアウト
                yield return StartFadeAnimationCol(_event);
            }
            else
            {
                ServerErrorManager.Setup(
                        ServerManager.DrawTutorialGacha.instance.GetErrorData(),
                        ServerErrorManager.eButtonType.RETRY,
                        delegate
                        {
                            // The retry re-enters with the saved track number and the same
                            // enumerator.
                            DrawTutorialGacha(_event, true);
                        },
                        null
                    );
            }
        }
    }

    /// <summary>
    /// フェードイン/フェードアウトを開始する
    /// </summary>
    /// <param name="_event">デリゲート</param>
    public void StartFadeAnimation(EventDelegate _event)
    {
        // The delegate is wrapped in EventEcecute so it runs while the screen is dark.
        StartCoroutine(StartFadeAnimationCol(EventEcecute(_event)));
    }
    public void StartFadeAnimation(IEnumerator _event)
    {
        StartCoroutine(StartFadeAnimationCol(_event));
    }
    private IEnumerator StartFadeAnimationCol(IEnumerator _event)
    {
        // フェードイン中.
        if (m_fading)
        {
            // A call made during a fade ends here, and its enumerator is never run.
            yield break;
        }
        // The flag is raised before the first yield, so a fade requested in the same frame is
        // rejected.
        m_fading = true;

        // 真っ暗にする
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_IN);
        // IsFade is first checked on the frame after PlayAnimation.
        yield return null;
        // After the fade-in ends, the caller's enumerator runs as a nested coroutine, and the
        // fade-out waits for it to finish.
        while (m_blinder.IsFade())
        {
            yield return null;
        }

        // 引数のデリゲート実行
        yield return _event;

        // 明るくする.
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_OUT);
        // The fade-out gets the same one-frame delay before polling.
        yield return null;
        while (m_blinder.IsFade())
        {
            yield return null;
        }

        // フェード中終了.
        m_fading = false;
    }

    /// <summary>
    /// 背景を変更する.
    /// </summary>
    public void ChangeBackGround(
            eBackGroundType _background_type
        )
    {
        // Both backgrounds are turned off first, so only the requested one ends up active; an
        // unlisted value leaves both hidden.
        m_background_top.gameObject.SetActive(false);
        m_background_effect.gameObject.SetActive(false);

        switch(_background_type)
        {
            case eBackGroundType.BG_TOP:
            {
                m_background_top.gameObject.SetActive(true);
                break;
            };
            case eBackGroundType.BG_EFFECT:
            {
                m_background_effect.gameObject.SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// ログインボーナスをクリック
    /// </summary>
    public void OnClcickLoginBonus()
    {
        // This starts a login-bonus fetch, which on success hides the top screen and opens the
        // board.
        StartCoroutine(GetLoginBonusDatas());
    }

    /// <summary>
    /// ログインボーナスのデータ、リスト情報を取得する(サーバー通信).
    /// </summary>
    private IEnumerator GetLoginBonusDatas()
    {
        // The login-bonus request is polled each frame.
        ServerManager.LoginBonusData.instance.Request(GlobalObject.Instance.user_guid);
        while (!ServerManager.LoginBonusData.instance.IsFinished())
        {
            yield return null;
        }
        // On success, Reflection applies the data before the top screen is hidden and the board
        // opens.
        if (ServerManager.LoginBonusData.instance.isSuccess)
        {
            ServerManager.LoginBonusData.instance.Reflection();
            LoginBonusObjManager(false);
            m_background_top.OpenLoginBonus();
        }
        else
        {
            // Retry restarts the fetch coroutine from the request.
            ServerErrorManager.Setup(
            ServerManager.LoginBonusData.instance.GetErrorData(),
                ServerErrorManager.eButtonType.RETRY,
                delegate
                {
                    StartCoroutine(GetLoginBonusDatas());
                },
                null
            );
        }
    }


    /// <summary>
    /// ログインボーナスの表示切り替え
    /// </summary>
    public void LoginBonusObjManager(bool is_active)
    {
        // false hides the top screen and footer and puts the mascot into reward selection; true
        // runs the fade-out close sequence.
        if (is_active == false)
        {


            // ガチャTOP非表示
            Common.GoSetActive(m_gacha_top.gameObject, is_active);
            // フッターメニュー非表示
            GlobalObject.Instance.SetUserFooterMenuActive(false);
            // The mascot is switched to SELECT_REWARD while the top object has just been
            // deactivated.
            m_gacha_top.EnableLoginBonus(GachaScenesManager.eMascotState.SELECT_REWARD);
        }
        else
        {
            // Closing runs as a coroutine and does not set m_fading.
            StartCoroutine(LoginBonusCloseEff());
        }
    }

    /// <summary>
    /// ログインボーナスを閉じてガチャTOPに戻る時の演出
    /// </summary>
    private IEnumerator LoginBonusCloseEff()
    {
        // This darkens the screen for the close sequence.
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_IN);
        while (m_blinder.IsFade())
        {
            yield return null;
        }

        // The screen stays dark for half a second before brightening.
        yield return new WaitForSeconds(0.5f);

        // 明るくする.
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_OUT);
        // The top screen is restored and re-readied during the fade-out, then the coroutine waits
        // for the fade to end.
        yield return null;

        // ガチャTOP表示
        Common.GoSetActive(m_gacha_top.gameObject, true);
        // フッターメニュー表示
        GlobalObject.Instance.SetUserFooterMenuActive(true);
        // The mascot is returned to idle once the top object is active again.
        m_gacha_top.EnableLoginBonus(GachaScenesManager.eMascotState.IDEL);
        m_gacha_top.Ready();  // ガチャトップを初期化しなおす。（結晶石表示とか）

        // The wait for the fade-out to end comes after the top screen is rebuilt.
        while (m_blinder.IsFade())
        {
            yield return null;
        }
    }

    /// <summary>
    /// シーン遷移を開始する旨を記録する
    /// </summary>
    public void SceneChangeNotification()
    {
        // This field is set only here; nothing in this class resets it.
        m_started_scene_change = true;
    }

    /// <summary>
    /// Androidの戻るボタンを押した時.
    /// </summary>
    /// <returns>無効にしたければfalse.</returns>
    public override bool OnPushBackButton()
    {
        // Each check returns false to ignore the button. Only an active top screen, outside any
        // fade and in STANDBY, goes to the world map and returns true.
        if (m_state != eState.STANDBY)
        {
            // 動いて無いなら動かない.
            return false;
        }
        // The shared BlinderPanel and this scene's own m_blinder are checked separately.
        if (BlinderPanel.instance != null && BlinderPanel.instance.IsFade())
        {
            // フェードイン中なら開かない.
            return false;
        }
        if (m_blinder != null && m_blinder.IsFade())
        {
            // ブラインダー演出中.
            return false;
        }
        // On the result, overlap or effect screens, the top object is inactive, so the button is
        // ignored.
        if (m_gacha_top != null && m_gacha_top.gameObject.activeSelf)
        {
            // TOP画ならワールドマップへ.
            BootLoader.SceneBoot(BootLoader.Scenes.WorldMap);
            return true;
        }
        return false;
    }
}
