/*
 * Asks the user to confirm spending a number of jewels, shown as orbs, and exposes the answer
 * through useFundItemConfirmation for a caller to poll. The cost is set through useFundItemNum
 * before loading. Load resets the answer to OPEN, and IsFinishLoad then fills the held and cost
 * labels and wires OK and Cancel. While the popup is fully open, Update rewrites the held count
 * whenever the cached jewel total changes. No method here calls Close, so the answer only records
 * the choice.
 */
using UnityEngine;

public class PopupTownOverItem : PopupController
{
  /// <summary>
  /// OPEN means no answer yet; OK and CANCEL are final because every tap handler returns unless the
  /// state is still OPEN.
  /// </summary>
  public enum eUseFundItemConfirmation {
    OPEN,    
    OK,
    CANCEL
  }

  // 定数
  /////////////////////////////////////////////////////////
  private const string BUTTON_OK                     = "TransformObject/Button/Ok";
  private const string BUTTON_CANCEL                 = "TransformObject/Button/Cancel";
  private const string LABEL_HAVE_FUNDITEM_NUM       = "TransformObject/OrbCount/Lbl1_Count";
  private const string LABEL_USE_FUNDITEM_NUM        = "TransformObject/Button/Ok/Lbl1_Count";
  /////////////////////////////////////////////////////////

  // フィールド
  /////////////////////////////////////////////////////////
  private eUseFundItemConfirmation m_confirmation_state;
  /// <summary>
  /// Jewel cost. It must be set before IsFinishLoad, because the cost label is written only there,
  /// although TapOk compares it again at tap time.
  /// </summary>
  private int m_use_funditem_num = 0;

  private UILabel m_label_have_orb_num;
  /// <summary>
  /// Last jewel total shown, so Update rewrites the label only when the server cache value differs
  /// from it.
  /// </summary>
  private int m_cache_orb_num = 0;
  /////////////////////////////////////////////////////////

  // プロパティ
  /////////////////////////////////////////////////////////
  public eUseFundItemConfirmation useFundItemConfirmation
  {
    get { return m_confirmation_state; }
  }
  public int useFundItemNum { set { m_use_funditem_num = value; } }
  /////////////////////////////////////////////////////////

  // デフォルトのメソッド
  /////////////////////////////////////////////////////////
  /**
   * ロード中 .
   */
  protected override void Load()
  {
    // Reset before the base load so a freshly loaded popup starts unanswered.
    m_confirmation_state = eUseFundItemConfirmation.OPEN;
    base.Load();
  }

  /**
   * ロード終了.
   */
  protected override bool IsFinishLoad()
  {
    base.IsFinishLoad();

    // InitParam runs before InitButton, so labels show values before any tap can be handled.
    InitParam();

    InitButton();

    return true;
  }
  /////////////////////////////////////////////////////////
  
  private void InitParam()
  {
    m_cache_orb_num = ServerCache.cacheUserData.jewel;

    m_label_have_orb_num   = transform.FindChild(LABEL_HAVE_FUNDITEM_NUM).GetComponent<UILabel>();
    if(m_label_have_orb_num != null)
    {
      m_label_have_orb_num.text = m_cache_orb_num.ToString();
    }

    UILabel _label = transform.FindChild(LABEL_USE_FUNDITEM_NUM).GetComponent<UILabel>();
    if(_label != null)
    {
      _label.text = m_use_funditem_num.ToString();
    }
  }

  /**
   * ボタン初期化
   */
  private void InitButton()
  {
    //共通 タップされた時に自身の終了を知らせるように再起生
    UIButton _button;
    _button = transform.FindChild(BUTTON_OK).GetComponent<UIButton>(); EventDelegate.Add(_button.onClick, new EventDelegate(TapOk));
    _button = transform.FindChild(BUTTON_CANCEL).GetComponent<UIButton>(); EventDelegate.Add(_button.onClick, new EventDelegate(TapCancel));
  }

  public override void Update()
  {
    base.Update();

    // Limited to OPEN_DONE so the label is not refreshed while the popup is still opening or
    // closing.
    if(state == PopupController.eState.OPEN_DONE && 
       m_cache_orb_num != ServerCache.cacheUserData.jewel)
    {
      m_cache_orb_num = ServerCache.cacheUserData.jewel;

      if(m_label_have_orb_num != null)
      {
        m_label_have_orb_num.text = m_cache_orb_num.ToString();
      }
    }
  }
  /////////////////////////////////////////////////////////
  // ボタンイベント
  /////////////////////////////////////////////////////////
  void TapOk()
  {
    if(m_confirmation_state != eUseFundItemConfirmation.OPEN)
    {
      return;
    }

    SoundUtil.PlaySE_PositiveButton();

    // Checked against the live cached total rather than m_cache_orb_num. For example, a cost of 30
    // with 20 jewels opens the not-enough popup and leaves the state OPEN, so the user can answer
    // again.
    if(m_use_funditem_num > ServerCache.cacheUserData.jewel)
    {
      var _obj     = GameObject.FindWithTag("SceneRoot");
      var _manager = (TownManager)_obj.GetComponent(typeof(TownManager));
      _manager.OpenNotEnoughPopup();
      return;
    }

    // Only reached when the jewels cover the cost; the caller reads OK and does the spending.
    m_confirmation_state = eUseFundItemConfirmation.OK;
  }

  void TapCancel()
  {
    if(m_confirmation_state != eUseFundItemConfirmation.OPEN)
    {
      return;
    }

    SoundUtil.PlaySE_NegativeButton();

    m_confirmation_state = eUseFundItemConfirmation.CANCEL;
  }

  public override bool OnPushBackButton()
  {
    if (!IsOpened())
      return false;

    // Once answered, the back key is left unhandled rather than recording a second answer.
    if(m_confirmation_state != eUseFundItemConfirmation.OPEN)
    {
      return false;
    }

    TapCancel();

    return true;
  }
  /////////////////////////////////////////////////////////
}
