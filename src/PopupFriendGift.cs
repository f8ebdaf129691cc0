/*
 * Shows the presents gathered from followed users, read from the cached follow present data, and
 * claims them from the server. Load fills the last follower's name, rank and unit icon, the
 * received count and one cloned row per reward item. OK and the back button both start the same
 * receive coroutine, and the state field keeps a second request from starting while one is
 * pending. On success the cache entry is cleared and the receive popup opens; on failure the state
 * returns to idle and an error dialog offers a retry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameClass;

/// <summary>
/// フォローしてるユーザから受け取ったプレゼントポップアップ
/// </summary>
public class PopupFriendGift : PopupController
{

    /// <summary>
    /// ポップアップの状態
    /// </summary>
    private enum ePopState
    {
        IDEL,
        REQ,
    }
    /// <summary>
    /// IDEL accepts input; REQ is set when a request starts and goes back to IDEL only when the
    /// request fails.
    /// </summary>
    private ePopState m_pop_state;


    [SerializeField]
    private GameObject m_item_obj;
    [SerializeField]
    private UIGrid m_grid;

    [SerializeField]
    private UILabel m_last_follow_user_name;
    [SerializeField]
    private UILabel m_last_follow_user_rank;
    [SerializeField]
    private Transform m_last_follow_unit_icon;
    [SerializeField]
    private UILabel m_present_count;

    protected override void	Load()
    {
        base.Load();

        m_last_follow_user_name.text = ServerCache.cacheGameData.follow_presents.follow_user_name;
        m_last_follow_user_rank.text = ServerCache.cacheGameData.follow_presents.follow_user_rank.ToString();

        // Old icons are destroyed so that loading again does not stack a second unit icon.
        NGUITools.DestroyChildren(m_last_follow_unit_icon);
        IconUnit unit = IconUnit.Create(m_last_follow_unit_icon, "IconUnit");
        OKUtility.SetLayerRecursive(unit.gameObject, m_last_follow_unit_icon.gameObject.layer);
        unit.SetData(ServerCache.cacheGameData.follow_presents.follow_user_unit);

        // The #,0 format adds group separators, so 12345 becomes 12,345 under a culture that uses
        // commas.
        m_present_count.text = string.Format(StaticTextLoader.GetCommonTextByKey("FollowPresentNum"), ServerCache.cacheGameData.follow_presents.recieve_count.ToString("#,0"));
        foreach (var reward_item in ServerCache.cacheGameData.follow_presents.reward_items)
        {
            GameObject item = Common.GoCreate(m_grid.gameObject, m_item_obj);

            string item_count_text = string.Format(StaticTextLoader.GetCommonTextByKey("FollowPresentCount"), reward_item.count.ToString("#,0"));
            Common.GoSetLabelText(Common.GoFindChild(item, "CountTitleText"), item_count_text);

            ItemInfo.ItemData item_info = ServerCache.cacheGameData.itemInfo.Find(reward_item.id);
            // Reward ids missing from the item table still get a row with its count text, but no
            // icon or tap handler.
            if (item_info != null)
            {
                Transform attach = Common.GoFindChild(item, "ItemAttach").transform;
                IconItem icon_item = IconItem.Create(attach, "ItemIcon");
                icon_item.SetData(item_info);

                EventDelegate onclick_delegate = new EventDelegate(() =>
                {
                    if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(this)) { return; }
                    SoundUtil.PlaySE_PositiveButton();
                    PopupListManager.instance.Open<PopupItemInfo>(icon_item.itemData);
                });

                //プレゼント画面からのアイテム長押しでアイテム情報の表示
                icon_item.SetLongPress(onclick_delegate);

                //プレゼント画面のアイテムタップでアイテム情報の表示
                icon_item.SetButtonEvent(onclick_delegate);
            }
            Common.GoSetActive(item, true);
        }
    }

    /// <summary>
    /// OKボタン
    /// </summary>
    public void OnClickOk()
    {
        if (m_pop_state != ePopState.IDEL) { return; }
        m_pop_state = ePopState.REQ;

        SoundUtil.PlaySE_PositiveButton();

        StartCoroutine(ServerReciveFollowPresent());
    }

    IEnumerator ServerReciveFollowPresent()
    {
        // Polls once per frame until the request finishes; the popup stays in REQ meanwhile, so OK
        // and back are ignored.
        ServerManager.ReceiveFollowPresent.instance.Request(GlobalObject.Instance.user_guid);
        while (!ServerManager.ReceiveFollowPresent.instance.IsFinished())
        {
            yield return null;
        }

        if (ServerManager.ReceiveFollowPresent.instance.isSuccess)
        {
            ServerManager.ReceiveFollowPresent.instance.Reflection();

            //プレゼント受け取りで状態をカラにしとく
            ServerCache.cacheGameData.follow_presents = null;

            // The overflow sale value from the response becomes the argument that
            // PopupFriendGiftRecieve casts to int.
            PopupListManager.instance.Open<PopupFriendGiftRecieve>(ServerManager.ReceiveFollowPresent.instance.GetOverFlowSaleValue);
            SoundUtil.PlaySE(SoundInfo.eSeId.MAP_GIFT_DECIDE, false, 0.0f);
        }
        else
        {
            // Resetting to IDEL before the dialog lets its retry button, wired to OnClickOk, pass
            // the state check and send again.
            m_pop_state = ePopState.IDEL;
            ServerErrorManager.Setup(
				ServerManager.ReceiveFollowPresent.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				OnClickOk,
				null
			);
        }
    }

    public override bool OnPushBackButton()
    {
        if (!IsOpened()) { return false; }
        // Back does not simply close: it claims the presents just as OK does, only with the
        // negative button sound.
        if (m_pop_state != ePopState.IDEL) { return false; }

        SoundUtil.PlaySE_NegativeButton();

        m_pop_state = ePopState.REQ;
        StartCoroutine(ServerReciveFollowPresent());

        return true;
    }
}
