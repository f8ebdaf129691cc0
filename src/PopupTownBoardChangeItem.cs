/*
 * Confirms swapping one lottery item on the exchange board for a new one, paid for in jewels. Init
 * stores the board and the item number. When loading is polled, the labels show the jewels held
 * and the cost, and Update keeps the held count current. TapOK checks the balance and then starts
 * a coroutine that sends the request and polls it each frame. On success the board replaces the
 * item locally and the popup closes, while m_server_access blocks a second request.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 依頼板抽選アイテムを一つ交換するアイテム差し替え確認ポップアップコントローラ.
/// </summary>
public class PopupTownBoardChangeItem : PopupController
{
    // ////////////////////////////////////////////////////////////
    // public - プレハブパス定数

    /// <summary>
    /// アイテム差し替え確認ポップアップのプレハブパス.
    /// </summary>
    public const string PREFAB_PATH = "Popup/PopupTownBoardChangeItem";

    // ////////////////////////////////////////////////////////////
    // private - インスペクタ参照

    [SerializeField]
    UIButton m_button_yes;

    [SerializeField]
    UIButton m_button_no;
    
    [SerializeField]
    UILabel m_label_have_funditem_num;

    [SerializeField]
    UILabel m_label_use_funditem_num;

    // ////////////////////////////////////////////////////////////
    // private - インナーメンバ

    /// <summary>
    /// 自身が交換対象として選択した抽選アイテムの番号.
    /// </summary>
    int m_orb_num;

    /// <summary>
    /// サーバアクセスフラグ
    /// </summary>
    bool m_server_access;

    /// <summary>
    /// 依頼板.
    /// </summary>
    ExchangeBoard m_exchange_board;

    /// <summary>
    /// Last jewel count written to the held label; Update compares the cache against it and
    /// rewrites the label only when the value changes.
    /// </summary>
    int m_cache_jewel_num;

    // ////////////////////////////////////////////////////////////
    // public - プロパティ

    /// <summary>
    /// 自身が交換対象として選択した抽選アイテムの番号を参照します.
    /// </summary>
    public int order_num
    {
        get { return m_orb_num; }
    }

    /// <summary>
    /// ポップアップの初期化を行います.
    /// </summary>
    /// <param name="_order_num">Order number of target exchange item.</param>
    /// <param name="_exchange_board">ExchangeBoard instance.</param>
    public void Init(ExchangeBoard _exchange_board, int _order_num)
    {
        m_exchange_board = _exchange_board;
        // Both values must be set before TapOK, because the request sends m_orb_num and the
        // success path calls ReplaceItem on m_exchange_board.
        m_orb_num = _order_num;
    }

    // ////////////////////////////////////////////////////////////
    // private - 実装

    /// <summary>
    /// ロード完了をポーリングします.
    /// </summary>
    /// <returns>ロードが完了していればTrue.</returns>
    protected override bool IsFinishLoad()
    {
        bool is_load = base.IsFinishLoad();

        // The "have" label shows the cached jewel count and the "use" label shows
        // exchange_update_item_count, the cost TapOK checks against. The base result is not used,
        // so this returns true once the labels are filled.
        m_cache_jewel_num = ServerCache.cacheUserData.jewel;
        m_label_have_funditem_num.text = m_cache_jewel_num.ToString();
        m_label_use_funditem_num.text = GlobalObject.Instance.serverTownUserChache.user_town.exchange_update_item_count.ToString();

        return true;
    }

    /// <summary>
    /// 毎フレーム呼び出される更新関数
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (m_cache_jewel_num != ServerCache.cacheUserData.jewel)
        {
            m_cache_jewel_num = ServerCache.cacheUserData.jewel;

            if (m_label_have_funditem_num != null)
            {
                m_label_have_funditem_num.text = m_cache_jewel_num.ToString();
            }
        }
    }

    /// <summary>
    /// Noボタンが押された時のコールバック関数.
    /// </summary>
    public void TapCancel()
    {
        SoundUtil.PlaySE_NegativeButton();

        Close(false);
    }

    /// <summary>
    /// Yesボタンが押された時のコールバック関数.
    /// </summary>
    public void TapOK()
    {
        SoundUtil.PlaySE_PositiveButton();

        // The balance is checked before the in-flight guard, so a short balance always opens the
        // not-enough popup; for example, 3 jewels against a cost of 5 stops here with no request.
        if (ServerCache.cacheUserData.jewel < GlobalObject.Instance.serverTownUserChache.user_town.exchange_update_item_count)
        {
            TownManager.instance.OpenNotEnoughPopup();
            return;
        }

        // Taps are ignored while a request runs; the flag is set in _StartChangeItemFund and
        // cleared only by okFunc.
        if (m_server_access == true)
        {
            return;
        }

        _StartChangeItemFund ();
    }

    /// <summary>
    /// 指定した抽選アイテムを依頼板から除外、新規アイテムへの置き換えのサーバアクセスを開始します.
    /// </summary>
    private void _StartChangeItemFund ()
    {
        m_server_access = true;
        StartCoroutine(_GetExchangeItemUseFundItem ());
    }

    /// <summary>
    /// 指定した抽選アイテムを依頼板から除外、新規アイテムへの置き換えのサーバアクセスを実行するコルーチンメソッド.
    /// </summary>
    private IEnumerator _GetExchangeItemUseFundItem ()
    {
        ServerConnectController connect_ctrl = ServerManager.GetExchangeItemUseFundItem.instance.Request(GlobalObject.Instance.user_guid, m_orb_num);
        connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.RETRY;
        connect_ctrl.okFunc = () =>
        {
            // 失敗
            m_server_access = false;
        };
        // Retry goes through _StartChangeItemFund, which sets the flag again and starts a fresh
        // request and coroutine.
        connect_ctrl.retryFunc = () =>
        {
            // リトライ押下時
            _StartChangeItemFund ();
        };
        // Polls the controller once per frame until it ends. Only a successful end replaces the
        // item, closes the popup and releases the controller; a failed end is handled through
        // okFunc and retryFunc.
        while ( connect_ctrl.isEnd == false )
        {
            connect_ctrl.Update();

            if ( connect_ctrl.isEndSuccess == true )
            {
                // データ更新
                m_exchange_board.ReplaceItem(m_orb_num);

                Close(false);
                ServerConnectControllerUtil.ReleaseSafe (connect_ctrl);
                yield break;
            }

            yield return null;
        }
    }
}
