using UnityEngine;

/// <summary>
/// Generic window popup with an automatic size adjustment function.
/// </summary>
public class PopupAutoFitCommonWindow : PopupController {

	//=====================================================
	// Public data types
	//=====================================================

	public enum eButtonType
	{
		OK_ONLY		=	0,
		OK_CANCEL,
	}

	/// <summary>
	/// Parameter object passed through SetData; the constructor defaults give an OK-only window
	/// with empty title and comment.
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

	public override void SetData( object _common_window_param )
	{
		base.SetData( _common_window_param );

		// The argument must be a CommonWindowParam; any other type throws an InvalidCastException
		// here.
		CommonWindowParam param = ( CommonWindowParam )_common_window_param;

		// Init must run first: it caches the background sizes and positions that SetComment's
		// resize measures against.
		Init( param.type );
		SetTitle( param.title );
		SetComment( param.comment );
	}


	// INIT.
	public void Init( eButtonType _type )
	{
		// Set button type.
		m_button_type = _type;

		// Background parts ( automatic resizing ).
		m_background_parts = m_background.transform.GetComponentsInChildren<UISprite>( true );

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
			// OK and Cancel are looked up only under the button group made active, so the
			// references point at visible buttons.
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

		// Original size.
		m_default_comment_size = GetBackGroundPart( m_background_parts , "Frame" ).localSize.y - 28.0f;
		// The default frame and background heights are baselines; ResizeAndRePosition adds the
		// comment's growth to them rather than compounding on current heights.
		m_default_frame_size = GetBackGroundPart( m_background_parts , "Frame" ).localSize.y;
		m_default_background_size = GetBackGroundPart( m_background_parts , "Background" ).localSize.y;

		// Original position.
		object_parent = transform.FindChild( "TransformObject" );
		// Init throws if the hierarchy has no "TransformObject" child with a "Buttons" child.
		m_default_parent_pos = object_parent.localPosition.y;

		buttons = object_parent.FindChild( "Buttons" );
		m_default_button_pos = buttons.localPosition.y;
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
		// The label's tint is moved into an NGUI colour tag and the label set to white, so the
		// text keeps its colour while inline tags can override it. For a colour of (1, 0.5, 0) the
		// prefix is "[FF7F00]".
		string hexColor = string.Format( "[{0}]" , System.BitConverter.ToString( new byte[] { (byte)( tempColor.r * 255 ) , (byte)( tempColor.g * 255 ), (byte)( tempColor.b * 255 ) } ).Replace( "-" , string.Empty ) );
		m_title.color = Color.white;

		// Text.
		m_title.text = hexColor + _title;
	}


	// Set comment.
	public void SetComment( string _comment )
	{
		// Color.
		Color tempColor = m_comment.color;
		string hexColor = string.Format( "[{0}]" , System.BitConverter.ToString( new byte[] { (byte)( tempColor.r * 255 ) , (byte)( tempColor.g * 255 ), (byte)( tempColor.b * 255 ) } ).Replace( "-" , string.Empty ) );
		m_comment.color = Color.white;

		// Text.
		m_comment.text = hexColor + _comment;

		// Resize.
		ResizeAndRePosition();

		// Save the size of current comments.
		m_before_comment_size = m_comment.localSize.y;
	}
	
	
	// Resizing.
	private void ResizeAndRePosition()
	{
		// Difference between the current comment size and the default comment size.
		float sizeDifference = ( m_comment.localSize.y - m_default_comment_size );
		
		// Setting of the background height.
		float background_size = ( m_default_background_size + sizeDifference );
		UISprite temp_back_ground = null;
		temp_back_ground = GetBackGroundPart( m_background_parts , "Frame" );
		if( temp_back_ground != null )
		{
			// Every part grows by the same delta; for example, a comment 40 units taller than the
			// default adds 40 to the frame and to each background.
			temp_back_ground.height = (int)( m_default_frame_size + sizeDifference );
		}
		temp_back_ground = GetBackGroundPart( m_background_parts , "Background" );
		if( temp_back_ground != null )
		{
			temp_back_ground.height = (int)background_size;
		}
		temp_back_ground = GetBackGroundPart( m_background_parts , "Background_Fore" );
		if( temp_back_ground != null )
		{
			temp_back_ground.height = (int)background_size;
		}
		temp_back_ground = GetBackGroundPart( m_background_parts , "Background_Pattern" );
		if( temp_back_ground != null )
		{
			// The pattern stays 25 units shorter than the background.
			temp_back_ground.height = (int)background_size - 25;
		}

		// Reposition of the button position.
		if( buttons != null )
		{
			// Buttons move down by the full delta while the parent moves up by half, so the grown
			// window stays centred: a delta of 40 lowers the buttons by 40 and raises the parent
			// by 20.
			buttons.localPosition = new Vector3( buttons.localPosition.x , m_default_button_pos - sizeDifference );
		}

		// Reposition of the parent object position.
		if( object_parent != null )
		{
			object_parent.localPosition = new Vector3( object_parent.localPosition.x , m_default_parent_pos + ( sizeDifference / 2 ) );
		}
	}


	//  ok button press callback.
	public void OnPressAgree()
	{
		// The OK press runs only the stored callback; this window does not close itself here.
		if( yg != null )
		{
			yg.Execute();
		}
	}

	
	//=====================================================
	// Private function
	//=====================================================

	// Set event.
	private void SetButtonEvent( UIButton _button , MonoBehaviour _target , string _method , GameObject _param = null )
	{
		EventDelegate eventdelegate = new EventDelegate( _target , _method );
		if( _param != null )
		{
			// When a parameter object is given, the target method must take at least one
			// parameter, or indexing parameters[0] fails.
			EventDelegate.Parameter eventParam = eventdelegate.parameters[0];
			eventParam.obj = _param.gameObject;
		}


		SetButtonEvent( _button , eventdelegate );
	}
	

	// Set event.
	private void SetButtonEvent( UIButton _button , EventDelegate _event )
	{
		// Handlers are appended, so setting an event twice makes both run on a single click; a
		// null button reference throws here.
		_button.onClick.Add( _event );
	}


	// get sprite.
	private UISprite GetBackGroundPart( UISprite[] _backgroundParts , string _name )
	{
		UISprite temp = null;
		try
		{
			// A part that is not found gives null, and callers skip those parts.
			temp = System.Array.Find( _backgroundParts , x => x.name == _name );
		}
		catch
		{ 
			return null;
		}
		return temp;
	}

	// Update.
	private void Update()
	{
		base.Update();

		// Resize and reposition when comment size change recognized.
		if( m_before_comment_size != m_comment.localSize.y )
		{
			// Save the size of current comments.
			m_before_comment_size = m_comment.localSize.y;

			// Resize.
			ResizeAndRePosition();
		}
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

	[SerializeField]
	private GameObject m_background;


	//=====================================================
	// private variable
	//=====================================================

	// Background parts( with individual adjustment ).
	private UISprite[] m_background_parts;

	// Button type.
	private eButtonType m_button_type;

	// Button reference.
	private UIButton m_ok;
	private UIButton m_cancel;

	// Initialization comment size.
	private float m_default_comment_size;

	// Initialization background size.
	private float m_default_background_size;

	// Initialization frame size.
	private float m_default_frame_size;

	// Initialization button position.
	private float m_default_button_pos;

	// Initialization parent position.
	private float m_default_parent_pos;

	// Parent transform.
	private Transform object_parent;

	// Button parent transform.
	private Transform buttons;

	// the size of last comment.
	private float m_before_comment_size;
};
