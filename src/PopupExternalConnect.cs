using UnityEngine;

public class PopupExternalConnect : PopupController {

	private string m_url;

	/// <summary>
	/// 受け渡し.
	/// </summary>
	/// <param name="_arg">Argument.</param>
	public override void SetData(object _arg)
	{
		base.SetData( _arg );

		// The argument must be a string URL.
		m_url = (string)_arg;
	}

	/// <summary>
	/// 閉じるボタン押下時.
	/// </summary>
	public void OnClcikClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		this.Close(false);
	}

	/// <summary>
	/// Urlの表示.
	/// </summary>
	public void OnClcikUrlOpen()
	{
		// Opens the page in the platform browser, then closes the prompt.
		Application.OpenURL( m_url );
		this.Close(false);
	}
	
}
