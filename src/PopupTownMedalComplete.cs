/*
 * Announces that a unit's medal collection is complete and shows the unit name and its medal
 * object name. Init must be called with the unit id before the labels make sense. Yes closes the
 * popup and opens the memories house with that unit preselected, while no or back just closes it.
 * m_is_tap stops any further input after yes.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// メダルサムネイル表示ポップアップ.
/// </summary>
public class PopupTownMedalComplete : PopupController {
  #region SerializeField

  [SerializeField] private UILabel m_label_charactername;
  [SerializeField] private UILabel m_label_object_name;

  #endregion SerializeField

  #region 変数

  private bool m_is_tap = false;
  private int m_unit_id = 0;

  #endregion 変数

  /// <summary>
  /// メダル獲得ポップアップ初期化処理.
  /// </summary>
  /// <param name="_unit_id">ユニットID.</param>
  /// <param name="_unit_name">ユニット名.</param>
  public void Init( int _unit_id, string _unit_name) {
    m_unit_id =_unit_id;
    if ( m_label_charactername != null ) {
      m_label_charactername.text = _unit_name;
    }

    if( m_label_object_name != null ) {
      m_label_object_name.text = TownUtility.GetMedalObjectData( _unit_id ).object_name;
    }
    
    SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_GET_MEDAL_ALL );
  }

  public void TapYes() {
    if ( m_is_tap ) {
      return;
    }

    SoundUtil.PlaySE_PositiveButton();

    m_is_tap = true;
    // Closes first, then hands the saved unit id to the memories house and triggers its touch
    // handling.
    Close(true);

    MemoriesHouse.Instance.set_def_select_unit_id= m_unit_id;
    MemoriesHouse.Instance.OnTouch(null);
  }

  public void TapNo() {
    if ( m_is_tap ) {
      return;
    }

    // Does not set m_is_tap, so back can still route here.
    SoundUtil.PlaySE_NegativeButton();

    Close(true);
  }

  public override bool OnPushBackButton() {
    if ( !IsOpened() ) {
      return false;
    }

    if ( m_is_tap ) {
      return false;
    }

    TapNo();
    return true;
  }

  void ErrorSetMedalObject() {
    Close(false);
  }
}
