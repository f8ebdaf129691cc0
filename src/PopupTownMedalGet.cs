/*
 * Shows a medal the player has earned, with the unit icon and name and the experience gained. Init
 * must be called before Load, because Load reads the unit's icon bundle path and name. Update runs
 * a small state machine: once the open animation finishes, it asks the header to move orbs to the
 * orb anchor, waits for that to end and then enables OK. Closing fires a close event that spawns
 * an experience effect at the OK button. OnDestroy closes the icon bundle only if this popup
 * opened it.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// メダル入手ポップアップ.
/// </summary>
public class PopupTownMedalGet : PopupController {
  #region enum

  /// <summary>
  /// タウンメダル入手ポップアップ状態.
  /// </summary>
  private enum eTownMedalGet
  {
    OPEN,               // オープン.
    OPENED,             // オープン終わった.
    BOOKMARK_MOVE_WAIT, // ブックマーク移動終わるのを待つ.
    CLOSE,              // 閉じる.
  }

  #endregion enum

  #region SerializeField

  [SerializeField] private IconCommon m_item_icon;  // 召喚するキャラのカード画像：アイテムと同じなので.
	[SerializeField] private UISprite m_unit_icon;    // ユニットアイコン：アイテムと同じなので.
  [SerializeField] private UISprite m_medal_icon;   // メダルアイコン.
  [SerializeField] private UISprite m_medal_back;   // メダル背景.
  [SerializeField] private UILabel  m_unit_name;    // ユニット名.
  [SerializeField] private UILabel  m_get_exp;      // 獲得経験値.

  #endregion SerializeField

  #region 変数

  private GameClass.UserTownUnitAction m_unit_action; // ユニット情報.
  /// <summary>
  /// True only when this popup opened the bundle, so OnDestroy never closes a bundle another user
  /// had already opened.
  /// </summary>
  private bool m_load_ab;                             // アセットバンドルロードフラグ.
  private eTownMedalGet m_town_medal_get_state = eTownMedalGet.OPEN;  // タウンメダル状態.
  /// <summary>
  /// When this anchor is missing, the orb move is skipped and OK is enabled directly.
  /// </summary>
  private Transform m_trans_orb;                      // オーブ余り座標.
  private int      m_add_orb_num = 0;                 // たされたオーブの数.
  private int      m_add_exp_num = 0;                 //  加算されるexp

  private UIButton m_button_ok;

  #endregion 変数

  #region プロパティ

  public bool IsEnd {
    get {
      return m_town_medal_get_state == eTownMedalGet.CLOSE;  
    }
  }
  /// <summary>
  /// Should be set before the open animation ends, because Update passes it to the orb move at that
  /// moment.
  /// </summary>
  public int addOrbNum {
    set {
      m_add_orb_num = value;
    }
  }
  #endregion プロパティ

  public void Init(GameClass.UserTownUnitAction _unit_action,int _get_exp) {
    m_unit_action = _unit_action;
    m_add_exp_num = _get_exp;
    m_get_exp.text = _get_exp.ToString();

    // medal_type indexes the prefix table, and the same prefix yields both the background and mask
    // sprite names.
    string icon_prefix = TownUtility.MEDAL_SPRITE_NAME[ m_unit_action.medal_type ];
    m_medal_back.spriteName = icon_prefix+"_Chara";
    m_medal_icon.spriteName = icon_prefix+"_Mask";
  }

  protected override void Load() {
    if( ResourceManager.IsOpenAB(m_unit_action.ICON_AB_PATH) == false ) {
      ResourceManager.OpenAB(m_unit_action.ICON_AB_PATH);
      m_load_ab = true;
    }
    UIAtlas atlas = ResourceManager.LoadToAB<UIAtlas>(m_unit_action.ICON_AB_PATH, m_unit_action.ICON_AB_NAME, true);
    if( atlas != null ) {
      m_unit_icon.atlas = atlas;
    }
    m_unit_icon.spriteName = m_unit_action.ICON_AB_NAME;

    // 名前.
    m_unit_name.text = m_unit_action.name;

    {
      var cacheTransform = this.transform;
      var okTrans = cacheTransform.Find("TransformObject/Button/Ok");
      if (okTrans != null) {
        m_button_ok = okTrans.GetComponent<UIButton>();
      }

      m_trans_orb = cacheTransform.Find("TransformObject/Ofb");
    }

    if (m_button_ok != null) {
      // Kept disabled until the orb step finishes in Update.
      m_button_ok.isEnabled = false;
      SetCloseEvent(new EventDelegate( ()=>{
        TownUtility.CreateExpEffect(m_button_ok.transform.position , m_add_exp_num);
      }));
    }

    m_town_medal_get_state = eTownMedalGet.OPEN;
  }

  protected override bool IsFinishLoad() {
    base.IsFinishLoad();

    SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_GET_MEDAL_POPUP );

    return true;
  }

	public override void Update()
  {
    base.Update();
    // 状態に応じて処理を分岐する.
    switch( m_town_medal_get_state ) {
    case eTownMedalGet.OPEN:
      // Waits for the base popup's open animation before starting the orb move.
      if( state == eState.OPEN_DONE ) {
        if( m_trans_orb != null ) {
          HeaderMenuController.instance.RequestMoveOrb(m_trans_orb, m_add_orb_num);
          m_town_medal_get_state = eTownMedalGet.BOOKMARK_MOVE_WAIT;
        }
        else {
          // もしTransformがなかったら無視する.
          m_town_medal_get_state = eTownMedalGet.OPENED;

          if (m_button_ok != null) {
            m_button_ok.isEnabled = true;
          }
        }
      }
      break;
    case eTownMedalGet.BOOKMARK_MOVE_WAIT:
      // Polled every frame until the header reports the orbs have arrived.
      if( HeaderMenuController.instance.IsEndMovingOrb() ) {
        m_town_medal_get_state = eTownMedalGet.OPENED;

        if (m_button_ok != null) {
          m_button_ok.isEnabled = true;
        }
      }
      break;
    }
  }

  /// <summary>
  /// メダル獲得ポップアップ終了.
  /// </summary>
  void OnDestroy() {
    if( m_load_ab ) {
      ResourceManager.CloseAB(m_unit_action.ICON_AB_PATH);
      m_load_ab = false;
    }
    // Requests a collection after the icon bundle may have been closed.
    GlobalObject.RequestGC();
  }

  public void TapClose() {
    if (m_town_medal_get_state == eTownMedalGet.CLOSE) {
      return;
    }
    // Set before closing so repeated taps and back presses are ignored.
    m_town_medal_get_state  = eTownMedalGet.CLOSE;

    SoundUtil.PlaySE_PositiveButton();

    Close(false);
  }

  public override bool OnPushBackButton() {
    if ( !IsOpened() ) {
      return false;
    }

    if (m_town_medal_get_state == eTownMedalGet.CLOSE) {
      return false;
    }

    TapClose();
    return true;
  }
}
