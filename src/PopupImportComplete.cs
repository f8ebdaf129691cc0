/*
 * Shows a popup for an item obtained through the town import menu, with its icon, its current held
 * count and a required count that is always "1". Load resets the state to OPEN, and IsFinishLoad
 * then wires the OK button, builds the icon and plays a sound. goImportItemMenu must be set before
 * loading finishes, because InitIcon reads the selected order from its ImportItemMenu component.
 * Tapping OK or pressing back while the popup is open sets the state to OK and closes it, so
 * callers can read importCompleteState to see how it ended.
 */
using UnityEngine;

/// <summary>
/// CGの入手通知ウィンドウ
/// </summary>
public class PopupImportComplete : PopupController {
    public enum eImportItemComplete {
        OPEN,
        OK
    }

    // privateな変数
    private eImportItemComplete m_import_item_complete_state = eImportItemComplete.OPEN;    // 入修状態
    private const string BUTTON_OK = "TransformObject/Button/Ok";
    private const string BUTTON_CANCEL = "TransformObject/Button/Cancel";
    private const string ATTACH_ITEM = "TransformObject/Item/ItemAttach";
    private const string LABEL_ITEM_COUNT = "TransformObject/Item/Lbl1_Count";
    private GameObject m_go_import_item_menu;

    public eImportItemComplete importCompleteState {
        get { return m_import_item_complete_state; }
    }

    public GameObject goImportItemMenu {
        get { return this.m_go_import_item_menu; }
        set { this.m_go_import_item_menu = value; }
    }


    protected override void Load() {
        m_import_item_complete_state = eImportItemComplete.OPEN;
        base.Load();
    }

    /// <summary>
    /// The base result is ignored and true is always returned, so the buttons and icon are built on
    /// the first check and loading counts as finished right away.
    /// </summary>
    protected override bool IsFinishLoad() {
        base.IsFinishLoad();

        InitButton();
        InitIcon();

        SoundUtil.PlaySE(SoundInfo.eSeId.TOWN_FINISH_SHOPPING);
        return true;
    }
    
    /// <summary>
    /// ボタン初期化
    /// </summary>
    private void InitButton() {
        UIButton ok = transform.FindChild(BUTTON_OK).gameObject.GetComponent<UIButton>();
        EventDelegate.Add(ok.onClick, new EventDelegate(this, "TapOk"));
    }

    /// <summary>
    /// アイコン初期化
    /// </summary>
    private void InitIcon() {
        // selectOrderNum on the import menu picks which user town import entry is shown; the menu
        // object must already be assigned through goImportItemMenu.
        ImportItemMenu importItemMenu = this.m_go_import_item_menu.GetComponent<ImportItemMenu>();
        GameClass.UserTownImportItem userTownImportItem = TownUtility.GetUserTownImportItem(importItemMenu.selectOrderNum);
        
        GameClass.ItemInfo.ItemData item = ServerCache.cacheGameData.itemInfo.Find(userTownImportItem.item_id);

        Transform attachItem = transform.FindChild(ATTACH_ITEM);

        // The count on the item taken from the game data cache is overwritten, so the icon and any
        // long-press detail show what the user holds now.
        item.count = TownUtility.GetItemNum(item.item_id);                   // 最新の保有数を取得し上書きする

        // The icon name pads the item id to two digits: an item id of 7 gives "IconItemTown07".
        IconItem iconItem = IconItem.Create(
            attachItem,
            "IconItemTown" + userTownImportItem.item_id.ToString("D2"));

        iconItem.SetData(item);
        // A long press opens PopupItemInfo in its DETAIL view for the same item data, including
        // the updated count.
        iconItem.SetLongPress(new EventDelegate(() => {
            PopupListManager.instance.Open<PopupItemInfo>(item).SetView(PopupItemInfo.eViewType.DETAIL);
        }));
        // The icon and all its children are moved to the Popup2D layer along with the rest of the
        // popup.
        OKUtility.SetLayerRecursive(iconItem.gameObject, "Popup2D");
        
        UILabel label = transform.FindChild(LABEL_ITEM_COUNT).gameObject.GetComponent<UILabel>();
        label.text = "1";                 // 交換時に必要なアイテム数をラベルにセットする。今回は1固定
    }

    /// <summary>
    /// OK
    /// </summary>
    private void TapOk() {
        // The state is set before Close, so anything that reads importCompleteState after the
        // popup closes sees OK.
        m_import_item_complete_state = eImportItemComplete.OK;
        Close(false, null);
    }

    /// <summary>
    /// 戻るボタンで抜けた時の動作
    /// </summary>
    public override bool OnPushBackButton() {
        // Back presses are not consumed until the popup is open; after that they behave exactly
        // like tapping OK.
        if(!IsOpened()) {
            return false;
        }
        TapOk();
        return true;
    }
}
