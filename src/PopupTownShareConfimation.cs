/*
 * Share popup for a town camera screenshot: the caller sets the file name through textureDataName,
 * IsFinishLoad builds the screenshot folder path under the persistent data path, and each share
 * button passes folder/name to sns.Share.
 */
using UnityEngine;

public class PopupTownShareConfimation : PopupController
{

	[SerializeField] private UIButton m_button_line;
	[SerializeField] private UIButton m_button_facebook;
	[SerializeField] private UIButton m_button_twitter;
	[SerializeField] private UIButton m_button_close;

	private string m_town_camera_path = string.Empty;
	private string m_texture_data_name = string.Empty;

	public string textureDataName { set { this.m_texture_data_name = value; } }

	protected override void Load()
	{
		base.Load();
	}

	protected override bool IsFinishLoad()
	{
		base.IsFinishLoad();

		this.m_town_camera_path = UnityEngine.Application.persistentDataPath + "/" + OKUtility.PATH_TOWN_CAMERA_SCREEN_SHOT_FOLDER;

		return true;
	}

	public void TapClose()
	{
		SoundUtil.PlaySE_NegativeButton();

		this.Close();
	}

	public void TapLine()
	{
		sns.Share(string.Empty, string.Empty, string.Format("{0}/{1}", this.m_town_camera_path, this.m_texture_data_name));
	}

	public void TapFacebook()
	{
		sns.Share(string.Empty, string.Empty, string.Format("{0}/{1}", this.m_town_camera_path, this.m_texture_data_name));
	}

	public void TapTwitter()
	{
		// Only this button passes a comment key as the first argument; the other two share with
		// empty text.
		sns.Share("twitter_comment", string.Empty, string.Format("{0}/{1}", this.m_town_camera_path, this.m_texture_data_name));
	}
}
