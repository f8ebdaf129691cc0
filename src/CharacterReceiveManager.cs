/*
 * Coordinates the character receive scene. A static SetData stores the return scene and a copy of
 * the received character before the scene runs. Awake publishes the instance, and Load readies the
 * effect once the global object is on standby. Other components read the shared state through
 * instance and route screen changes through StartFadeAnimation, which blinds the screen, runs the
 * given step, unblinds, and refuses a new request while one is in progress.
 */
using UnityEngine;
using System.Collections;
using GameClass;
using System.Collections.Generic;

public class CharacterReceiveManager : AbstractGachaManager
{
    public enum eBackGroundType
    {
        BG_TOP,
        BG_EFFECT,
    }

    public enum eBookmarkEffectType
    {
        BOOKMARK_SILVER,
        BOOKMARK_GOLD,
        BOOKMARK_RAINBOW,
    }

    /// <summary>
    /// Static so SetData can fill them without an instance; the instance properties read them back.
    /// </summary>
    static private BootLoader.Scenes m_return_scene;
    static private ReceiveCharacter m_receive_character;

    [SerializeField] private TownBlinderPanel m_blinder               = null;
    [SerializeField] private CharacterReceiveBackGroundEffect m_background_effect = null;
    [SerializeField] private CharacterReceiveResult m_chara_receive_result     = null;
    [SerializeField] private CharacterReceiveOverlap m_chara_receive_overlap    = null;
    [SerializeField] private CharacterReceiveEffect m_chara_receive_effect     = null;

    private static CharacterReceiveManager _instance = null;
    private bool m_fading;
    public static CharacterReceiveManager instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 受け取り演出のデータを設定
    /// </summary>
    /// <param name="_scene">戻るシーン</param>
    /// <param name="_chara_data">結果で表示するキャラデータ</param>
    public static void SetData(BootLoader.Scenes _scene, ReceiveCharacter _chara_data)
    {
        m_return_scene = _scene;

        // Copies five fields into a fresh object rather than keeping the caller's reference.
        m_receive_character = new ReceiveCharacter();
        m_receive_character.weapon_id = _chara_data.weapon_id;
        m_receive_character.overlap = _chara_data.overlap;
        m_receive_character.unit_lv_limit_up_count = _chara_data.unit_lv_limit_up_count;
        m_receive_character.kizuna_lv_up_count = _chara_data.kizuna_lv_up_count;
        m_receive_character.add_capsule_count = _chara_data.add_capsule_count;
    }

    public CharacterReceiveBackGroundEffect backGroundEffect
    {
        get { return m_background_effect; }
    }

    public CharacterReceiveResult charaReceiveResult
    {
        get { return m_chara_receive_result; }
    }

    public CharacterReceiveOverlap charaReceiveOverlap
    {
        get
        {
            return m_chara_receive_overlap;
        }
    }

    public CharacterReceiveEffect charaReceiveEffect
    {
        get { return m_chara_receive_effect; }
    }

    public bool fading
    {
        get
        {
            return m_fading;
        }
    }

    public ReceiveCharacter receiveCharacter
    {
        get
        {
            //テスト用
            if (m_receive_character != null)
            {
                return m_receive_character;
            }

            m_receive_character = new ReceiveCharacter();
            m_receive_character.weapon_id = 56110;
            m_receive_character.overlap = true;
            return m_receive_character;
        }
        set
        {
            m_receive_character = value;
        }
    }

    public BootLoader.Scenes returnScene
    {
        get { return m_return_scene; }
    }

    void Awake()
    {
        // Sets the static instance that the effect and other components reach through
        // CharacterReceiveManager.instance.
        _instance = this;
    }

    protected override void Start()
    {
        base.Start();

        // ヘッダ非表示
        HeaderMenuController.instance.SetActive(false);
    }

    protected override void Load()
    {
        // Nothing loads until the global object reports standby; after that, gacha sound effects
        // are cached before base.Load and before the effect's Ready, which starts playback.
        if (!GlobalObject.Instance.isStandby)
        {
            return;
        }

        // このシーンで鳴る効果音だけをキャッシュ
        SoundUtil.SeClipCacheByCategory(SoundInfo.eSeCategoryId.SE_CATEGORY_GACHA);

        base.Load();

        m_chara_receive_effect.Ready();
    }

    protected override void LoadWait()
    {
        // Marks loading complete at once without waiting on anything.
        isLoaded = true;
        m_state = eState.STANDBY;
    }
    /// <summary>
    /// イベント実行するコルーチン
    /// </summary>
    /// <param name="_event"></param>
    /// <returns></returns>
    private IEnumerator EventEcecute(EventDelegate _event)
    {
        // A null or invalid delegate ends this coroutine without running anything, so the fade
        // still completes around an empty step.
        if (_event == null || !_event.isValid)
        {
            yield break;
        }
        yield return _event.Execute();
    }
    public void StartFadeAnimation( EventDelegate _event )
    {
        // The wrapping coroutine is created here but runs only when StartFadeAnimationCol yields
        // it after the fade-in.
        StartCoroutine(StartFadeAnimationCol( EventEcecute(_event)) );
    }
    public void StartFadeAnimation(IEnumerator _event)
    {
        StartCoroutine(StartFadeAnimationCol(_event));
    }
    public IEnumerator StartFadeAnimationCol(IEnumerator _event)
    {
        // StartCoroutine runs this body synchronously up to the first yield, so m_fading is set
        // within the same call; a second request, even in the same frame, is dropped rather than
        // queued.
        if( m_fading )
        {
            yield break;
        }

        m_fading = true;

        // フェードイン
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_IN);
        yield return null;
        while (m_blinder.IsFade())
        {
            yield return null;
        }

        // Yielding the IEnumerator runs it to completion as a nested coroutine before the fade-out
        // starts.
        yield return _event;

        // ブラインド解除
        m_blinder.PlayAnimation(TownBlinderPanel.eBlindType.FADE_OUT);
        yield return null;
        while (m_blinder.IsFade())
        {
            yield return null;
        }

        m_fading = false;
    }

    public override bool OnPushBackButton()
    {
        // trueでガチャ終了。falseで戻る動作禁止
        return false;
    }
}
