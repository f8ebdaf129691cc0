/*
 * Confirms producing a processed town item at a building. It shows the item's icon, its name and
 * its production time divided by a speed rate, plus one cloned row per required material with held
 * and needed counts. SetMenu must be called before loading finishes, because IsFinishLoad reads
 * the menu's building and selected item. InitItemIcon runs before InitButton because it decides
 * whether every material is held, and that picks whether OK records OK or USE_FUNDITEM. The answer
 * is exposed through productionConfirmationState for a caller to poll; no method here closes the
 * popup.
 */
using UnityEngine;

public class PopupTownProductionConfirmation : PopupController
{
  /// <summary>
  /// OPEN, the default value, means unanswered; each tap handler acts only from OPEN, so the first
  /// of OK, Cancel, fund-item or back wins.
  /// </summary>
  public enum eProductionConfirmation
  {
    OPEN,    
    OK,
    CANCEL,
    USE_FUNDITEM
  }

  // 定数
  /////////////////////////////////////////////////////////
  private const string BUTTON_OK                     = "TransformObject/Button/Ok";
  private const string BUTTON_CANCEL                 = "TransformObject/Button/Cancel";

  private const string ATTACH_PRODUCTION_ITEM        = "TransformObject/ProductionItem/Attach";
  private const string LABEL_PRODUCTION_ITEM_COUNT   = "TransformObject/ProductionItem/PossessionTime/Lbl1_Count";
  private const string LABEL_PRODUCTION_ITEM_NAME    = "TransformObject/ProductionItem/ItemName/Lbl1_Name";

  private const string ATTACH_CONSUMPTION_GRID       = "TransformObject/ConsumptionItem/Grid";
  private const string ORIGINAL_CONSUMPTION_ITEM     = "TransformObject/ConsumptionItem/Grid/Item1";

  private const string ATTACH_CONSUMPTION_ITEM       = "Attach";
  private const string LABEL_CONSUMPTION_ITEM_COUNT  = "ItemCount/Lbl1_Consumption";
  private const string LABEL_CONSUMPTION_ITEM_COUNT_MAX = "ItemCount/Lbl1_Count";

  private const string LABEL_CREATE_ITEM_NAME        = "TransformObject/Lbl1_Name";
  /////////////////////////////////////////////////////////

  // フィールド
  /////////////////////////////////////////////////////////

  private eProductionConfirmation m_production_confirmation_state;

  /// <summary>
  /// Source of buildingId and selectCreateItemId; it must be set through SetMenu before
  /// IsFinishLoad or the lookups there fail.
  /// </summary>
  private HighGradeMaterialMenu   m_production_menu   = null;

  private GameObject              m_original_obj      = null;

  /// <summary>
  /// Starts true and is cleared by any material short of its needed count; nothing here sets it
  /// back to true.
  /// </summary>
  private bool                    m_have_item_flag    = true;

  /// <summary>
  /// Divisor for the shown production time; 1.0 leaves the item's create_time unchanged.
  /// </summary>
  private float                   m_speed_rate        = 1.0f;
  /////////////////////////////////////////////////////////
  // プロパティ
  /////////////////////////////////////////////////////////
  public eProductionConfirmation productionConfirmationState
  {
    get { return m_production_confirmation_state; }
  }
  public void SetMenu(HighGradeMaterialMenu _menu, float _speed_rate)
  {
    m_production_menu = _menu;
    m_speed_rate = _speed_rate;
  }
  /////////////////////////////////////////////////////////
  protected override bool IsFinishLoad()
  {
    base.IsFinishLoad();

    // Must come before InitButton, which reads m_have_item_flag set during this call.
    InitItemIcon();

    InitButton();

    return true;
  }

  /**
   * ボタン初期化
   */
  private void InitButton()
  {
    //共通 タップされた時に自身の終了を知らせるように再起生
    UIButton _button;
    _button = transform.Find(BUTTON_OK).gameObject.GetComponent<UIButton>();

    // With a material shortage the same OK button records USE_FUNDITEM instead of OK.
    if(m_have_item_flag)
    {
      EventDelegate.Add(_button.onClick, new EventDelegate(TapOk));
    }
    else
    {
      EventDelegate.Add(_button.onClick, new EventDelegate(TapUseFundItem));
    }

    int _create_num = 0;
    if(GlobalObject.Instance.serverTownUserChache.user_town_proc_items != null)
    {
      // FindAll(...).ForEach only increments, so _create_num ends as the number of cached
      // in-progress items at this building; a null list counts as zero.
      GlobalObject.Instance.serverTownUserChache.user_town_proc_items.FindAll(goods=>goods.building_id == m_production_menu.buildingId).ForEach(goods => {_create_num++;});
    }

    int _production_num = TownUtility.GetCreateTownItemNum(m_production_menu.buildingId, 0);
    // OK is disabled once that count reaches the limit from GetCreateTownItemNum. For example, 3
    // in progress against a limit of 3 greys OK, while Cancel stays usable.
    if(_create_num >= _production_num)
    {
      _button.isEnabled = false;
    }

    _button = transform.Find(BUTTON_CANCEL).gameObject.GetComponent<UIButton>();
    EventDelegate.Add(_button.onClick, new EventDelegate(TapCancel));
  }

  private void InitItemIcon()
  {
    GameClass.TownProcessedItem _town_processed_item = TownUtility.GetTownProductionItem(m_production_menu.selectCreateItemId);
    GameClass.ItemInfo.ItemData _item_data = ServerCache.cacheGameData.itemInfo.Find(_town_processed_item.item_id);

    Transform _item_create_trn = transform.Find(ATTACH_PRODUCTION_ITEM);
    // D2 pads the id to two digits, so id 7 gives the name IconItemTown07.
    IconItem _icon = IconItem.Create(_item_create_trn, "IconItemTown" + _town_processed_item.item_id.ToString("D2"));
    _icon.SetData(_item_data);
    // A long press opens the item's detail view in a PopupItemInfo.
    _icon.SetLongPress(new EventDelegate(()=>
    {
      SoundUtil.PlaySE_PositiveButton();

      PopupListManager.instance.Open<PopupItemInfo>(_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
    }));

    OKUtility.SetLayerRecursive(_icon.gameObject, "Popup2D");

    // The int cast truncates. For example, a create_time of 3600 shows 2400 at rate 1.5 and 514 at
    // rate 7.
    int _create_time = (int)(_town_processed_item.create_time / m_speed_rate);
    transform.Find(LABEL_PRODUCTION_ITEM_COUNT).gameObject.GetComponent<UILabel>().text = TownUtility.ConvTimeString(_create_time);
    transform.Find(LABEL_PRODUCTION_ITEM_NAME).gameObject.GetComponent<UILabel>().text = _town_processed_item.item_name;
    transform.Find(LABEL_CREATE_ITEM_NAME).GetComponent<UILabel>().text = _town_processed_item.item_name;

    // The grid's first row is the template. Clones are added beside it, and the template is hidden
    // after the loop.
    m_original_obj = transform.Find(ORIGINAL_CONSUMPTION_ITEM).gameObject;

    for(int i=0;i<_town_processed_item.need_items.Count;i++)
    {
      GameClass.TownProcessedGoodsNeedItem _town_need_item = _town_processed_item.need_items[i];

      GameObject _child_obj = GameObject.Instantiate(m_original_obj) as GameObject;
      _child_obj.transform.parent = transform.Find(ATTACH_CONSUMPTION_GRID);
      // Reparenting keeps the world transform, so the local scale is reset to keep the clone from
      // being sized by the grid.
      _child_obj.transform.localScale = Vector3.one;

      GameClass.ItemInfo.ItemData _consumption_item_data = ServerCache.cacheGameData.itemInfo.Find(_town_need_item.item_id);

      _item_create_trn = _child_obj.transform.Find(ATTACH_CONSUMPTION_ITEM);
      _icon = IconItem.Create(_item_create_trn, "IconItemTown");
      // Writes the held amount into the count of the record returned by itemInfo.Find, so the icon
      // displays it.
      _consumption_item_data.count = TownUtility.GetItemNum(_town_need_item.item_id);
      _icon.SetData(_consumption_item_data);
      _icon.SetLongPress(new EventDelegate(()=>
      {
        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupItemInfo>(_consumption_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
      }));
      OKUtility.SetLayerRecursive(_icon.gameObject, "Popup2D");

      int _have_num = TownUtility.GetItemNum(_town_need_item.item_id);
      UILabel _label = _child_obj.transform.Find(LABEL_CONSUMPTION_ITEM_COUNT_MAX).gameObject.GetComponent<UILabel>();
      _label.text = _have_num.ToString();

      // For example, holding 2 of a needed 5 turns the held label red and marks a shortage for
      // InitButton.
      if(_have_num < _town_need_item.item_num)
      {
        _label.color = Color.red;
        m_have_item_flag = false;
      }
      else
      {
        _label.color = Color.white;
      }

      _label      = _child_obj.transform.Find(LABEL_CONSUMPTION_ITEM_COUNT).gameObject.GetComponent<UILabel>();
      _label.text = _town_need_item.item_num.ToString();
    }

    m_original_obj.SetActive(false);
    // Lays out the grid again now that every clone is parented under it and the template is off.
    transform.Find(ATTACH_CONSUMPTION_GRID).gameObject.GetComponent<UIGrid>().Reposition();
  }
  /////////////////////////////////////////////////////////
  // ボタンイベント
  /////////////////////////////////////////////////////////
  private void TapOk()
  {
    if(m_production_confirmation_state != eProductionConfirmation.OPEN)
    {
      return;
    }

    SoundUtil.PlaySE_PositiveButton();
    m_production_confirmation_state = eProductionConfirmation.OK;
  }

  private void TapCancel()
  {
    if(m_production_confirmation_state != eProductionConfirmation.OPEN)
    {
      return;
    }

    SoundUtil.PlaySE_NegativeButton();
    m_production_confirmation_state = eProductionConfirmation.CANCEL;
  }

  public override bool OnPushBackButton()
  {
    if (!IsOpened())
      return false;

    if(m_production_confirmation_state != eProductionConfirmation.OPEN)
    {
      return false;
    }

    TapCancel();

    return true;
  }

  /// <summary>
  /// Only bound to OK when a material is short; like the other handlers it records an answer just
  /// once.
  /// </summary>
  private void TapUseFundItem()
  {
    if(m_production_confirmation_state != eProductionConfirmation.OPEN)
    {
      return;
    }

    SoundUtil.PlaySE_PositiveButton();
    m_production_confirmation_state = eProductionConfirmation.USE_FUNDITEM;
  }
  /////////////////////////////////////////////////////////
}
