/*
 * Offers to pay orbs in place of missing upgrade materials. Init totals the orb price of the
 * required items and shows it beside the orbs the player holds. When the player cannot pay, it
 * disables the OK button and colors the price red. OnClickDone checks the price against the held
 * orbs again, calls Execute on yg when it is set, and closes.
 */
using System;
using UnityEngine;

public class PopupOverItem_Orb : PopupController
{
    [SerializeField]
    private UILabel m_price_label= null;

    [SerializeField]
    private UILabel m_comment_label = null;

    [SerializeField]
    private UILabel m_have_orb = null;

    [SerializeField]
    private BoxCollider m_ok_btn = null;

    /// <summary>
    /// Price computed by Init; OnClickDone compares it with the held orbs again.
    /// </summary>
    private int m_need_price = 0;

    #region アクセサ
    public int need_price
    {
        get { return m_need_price; }
    }
    #endregion

    public void Init(GameClass.WeaponParams select_weapon, GameClass.WeaponLevelTable.Level require_material)
    {
        m_have_orb.text = ServerCache.cacheUserData.ring.ToString("#,0");

        int need_price_counter = 0;
        // Reset before summing; the local total is copied into m_need_price once the loop ends.
        m_need_price = 0;
        {

            // 補填対象アイテムを取得する
            foreach (ServerCache.VariableItem item in require_material.FindRequireItems(select_weapon))
            {
                // 持っているかアイテムならナニもしない
                if (ServerCache.cacheGameData.itemInfo.Exists(item)) continue;

                // ドロップの情報からorb一つの換金額を取得する
                GameClass.ItemInfo.ItemData itemDat = ServerCache.cacheGameData.itemInfo.Find(item.id);
                // Items missing either value are skipped, which also avoids dividing by zero. The
                // shortfall is bought in lots of item_value, at completion_value orbs per lot,
                // rounded up. For example, needing 5 while holding 2, with item_value 2 and
                // completion_value 30, costs ceil(3 / 2) * 30 = 60.
                if (0 < itemDat.item_value && 0 < itemDat.completion_value)
                {
                    need_price_counter += (int)Math.Ceiling((float)(item.count - itemDat.count) / itemDat.item_value) * itemDat.completion_value;
                }

            }
        }
        m_price_label.text = need_price_counter.ToString("#,0");
        m_need_price = need_price_counter;
        
        // Compares against the orbs held at Init time; the OK collider is disabled only when it is
        // assigned.
        if (need_price_counter > ServerCache.cacheUserData.ring)
        {
            if (m_ok_btn != null)
            {
                m_ok_btn.enabled = false;
            }
            m_price_label.color = Color.red;            
        }
        else
        {
            m_price_label.color = Color.white;
        }

        SetComment(StaticTextLoader.GetCommonTextByKey("ClassUpError_MakeGoodTheLoss"));

    }

    #region 購入確認ボタンを押した

    public void OnClickClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        Close();
    }

    #endregion

    //--------------------------------------------//
    // チャージをするか                           //
    //--------------------------------------------//
    public void OnClickDone()
    {
        // Ignored unless the popup is fully open; with too few orbs it returns without closing.
        if (PopupController.eState.OPEN_DONE != state) return;

        SoundUtil.PlaySE_PositiveButton();
        // チャージ可能なので使っていいか
        if (m_need_price > ServerCache.cacheUserData.ring) return;

        // リクエストチャージを行う
        if(null != yg) yg.Execute();

        Close();
    }

    /// <summary>
    /// A null text or an unassigned label leaves the comment unchanged.
    /// </summary>
    public void SetComment(string _text = null)
    {
        if (_text == null) return;
        if (m_comment_label == null) return;
        m_comment_label.text = _text;
    }
}
