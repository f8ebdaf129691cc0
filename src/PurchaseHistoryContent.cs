/*
 * Fills one row of the purchase history list from a PaymentHistory entry: name, jewel counts,
 * purchase date, price, and an item icon whose long press opens the item info popup.
 */
using UnityEngine;
using GameClass;

public class PurchaseHistoryContent : MonoBehaviour
{
    [SerializeField]
    private UILabel m_title;

	[SerializeField]
	private UILabel m_jewel_num;

	[SerializeField]
	private UILabel m_bonus_jewel_num;

	[SerializeField]
	private UILabel m_date_time;

    [SerializeField]
    private UILabel m_price;

    [SerializeField]
    private Transform m_item_attach;

    /// <summary>
    /// This is shared by every row and looked up on the first Init; while it is still null, the
    /// next row retries the lookup.
    /// </summary>
    static ItemInfo.ItemData s_shioriData = null;

    public void Init(PaymentHistory _data)
    {
        if (s_shioriData == null)
        {
            s_shioriData = ServerCache.cacheGameData.itemInfo.FindItemType(ItemInfo.eItemType.RAINBOW_SHIORI);
        }

        m_title.text = _data.name;
        m_jewel_num.text = _data.jewel_num.ToString();
		// The bonus count is the format argument inserted into the ShopHistoryBonus common text.
		m_bonus_jewel_num.text = string.Format( StaticTextLoader.GetCommonTextByKey("ShopHistoryBonus"), _data.bonus_jewel_num );
        // The date is parsed with the current culture and shown as year, unpadded month and
        // two-digit day.
        m_date_time.text = System.DateTime.Parse(_data.created_date_time).ToString("yyyy/M/dd");
        m_price.text = _data.price.ToString();

        IconItem iconItem = IconItem.Create(m_item_attach, "ItemIcon");
        iconItem.SetData(s_shioriData);
        iconItem.SetLongPress(new EventDelegate(() =>
        {
            // A long press acts only while this row's parent popup is the active one or no popup
            // is active.
            var isActivePopup = PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(transform));
            if (!isActivePopup)
            {
                return;
            }
            SoundUtil.PlaySE_PositiveButton();
            PopupListManager.instance.Open<PopupItemInfo>(s_shioriData);
        }));
    }
}
