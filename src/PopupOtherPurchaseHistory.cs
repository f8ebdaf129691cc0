/*
 * Shows the player's purchase history as a scrolling list. Awake sets the title and the warning
 * text from a window text record. OnPopupOpenDone clones the PurchaseHistoryContent template once
 * for each cached payment history, lays the rows out in the grid and resets the scroll. It then
 * hands on to the base class.
 */
using System;
using UnityEngine;
using GameClass;

public class PopupOtherPurchaseHistory : PopupController
{
    [SerializeField]
    private PurchaseHistoryContent m_content;

    [SerializeField]
	private UIGrid m_parent_content;

	[SerializeField]
	private UIScrollView m_parent_scroll_view;

    [SerializeField]
    private UILabel m_title_label;

    [SerializeField]
    private UILabel m_warning_comment;

    protected override void Awake()
    {
        base.Awake();

        s_window_text.Record record = StaticTextLoader.GetWindowText("OtherProfile_PurchaseHistory");
        // Without the record, both labels keep their prefab text.
        if(record == null)
        {
            return;
        }

        if (m_title_label != null)
        {
            m_title_label.text = record.title;
        }

        if (m_warning_comment != null)
        {
            m_warning_comment.text = record.contents;
        }
    }

    public override void OnPopupOpenDone()
    {
        // Rows are built only while the popup is not yet in OPEN_DONE, so a repeated call in that
        // state does not add a second set.
        if (state != eState.OPEN_DONE)
        {
            foreach (var history in ServerCache.cacheGameData.paymentHistories)
            {
                var obj = UnityEngine.Object.Instantiate(m_content.gameObject);
                obj.transform.SetParent(m_parent_content.transform);
                // The local transform is reset after parenting, so each clone sits at the grid's
                // origin at unit scale until Reposition places it.
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale    = Vector3.one;
                obj.name = "Payment" + history.id.ToString();
                obj.SetActive(true);
                var content = obj.GetComponent<PurchaseHistoryContent>();
                content.Init(history);
            }
            // Reposition lays out the new rows, and ResetPosition then returns the view to its
            // start.
            m_parent_content.Reposition();
            if (m_parent_scroll_view != null)
            {
                m_parent_scroll_view.ResetPosition();
            }
        }
        base.OnPopupOpenDone();
    }

    public void OnClickClose()
    {
        SoundUtil.PlaySE_NegativeButton();
        Close(false);
    }
}
