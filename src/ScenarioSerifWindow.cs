/*
 * A speech balloon for scenario dialogue, built from NGUI widgets. Start records the text and name
 * label colors as hex color tags and sets both widgets to white, and those tags are put back in
 * front of the text later. Init must run before SetWindowSize, Active or UpdatePosition, because
 * it stores the cameras, the speaker's face transform and the moving root. Init also records the
 * base frame size for each talk type and selects one. For each line, SetWindowSize fits the frame
 * to the text and clears the label, SetText fills it, and Active places the balloon under the
 * speaker and plays the open or close animation.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class ScenarioSerifWindow : MonoBehaviour
{
	public enum eTalkType
	{
		NORMAL = 0,
		IMAGE = 1,
		SCREAM = 2,
		FULL_SCREEN = 3,	// 使ってない
	}

	private const RegexOptions OPTIONS = RegexOptions.IgnoreCase;

	private UILabel mLabelText;

	private Animator mSerifWindowAnimator;

	GameObject m_period_object = null;

	UISprite m_frame = null;

	int mBaseFrameWidth;
	int mBaseFrameHeight;
	int mBaseFrameWidthNormal;
	int mBaseFrameHeightNormal;
	int mBaseFrameWidthScream;
	int mBaseFrameHeightScream;
	int mBaseFrameWidthImage;
	int mBaseFrameHeightImage;

	Transform m_tramsform_object;

	Transform m_parent_character_face;
	Camera m_character_camera;

	bool m_talking;

	string m_label_default_color;
	string m_name_default_color;

	Camera m_my_camera;

	//	テキストが流れるウィンドウの移動制御用変数	リプレイ用
	float m_target_position_x, m_start_position_x;
	float m_move_target_time;
	float m_curr_time;

	/// <summary>
	/// テキスト表示用ラベルの取得
	/// </summary>
	private UILabel labelText
	{
		get
		{ 
			if ( this.mLabelText == null )
			{
				this.mLabelText = Common.ComponentFindChild<UILabel>( this.gameObject, "TransformObject/Anim/AnimTransform/Pivot/Lbl1_Serif" );
			}
			
			return this.mLabelText;
		}
	}

	private Animator m_serif_window_animator
	{
		get
		{ 
			if ( this.mSerifWindowAnimator == null )
			{
				this.mSerifWindowAnimator = Common.ComponentFindChild<Animator>( this.gameObject, "TransformObject/Anim" );
			}
			
			return this.mSerifWindowAnimator;
		}
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	void Start()
	{
		Color label_col = labelText.color;
		// Each 0–1 channel becomes a byte, and BitConverter's "RR-GG-BB" output has its dashes
		// removed, so red (1, 0, 0) becomes "[FF0000]".
		byte[] label_bytes = new byte[]{ ( byte )( int )( label_col.r * 255 ), ( byte )( int )( label_col.g * 255 ), ( byte )( int )( label_col.b * 255 ) };
		m_label_default_color = "[" + BitConverter.ToString( label_bytes ).Replace( "-", string.Empty ) + "]";

		/// ラベルの色を白にする
		mLabelText.color = Color.white;

		// If the name label is not found, the exception is swallowed and m_name_default_color
		// stays null.
		try{
			UILabel nameLabel = Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform/Name/Pivot/Label1_Name" ).transform.GetComponent<UILabel>();

			Color name_col = nameLabel.color;
			byte[] name_bytes = new byte[]{ ( byte )( int )( name_col.r * 255 ), ( byte )( int )( name_col.g * 255 ), ( byte )( int )( name_col.b * 255 ) };
			m_name_default_color = "[" + BitConverter.ToString( name_bytes ).Replace( "-", string.Empty ) + "]";
			nameLabel.color = Color.white;
			//	ラベルの色を白にする
		}
		catch( System.Exception ){
		}
	}

	public void Init( string name, Camera camera, Transform parent_character_face, Camera _character_camera, eTalkType talk_type = eTalkType.NORMAL)
	{
	
		m_character_camera = _character_camera;

		m_parent_character_face = parent_character_face;
		m_tramsform_object = Common.ComponentFindChild<Transform>( gameObject, "TransformObject" );


		// The content stays hidden until Active plays its open animation.
		Common.GoSetActive( Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform" ), false );
	
		//	名前にw「ラベル」をつける場合はLabel1_名前に変更
		Common.GoSetLabelText( Common.GoFindChild( this.gameObject, "TransformObject/Anim/AnimTransform/Name/Pivot/Label1_Name" ), m_name_default_color + name );

		m_talking = false;
		m_my_camera = camera;

		UISprite es = null;
		es = Common.ComponentFindChild<UISprite>( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Normal/Frame" );
		// Each frame's size is recorded as its base, so later resizing starts from these values; a
		// missing frame leaves zero.
		if (es != null){ mBaseFrameWidthNormal = es.width; mBaseFrameHeightNormal = es.height; }

		es = Common.ComponentFindChild<UISprite>( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Scream/Frame" );
		if (es != null){ mBaseFrameWidthScream = es.width; mBaseFrameHeightScream = es.height; }
		
		es = Common.ComponentFindChild<UISprite>( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Image/Frame" );	
		if (es != null){ mBaseFrameWidthImage = es.width; mBaseFrameHeightImage = es.height; }

		SetTalkType(talk_type);
	}
	
	public void SetTalkType(eTalkType talk_type)
	{
		// This also deactivates the text label, since it sits under Pivot, which is why the label
		// is reactivated at the end.
		Common.GoSetActiveChild(Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform/Pivot" ), false);
		
		GameObject obj = null;
		
		// FULL_SCREEN has no case here, so obj stays null and the base size keeps its earlier
		// value.
		switch( talk_type ){
		case eTalkType.NORMAL:
			obj = Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Normal" );
			Common.GoSetActive( obj, true );
			mBaseFrameWidth = mBaseFrameWidthNormal;
			mBaseFrameHeight = mBaseFrameHeightNormal;
			break;
			
		case eTalkType.SCREAM:
			obj = Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Scream" );
			Common.GoSetActive( obj, true );
			mBaseFrameWidth = mBaseFrameWidthScream;
			mBaseFrameHeight = mBaseFrameHeightScream;
			break;
			
		case eTalkType.IMAGE:
			obj = Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform/Pivot/Image" );
			Common.GoSetActive( obj, true );
			mBaseFrameWidth = mBaseFrameWidthImage;
			mBaseFrameHeight = mBaseFrameHeightImage;
			break;
		}

		m_frame = Common.ComponentFindChild<UISprite>( obj, "Frame" );
		m_period_object = Common.GoFindChild( obj, "Key" );

		/// 文字を書き込むと可視化処理が走るので行を入れ替え
		labelText.gameObject.SetActive( true );
	}

	/// <summary>
	/// プレイヤー名で使用する BBCode を除去する
	/// </summary>
	/// <param name="str">変換後文字列</param>
	/// <returns>変換文字列</returns>
	public string ReplaceBBCode( string str )
	{
		// The greedy (.*) runs from the first opening tag to the last closing tag on a line:
		// "[b]a[/b] [b]c[/b]" becomes "a[/b] [b]c". Because "." does not match a newline, a pair
		// split across lines is left in place.
		str = Regex.Replace( str, @"\[b\](.*)\[\/b\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[i\](.*)\[\/i\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[u\](.*)\[\/u\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[s\](.*)\[\/s\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[sub\](.*)\[\/sub\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[sup\](.*)\[\/sup\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[url=.*?\](.*)\[\/url\]", "$1", OPTIONS );
		str = Regex.Replace( str, @"\[[0-9a-f]{6}\](.*)\[\-\]", "$1", OPTIONS );

		return str;
	}

	float GetStringLength(string text)
	{
		float lenth = text.Length;
		return lenth;
	}

	public void SetWindowSize (string text)
	{
		if( m_frame == null ){
			return;
		}

		text = ReplaceBBCode( text );

		string[] lineWord = text.Split('\n');
		float maxlineLen = 0;
		float linestartY = 0;
		foreach( string line in lineWord ){
			float len = GetStringLength( line );
			if( maxlineLen < len ){
				maxlineLen = len;
			}
		}

		// Width is estimated as character count times font size, without measuring glyphs.
		maxlineLen *= labelText.fontSize;

		linestartY = lineWord.Length * labelText.fontSize;

		// Example: with font size 20 and the lines "abc" and "hello", the widest line is 5 × 20 =
		// 100 and the height is 2 × 20 = 40, so the label sits at (-50, 20).
		labelText.transform.localPosition = new Vector2( maxlineLen / -2.0f, linestartY / 2.0f);

		float wrate = 1.0f;
		if( linestartY + labelText.fontSize > mBaseFrameHeight ){
			// Continuing the example with a base height of 50: 40 + 20 > 50, so the scale is (40 +
			// 50/1.8) / 50 ≈ 1.356.
			wrate = ( linestartY + mBaseFrameHeight / 1.8f ) / mBaseFrameHeight;
		}

		m_frame.transform.localScale = new Vector3( wrate, wrate, 1.0f );
		// The width is divided by the scale because the scale enlarges it again. With a base width
		// of 200, (100 + 100) / 1.356 gives 147, which shows at about 200.
		m_frame.width = (int)( ( maxlineLen + mBaseFrameWidth / 2.0f ) / wrate );

		labelText.text = string.Empty;

	}
	
	/// トーク位置へ移動
	/// リプレイ用
	public void SetTargetPosition(float time, float chara_move_start_x, float chara_move_target_x)
	{
		// Each x is mapped from the character camera to screen space and then into this window's
		// camera, with y fixed at 0.
		Vector2 v2 = m_character_camera.WorldToScreenPoint(new Vector2(chara_move_target_x, 0.0f));
		m_target_position_x = m_my_camera.ScreenToWorldPoint( new Vector2(v2.x, 0.0f) ).x;
		v2 = m_character_camera.WorldToScreenPoint(new Vector2(chara_move_start_x, 0.0f));
		m_start_position_x = m_my_camera.ScreenToWorldPoint( new Vector2(v2.x, 0.0f) ).x;
		m_move_target_time = time;
		m_curr_time = 0.0f;
	}

	/// トークキャラの口の座標を取得
	Vector2 GetCharaFaceToMyWordPosition()
	{
		Vector2 v = m_parent_character_face.position;
		Vector2 chara_face_screen_position = m_character_camera.WorldToScreenPoint( v );
		// The point is moved 100 pixels down in screen space before it is converted back.
		chara_face_screen_position = new Vector2( chara_face_screen_position.x, chara_face_screen_position.y - 100.0f );
		return m_my_camera.ScreenToWorldPoint( chara_face_screen_position );
	}

	public void UpdatePosition(float _deltaTime)
	{
		if( m_move_target_time <= 0.0f ){
			return;
		}

		/// 移動速度を求めている
		float lerp_value = m_curr_time / m_move_target_time;
		if (lerp_value > 1.0f){
			lerp_value = 1.0f;
			// Setting the time to zero makes later calls return at once, leaving the balloon at
			// the target.
			m_move_target_time = 0.0f;
		}
		float x_pos = Mathf.Lerp( m_start_position_x, m_target_position_x, lerp_value );

		m_tramsform_object.position = new Vector3( x_pos, m_tramsform_object.position.y ,m_tramsform_object.position.z );

		// Time advances after the move, so the first call places the balloon exactly at the start
		// x.
		m_curr_time += _deltaTime;
	}

	public void UpdateTailRotation()
	{
	}

	public void Active( bool flag, bool force = false )
	{
		if (flag)
		{
			m_tramsform_object.position = new Vector3( GetCharaFaceToMyWordPosition().x, m_tramsform_object.position.y ,m_tramsform_object.position.z );
			
			m_talking = true;
			ActivePeriod( false );
			
			// Returns the frame to white after StepBack has grayed it.
			m_frame.color = Color.white;
			m_serif_window_animator.Play( "Serif_Normal", 0, 0.0f );
		}
		else
		{


			GlobalObject.Instance.soundManager.PlaySEById(33, false, 0f, null);
			m_talking = false;
			
			/// if flag is inactive make it close
			if (!force)
			{
				///アニメーション終了時に親オブジェクトを非表示にする
				m_serif_window_animator.Play( "ScenarioSerifAnim_Close", 0, 0.0f );
			}
			else
			{
				// With force set, the content is hidden at once and the close animation does not
				// play.
				Common.GoSetActive( Common.GoFindChild( gameObject, "TransformObject/Anim/AnimTransform" ), false );
			}
		}
	}

	public void ActivePeriod( bool flag )
	{
		m_period_object.SetActive( flag );
	}

	public bool IsActivePeriod()
	{
		return m_period_object.activeSelf;
	}
	
	public void SetText( string text )
	{
		labelText.text = m_label_default_color + text;
	}

	public bool IsTalking()
	{
		return m_talking;
	}

	public void Close()
	{
		Destroy( gameObject );
	}

	public void StepBack()
	{
		if( m_frame == null ){
			return;
		}

		// Gray marks the balloon as a past line, and the next Active(true) resets it to white.
		m_frame.color = Color.gray;
	}

}
