/*
 * Asks whether to delete a saved town screenshot: Yes deletes the file at the given path, No
 * leaves it. Either answer is recorded once in stateTownDeleteConfimation for the caller to read.
 * The popup does not close itself, and the back button counts as No while no answer has been
 * given.
 */
using System.IO;
using UnityEngine;

public class PopupTownDeleteConfimation : PopupController
{
    public enum eTownDeleteConfimation
    {
        NONE = 0,
        YES,
        NO
	}
	// ========================================================
	// インスペクタ参照
	// ========================================================
	// ボタン
	[SerializeField]
	private UIButton m_button_yes;

	[SerializeField]
	private UIButton m_button_no;

	/// <summary>
	/// Stays NONE until the first answer; once it changes, further taps and back presses are
	/// ignored.
	/// </summary>
	private eTownDeleteConfimation m_town_delete_confimation = eTownDeleteConfimation.NONE;
	public eTownDeleteConfimation stateTownDeleteConfimation
	{
		get { return m_town_delete_confimation; }
	}

	/// <summary>
	/// Passed straight to File.Delete, so it has to be a usable file path, not just a bare name.
	/// </summary>
	private string m_texture_data_name = string.Empty;
    public string textureDataName
    {
        set { m_texture_data_name = value; }
    }
	// ロード
	protected override void Load()
	{
		base.Load();
	}

	// ロード終わったら
	protected override bool IsFinishLoad()
	{
		base.IsFinishLoad();

		return true;
	}

	public void TapYes()
	{
        if (m_town_delete_confimation != eTownDeleteConfimation.NONE)
        {
            return;
        }

		// File.Delete does not throw when the file is already missing, so YES is recorded either
		// way.
		SoundUtil.PlaySE_PositiveButton();
        // 消すしかない
        File.Delete(m_texture_data_name);
        m_town_delete_confimation = eTownDeleteConfimation.YES;
	}

	public void TapNo()
	{
        if (m_town_delete_confimation != eTownDeleteConfimation.NONE)
        {
            return;
        }

		SoundUtil.PlaySE_NegativeButton();
		m_town_delete_confimation = eTownDeleteConfimation.NO;
	}

	//***********************************************
	// デバイスのバックボタンが押された
	//***********************************************
	public override bool OnPushBackButton()
	{
		if (!IsOpened())
		{
			return false;
		}

        // フェーズ中もう終わりかけ以外
        if (m_town_delete_confimation != eTownDeleteConfimation.NONE)
        {
            return false;
        }
        // While no answer has been given, back acts as No and is reported as handled.
        TapNo();

        return true;
    }

}
