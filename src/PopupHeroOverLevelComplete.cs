/*
 * Shows the selected unit's level cap raised by the growth item, with the current level on both
 * sides and the max before and after. The hero illustration, a voice controller and the power-up
 * sound are all set up during Load. Skip jumps the opening animation forward, and done closes.
 */
using UnityEngine;

/// <summary>
/// ヒーローパワーアップのレベルオーバー結果画面.
/// </summary>
public class PopupHeroOverLevelComplete : PopupController
{
    [SerializeField]
    private UILabel m_before_current_level;	    // 強化前現在レベル.
    [SerializeField]
    private UILabel m_before_max_level;		    // 強化前最大レベル.
    [SerializeField]
    private UILabel m_after_current_level;	    // 強化後現在レベル.
    [SerializeField]
    private UILabel m_after_max_level;	        // 強化後最大レベル.

    [SerializeField]
    private Transform m_hero_illust_attach;	    // ヒーローイラスト.

    private VoiceSoundController m_voice_sound_controller;

    protected override void Load()
    {
        base.Load();

        // ユニットデータ取得.
        GameClass.UserUnit unit = HeroPowerUpManager.instance.selectUnitData;
        // アイテムデータ取得.
        GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.RENDO_GROWTH);

        // レベル表示.
        m_before_current_level.text = unit.level.ToString();
        // The before cap is the current cap minus the item's effect size: level_max 80 with an
        // effect of 5 shows 75 before and 80 after.
        m_before_max_level.text     = (unit.level_max - StaticTextLoader.GetItemEffectViewSize(item.item_id)).ToString();
        m_after_current_level.text  = unit.level.ToString();
        m_after_max_level.text      = unit.level_max.ToString();

        // イラスト差分.
        UIHeroIllust illust = new UIHeroIllust(m_hero_illust_attach, unit.hasWeapons[0]);
        illust.Load();

        // ボイス.
        m_voice_sound_controller = gameObject.AddComponent<VoiceSoundController>();
        if (m_voice_sound_controller != null)
        {
            // The voice path pads the unit id to four digits, so unit 12 loads from
            // Sounds/VOICE/Unit/0012.
            m_voice_sound_controller.Init(unit.hasWeapons[0].weapon_id, "Sounds/VOICE/Unit/" + unit.unit_id.ToString("D4"));
        }

        // SEを鳴らす.
        SoundUtil.PlaySE(SoundInfo.eSeId.POWER_UP_WEAPON_LEVEL, false, 0.0f);
    }

    // 音声再生.
    public void PlayHeroVoice()
    {
        m_voice_sound_controller.PlayVoice(VoiceSoundController.VoiceId.GROW_SKILLUP, true);
    }

    //============================================.
    // ボタン操作.
    //============================================.
    // 画面を閉じる.
    public void OnClickDone()
    {
        // SE再生.
        SoundUtil.PlaySE_PositiveButton();

        Close();
    }

    // アニメーション飛ばす.
    public void OnClickSkip()
    {
        // 現在のステートを取得.
        AnimatorStateInfo state_info = animator.GetCurrentAnimatorStateInfo(0);

        // 再生中ならば、アニメーションを終盤まで進める.
        if (state_info.IsName("Open") && state_info.normalizedTime < 0.7f)
        {
            // Only moves forward: at normalized time 0.3 in the Open state it jumps to 0.7, and
            // past 0.7 or in any other state nothing changes.
            animator.Play("Open", 0, 0.7f);
        }
    }
}
