/*
 * Drives the slot-picking step of the hero status-up flow. On load it shows only the option icons
 * the selected unit has slots for, and it keeps the done button off. Tapping an icon writes its
 * option data and frame id into HeroPowerUpManager, highlights it, copies it into the content
 * panel and enables done. Done closes this popup and opens PopupHeroOptionConfirmation from the
 * close callback, and that popup reads the same manager fields.
 */
using System;
using UnityEngine;

/// <summary>
/// ヒーローパワーアップ ステータスアップの選択画面.
/// </summary>
public class PopupHeroOption : PopupController
{
    [SerializeField]
    private GameObject m_content;		    // コンテンツ枠.
    [SerializeField]
    private GameObject m_select_option;	    // 選択中のオプション.
    [SerializeField]
    private BoxCollider m_button_done;      // 決定ボタン.

    private IconUnitOption m_select_unit_option;  // 選択されたオプション
    private UnitOptionId m_select_frame_id;  // 選択された枠ID

    /// <summary>
    /// Returns false while closing so Init does not run on a popup that is going away; the base
    /// result is discarded, and Init runs whenever this returns true.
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
        SetOptionActive(m_select_option, HeroPowerUpManager.instance.selectUnitData);
        m_button_done.enabled = false;
    }

    // オプションを押したとき.
    public void OnPressOption(GameObject _select_obj)
    {
        SoundUtil.PlaySE_PositiveButton();

        m_select_unit_option = _select_obj.GetComponent<IconUnitOption>();
        m_select_frame_id    = _select_obj.GetComponent<UnitOptionId>();
        
        // The manager fields are overwritten only when the tapped object carries the component, so
        // a missing one leaves the earlier selection in place.
        if (m_select_unit_option != null)
        {
            HeroPowerUpManager.instance.selectOptionData = m_select_unit_option.GetData();
        }
        if (m_select_frame_id != null)
        {
            HeroPowerUpManager.instance.selectFrameId = m_select_frame_id;
        }

        m_button_done.enabled = true;
        // Turning the object off and on again makes its components run OnDisable and OnEnable, so
        // anything that reads the collider's enabled state picks up the change.
        m_button_done.gameObject.SetActive(false);
        m_button_done.gameObject.SetActive(true);

        SetSelectActive();
        SetContentIcon();
    }

    // リスト選択を開くとき.
    public void OnPressOptionList()
    {
        SoundUtil.PlaySE_PositiveButton();
        // ステータスアップリスト一覧
        PopupListManager.instance.Open<PopupHeroOptionList>();
    }

    // 次の画面を開くとき.
    public void OnPressNextScene()
    {
        SoundUtil.PlaySE_PositiveButton();
        // 選択画面を閉じる.
        Close(false, new EventDelegate(delegate()
            {
                // 確認画面を開く.
                PopupListManager.instance.Open<PopupHeroOptionConfirmation>();
            }));
    }

    // 前の画面に戻るとき.
    public void OnPressBackScene()
    {
        SoundUtil.PlaySE_NegativeButton();
        Close();
    }

    /// <summary>
    /// オプションの表示.
    /// </summary>
    public static void SetOptionActive(GameObject _select_option, GameClass.UserUnit unit_data)
    {
        // オプションアイコンを全て非表示にして捜索.
        IconUnitOption[] options = _select_option.GetComponentsInChildren<IconUnitOption>(true);
        foreach (IconUnitOption option in options)
        {
            option.gameObject.SetActive(false);
        }

        // ユニットが持つオプションIDをループ回して再表示 
        for (int i = 0; i < unit_data.unit_option.Length; i++)
        {
            // Each icon's slot number is the last character of its GameObject name, which must be
            // one digit. Slot index i matches the icon whose name ends in i + 1, so with three
            // unit options the icons ending in 1, 2 and 3 are shown, and a slot with no matching
            // icon is skipped.
            IconUnitOption option = Array.Find(options, data => int.Parse(data.gameObject.name[data.gameObject.name.Length - 1].ToString()) == i + 1);
            if (option == null)
            {
                continue;
            }

            // ステータスアップオプションのデータを探してセットする.
            GameClass.UnitOptionData option_data = Array.Find(ServerCache.cacheGameData.unitOptions, data => data.id == unit_data.unit_option[i]);
            // An id not found in the cached option list leaves the icon's earlier data but still
            // shows the icon.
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

        if (m_select_unit_option == null)
        {
            return;
        }

        IconUnitOption content = m_content.GetComponent<IconUnitOption>();
        if (content == null)
        {
            return;
        }

        content.SetData(m_select_unit_option.GetData());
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

        // Clears the highlight on every icon, hidden ones included, then lights only the tapped
        // one, so at most one slot appears selected.
        IconUnitOption[] select_options = m_select_option.GetComponentsInChildren<IconUnitOption>(true);
        foreach (IconUnitOption select_option in select_options)
        {
            select_option.SetActive_Select(false);
        }

        m_select_unit_option.SetActive_Select(true);
    }
}
