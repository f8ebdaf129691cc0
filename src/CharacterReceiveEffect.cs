/*
 * Plays the character receive presentation. Ready loads the battle unit, illustrations, name and
 * bookmark color, then starts an animator state chosen by rarity and overlap. Through the
 * manager's fade, the skip button either jumps a running presentation to its _Font state or, once
 * a looping state is reached, ends it. AnimationEndEvent then unloads everything and hands over to
 * the overlap or result screen.
 */
using UnityEngine;
using System.Collections;
using GameClass;

public class CharacterReceiveEffect : GMonoBehaviour
{
    private const float FLICK_MOVE_VALUE = -20.0f;

    [SerializeField] private Transform m_battle_unit_attach = null;
    [SerializeField] private Transform m_illust_main_attach = null;
    [SerializeField] private Transform m_illust_sub_attach = null;

    [SerializeField] private UISprite m_bookmark_sprite = null;
    [SerializeField] private Transform m_background = null;
    [SerializeField] private UIButton m_skip_button = null;
    [SerializeField] private UILabel m_character_name_label = null;

    private Animator m_animator;

    private UIBattleUnit m_battle_unit;

    private UIHeroIllust m_unit_illust;    //タップで表示されるキャラのイラスト

    private UIHeroIllust m_unit_illust_sub; //通常のイラスト 背景に表示される

    private UIHeroIllust m_unit_illust_red;

    private bool m_is_start_transition = false;

    private string m_animation_name = string.Empty;
    private string m_bookmark_name = string.Empty;

    public bool isStartTransition {
        get { return m_is_start_transition; }
    }

    /// <summary>
    /// Sound effects faded out over half a second when the presentation is skipped.
    /// </summary>
    private readonly GachaScenesEffect.SeId[] StopSEArray = new GachaScenesEffect.SeId[]
    {
        GachaScenesEffect.SeId.START          ,
        GachaScenesEffect.SeId.INSERT         ,
        GachaScenesEffect.SeId.RISING         ,
        GachaScenesEffect.SeId.RIPPLE         ,
        GachaScenesEffect.SeId.RIPPLES        ,
        GachaScenesEffect.SeId.TWINCLE        ,
        GachaScenesEffect.SeId.RED_STAR        
    };

    /// <summary>
    /// The cast goes by numeric value, so each SeId must share its number with the matching
    /// SoundInfo.eSeId; StopSE relies on the same.
    /// </summary>
    public void PlaySE(GachaScenesEffect.SeId id)
    {
        SoundUtil.PlaySE((SoundInfo.eSeId)id, false, 0f);
    }

    public void StopSE(GachaScenesEffect.SeId id)
    {
        SoundUtil.StopSE((SoundInfo.eSeId)id, 0f);
    }

    public void Ready()
    {
        base.gameObject.SetActive(true);

        m_animator = GetComponent<Animator>();

        WeaponParams weapon_data = CharacterReceiveManager.instance.receiveCharacter.weaponData;

        // バトルアニメーションの読み込み
        m_battle_unit = new UIBattleUnit(m_battle_unit_attach, _weapon: weapon_data);
        m_battle_unit.Load(true);
        m_battle_unit.GetAnimationOverride().Init(null);

        //キャラクターイラストの読み込みはデータ選別に
        m_unit_illust = new UIHeroIllust(m_illust_main_attach, _weapon: weapon_data.baseWeapon);
        m_unit_illust.ChangeRedStar(false);
        m_unit_illust.LoadBookMark();

        m_unit_illust_sub = new UIHeroIllust(m_illust_sub_attach, _weapon: weapon_data);
        m_unit_illust_sub.ChangeRedStar(false);
        m_unit_illust_sub.LoadBookMark();

        if (m_character_name_label)
        {
            UIUnitName ue = new UIUnitName(m_character_name_label.transform.parent);
            ue.SetName(weapon_data);
        }

        // Both names must be computed before StartGachaAnimation, which applies them.
        m_animation_name = FindAnimationName(CharacterReceiveManager.instance.receiveCharacter, weapon_data.rarity);
        m_bookmark_name = FindBookMarkColorName();

        m_skip_button.gameObject.SetActive(false);

        //サウンド再生
        GlobalObject.Instance.soundManager.PlayBGM(14, 0.1f, 1f);

        // ヘッダ非表示
        HeaderMenuController.instance.SetActive(false);

        StartGachaAnimation();
    }

    private void Dispose()
    {
        GlobalObject.Instance.soundManager.StopAllSE(0f);
        m_battle_unit.Unload();
        m_unit_illust.Unload();
        m_unit_illust_sub.Unload();

        if (m_unit_illust_red != null)
        {
            m_unit_illust_red.Unload();
        }
    }

    private void StartGachaAnimation()
    {
        m_skip_button.gameObject.SetActive(true);
        //演出開始
        m_bookmark_sprite.spriteName = m_bookmark_name;

        m_animator.Play(m_animation_name);
    }

    /// <summary>
    /// Runs as a nested step of the manager's fade coroutine, so deactivating this object first
    /// does not stop it; the frame waits separate hiding, unloading and readying the next screen
    /// while the screen is blinded.
    /// </summary>
    private IEnumerator AnimationEndEvent()
    {
        base.gameObject.SetActive(false);
        yield return null;

        Dispose();
        yield return null;

        //もし被りだったら
        if (CharacterReceiveManager.instance.receiveCharacter.overlap)
        {
            CharacterReceiveManager.instance.charaReceiveOverlap.Ready();
        }
        else
        {
            CharacterReceiveManager.instance.charaReceiveResult.Ready();
        }

        m_background.localPosition = new Vector3(-4.0f, 700.0f, 200.0f);
    }

    private void AnimationSkipEvent()
    {
        // Jumps to the _Font variant of the current presentation at its start; for example,
        // Rare4_Capsule becomes Rare4_Capsule_Font.
        GetComponent<Animator>().Play(m_animation_name + "_Font", 0, 0);

        // 演出中のSEをフェードアウトで停止する
        foreach (var item in StopSEArray)
        {
            SoundUtil.StopSE((SoundInfo.eSeId)item, 0.5f);
        }
    }

    public void OnClickSkip()
    {
        // フェード中は多重入力不可
        if (CharacterReceiveManager.instance.fading)
        {
            return;
        }

        // Three outcomes: a looping state ends the presentation, a non-looping state other than
        // _Font or _ParamUp skips to _Font, and a click during _Font or _ParamUp does nothing.
        var state_info = m_animator.GetCurrentAnimatorStateInfo(0);

        //もしループ状態だったらこの中は実行する必要はないのでパスする
        if (state_info.loop)
        {
            //演出終了時の遷移
            m_is_start_transition = true;
            CharacterReceiveManager.instance.StartFadeAnimation(AnimationEndEvent());
        }
        else if (!state_info.IsName(m_animation_name + "_Font")
                && !state_info.IsName(m_animation_name + "_ParamUp")) //もし追加で演出が入ってほしくないアニメだったらこのままスキップ
        {
            CharacterReceiveManager.instance.StartFadeAnimation(new EventDelegate(AnimationSkipEvent));
        }
    }

    //演出のアニメーション名
    private string FindAnimationName(ReceiveCharacter _draw_character, int _rarity)
    {
        // Example: rarity 4 gives Rare4, or Rare4_Capsule when overlap is set.
        string name = "Rare" + _rarity;

        //もし被りだったら
        if (_draw_character.overlap)
        {
            name += "_Capsule";
        }

        return name;
    }

    //ブックマークの色を変えるため
    string FindBookMarkColorName()
    {
        //ブックマークの色を変更
        int raritygacha = CharacterReceiveManager.instance.receiveCharacter.weaponData.rarity;

        // Rarities 0 to 2 and any unlisted value give silver, 3 gives gold and 4 gives rainbow.
        switch (raritygacha)
        {
            case 0:
            case 1:
            case 2:
                return "Object_BookMark_Silver";

            case 3:
                return "Object_BookMark_Gold";

            case 4:
                return "Object_BookMark_Rainbow";
        }

        return "Object_BookMark_Silver";
    }
}
