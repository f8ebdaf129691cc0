/*
 * Shows a title and a comment with either one OK button or an OK/Cancel pair, filled from a
 * CommonWindowParam through SetData. Init switches the matching button group on and caches its OK
 * and Cancel buttons, which the label, event and back-button methods then use. Callers that attach
 * handlers must call SetData or Init first, because until then m_ok and m_cancel are null. Title
 * and comment text get their label's tint embedded as an inline color tag.
 */
using System;
using UnityEngine;

public class PopupCommonWindow : PopupController {

	//=====================================================
	// Public data types
	//=====================================================

	public enum eButtonType
	{
		OK_ONLY		=	0,
		OK_CANCEL,
	}

	/// <summary>
	/// Carries the button layout and the two strings for SetData; the defaults give an OK-only
	/// window with an empty title and comment.
	/// </summary>
	public class CommonWindowParam
	{
		public eButtonType type;
		public string title;
		public string comment;

		public CommonWindowParam( eButtonType _type = eButtonType.OK_ONLY , string _title = "" , string _comment = "" )
		{
			type = _type;
			title = _title;
			comment = _comment;
		}
	};

	//=====================================================
	// Public function
	//=====================================================
	public Transform transOkButton
	{
		// Falls back to the window's own transform when no OK button has been cached, so callers
		// get a transform either way.
		get
		{
			if( m_ok != null )
				return m_ok.transform;
			return transform;
		}
	}
	
	public override void SetData( object _common_window_param )
	{
		base.SetData( _common_window_param );

		// The argument must be a CommonWindowParam; any other object makes this cast throw.
		CommonWindowParam param = ( CommonWindowParam )_common_window_param;

		Init( param.type );
		SetTitle( param.title );
		SetComment( param.comment );
	}

	// Ignore the back button.
	public void SetIgnoreBack()
	{
		m_ignore_back_button = true;
	}

	// INIT.
	public void Init( eButtonType _type )
	{
		// Set button type.
		m_button_type = _type;
		
		// Set certain button objects active /inactive by type.
		GameObject button_type_object = null;
		if( m_button_type == eButtonType.OK_ONLY )
		{
			// OK_ONLY ON.
			if( m_button_ok_only != null )
			{
				m_button_ok_only.SetActive( true );
			}

			// OK_CANCEL OFF.
			if( m_button_ok_cancel != null )
			{
				m_button_ok_cancel.SetActive( false );
			}

			button_type_object = m_button_ok_only;
		}
		else if( m_button_type == eButtonType.OK_CANCEL )
		{
			// OK_ONLY OFF.
			if( m_button_ok_only != null )
			{
				m_button_ok_only.SetActive( false );
			}
			
			// OK_CANCEL ON.
			if( m_button_ok_cancel != null )
			{
				m_button_ok_cancel.SetActive( true );
			}
			
			button_type_object = m_button_ok_cancel;
		}

		// Take button reference active only.
		if( button_type_object != null )
		{
			// Only children named exactly OK and Cancel are picked up; a group without a Cancel
			// child leaves m_cancel as any earlier Init set it.
			Transform temp_button = button_type_object.transform.FindChild( "OK" );
			if( temp_button != null )
			{
				m_ok = temp_button.GetComponent<UIButton>();
			}

			temp_button = button_type_object.transform.FindChild( "Cancel" );
			if( temp_button != null )
			{
				m_cancel = temp_button.GetComponent<UIButton>();
			}
		}
	}
	
	
	// Edit ok button label.
	public void SetOkButtonLabel( string _text )
	{
		// Button reference none.
		if( m_ok == null )
		{
			return;
		}
		
		UILabel temp_label = m_ok.transform.FindChild( "Lbl1_Title" ).GetComponent<UILabel>();
		if( temp_label == null )
		{
			return;
		}
		temp_label.text = _text;
	}
	
	
	// Edit cancel button label.
	public void SetCancelButtonLabel( string _text )
	{
		// Button reference none.
		if( m_cancel == null )
		{
			return;
		}
		
		UILabel temp_label = m_cancel.transform.FindChild( "Lbl1_Title" ).GetComponent<UILabel>();
		if( temp_label == null )
		{
			return;
		}
		temp_label.text = _text;
	}
	
	
	// Set the ok button event.
	public void SetOkButtonEvent( MonoBehaviour _target , string _method , GameObject _param = null )
	{
		SetButtonEvent( m_ok , _target , _method , _param );
	}
	
	
	// Set the ok button event.
	public void SetOkButtonEvent( EventDelegate _event )
	{
		SetButtonEvent( m_ok , _event );
	}
	
	
	// Set the cancel button event.
	public void SetCancelButtonEvent( MonoBehaviour _target , string _method , GameObject _param = null )
	{
		SetButtonEvent( m_cancel , _target , _method , _param );
	}
	
	
	// Set the cancel button event.
	public void SetCancelButtonEvent( EventDelegate _event )
	{
		SetButtonEvent( m_cancel , _event );
	}
	

	// Set title.
	public void SetTitle( string _title )
	{
		// Color.
		Color tempColor = m_title.color;
		// Embeds the current tint as a color tag. A color of (1, 0.5, 0) gives bytes 255, 127 and
		// 0; BitConverter writes FF-7F-00, and removing the dashes leaves [FF7F00]. The label tint
		// is then set to white so it does not alter the tagged color.
		string hexColor = string.Format( "[{0}]" , System.BitConverter.ToString( new byte[] { (byte)( tempColor.r * 255 ) , (byte)( tempColor.g * 255 ), (byte)( tempColor.b * 255 ) } ).Replace( "-" , string.Empty ) );
		m_title.color = Color.white;

		// Text.
		m_title.text = hexColor + _title;
	}


	public void SetTitleAlignment( NGUIText.Alignment _alignment )
	{
		m_title.alignment = _alignment;
	}


	// Set comment.
	public void SetComment( string _comment )
	{
		// Color.
		Color tempColor = m_comment.color;
		// Same tag conversion as SetTitle, taken from the comment label's tint.
		string hexColor = string.Format( "[{0}]" , System.BitConverter.ToString( new byte[] { (byte)( tempColor.r * 255 ) , (byte)( tempColor.g * 255 ), (byte)( tempColor.b * 255 ) } ).Replace( "-" , string.Empty ) );
		m_comment.color = Color.white;
		
		// Text.
		m_comment.text = hexColor + _comment;
	}

	
	public void SetCommentAlignment( NGUIText.Alignment _alignment )
	{
		m_comment.alignment = _alignment;
	}


	//  ok button press callback.
	public void OnPressOK()
	{
		SoundUtil.PlaySE_PositiveButton();

		// When yg is set, its Execute runs before the window closes; the OK sound plays in either
		// case.
		if( this.yg != null )
		{
			this.yg.Execute();
		}
		Close(false);
	}

	// cancel button press callback.
	public void OnPressCancel()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close(false);
	}

	// 無視するか.
	public override bool OnPushBackButton()
	{
		// Returning true claims the back press, so after SetIgnoreBack the window stays open and
		// the press goes no further. A window that is not opened returns false so the press passes
		// on.
		if(m_ignore_back_button)
			return true;
		if( this.IsOpened() == false)
			return false;
		// Back acts like the visible dismiss button: Cancel's handlers in OK_CANCEL mode, OK's in
		// OK_ONLY mode. Only handlers already in onClick run, so with none the press is consumed
		// and nothing else happens.
		if( m_button_type == eButtonType.OK_CANCEL)
		{
			if (m_cancel != null && m_cancel.onClick.Count > 0)
				EventDelegate.Execute(m_cancel.onClick);
		}
		else if( m_button_type == eButtonType.OK_ONLY)
		{
			if (m_ok != null && m_ok.onClick.Count > 0)
				EventDelegate.Execute(m_ok.onClick);
		}
		return true;
	}

	//=====================================================
	// Private function
	//=====================================================

	// Set event.
	private void SetButtonEvent( UIButton _button , MonoBehaviour _target , string _method , GameObject _param = null )
	{
		// Builds a delegate to the named method on the target. When a GameObject is given it fills
		// the first parameter, so the method must take at least one parameter.
		EventDelegate eventdelegate = new EventDelegate( _target , _method );
		if( _param != null )
		{
			EventDelegate.Parameter eventParam = eventdelegate.parameters[0];
			eventParam.obj = _param.gameObject;
		}
		
		
		SetButtonEvent( _button , eventdelegate );
	}
	

	// Set event.
	private void SetButtonEvent( UIButton _button , EventDelegate _event )
	{
		_button.onClick.Add( _event );
	}
	
	//=====================================================
	// Serialize variable
	//=====================================================

	[SerializeField]
	private UILabel m_title;

	[SerializeField]
	private UILabel m_comment;

	[SerializeField]
	private GameObject m_button_ok_only;

	[SerializeField]
	private GameObject m_button_ok_cancel;
	
	//=====================================================
	// private variable
	//=====================================================

	// Button type.
	private eButtonType m_button_type;

	// Button reference.
	private UIButton m_ok;
	private UIButton m_cancel;
	
	/// <summary>
	/// Set only by SetIgnoreBack and never cleared in this class.
	/// </summary>
	private bool m_ignore_back_button;
	
};
