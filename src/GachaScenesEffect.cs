/*
 * Runs the single-character gacha reveal. Ready loads the drawn weapon's battle unit and full-body
 * illustrations, picks an Animator state name and a bookmark sprite name, then waits. A downward
 * drag past the flick threshold starts the animation once. The skip button either jumps to the
 * "_Font" fanfare state, or, from a looping state, fades through the manager to the result or
 * overlap screen and unloads everything. Shared data comes from GachaScenesManager.instance
 * (drawCharacters, bookmarkEffectTypes, fading). Ready must run first, because the drag, skip and
 * end handlers use the fields it sets.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// シーンガチャの演出クラス.
/// </summary>
public class GachaScenesEffect : GMonoBehaviour
{
    /// <summary>
    /// SEのID.
    /// </summary>
    public enum SeId
    {
        /// <summary>
        /// Each value is cast directly to SoundInfo.eSeId in PlaySE, StopSE and AnimationSkipEvent,
        /// so every number here must equal the id in that sound table.
        /// </summary>
        START          = 56,     // スタート.
        INSERT         = 57,     // インサート.
        RISING         = 58,     // ライジング.
        RIPPLE         = 59,     // さざなみ.
        RIPPLES        = 60,     // さざなみ(轟).
        TWINCLE        = 61,     // トゥインクル.
        RED_STAR       = 62,     // レッドスター.
        GET_NORMAL     = 63,     // ゲットファンファーレNORMAL.
        GET_SR         = 64,     // ゲットファンファーレSR.
        GET_SSR        = 65,     // ゲットファンファーレSSR.
        GET_CAPSULE    = 66,     // ゲットファンファーレ聖晶石.
        DECIDE_RARITY  = 900,    // レアリティ確定.
        CHANGE_RED     = 901,    // レッドスター.
        APPEAR_CAPSULE = 902,    // 聖晶片登場.
    };

    // 止めるSEの配列.
    private readonly SeId[] StopSEArray = new SeId[]{
        SeId.START,     // スタート.
        SeId.INSERT,    // インサート.
        SeId.RISING,    // ライジング.
        SeId.RIPPLE,    // さざなみ.
        SeId.RIPPLES,   // さざなみ(轟).
        SeId.TWINCLE,   // トゥインクル.
        SeId.RED_STAR,  // レッドスター.
    };
    // 指をフリックさせる距離(ピクセル).
    private const float FLICK_MOVE_VALUE = -20.0f;

    // 武器出処.
    [SerializeField] private Transform m_battle_unit_attach;
    // 武器全身絵(彗星登場時).
    [SerializeField] private Transform m_illust_main_attach;
    // 武器全身絵(彗星拡大時).
    [SerializeField] private Transform m_illust_sub_attach;
    // 武器全身絵(レッドスター).
    [SerializeField] private Transform m_illust_red_attach;
    // しおり.
    [SerializeField] private UISprite m_bookmark_sprite;
    // 背景.
    [SerializeField] private Transform m_background;
    // スキップボタン.
    [SerializeField] private UIButton m_skip_button;
    // キャラクター名.
    [SerializeField] private UILabel m_character_name_label;

    // アニメーション名称.
    private string m_animation_name = string.Empty;
    // ブックマーク名称.
    private string m_bookmark_name = string.Empty;
    // Animator.
    private Animator m_animator;
    // バトルユニット.
    private UIBattleUnit m_battle_unit;
    // パーティ全身絵.
    private UIHeroIllust m_unit_illust;
    // パーティ全身絵(拡大時).
    private UIHeroIllust m_unit_illust_sub;
    // パーティー全身絵(レッドスター).
    private UIHeroIllust m_unit_illust_red;
    // スワイプ動作が確認できたか.
    private bool? m_flick = null;
    // 遷移が開始したか.
    private bool m_is_start_transition;

    /// <summary>
    /// 遷移が開始しているか.
    /// </summary>
    public bool isStartTransition
    {
        get
        {
            // Only OnClickSkip sets this, when it skips from a looping state; nothing in this
            // class clears it again.
            return m_is_start_transition;
        }
    }

    /// <summary>
    /// 指定されたSEを再生.
    /// </summary>
    /// <param name="id">再生するSEのID.</param>
    public void PlaySE(SeId id)
    {
        // The enum value is passed through a plain cast with no lookup, so adding a member here
        // needs a matching SoundInfo id.
        SoundUtil.PlaySE((SoundInfo.eSeId)id, false, 0f);
    }

    /// <summary>
    /// 指定されたSEを停止.
    /// </summary>
    /// <param name="id">停止するSEのID.</param>
    public void StopSE(SeId id)
    {
        // Passes 0f here, whereas the skip path stops its sounds with 0.5f.
        SoundUtil.StopSE((SoundInfo.eSeId)id, 0f);
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public void Ready()
    {
        // AnimationEndEvent deactivates this object, so Ready has to run again before each reveal.
        gameObject.SetActive(true);

        // The Animator is cached here for StartGachaAnimation and OnClickSkip; before Ready it is
        // null.
        m_animator = GetComponent<Animator>();

        // 背景を変更(エフェクト時).
        GachaScenesManager.instance.ChangeBackGround(GachaScenesManager.eBackGroundType.BG_EFFECT);
        // マジックはアクティブOFF.
        GachaScenesManager.instance.backGroundEffect.SetActive_MagicEffect(false);

        // 今回は1人固定.
        GachaScenesManager.DrawCharacter draw_character = GachaScenesManager.instance.drawCharacters[0];
        // weaponData is a fresh Array.Find over the cached user weapons on every read. The drawn
        // weapon must already be in that cache, which the manager's Reflection call provides
        // before it stores drawCharacters.
        GameClass.WeaponParams weaponData = draw_character.weaponData;

        // バトルユニット.
        m_battle_unit = new UIBattleUnit(m_battle_unit_attach, weaponData, null, false);
        // 赤星フラグをセット.
        m_battle_unit.ChangeRedStar(draw_character.red_star);
        // 読み込み.
        m_battle_unit.Load(true);
        // 表情を初期化.
        m_battle_unit.GetAnimationOverride().Init(null);

        // パーティ全身.
        m_unit_illust = new UIHeroIllust(m_illust_main_attach, weaponData.baseWeapon, false);
        // The main illustration is built from weaponData.baseWeapon, while the sub and red ones
        // below use weaponData itself; both of these start with red star off.
        m_unit_illust.ChangeRedStar(false);
        // Each illustration's bookmark is loaded right after construction, before the Animator can
        // show it.
        m_unit_illust.LoadBookMark();

        // パーティ全身.
        m_unit_illust_sub = new UIHeroIllust(m_illust_sub_attach, weaponData, false);
        // This zoomed copy needs its own instance, because Dispose unloads each illustration
        // separately.
        m_unit_illust_sub.ChangeRedStar(false);
        m_unit_illust_sub.LoadBookMark();

        // レア。
        if (m_illust_red_attach != null && draw_character.red_star)
        {
            // This illustration exists only when the attach point is assigned and the draw is red
            // star, so m_unit_illust_red stays null otherwise.
            m_unit_illust_red = new UIHeroIllust(m_illust_red_attach, weaponData, false);
            m_unit_illust_red.ChangeRedStar(true);
            m_unit_illust_red.LoadBookMark();
        }
        
        // キャラクター名称
        if (m_character_name_label != null)
        {
            // The name widget is built on the label's parent transform, not on the label itself.
            UIUnitName unit_name = new UIUnitName(m_character_name_label.transform.parent);
            unit_name.SetName(weaponData);
        }

        // アニメーションを探す.
        m_animation_name = FindAnimationName(draw_character, weaponData.rarity);
        // しおりのエフェクト名称を探す.
        m_bookmark_name = FindBookMarkColorName(GachaScenesManager.instance.bookmarkEffectTypes);

        // スキップボタンは非表示.
        m_skip_button.gameObject.SetActive(false);
        // フリックを確認できていない.
        m_flick = false;

        // BGM.
        GlobalObject.Instance.soundManager.PlayBGM(14, 0.1f, 1f);
    }

    /// <summary>
    /// 後処理.
    /// </summary>
    private void Dispose()
    {
        // 全てのSEを止める
        GlobalObject.Instance.soundManager.StopAllSE(0f);

        // ユニットを破棄.
        m_battle_unit.Unload();
        // パーティ全身絵を破棄.
        m_unit_illust.Unload();
        // パーティ全身絵(拡大時)を破棄.
        m_unit_illust_sub.Unload();
        // This null check mirrors the conditional creation in Ready.
        if (m_unit_illust_red != null)
        {
            m_unit_illust_red.Unload();
        }
    }

    /// <summary>
    /// 指が触れている間.
    /// </summary>
    /// <param name="gesture">DragGestureオブジェクト.</param>
    private void OnDrag(DragGesture gesture)
    {
        // The threshold is a single frame's DeltaMove.y, so -25 triggers and -15 does not. m_flick
        // is null before Ready, false after it, and true once triggered, so a reveal starts at
        // most once per Ready.
        if (gesture.DeltaMove.y < FLICK_MOVE_VALUE && m_flick.HasValue && m_flick.Value == false)
        {
            // Setting true before starting the animation makes later drag frames fail the check.
            m_flick = true;

            // 押された.
            StartGachaAnimation();
        }
    }

    /// <summary>
    /// ガチャアニメーションを再生.
    /// </summary>
    private void StartGachaAnimation()
    {
        // スキップボタンを表示.
        m_skip_button.gameObject.SetActive(true);
        // しおりを更新.
        m_bookmark_sprite.spriteName = m_bookmark_name;
        // Animator開始.
        m_animator.Play(m_animation_name);
    }

    /// <summary>
    /// 演出最後までみた時のイベント.
    /// </summary>
    private IEnumerator AnimationEndEvent()
    {
        // この演出を非表示.
        gameObject.SetActive(false);
        // The object is hidden first, and the unloading waits one frame.
        yield return null;

        // 後処理(メモリ開放).
        Dispose();
        // After Dispose, one more frame passes before the next screen is readied.
        yield return null;

        // 背景を切り替える.
        GachaScenesManager.DrawCharacter m_draw_character = GachaScenesManager.instance.drawCharacters[0];
        // Only drawCharacters[0] is read, matching the single character Ready loaded.
        if (m_draw_character.overlap)
        {
            // 重複背景.
            GachaScenesManager.instance.gachaOverlap.Ready();
        }
        else
        {
            // 獲得背景.
            GachaScenesManager.instance.gachaResult.Ready();
        }

        // Unit背景非表示.
        m_background.localPosition = new Vector3(-4.0f, 700.0f, 200.0f);
    }

    /// <summary>
    /// 演出途中でスキップボタンを押した時のイベント.
    /// </summary>
    private void AnimationSkipEvent()
    {
        // ゲットファンファーレを演出直後から再生.
        GetComponent<Animator>().Play(m_animation_name + "_Font", 0, 0);

        // Only the looping build-up sounds in StopSEArray are stopped; the fanfares and the
        // 900-range ids are left alone so the "_Font" state can play them.
        foreach (SeId se in StopSEArray)
        {
            SoundUtil.StopSE((SoundInfo.eSeId)se, 0.5f);
        }
    }

    // Clickイベント.
    public void OnClickSkip()
    {
        // フェードイン中はできない.
        if (GachaScenesManager.instance.fading)
        {
            // While the manager is fading, StartFadeAnimationCol would drop a second request
            // anyway, so the tap is ignored here.
            return;
        }

        // 対象アニメーション取得.
        AnimatorStateInfo anim_info = m_animator.GetCurrentAnimatorStateInfo(0);

        // A looping state is treated as the end of the reveal. AnimationEndEvent is handed over as
        // an unstarted enumerator, so it runs only while the screen is dark.
        if (anim_info.loop)
        {
            // アニメーションの一番最後.
            m_is_start_transition = true;
            GachaScenesManager.instance.StartFadeAnimation(AnimationEndEvent());
        }
        else if (
            anim_info.IsName(m_animation_name + "_Font") == false
            && anim_info.IsName(m_animation_name + "_ParamUp") == false
        )
        {
            // Skipping is allowed only outside "_Font" and "_ParamUp"; a tap during those states
            // does nothing.
            GachaScenesManager.instance.StartFadeAnimation(new EventDelegate(AnimationSkipEvent));
        }
    }

    // 降臨時のアニメーション名称を探す.
    private string FindAnimationName(GachaScenesManager.DrawCharacter _draw_character, int _rarity)
    {
        // Traced examples: rarity 3, no flags gives "Rare3". Rarity 4, overlap without red star
        // gives "Rare4_Capsule". Rarity 5 with red star and overlap gives "Rare5Red_Capsule", or
        // "Rare5Red" when the server check returns true.
        string anim_name = "Rare" + _rarity;

        if (_draw_character.red_star)
        {
            anim_name += "Red";
        }
        if (_draw_character.overlap)
        {
            if (_draw_character.red_star)
            {
                // For an overlapped red star, the capsule variant depends on this server-side
                // query for the weapon id.
                if (ServerManager.DrawGachaScenes.instance.IsNewRedStarHaveSameSeriesWeapon(_draw_character.weaponData.id) == false)
                {
                    anim_name += "_Capsule";
                }
            }
            else
            {
                anim_name += "_Capsule";
            }
        }

        return anim_name;
    }

    // しおりのエフェクト名称を取得.
    private string FindBookMarkColorName(GachaScenesManager.eBookmarkEffectType[] _bookmark_effect_types)
    {
        // Only the first element is used. An empty array falls back to silver, and the manager's
        // getter returns a one-element array of 0 (silver) when nothing is set.
        GachaScenesManager.eBookmarkEffectType bookmark_effect_type = 0 < _bookmark_effect_types.Length ? _bookmark_effect_types[0] : GachaScenesManager.eBookmarkEffectType.BOOKMARK_SILVER;

        switch (bookmark_effect_type)
        {
            case GachaScenesManager.eBookmarkEffectType.BOOKMARK_SILVER:
                {
                    return "Object_BookMark_Silver";
                };
            case GachaScenesManager.eBookmarkEffectType.BOOKMARK_GOLD:
                {
                    return "Object_BookMark_Gold";
                };
            case GachaScenesManager.eBookmarkEffectType.BOOKMARK_RAINBOW:
                {
                    return "Object_BookMark_Rainbow";
                };
        }

        // This covers any value outside the three named cases, such as an integer cast to the
        // enum.
        return "Object_BookMark_Silver";
    }
}
