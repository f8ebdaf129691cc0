/*
 * Shows a confirmation popup that names a town medal object. The object is looked up in the user's
 * cached town objects by the unit id held in the PopupTownMemory passed to SetData. OK, Cancel and
 * the back key each close it, and they share one click flag so only the first press acts.
 */
using UnityEngine;

public class PopupTownObjectConfirmation : PopupController
{
  // フィールド
  /////////////////////////////////////////////////////////
  [SerializeField]
  private UILabel m_label_object_name = null;

  private PopupTownMemory m_popup_town_memory = null;
  /////////////////////////////////////////////////////////
  private bool is_click = false;

  // Methods
  /////////////////////////////////////////////////////////
  public override void SetData(object _arg)
  {
    base.SetData(_arg);

    // Cleared on every SetData, so the first press after new data is accepted.
    is_click = false;

    m_popup_town_memory = (PopupTownMemory)_arg;

    // Find returns null when no cached object has the selected unit id, and the label then keeps
    // whatever text it already had.
    GameClass.UserTownObject _user_town_object = GlobalObject.Instance.serverTownUserChache.user_town_medal_objects.Find(x=>x.unit_id == m_popup_town_memory.select_medal_unit_id);

    if(_user_town_object != null)
    {
      m_label_object_name.text = _user_town_object.object_name;
    }
  }

  /////////////////////////////////////////////////////////
  // ボタン関数
  /////////////////////////////////////////////////////////
  public void OnClickOk()
  {
    if(is_click)
    {
      return;
    }

    is_click = true;

    SoundUtil.PlaySE_PositiveButton();

    Close();
  }

  public void OnClickCancel()
  {
    if(is_click)
    {
      return;
    }

    is_click = true;

    SoundUtil.PlaySE_NegativeButton();

    Close();
  }

  public override bool OnPushBackButton()
  {
    if (!IsOpened())
      return false;

    // Once a press has run, returning false leaves the back key unhandled here instead of closing
    // twice.
    if(is_click)
    {
      return false;
    }

    OnClickCancel();

    return true;
  }
  /////////////////////////////////////////////////////////
}
