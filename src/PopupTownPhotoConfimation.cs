/*
 * Shows a saved town photo, read from a PNG path, together with its day label, and lets the user
 * close, share or delete it. texturePath and labelDay must be set before loading finishes, because
 * IsFinishLoad reads them only once. Share and delete just record the choice in
 * stateTownPhotoConfimation for a caller to read, and they disable the buttons. Close and the back
 * key close the popup and disable the buttons without changing that choice.
 */
using UnityEngine;

public class PopupTownPhotoConfimation : PopupController 
{
  public enum eTownPhotoConfimation
  {
    UPDATE,    
    SHARE,
    DELETE,
  }

  // フィールド
  /////////////////////////////////////////////////////////
  [SerializeField]
  private UIButton m_button_close = null;
  [SerializeField]
  private UIButton m_button_share = null;
  [SerializeField]
  private UIButton m_button_delete = null;

  [SerializeField]
  private UILabel  m_label_day  = null;
  [SerializeField]
  private GameObject m_go_attach_photo = null;

  /// <summary>
  /// Starts at UPDATE, the first enum member, and only TapShare or TapDelete changes it.
  /// </summary>
  private eTownPhotoConfimation m_town_photo_confimation;

  private string m_texture_path = string.Empty;
  private string m_day          = string.Empty;
  /////////////////////////////////////////////////////////
  //プロパティ
  /////////////////////////////////////////////////////////
  public string texturePath
  {
    set { m_texture_path = value; }
  }
  public string labelDay
  {
    set { m_day = value; }
  }
  public eTownPhotoConfimation stateTownPhotoConfimation
  {
    get { return m_town_photo_confimation; }
  }
  /////////////////////////////////////////////////////////
  // デフォルトメソッド
  /////////////////////////////////////////////////////////
  protected override void Load()
  {
    base.Load();
  }
  protected override bool IsFinishLoad()
  {
    base.IsFinishLoad();

    SetTextureData();

    return true;
  }
  /////////////////////////////////////////////////////////
  private void SetTextureData()
  {
    UITexture _texture = m_go_attach_photo.GetComponent<UITexture>();
    // The texture comes from the stored path when loading finishes; setting texturePath later has
    // no effect on what is shown.
    _texture.mainTexture = TownUtility.ReadPng(m_texture_path);

    m_label_day.text = m_day;
  }

  /**
   * ボタン有効化処理を設定する
   */
  private void SetButtonEnable(bool _flag)
  {
    // Switches the close, delete and share buttons together; every tap handler turns them off
    // after acting.
    m_button_close.enabled = _flag;
    m_button_delete.enabled = _flag;
    m_button_share.enabled = _flag;
  }
  /////////////////////////////////////////////////////////
  // ボタンイベント
  /////////////////////////////////////////////////////////
  public void TapClose()
  {
    // Close is requested first, then the sound plays and the buttons are disabled in the same
    // call.
    Close();
    SoundUtil.PlaySE_NegativeButton();
    SetButtonEnable(false);
  }

  public override bool OnPushBackButton()
  {
    if (!IsOpened())
      return false;

    TapClose();

    return true;
  }

  public void TapShare()
  {
    // Only the choice is stored; this popup neither closes nor deletes anything itself.
    m_town_photo_confimation = eTownPhotoConfimation.SHARE;

    SoundUtil.PlaySE_PositiveButton();
    SetButtonEnable(false);
  }

  public void TapDelete()
  {
    m_town_photo_confimation = eTownPhotoConfimation.DELETE;

    SoundUtil.PlaySE_PositiveButton();
    SetButtonEnable(false);
  }
  /////////////////////////////////////////////////////////
}
