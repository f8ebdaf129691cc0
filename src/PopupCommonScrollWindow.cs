/*
 * Shows a title and a comment on two serialized labels, and closes itself when OK or the back
 * button is pressed. SetData only forwards to the base class, so text is set through the Title and
 * Comment properties.
 */
using UnityEngine;

public class PopupCommonScrollWindow : PopupController {

	//=====================================================
	// Public data types
	//=====================================================

	//=====================================================
	// Public function
	//=====================================================
	public string Title
	{
		get{ return m_title.text; }
		set{ m_title.text = value;}
	}

	public string Comment
	{
		get{ return m_comment.text; }
		set{ m_comment.text = value;}
	}

	public override void SetData( object _item_data )
	{
		base.SetData( _item_data );
		
	}
	
	public void OnPressOK()
	{
		SoundUtil.PlaySE_PositiveButton();
		this.Close(false);
	}
	
	/// <summary>
	/// Returns false while the popup is not opened, so the back press is not consumed; otherwise it
	/// acts as OK and reports the press as handled.
	/// </summary>
	public override bool OnPushBackButton()
	{
		if( this.IsOpened() == false)
			return false;
		this.OnPressOK();
		return true;
	}
	//=====================================================
	// Private function
	//=====================================================

	//=====================================================
	// Serialize variable
	//=====================================================
	[SerializeField]
	private UILabel	m_title;
	
	[SerializeField]
	private UILabel	m_comment;
	
	//=====================================================
	// private variable
	//=====================================================

};
