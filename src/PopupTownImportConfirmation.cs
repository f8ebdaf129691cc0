/*
 * Shows what buying one import item costs in ether and how full the storage is, then lets the
 * player confirm or cancel and sends the purchase to the server. SetImportMenu must be called
 * before loading finishes, because IsFinishLoad reads the selected order through that menu
 * reference. After a successful purchase, _BuyImportItem reloads the order data, rebuilds the
 * icons and starts a second coroutine that moves a copy of the icon. That coroutine rebuilds the
 * icons again once the icon animator finishes. m_confirm_state gates input: yes, no and back only
 * act while it is OPEN.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameClass;
using UnityEngine;

public class PopupTownImportConfirmation : PopupController {
  #region SerializeField

  [SerializeField] private UIButton    m_button_yes;               // はい.
  [SerializeField] private UIButton    m_button_no;                // いいえ.
  [SerializeField] private UILabel     m_label_have_ether;         // エーテルの所持数.
  [SerializeField] private UILabel     m_label_use_ether;          // 消費エーテル.
  [SerializeField] private UILabel     m_label_strage_level;       // 倉庫レベル.
  [SerializeField] private UILabel     m_label_strage_count;       // 倉庫アイテム数.
  [SerializeField] private UILabel     m_label_strage_max;         // 倉庫の最大アイテム数.
  [SerializeField] private UILabel     m_label_buy_item_having_num;// 買えるアイテムの所持数.
  [SerializeField] private UILabel     m_label_buy_item_having_name;// 買えるアイテム名.
  [SerializeField] private UILabel     m_label_remaing_buy_count;  // 買える残りカウント.
  [SerializeField] private UISprite    m_sprite_starge_gage;       // 倉庫ゲージ.
  [SerializeField] private UISprite    m_sprite_warehouse;         // 倉庫のスプライト.
  [SerializeField] private UILabel     m_label_head_text;          // ヘッダー部のテキスト.
  [SerializeField] private GameObject  m_go_soldout;               // 売り切れアイコン.
  [SerializeField] private GameObject  m_go_move_from_icon;        // アイコンの出発位置.
  [SerializeField] private GameObject  m_go_move_to_icon;          // アイコンの移動先.
  [SerializeField] private Animator    m_animator_item_icon;       // アイテムアイコンのAnimator
  [SerializeField] private Animator    m_anime_material_count;     // 素材増加アニメータ
  #endregion SerializeField

  #region 定数
  /// <summary>
  /// Caps how many result icons are created. Each icon index is appended to ATTACH_IMPORT_ITEM to
  /// find its anchor, so index 3 resolves to "TransformObject/ProductionItem/Attach3".
  /// </summary>
  private const int ATTACH_INDEX_MAX = 5;    // 増えるアイテムアイコンを増やす数.アイテム制限に達した場合は別

  // アタッチパス
  private const string ATTACH_IMPORT_ITEM = "TransformObject/ProductionItem/Attach" ;
  /// <summary>
  /// Resolved once in InitObjects. The label may be absent, so every write to it is null-checked.
  /// </summary>
  private const string PATH_LABEL_PLUS_COUNT = "TransformObject/ProductionItem/MaterialCount/PlusCount/Lbl1_Count";

  // 移動アニメアイテムアイコンの移動パラメータ
  private const float MOVE_ITEM_ICON_PARAM = 0.1f;
  #endregion 定数

  #region enum

  /// <summary>
  /// OPEN accepts input, OK means a purchase request is running, and CANCEL is what isCancel
  /// reports.
  /// </summary>
  private enum e_State {
    OPEN,
    OK,
    CANCEL,
  }
  #endregion enum

  #region 変数
  private List<GameObject> m_go_item_icon_list = new List<GameObject>();      // 生成したアイテムアイコン格納用.
  /// <summary>
  /// Load resets this to OPEN. A successful purchase or the OK button of the server error popup
  /// also puts it back to OPEN.
  /// </summary>
  private e_State          m_confirm_state     = e_State.OPEN;                // ボタン状態変数.
  private ImportItemMenu   m_import_menu;                                     // 輸入メニュークラスへの参照.
  /// <summary>
  /// Holds the ether cost read when the player taps yes, so the cost after the purchase can be
  /// compared with it.
  /// </summary>
  private int              m_pre_need_count    = 1;                           // 変更前の必要素材数.
  private UILabel          m_label_plus_count  = null;
  /// <summary>
  /// Cleared after a purchase. InitItemIcon and MakeItemIcon reload it from the selected order if
  /// it is null.
  /// </summary>
  private UserTownImportItem m_item_data;                                     // 輸入アイテムデータ.
  #endregion 変数

  #region プロパティ
  /// <summary>
  /// Becomes true after the no button or back is used, and stays true until Load runs again.
  /// </summary>
  public bool isCancel {
    get {
      return m_confirm_state == e_State.CANCEL;
    }
  }
  #endregion プロパティ

  protected override void Load() {
    m_confirm_state = e_State.OPEN;
    base.Load();
  }

  /// <summary>
  /// InitObjects must run first because InitButton writes to the plus-count label it finds.
  /// Returning true ends loading on the first call.
  /// </summary>
  protected override bool IsFinishLoad() {
    base.IsFinishLoad();
    InitObjects();

    InitButton();
    InitItemIcon(false);
    return true;
  }

  private void InitObjects() {
    Transform cacheTransform = this.transform;
    Transform labelPlusCountTransform = cacheTransform.Find( PATH_LABEL_PLUS_COUNT );
    if( labelPlusCountTransform != null ) {
      m_label_plus_count = labelPlusCountTransform.GetComponent<UILabel>();
    }
  }

  // ボタン初期化.
  void InitButton() {
    // Always reloads the order data from m_import_menu, so this throws if SetImportMenu was not
    // called first.
    m_item_data = TownUtility.GetUserTownImportItem(m_import_menu.selectOrderNum);

    // 所持の確認.
    int have_num = TownUtility.GetItemNum(m_item_data.need_item_id);
    int need_num = m_item_data.need_item_count;
    // 倉庫作りらなくて.
    int receipt_id = TownUtility.GetReceiptBuildingID(eBuildingType.ITEMBOX);
    int strage_level = TownUtility.GetBuildingLevel(receipt_id, TownUtility.eLevelupType.RECEIPT_NUM);
    int item_num = TownUtility.GetTownItemNum();
    // Storage capacity of the item box building. It is shown as the maximum and used as the gauge
    // divisor.
    int receipt_num = TownUtility.GetBuildingReceipt(receipt_id, 0);

    // テキスト設定.// エーテル.
    m_label_have_ether.text = have_num.ToString();
    m_label_use_ether.text  = need_num.ToString();
    // Example: having 30 ether against a cost of 50 colors the cost label as short.
    if( have_num < need_num ) {
      m_label_use_ether.color = TownUtility.TEXT_COLOR_ON_RUCK_MATERIAL;
    }
    // 倉庫.
    m_label_strage_level.text = strage_level.ToString();
    m_label_strage_count.text = item_num.ToString();
    m_label_strage_max.text   = receipt_num.ToString();
    // アイテム.
    m_label_buy_item_having_num.text  = TownUtility.GetItemNum( m_item_data.item_id ).ToString();
    m_label_buy_item_having_name.text = m_item_data.import_item_name;// 作りたいアイテムの名前.
    m_label_remaing_buy_count.text    = TownUtility.GetBuyRemainCount( m_item_data.order_num ).ToString();

    if (m_label_head_text != null)
    {
      // ヘッダーテキスト設定.
      m_label_head_text.text = string.Format( StaticTextLoader.GetCommonTextByKey("ShopConf_Buy"), m_item_data.import_item_name );
    }

    // ビルボード倉庫ゲージ
    float gauge = (float)item_num / (float)receipt_num;
    // Example: 40 items in a capacity of 80 fills the gauge to 0.5.
    m_sprite_starge_gage.fillAmount = gauge;

    // スプライト倉庫.
    m_sprite_warehouse.spriteName = string.Format("{0}{1:00}", "Icon_WarehouseGrade", TownUtility.GetBuildingGrade( receipt_id, strage_level, TownUtility.eLevelupType.RECEIPT_NUM ) );

    // 所持よりも必要素材量の方が多い場合ボタンを押せない.
    if( have_num < need_num
    && !UITutorialManager.IsPlaying() ) {
      // エーテルで買えない時はボタン押せなくする.
      m_button_yes.isEnabled = false;
    } else {
      int total_num = TownUtility.GetTownItemTotalNum( eProductionItemType.NONE );
      // Example: with capacity 80 and 80 items already held, 81 exceeds the capacity and the
      // button is disabled.
      if( total_num+1 > receipt_num ) {
        m_button_yes.isEnabled = false;
      }
      // 消費する素材の数のUILabelを設定する.
      if( m_label_plus_count != null ) {
        // Shows the full cost here. After a purchase, _BuyImportItem may overwrite it with the
        // increase in cost.
        m_label_plus_count.text = m_item_data.need_item_count.ToString();
      }
    }
  }

  /// <summary>
  /// アイテムアイコンを定数分生成.
  /// アイテム未購入時は常に購入後のアイコンを生成し、購入後は生成しない.
  /// </summary>
  /// <param name="buy_item_flag">購入後か.</param>
  void InitItemIcon(bool buy_item_flag) {
    // 生成済みフラグから生成していたらDestroyして初期化.
    m_go_item_icon_list.ForEach((icon_go) => {
      Destroy(icon_go);
    });
    // Icons from the previous build are destroyed first so rebuilding never stacks duplicates.
    m_go_item_icon_list.Clear();

    if (m_item_data == null)
    {
      m_item_data = TownUtility.GetUserTownImportItem(m_import_menu.selectOrderNum);
    }

    // 生成数を決める.
    int attach_num = Mathf.Min( ATTACH_INDEX_MAX, TownUtility.GetBuyRemainCount( m_item_data.order_num ) );

    // 買う前の購入可能数がゼロなら必ず買える残り数をゼロにする.
    if( attach_num == 0 ) {
      MakeItemIcon(1);
      m_button_yes.isEnabled = false;
    }

    // 購入したか.
    if( CheckBuyItem() == false
    &&  buy_item_flag == false ) {
      // 購入していない時は、次の購入したアイテムアイコンだけ生成する.
      return;
    }

    // After a purchase, anchor 1 is skipped and the range grows by one. Example: 2 remaining gives
    // anchors 2 and 3. With 0 remaining, the loop runs from 2 to 1 and adds nothing.
    int start_idx = buy_item_flag ? 2 : 1;
    if( buy_item_flag ) {
      attach_num ++;
    }
    for( int item_idx = start_idx; item_idx <= attach_num; ++ item_idx ) {
      // アイテムアイコンを作成.
      MakeItemIcon(item_idx);
    }
  }

  /// <summary>
  /// アイテムアイコン作成.
  /// </summary>
  /// <param name="attach_idx">アタッチインデックス.</param>
  void MakeItemIcon(int attach_idx) {
    if( m_item_data == null ) {
      m_item_data = TownUtility.GetUserTownImportItem(m_import_menu.selectOrderNum);
    }
    // The item count is overwritten with the number the player currently holds before the icon
    // shows it.
    ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(m_item_data.item_id);
    item_data.count = TownUtility.GetItemNum(item_data.item_id);

    // 作るアイテムのアイコン生成.
    string attach_path = ATTACH_IMPORT_ITEM + attach_idx;
    Transform attach_trs = this.transform.FindChild(attach_path);
    // Prefab name uses the item id padded to two digits, so id 7 becomes "IconItemTown07".
    IconItem icon = IconItem.Create(attach_trs, "IconItemTown" + m_item_data.item_id.ToString("D2"));
    icon.SetData(item_data);

    // アイコン長押し処理追加.
    EventDelegate item_icon_press = new EventDelegate( () => {
      if( PopupListManager.instance.activePopup != null ) {
        if( PopupListManager.instance.activePopup is PopupItemInfo ) {
          return;
        }
      }
      SoundUtil.PlaySE_PositiveButton();
      PopupListManager.instance.Open<PopupItemInfo>( item_data ).SetView(PopupItemInfo.eViewType.DETAIL);
    });
    icon.SetButtonEventSafe(item_icon_press);
    icon.SetLongPress(item_icon_press);
    OKUtility.SetLayerRecursive(icon.gameObject, "Popup2D");

    // 生成したアイコンをリストにいれる.
    m_go_item_icon_list.Add(icon.gameObject);
  }

  /// <summary>
  /// アイテムアイコンが庫内に移動する演出.
  /// </summary>
  void BuyItemIconMove() {
    // Builds a separate icon at the start anchor for the move effect. The "Replace" animation
    // restarts from time 0, and the coroutine later waits for it to finish.
    ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(m_item_data.item_id);

    // アイコンを演出用に新しく生成する.
    IconItem move_other_icon = IconItem.Create(m_go_move_from_icon.transform.parent, "IconItemTown" + m_item_data.item_id.ToString("D2"));
    // Count is only written when the new icon already has item data.
    if (move_other_icon.itemData != null)
    {
      move_other_icon.itemData.count = TownUtility.GetItemNum(item_data.item_id);
    }
    move_other_icon.SetData(item_data);
    move_other_icon.SetLongPress(new EventDelegate( delegate() {
      PopupListManager.instance.Open<PopupItemInfo>( move_other_icon.itemData ).SetView(PopupItemInfo.eViewType.DETAIL);
    }));
    OKUtility.SetLayerRecursive(move_other_icon.gameObject, "Popup2D"); 
    move_other_icon.transform.localPosition = m_go_move_from_icon.transform.localPosition;
    move_other_icon.transform.localScale = Vector3.one;
    m_animator_item_icon.Play("Replace", 0, 0.0f);
    StartCoroutine( _MoveBuyItemIcon( move_other_icon.gameObject ) );
  }

  /// <summary>
  /// 残り購入可能数を判定する.
  /// </summary>
  /// <returns>購入可能ならtrue、そうでなければfalse.</returns>
  bool CheckBuyItem() {
    // 倉庫つくらなくて.
    int receipt_id = TownUtility.GetReceiptBuildingID(eBuildingType.ITEMBOX);
    int item_num = TownUtility.GetTownItemNum();
    int receipt_num = TownUtility.GetBuildingReceipt(receipt_id, 0);
    // 残り購入可能数を判定する.
    if( TownUtility.GetBuyRemainCount( m_item_data.order_num ) == 0 ) {
      // 残り購入可能数ゼロならボタン押せないように.
      if( m_label_head_text != null ) {
        m_label_head_text.text = StaticTextLoader.GetCommonTextByKey("ShopConf_Soldout");
      }
      m_go_soldout.SetActive(true);
      return false;  // 残りゼロ.
    } else if( item_num+1 > receipt_num ) {
      if( m_label_head_text != null ) {
        string baseKey = "ShopConf_DontBuy";
        // When CheckEnableLevelUpByRank with 54 and RECEIPT_NUM returns true, the "_Lv" variant of
        // the text key is used.
        if( TownUtility.CheckEnableLevelUpByRank( 54, TownUtility.eLevelupType.RECEIPT_NUM ) ) {
          baseKey = "ShopConf_DontBuy_Lv";
        }
        m_label_head_text.text = StaticTextLoader.GetCommonTextByKey(baseKey);
      }
    }
    return true;  // 残りあり.
  }

  /// <summary>
  /// 購入確認ダイアログを出してくれと要望された時に輸入メニュークラスへの参照を保持する.
  /// </summary>
  /// <param name="_menu">輸入メニュークラス.</param>
  public void SetImportMenu(ImportItemMenu _menu) {
    m_import_menu = _menu;
  }

  /// <summary>
  /// 輸入確認するのでボタン押さない時はもう押さない.
  /// </summary>
  public void TapOk() {
    // Ignores repeated taps while a request is running, because the state stays OK until success
    // or the error popup's OK.
    if( m_confirm_state != e_State.OPEN ) {
      return;
    }
    m_confirm_state = e_State.OK;

    SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_INCREASE_GAUGE );

    m_pre_need_count = m_item_data.need_item_count;

    _StartBuyConnect();
  }

  /// <summary>
  /// Also used by the retry callback, which starts a fresh request coroutine.
  /// </summary>
  private void _StartBuyConnect() {
    StartCoroutine( _BuyImportItem() );
  }

  /// <summary>
  /// いいえ.
  /// 輸入確認ダイアログ表示中ははいを押さない時はもう押さない.
  /// </summary>
  public void TapCancel() {
    // Does not close the popup itself; isCancel exposes the choice.
    if( m_confirm_state != e_State.OPEN ) {
      return;
    }
    SoundUtil.PlaySE_NegativeButton();
    m_confirm_state = e_State.CANCEL;
  }

  /// <summary>
  /// Returns false, leaving the back press unhandled here, when the popup is not open or a choice
  /// is already made.
  /// </summary>
  public override bool OnPushBackButton() {
    if( !IsOpened() ) {
      return false;
    }
    if( m_confirm_state != e_State.OPEN ) {
      return false;
    }
    
    SoundUtil.PlaySE_NegativeButton();
    m_confirm_state = e_State.CANCEL;
    return true;
  }

  /// <summary>
  /// サーバーにアイテム購入依頼.
  /// </summary>
  /// <returns>コルーチン.</returns>
  IEnumerator _BuyImportItem() {
    // Purchases the selected order for the current user.
    ServerConnectController connect_ctrl = ServerManagerSingleton<ServerManager.BuyTownImportItem>.instance.Request( GlobalObject.Instance.user_guid, m_item_data.order_num );
    connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
    // Error popup OK returns to OPEN so the player can tap yes again.
    connect_ctrl.okFunc = new PopupServerError.OkMethod( () => {
      m_confirm_state = e_State.OPEN;
    });
    connect_ctrl.retryFunc = new PopupServerError.RetryMethod( () => {
      _StartBuyConnect();
    });
    // Drives the connection manually each frame until it reports an end.
    while( connect_ctrl.isEnd == false ) {
      connect_ctrl.Update();

      if( connect_ctrl.isEndSuccess ) {
        SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_FINISH_SHOPPING );

        // 色々な項目を設定し直す.
        m_item_data = null;
        // InitButton reloads the order, so the labels, cost and button state reflect the
        // post-purchase values.
        InitButton();
        InitItemIcon(true);
        // Example: cost 50 before and 60 after gives 10, which is shown and animated. No change or
        // a lower cost skips the animation.
        int addNum = m_item_data.need_item_count - m_pre_need_count;
        if( addNum > 0 ) {
          if( m_label_plus_count != null ) {
            m_label_plus_count.text = addNum.ToString();
          }
          m_anime_material_count.Play( "TownCountAnim", 0, 0 );
        }
        BuyItemIconMove();

        // メニュー側も素材数を更新する.
        m_import_menu.SetItemParam( m_import_menu.selectOrderNum );

        // 終わったので初期化.購入確認ダイアログを表示しないといけないので.
        m_confirm_state = e_State.OPEN;

        // Released only on this success path, right before leaving the coroutine.
        ServerConnectControllerUtil.ReleaseSafe(connect_ctrl);
        yield break;
      }

      yield return null;
    }
  }

  /// <summary>
  /// 購入したアイテムのアイコンを移動する.
  /// </summary>
  /// <returns>コルーチン.</returns>
  IEnumerator _MoveBuyItemIcon( GameObject _go_item_icon) {
    // 目標地点とアイコンの差分を取る.
    float move_to_x = m_go_move_to_icon.transform.localPosition.x - _go_item_icon.transform.localPosition.x;
    float move_to_y = m_go_move_to_icon.transform.localPosition.y - _go_item_icon.transform.localPosition.y;

    int  count = 1;
    float move_x = move_to_x * MOVE_ITEM_ICON_PARAM;
    float move_y = move_to_y * MOVE_ITEM_ICON_PARAM;

    while( true ) {
      Vector3 move_to_pos = _go_item_icon.transform.localPosition;
      move_to_pos.x += move_x;
      move_to_pos.y += move_y;
      _go_item_icon.transform.localPosition = move_to_pos;

      // Moves on counts 1 to 10 and yields after the first nine. Example: an offset of (200, -100)
      // moves (20, -10) per frame.
      if( count == 10) {
        break;
      }
      count++;
      yield return null;
    }

    // Waits until layer 0 of the icon animator reaches the end of its current state.
    while( true ) {
      AnimatorStateInfo state_info = m_animator_item_icon.GetCurrentAnimatorStateInfo(0);
      if ( state_info.normalizedTime >= 1.0f ) {
        break;
      }
      yield return null;      
    }
    Destroy(_go_item_icon);
    m_animator_item_icon.Play("Idle", 0, 0.0f);
    // Rebuilds the icons without the purchase offset once the effect is gone.
    InitItemIcon(false);
  }
}
