/*
 * Popup that fills its title and description from localized text. Its setting button opens a
 * screen through AndroidPermission, and its close button or the device back key quits the
 * application.
 */
using UnityEngine;

public class PopupAndroidPermission : PopupController
{
	[SerializeField]
	private UILabel m_title_label;

	[SerializeField]
	private UILabel m_desc_label;

	protected override void Load()
	{
		base.Load ();

		m_title_label.text = StaticTextLoader.GetLocalTextByKey("AndroidPermissionTitle");
		m_desc_label.text = StaticTextLoader.GetLocalTextByKey("AndroidPermissionDesc");
	}

	/// <summary>
	/// 設定クリック
	/// </summary>
	public void OnClcikSetting()
	{
		SoundUtil.PlaySE_PositiveButton();
		AndroidPermission.OpenManageActivity();
	}

	/// <summary>
	/// 閉じるクリック
	/// </summary>
	public void OnClcickClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		// Closing does not just dismiss the popup; it ends the app, and the back key goes through
		// this same path.
		Application.Quit ();
	}

	/// <summary>
	/// Androidの端末バックボタン.
	/// </summary>
	/// <returns></returns>
	public override bool OnPushBackButton()
	{
		if (!IsOpened ()) {
			return false;
		}

		OnClcickClose ();
		return true;
	}
}
