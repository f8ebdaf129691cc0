/*
 * Shows a town quest request for confirmation: the requesting unit's name, icon and request text,
 * plus one cloned row per needed item with held and required counts. SetQuestData must be called
 * before loading finishes. With no quest, Setup returns early and only the template content shows.
 * InitButton wires OK and Cancel by method name, and Setup disables OK when any item is short.
 * Either answer sets townQuestConfirmation to YES or NO and closes the popup; until then it stays
 * OPEN.
 */
using UnityEngine;

public class PopupTownQuestConfirmation : PopupController
{
  public enum eTownQuestConfirmation
  {
    OPEN,
    YES,
    NO,
  }

  // 定数
  /////////////////////////////////////////////////////////
  private const string BUTTON_OK                     = "TransformObject/Button/Ok";
  private const string BUTTON_CANCEL                 = "TransformObject/Button/Cancel";
  private const string TEXT_UNIT_NAME                = "TransformObject/Character/Lbl1_Name";
  private const string TEXT_DESC                     = "TransformObject/Lbl1_Content";
  private const string SPRITE_UNIT_NAME              = "TransformObject/Character/Icon";
  private const string GO_ORIGINAL_ITEM_ICON         = "TransformObject/ConsumptionItem/Grid/Item1";
  private const string GRID_ITEM                     = "TransformObject/ConsumptionItem/Grid";
  private const string ATTACH_CONSUMPTION_ITEM       = "Attach";
  private const string LABEL_CONSUMPTION_ITEM_COUNT  = "ItemCount/Lbl1_Consumption";
  private const string LABEL_CONSUMPTION_ITEM_COUNT_MAX = "ItemCount/Lbl1_Count";
  /////////////////////////////////////////////////////////

  // フィールド
  /////////////////////////////////////////////////////////
  private eTownQuestConfirmation   m_town_quest_confirmation;
  /// <summary>
  /// Null until SetQuestData is called; it is read only during Setup.
  /// </summary>
  private GameClass.UserTownQuest m_user_town_quest = null;
  /////////////////////////////////////////////////////////

  // プロパティ
  /////////////////////////////////////////////////////////
  public eTownQuestConfirmation townQuestConfirmation
  {
    get { return m_town_quest_confirmation; }
  }
  /////////////////////////////////////////////////////////
  // デフォルトのメソッド
  /////////////////////////////////////////////////////////
  /**
   * ロード中 .
   */
  protected override void Load()
  {
    base.Load();
  }

  /**
   * ロード終了.
   */
  protected override bool IsFinishLoad()
  {
    base.IsFinishLoad();

    InitButton();

    // Buttons are wired before Setup, so Cancel and back still work even when Setup returns early.
    Setup();

    return true;
  }
  /////////////////////////////////////////////////////////
  public void SetQuestData(GameClass.UserTownQuest _quest)
  {
    m_user_town_quest = _quest;
  }

  private void InitButton()
  {
    //共通 タップされた時に自身の終了を知らせるように再起生
    UIButton _button;
    _button = transform.FindChild(BUTTON_OK).gameObject.GetComponent<UIButton>();
    // This EventDelegate form finds the handler by its name, so these strings must match the
    // private method names TapOk and TapCancel.
    EventDelegate.Add(_button.onClick, new EventDelegate(this, "TapOk"));

    _button = transform.FindChild(BUTTON_CANCEL).gameObject.GetComponent<UIButton>();
    EventDelegate.Add(_button.onClick, new EventDelegate(this, "TapCancel"));
  }

  /**
   * コンポーネント配置
   */
  private void Setup()
  {
    if(m_user_town_quest == null){ return; }
    UILabel _label;
    // Cleared inside the per-item lambda and checked after the loop to decide whether OK stays
    // enabled.
    bool _have_item = true;

    // アイテムグリッド情報設定
    GameObject _original_item = transform.Find(GO_ORIGINAL_ITEM_ICON).gameObject;

    Transform _grid_trn       = transform.Find(GRID_ITEM);

    // クエスト必要アイテム分ループ
    System.Array.ForEach<GameClass.TownQuestNeedItem>(m_user_town_quest.need_items, (GameClass.TownQuestNeedItem item)=>
    {
      GameObject _child_obj = GameObject.Instantiate(_original_item) as GameObject;
      _child_obj.transform.parent = _grid_trn;
      _child_obj.transform.localScale = Vector3.one;

      // サーバーキャッシュから取得用
      GameClass.ItemInfo.ItemData _item_data = ServerCache.cacheGameData.itemInfo.Find(item.need_item_id);
      // 所持数をセット
      _item_data.count = TownUtility.GetItemNum(item.need_item_id);

      Transform _item_create_trn = _child_obj.transform.Find(ATTACH_CONSUMPTION_ITEM);
      IconItem _icon = IconItem.Create(_item_create_trn, "IconItemTown");
      _icon.SetData(_item_data);
      _icon.SetLongPress(new EventDelegate(()=>
      {
        // Ignores a long press while an item info popup is already open, so repeated presses do
        // not stack popups.
        if (PopupListManager.instance.hasOpenedPopup<PopupItemInfo>())
        {
          return;
        }
        // The detail view uses TownUtility's item data rather than this row's _item_data; when
        // that lookup gives null, nothing opens and no sound plays.
        GameClass.ItemInfo.ItemData _town_cache_item_data = TownUtility.GetItemData(item.need_item_id);
        if(_town_cache_item_data == null)
        {
          return;
        }

        SoundUtil.PlaySE_PositiveButton();

        PopupListManager.instance.Open<PopupItemInfo>(_town_cache_item_data).SetView(PopupItemInfo.eViewType.DETAIL);
      }));
      OKUtility.SetLayerRecursive(_icon.gameObject, "Popup2D");

      int _item_have_num = TownUtility.GetItemNum(item.need_item_id);
      _label             = _child_obj.transform.Find(LABEL_CONSUMPTION_ITEM_COUNT_MAX).gameObject.GetComponent<UILabel>();
      _label.text        = _item_have_num.ToString();

      // 所持数が必要数に満たなかったら警告カラーにする
      if(_item_have_num < item.need_item_count)
      {
        _label.color  = new Color(255,0,0);
        _have_item      = false;
      }
      else
      {
        _label.color = new Color(255,255,255);
      }

      _label             = _child_obj.transform.Find(LABEL_CONSUMPTION_ITEM_COUNT).gameObject.GetComponent<UILabel>();
      _label.text        = item.need_item_count.ToString();
    }
    );

    // 必要アイテム足りていなかったら、OKボタン押させない
    if(!_have_item)
    {
      // For example, holding 3 of a needed 4 for any single item greys OK; Cancel and back still
      // answer NO.
      UIButton _button_ok = transform.Find(BUTTON_OK).gameObject.GetComponent<UIButton>();
      _button_ok.isEnabled = false;
    }

    // クエストのユニット名を表示
    _label             = transform.Find(TEXT_UNIT_NAME).gameObject.GetComponent<UILabel>();
    _label.text        = m_user_town_quest.unit_name;

    // クエストのクライアント依頼内容テキストを表示
    _label = transform.FindChild(TEXT_DESC).gameObject.GetComponent<UILabel>();
    _label.text = m_user_town_quest.quest_desc;

    // アイコン設定
    string _atlas = "IconUnit/Npc/NAtlas/" + m_user_town_quest.unit_data_name;
    // Opens the unit's NPC atlas bundle only if it is not already open, then loads the atlas named
    // after unit_data_name and uses that same name as the sprite.
    if(!ResourceManager.IsOpenAB(_atlas))
    {
      ResourceManager.OpenAB(_atlas);
    }

    UISprite _unit_icon = transform.Find(SPRITE_UNIT_NAME).GetComponent<UISprite>();
    _unit_icon.atlas = ResourceManager.LoadToAB<UIAtlas>(_atlas, m_user_town_quest.unit_data_name);
    _unit_icon.spriteName = m_user_town_quest.unit_data_name;

    _original_item.SetActive(false);         // テンプレートは非表示に
    // グリッドリポジション再起生
    _grid_trn.gameObject.GetComponent<UIGrid>().Reposition();
  }
  /////////////////////////////////////////////////////////
  // ボタンイベント
  /////////////////////////////////////////////////////////

  private void TapOk()
  {
    // 他で格納済みなら処理しない
    if(m_town_quest_confirmation != eTownQuestConfirmation.OPEN)
    {
      return;
    }

    // The answer is stored before Close, so it is already final while the popup closes.
    m_town_quest_confirmation = eTownQuestConfirmation.YES;
    SoundUtil.PlaySE_PositiveButton();

    Close();
  }

  private void TapCancel()
  {
    // 他で格納済みなら処理しない
    if(m_town_quest_confirmation != eTownQuestConfirmation.OPEN)
    {
      return;
    }

    // Unlike OK, cancelling plays no sound, including when it comes from the back key.
    m_town_quest_confirmation = eTownQuestConfirmation.NO;

    Close();
  }

  public override bool OnPushBackButton()
  {
    if (!IsOpened())
      return false;

    // 他で格納済みなら処理しない
    if(m_town_quest_confirmation != eTownQuestConfirmation.OPEN)
    {
      return false;
    }

    TapCancel();

    return true;
  }
  /////////////////////////////////////////////////////////
}
