/*
 * Shows the result of the status-up. The selected unit's slots are refreshed from cached data, the
 * slot chosen earlier is highlighted, and the content panel shows whatever option that slot now
 * holds, read back from the unit data rather than from the earlier selection. Init does all three
 * and plays the power-up sound once loading finishes; the next button just closes, and the back
 * button is swallowed.
 */
using System;
using UnityEngine;

/// <summary>
/// ヒーローパワーアップ ステータスアップ結果画面.
/// </summary>
public class PopupHeroOptionComplete : PopupController
{
    [SerializeField]
    private GameObject m_content;		    // コンテンツ枠.
    [SerializeField]
    private GameObject m_select_option;     // 選択中のオプション.

    /// <summary>
    /// Skips Init while closing; the base result is ignored.
    /// </summary>
    protected override bool IsFinishLoad()
    {
        // 終了中は初期化しない.
        if (IsClosingPopup())
        {
            return false;
        }

        base.IsFinishLoad();

        Init();
        return true;
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    private void Init()
    {
        SetOptionActive();
        SetSelectActive();
        SetContentIcon();

        // SEを鳴らす.
        SoundUtil.PlaySE(SoundInfo.eSeId.POWER_UP_WEAPON_LEVEL, false, 0.0f);
    }

    /// <summary>
    /// オプションの表示.
    /// </summary>
    private void SetOptionActive()
    {
        // 右の一覧を全て非表示にして捜索.
        IconUnitOption[] options = m_select_option.GetComponentsInChildren<IconUnitOption>(true);
        foreach (IconUnitOption option in options)
        {
            option.gameObject.SetActive(false);
        }

        // ユニットデータを取得.
        GameClass.UserUnit unit = HeroPowerUpManager.instance.selectUnitData;
        for (int i = 0; i < unit.unit_option.Length; i++)
        {
            // Same slot matching as the selection screen: the last digit of each icon name is the
            // 1-based slot number.
            IconUnitOption option = Array.Find(options, data => int.Parse(data.gameObject.name[data.gameObject.name.Length - 1].ToString()) == i + 1);
            if(option == null)
            {
                continue;
            }

            GameClass.UnitOptionData option_data = Array.Find(ServerCache.cacheGameData.unitOptions, data => data.id == unit.unit_option[i]);
            if (option_data != null)
            {
                option.SetData(option_data);
            }
            option.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// アイコン設定　コンテント.
    /// </summary>
    private void SetContentIcon()
    {
        if (m_content == null)
        {
            return;
        }

        IconUnitOption content = m_content.GetComponent<IconUnitOption>();
        if (content == null)
        {
            return;
        }

        GameClass.UserUnit unit      = HeroPowerUpManager.instance.selectUnitData;
        UnitOptionId option_frame_id = HeroPowerUpManager.instance.selectFrameId;

        // The frame id is 1-based, so frame 2 reads unit_option[1]; if no cached option has that
        // id, content receives null.
        GameClass.UnitOptionData option_data = Array.Find(ServerCache.cacheGameData.unitOptions, op => op.id == unit.unit_option[(int)option_frame_id.GetOptionId() - 1]);

        content.SetData(option_data);
    }

    /// <summary>
    /// アクティブ設定　選択枠.
    /// </summary>
    private void SetSelectActive()
    {
        if (m_select_option == null)
        {
            return;
        }

        UnitOptionId option_frame_id = HeroPowerUpManager.instance.selectFrameId;

        UnitOptionId[] select_frames = m_select_option.GetComponentsInChildren<UnitOptionId>(true);
        // The stored frame came from the selection popup's hierarchy, so the matching frame here
        // is found by comparing option ids.
        UnitOptionId select_frame    = Array.Find(select_frames, data => data.GetOptionId() == option_frame_id.GetOptionId());

        if (select_frame == null)
        {
            return;
        }

        IconUnitOption option = select_frame.GetComponent<IconUnitOption>();

        if (option == null)
        {
            return;
        }

        option.SetActive_Select(true);
    }

    // 次の画面を開くとき.
    public void OnPressNextScene()
    {
        SoundUtil.PlaySE_PositiveButton();
        Close();
    }

    // 戻るボタンは無効.
    public override bool OnPushBackButton()
    {
        // Returning true consumes the back press without closing, so the result is left only
        // through the next button.
        return true;
    }
}
