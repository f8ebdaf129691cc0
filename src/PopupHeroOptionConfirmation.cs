/*
 * Confirms the option picked in PopupHeroOption before it is applied. Init shows the picked option
 * and the ring count before and after, and it enables next only when at least one ring is held. OK
 * sends the request at once when no option is picked, and otherwise hands over to
 * PopupHeroOptionWarning. Cancel and the back button reopen the selection screen.
 */
using UnityEngine;

/// <summary>
/// ヒーローパワーアップ ステータスアップの確認.
/// </summary>
public class PopupHeroOptionConfirmation : PopupController
{
    [SerializeField]
    private GameObject m_set_option;        // セットするオプション.
    [SerializeField]
    private UILabel m_label_ring_now;       // リング所持数現在値.
    [SerializeField]
    private UILabel m_label_ring_after;     // リング所持数変更値.
    [SerializeField]
    private BoxCollider m_next_button;      // 次へボタン.
    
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
        // コンテンツにオプションのデータをセットする.
        IconUnitOption content = m_set_option.GetComponent<IconUnitOption>();
        // If the content icon is missing, the ring labels and the next button are left as they
        // were.
        if (content == null)
        {
            return;
        }

        content.SetData(HeroPowerUpManager.instance.selectOptionData);

        // リング周りのデータをセットする.
        bool enough_ring = 0 < ServerCache.cacheUserData.ring;
        m_label_ring_now.text       = ServerCache.cacheUserData.ring.ToString();
        // With 3 rings the labels read 3 and 2 and next is enabled; with 0 the after label shows
        // the shortage text in the down color and next stays disabled.
        m_label_ring_after.text     = enough_ring ? (ServerCache.cacheUserData.ring - 1).ToString() : "不足";
        m_label_ring_after.color    = enough_ring ? OKUtility.COLOR_PARAM_NORMAL : OKUtility.COLOR_PARAM_DOWN;

        m_next_button.enabled = enough_ring;
        m_next_button.gameObject.SetActive(false);
        // Toggling the object makes its components run OnEnable again, so they pick up the
        // collider's new enabled state.
        m_next_button.gameObject.SetActive(true);
    }

    //-----------------------------------------
    // ボタン操作.
    //-----------------------------------------
    // 次の画面へ遷移.
    public void OnPressOK()
    {
        SoundUtil.PlaySE_PositiveButton();

        // 空の場合は解除なので、ここで処理する.
        // 外すだけならOKかどうか聞かない.
        if (HeroPowerUpManager.instance.selectOptionData == null)
        {
            HeroPowerUpManager.instance.RequestSetOption();
            Close();
            return;
        }
        
        // 確認画面を閉じる.
        Close(false, new EventDelegate(delegate()
            {
                // リング減少の注意画面を開く.
                PopupListManager.instance.Open<PopupHeroOptionWarning>();
            }));
    }

    // 選択画面へ戻る.
    public void OnPressCancel()
    {
        SoundUtil.PlaySE_NegativeButton();

        // 選択画面を戻す.
        Close(false, new EventDelegate(delegate ()
            {
                PopupListManager.instance.Open<PopupHeroOption>();
            }));
    }

    // 前の画面へ戻る.
    public override bool OnPushBackButton()
    {
        // Ignored until the popup is fully open; after that it behaves like cancel.
        if (!IsOpened())
        {
            return false;
        }

        OnPressCancel();
        return true;
    }
}
