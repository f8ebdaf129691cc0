/*
 * Static helpers shared across a Unity project: user layer numbers, timing and retry constants,
 * path and Unix-time conversion, GameObject and Transform wrappers, NGUI widget helpers, random
 * numbers and 2D angle math. Most GameObject and widget helpers first test the object with Unity's
 * bool conversion, which is false for null or destroyed objects, and then return early or hand
 * back a default value. Short overloads fill in defaults and forward to one full version that does
 * the work. The only shared state touched is UnityEngine.Random's global generator, which
 * RandReset seeds and the Rand helpers draw from. The angle helpers use an "angle" that is the
 * math degree minus 90, wrapped into [0, 360). So Angle3/AngleXZ/Angle2 and Point3/PointXZ/Point2
 * undo each other.
 */
using UnityEngine;
using System.Collections.Generic;

/**
@file   Common.cs
@brief  Commonスクリプト
*/
/**
@class Common
@brief Commonスクリプトのclassです。
*/
public class Common
{
	//----------------------------------------
	// Definition
	//----------------------------------------
	/** ユーザーレイヤー */
	public enum eUserLayer
	{
		// Layer(9 ~ 28)
		BACK_SCREEN_2D	= 9,	///< BACK_SCREEN_2D
		MAIN_3D			= 10,	///< MAIN_3D
		SCREEN_EFFECT   = 11,	///< SCREEN_EFFECT
		MAIN_2D			= 12,	///< MAIN_2D
		FORE_MAIN_3D	= 13,	///< FORE_MAIN_3D
		FORE_MAIN_2D	= 14,	///< FORE_MAIN_2D
		POPUP_2D		= 15,	///< POPUP_2D
		POPUP_3D		= 16,	///< POPUP_3D
		BLINDER			= 17,	///< BLINDER
		DEBUG			= 18,	///< DEBUG
		AR              = 19,	///< AR
		HEADER			= 20,	///< HEADER
		GAME_NOTICE		= 21,	///< GAME_NOTICE
		/// <summary>
		/// These values are cast straight to GameObject.layer by GoSetLayer, so each must be a
		/// layer index from 0 to 31; 22 and 24 have no name here.
		/// </summary>
		BANNER			= 23,	///< BANNER
		T_MAIN_3D		= 25,	///< T_MAIN_3D
		T_MAIN_2D		= 26,	///< T_MAIN_2D
		T_POPUP_2D		= 27,	///< T_POPUP_2D
		T_OVERRIDE		= 28,	///< T_OVERRIDE
	}

	/** 共通で使用する秒数 */
	public const float DURATION_DEFAULT	= 0.25f;

	/** 共通で使用する通信系の値 */
	public const int FRAME_INTERVAL = 30;		 ///< リクエスト間隔					30frame == 0.5f
	public const int FRAME_RATE = 2;			 ///< 通信Coroutine間frame
	/// <summary>
	/// 0.033333333 is one thirtieth of a second.
	/// </summary>
	public const float FRAME_DELTA_TIME = 0.033333333f;	///< 1フレームあたりの秒数
	public const int LOAD_DELAY = 2;

	/// <summary>
	/// Unsigned, so it can only be compared against non-negative counters without a cast.
	/// </summary>
	public const uint RETRY_MAX = 128;				 ///< 通信Retry回数

	//----------------------------------------
	/**
	パスを結合する

	@param path1  対象となる元文字列
	@param path2  結合対象となる文字列
	@return	 結合後の文字列
	*/
	public static string PathCombine(string path1, string path2)
	{
		// If only one argument is null, the other comes back unchanged with no slash added.
		if( path1 == null && path2 == null ){
			return null;
		}
		if( path1 == null ){
			return path2;
		}
		if( path2 == null ){
			return path1;
		}
		// A slash is appended only when path1 does not already end with one: "a/b" + "c" gives
		// "a/b/c", and "a/" + "c" gives "a/c". For an empty path1, LastIndexOf returns -1, which
		// equals Length - 1, so no slash is added and the result is just path2.
		if( path1.LastIndexOf('/') != path1.Length - 1 ){
			path1 = path1 + "/";
		}
		return path1 + path2;
	}

	/**
	 * UNIX_TIMEからDateTimeを作成する
	 * @param unix_time 
	 * @return DateTime
	 */
	public static System.DateTime GetDateTime(long unix_time)
	{
		// The constructor leaves DateTimeKind as Unspecified, although the value is UTC-based.
		// Adding 86400 seconds moves it exactly one day; negative input moves it earlier.
		System.DateTime basetime_date = new System.DateTime(1970, 1, 1, 0, 0, 0);
		basetime_date = basetime_date.AddSeconds(unix_time);
		return  basetime_date;
	}

	//----------------------------------------
	// GameObject
	//----------------------------------------
	/**
	 * レイヤーをセットする
	 * @param go			セットしたいgameObject
	 * @param layer			セットしたいレイヤー		(eUserLayer / Layer / string)
	 * @param is_children	子にも伝播させるかどうか
	 */
	public static void GoSetLayer( GameObject go, int layer,                  bool is_children = true )
	{
		// Recurses depth-first, so every descendant gets the layer, not just the direct children.
		if( !go ){
			return;
		}
		go.layer = layer;
		if( is_children ){
			for( int i = 0; i < go.transform.childCount; i++ ){
				GameObject child = go.transform.GetChild( i ).gameObject;
				GoSetLayer( child, layer, true );
			}
		}
	}
	public static void GoSetLayer( GameObject go, eUserLayer user_layer,      bool is_children = true )	{ GoSetLayer( go,                 (int)user_layer,                      is_children ); }
	/// <summary>
	/// LayerMask.NameToLayer returns -1 for an unknown name, and that -1 is passed on unchanged.
	/// </summary>
	public static void GoSetLayer( GameObject go, string layer_str,           bool is_children = true )	{ GoSetLayer( go, LayerMask.NameToLayer( layer_str ),                   is_children ); }
	
	/// <summary>
	/// Loads by path from a Resources folder. It logs and returns null when the prefab is missing,
	/// and it places, scales and rotates the clone about Z only.
	/// </summary>
	public static GameObject GoLoadPrefab( GameObject parent, string name, eUserLayer user_layer, Vector3 pos, Vector3 scale, float angle = 0f )
	{
		GameObject prefab = Resources.Load<GameObject>( name );
		if( !prefab ){
			Debug.Log( "/GoLoadPrefab/Resources.Load ERROR! name=" + name );
			return null;
		}
		GameObject go = Object.Instantiate<GameObject>( prefab );
		if( !go ){
			return null;
		}
		if( parent ){
			// Assigning transform.parent keeps the world transform. The local values written
			// afterwards are therefore what the clone ends up with relative to the parent.
			go.transform.parent = parent.transform;
		}
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		// X and Y rotation are reset to 0 whatever the prefab had.
		go.transform.localEulerAngles = new Vector3( 0f, 0f, angle );
		// The layer is applied to the whole cloned hierarchy.
		GoSetLayer( go, user_layer, true );
		return go;
	}
	/// <summary>
	/// Defaults are the MAIN_2D layer, zero position, unit scale and no rotation.
	/// </summary>
	public static GameObject GoLoadPrefab( GameObject parent, string name, eUserLayer user_layer = eUserLayer.MAIN_2D ){ return GoLoadPrefab( parent, name,                   user_layer                     ,   Vector3.zero,  Vector3.one, 0 ); }
	public static GameObject GoLoadPrefab( GameObject parent, string name, eUserLayer user_layer, Vector3 pos        ){ return GoLoadPrefab( parent, name,                   user_layer                     , pos    ,  Vector3.one, 0 ); }
	public static GameObject GoLoadPrefab( GameObject parent, string name,                        Vector3 pos        ){ return GoLoadPrefab( parent, name,                   eUserLayer.MAIN_2D             , pos    ,  Vector3.one, 0 ); }
	
	/// <summary>
	/// Works like GoLoadPrefab, but clones an object already in hand and leaves its layers as they
	/// are.
	/// </summary>
	public static GameObject GoCreate( GameObject parent, GameObject target, Vector3 pos, Vector3 scale, float angle = 0f )
	{
		GameObject go = Object.Instantiate<GameObject>( target );
		if( !go ){
			return null;
		}
		if( parent ){
			go.transform.parent = parent.transform;
		}
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		go.transform.localEulerAngles = new Vector3( 0f, 0f, angle );
		return go;
	}
	public static GameObject GoCreate( GameObject parent, GameObject target )									  { return GoCreate( parent, target                                                                                        , Vector3.zero, Vector3.one, 0 ); }

	public static void GoKill( GameObject go )
	{
		if( !go ){
			return;
		}
		// Destroy only takes effect at the end of the frame. Deactivating first hides the object
		// and stops its updates for the rest of this frame.
		go.SetActive( false );
		Object.Destroy( go.gameObject );
	}
	public static void GoKillChild( GameObject go )
	{
		if( !go ){
			return;
		}
		// Destroy is deferred, so childCount does not shrink during the loop and every index stays
		// valid.
		for( int i = 0; i < go.transform.childCount; i++ ){
			GameObject child = go.transform.GetChild( i ).gameObject;
			child.SetActive( false );
			Object.Destroy( child.gameObject );
		}
	}
	public static bool GoIsActiveSelf( GameObject go )
	{
		if( !go ){
			return false;
		}
		return go.activeSelf;
	}
	/// <summary>
	/// Returns true only when the state actually changed. A missing object or an already matching
	/// state both give false.
	/// </summary>
	public static bool GoSetActive( GameObject go,      bool is_enable )
	{
		if( !go ){
			return false;
		}
		if( go.activeSelf != is_enable ){
			go.SetActive( is_enable );
			return true;
		}
		return false;
	}
	/// <summary>
	/// Touches direct children only, not deeper descendants. Returns true if at least one child
	/// changed.
	/// </summary>
	public static bool GoSetActiveChild( GameObject go, bool is_enable )
	{
		if( !go ){
			return false;
		}
		bool is_changed = false;
		for( int i = 0; i < go.transform.childCount; i++ ){
			GameObject child = go.transform.GetChild( i ).gameObject;
			if( child.activeSelf != is_enable ){
				child.SetActive( is_enable );
				is_changed = true;
			}
		}
		return is_changed;
	}

	/// <summary>
	/// A missing object gives Vector3.zero, which callers cannot tell apart from a real origin
	/// position.
	/// </summary>
	public static Vector3 GoGetLocalPos( GameObject go )
	{
		if( !go ){
			return Vector3.zero;
		}
		return go.transform.localPosition;
	}
	public static void GoSetLocalPos( GameObject go, Vector3 pos )
	{
		if( !go ){
			return;
		}
		go.transform.localPosition = pos;
	}
	public static Vector3 GoGetWorldPos( GameObject go )
	{
		if( !go ){
			return Vector3.zero;
		}
		return go.transform.position;
	}
	public static void GoSetWorldPos( GameObject go, Vector3 pos )
	{
		if( !go ){
			return;
		}
		go.transform.position = pos;
	}

	/// <summary>
	/// The fallback here is Vector3.one rather than zero, matching a neutral scale.
	/// </summary>
	public static Vector3 GoGetLocalScale( GameObject go )
	{
		if( !go ){
			return Vector3.one;
		}
		return go.transform.localScale;
	}
	public static void GoSetLocalScale( GameObject go, Vector3 scale )
	{
		if( !go ){
			return;
		}
		go.transform.localScale = scale;
	}

	public static Vector3 GoGetLocalEulerAngles( GameObject go )
	{
		if( !go ){
			return Vector3.zero;
		}
		return go.transform.localEulerAngles;
	}
	public static void    GoSetLocalEulerAngles( GameObject go, Vector3 euler_angles )
	{
		if( !go ){
			return;
		}
		go.transform.localEulerAngles = euler_angles;
	}

	/// <summary>
	/// A null parent detaches the object to the scene root; the "local" values below then act as
	/// world values. Returns false only when go is missing.
	/// </summary>
	public static bool GoSetParent( GameObject go, GameObject go_parent, Vector3 pos, Vector3 scale, float angle = 0f )
	{
		if( !go ){
			return false;
		}
		if( go_parent ){
			go.transform.parent = go_parent.transform;
		}
		else{
			go.transform.parent = null;
		}
		go.transform.localPosition = pos;
		go.transform.localScale = scale;
		go.transform.localEulerAngles = new Vector3( 0f, 0f, angle );
		return true;
	}
	/// <summary>
	/// Defaults are zero position, unit scale and no rotation, so the object snaps onto the
	/// parent's origin.
	/// </summary>
	public static bool GoSetParent( GameObject go, GameObject go_parent )	{return GoSetParent( go, go_parent                      , Vector3.zero, Vector3.one, 0 ); }
	public static bool GoSetParent( GameObject go, GameObject go_parent,
	                                Vector3 pos )							{ return GoSetParent( go, go_parent                      , pos         , Vector3.one, 0 ); }

	public static GameObject GoFindChild( GameObject go, string child_name )
	{
		if( child_name == null ){
			return null;
		}
		if( !go ){
			return null;
		}
		// Transform.Find matches a direct child by name; a name containing '/' is treated as a
		// path to deeper descendants.
		Transform child = go.transform.Find( child_name );
		if( child ){
			return child.gameObject;
		}
		return null;
	}

	/**
	 * 子のgameObjectからComponentを取得する
	 * @param go			gameObject
	 * @param child_name	探したい子の名称
	 * @return 見つけたオブジェクトのComponent
	 */
	public static T ComponentFindChild<T>( GameObject go, string child_name )
	{
		// Returns default(T) when the child is missing. The cast through object lets T stay
		// unconstrained by type.
		GameObject child = GoFindChild( go, child_name );
		if( !child ){
			return default(T);
		}
		return (T)(object)child.GetComponent( typeof(T) );
	}


	//----------------------------------------
	// UI
	//----------------------------------------
	/** UIButton */
	/**
	 * Buttonが押せる状態かを判定する
	 * @param go	gameObject
	 */
	public static bool GoIsEnableButton( GameObject go)
	{
		if( !go ){
			return false;
		}
		// An object without a UIButton counts as not pressable.
		UIButton button = go.GetComponent<UIButton>();
		if( button ){
			return button.isEnabled;
		}
		return false;
	}
	/**
	 * Buttonの使用を切り替えます
	 * @param go			gameObject
	 * @param is_enable		使用・未使用を切り替えるbool
	 */
	public static bool GoEnableButton( GameObject go, bool is_enable )
	{
		if( !go ){
			return false;
		}
		UIButton button = go.GetComponent<UIButton>();
		if( button ){
			button.isEnabled = is_enable;
			return true;
		}
		return false;
	}

	/**
	 * Buttonを押したときに、関数を呼べるようにする
	 * @param go			gameObject
	 * @param target		呼び出したい関数のあるオブジェクト
	 * @param method_name	呼び出したい関数名
	 */
	public static bool GoSetCallBackButtonOnClickEvent( GameObject go, MonoBehaviour target, string method_name )
	{
		if( !go || !target || method_name == null ){
			return false;
		}
		UIButton button = go.GetComponent<UIButton>();
		if( button ){
			// Clearing first makes this replace every existing click handler instead of adding one
			// more. The method is named by string and resolved on target.
			button.onClick.Clear();
			EventDelegate.Add( button.onClick, new EventDelegate( target, method_name ) );
			return true;
		}
		return false;
	}
	
	/** UILabel */
	/**
	 * ラベルを変更する
	 * @param go		gameObject
	 * @param text		ラベル
	 */
	public static bool GoSetLabelText( GameObject go, string text )
	{
		// Null text is rejected, but an empty string is accepted and clears the label.
		if( !go || text == null ){
			return false;
		}
		UILabel label = go.GetComponent<UILabel>();
		if( label ){
			label.text = text;
			return true;
		}
		return false;
	}
	
	/** UIPanel */
	/**
	 * UIPanelのdepthを変更する
	 * @param go	gameObject
	 * @param depth	階層
	 */
	public static void GoSetDepthUIPanel( GameObject go, int depth )
	{
		if( !go ){
			return;
		}
		UIPanel panel = go.GetComponent<UIPanel>();
		if( panel ){
			panel.depth = depth;
		}
	}
	
	/** UISprite */
	/**
	 * UISpriteの画像を変更する
	 * @param go		gameObject
	 * @param spr_name	画像名
	 * @param ui_atlas	atlasデータ
	 */
	public static void GoSetUISprite( GameObject go, string spr_name,          UIAtlas ui_atlas = null, bool is_pixel_perfect = false )
	{
		if( !go || string.IsNullOrEmpty( spr_name ) ){
			return;
		}
		UISprite sprite = go.GetComponent<UISprite>();
		if( !sprite ){
			return;
		}
		// A given atlas is assigned before the name lookup, so it stays set even if no sprite name
		// matches.
		if( ui_atlas ){
			sprite.atlas = ui_atlas;
		}
		if( !sprite.atlas ){
			return;
		}
		List<UISpriteData> sprite_list = sprite.atlas.spriteList;
		if( sprite_list == null ){
			return;
		}
		foreach( UISpriteData data in sprite_list ){
			// CompareTo is a culture-sensitive comparison; a result of 0 selects the entry. If
			// nothing matches, the sprite name is left unchanged without any message.
			if( spr_name.CompareTo( data.name ) == 0 ){
				sprite.spriteName = data.name;
				if( is_pixel_perfect ){
					sprite.MakePixelPerfect();
				}
				break;
			}
		}
	}
	/// <summary>
	/// The (UIAtlas) cast picks the atlas overload; a bare null would be ambiguous with the string
	/// atlas_path overload.
	/// </summary>
	public static void GoSetUISprite( GameObject go, string spr_name,                                      bool is_pixel_perfect )	{ GoSetUISprite( go, spr_name,                 (UIAtlas)null    , is_pixel_perfect ); }
	public static void GoSetUISprite( GameObject go, string spr_name, string atlas_path, bool is_pixel_perfect = false )
	{
		// The atlas is loaded by Resources path; if it is missing, the sprite is left untouched.
		UIAtlas ui_atlas = Resources.Load<UIAtlas>( atlas_path );
		if( !ui_atlas ){
			return;
		}
		GoSetUISprite( go, spr_name, ui_atlas, is_pixel_perfect );
	}

	/**
	 * UISpriteの割合を変更する
	 * @param go		gameObject
	 * @param fill_amount	割合
	 */
	public static void GoSetFillAmountUISprite( GameObject go, float fill_amount )
	{
		if( !go ){
			return;
		}
		UISprite sprite = go.GetComponent<UISprite>();
		if( !sprite ){
			return;
		}
		sprite.fillAmount = fill_amount;
	}
		
	/** UISlider */
	/**
	 * UISliderの値を変更する
	 * @param go		gameObject
	 * @param value		値	0.0f~1.0fの範囲内で
	 */
	public static void GoSetValueUISlider( GameObject go, float value )
	{
		if( !go ){
			return;
		}
		UISlider slider = go.GetComponent<UISlider>();
		if( !slider ){
			return;
		}
		// The value is passed through unclamped, so callers must keep it within the 0 to 1 range
		// themselves.
		slider.value = value;
	}
	
	/** UIWidget */
	/**
	 * UIWidgetの階層を変更する
	 * @param go	gameObject
	 * @param depth	階層
	 */
	public static void GoSetDepthWidget( GameObject go, int depth )
	{
		if( !go ){
			return;
		}
		// includeInactive is true, so hidden widgets and go's own widget also get the depth. All
		// of them end up equal.
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>( true );
		foreach( UIWidget widget in widgets ){
			widget.depth = depth;
		}
	}
	
	/**
	 * UIWidgetの階層を加算する
	 * @param go	gameObject
	 * @param depth	階層
	 */
	public static void GoAddDepthWidget( GameObject go, int depth )
	{
		if( !go ){
			return;
		}
		// Adds an offset while keeping relative order: depths 3 and 5 with depth 10 become 13 and
		// 15.
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>( true );
		foreach( UIWidget widget in widgets ){
			widget.depth += depth;
		}
	}
	
	/**
	 * UIWidgetの色情報を取得する
	 * @param go	gameObject
	 */
	public static Color GoGetColorWidget( GameObject go )
	{
		// White is returned both for a missing object and for one without a UIWidget.
		if( !go ){
			return Color.white;
		}
		UIWidget widget = go.GetComponent<UIWidget>();
		if( widget ){
			return widget.color;
		}
		return Color.white;
	}
	
	/**
	 * UIWidgetの色を変更する
	 * @param go		gameObject
	 * @param color		色		
	 */
	public static bool GoSetColorWidget( GameObject go, Color color, bool is_children = false, bool is_set_diactive = true )
	{
		if( !go ){
			return false;
		}
		bool is_set = false;
		if( is_children ){
			// is_set_diactive is passed as includeInactive. The result is true if at least one
			// widget, including go's own, was recoloured.
			UIWidget[] widgets = go.transform.GetComponentsInChildren<UIWidget>( is_set_diactive );
			foreach( UIWidget widget in widgets ){
				widget.color = color;
				is_set = true;
			}
		}
		else{
			UIWidget widget = go.GetComponent<UIWidget>();
			if( widget ){
				widget.color = color;
				is_set = true;
			}
		}
		return is_set;
	}
	
	/** UIScrollView */
	/**
	 * UIScrollViewの位置をリセットする
	 * @param go		gameObject
	 */
	public static void GoScrollViewReset( GameObject go )
	{
		if( !go ){
			return;
		}
		UIScrollView scroll_view = go.GetComponent<UIScrollView>();
		if( scroll_view ){
			scroll_view.ResetPosition();
		}
	}
	
	/** UIGrid */
	/**
	 * UIGridをリセットする
	 * @param go		gameObject
	 */
	public static void GoGridReset( GameObject go )
	{
		if( !go ){
			return;
		}
		UIGrid grid = go.GetComponent<UIGrid>();
		if( grid ){
			grid.Reposition();
		}
	}
	
	//----------------------------------------
	// Random
	//----------------------------------------
	/**
	 * Random用seed値を設定する
	 * @param seed	値	0だったら現在時刻でリセットする
	 */
	public static void RandReset( int seed = 0 )
	{
		int init_seed = seed;
		// A seed of 0 is replaced by System.Environment.TickCount, so 0 itself can never be used
		// as an explicit seed. The call reseeds Unity's global generator.
		if( seed == 0 ){
			init_seed = System.Environment.TickCount;
		}
		Random.InitState( init_seed );
	}
	/**
	 * 0からmaxまで乱数を返してくれる
	 * @param max	最大値(含まない)	例：max = 10 が引数 ⇒ 0 ~ 9
	 */
	public static int   RandGet (  int max )
	{
		// The int Random.Range excludes max: max 10 gives 0 to 9. When max is 1 or less, 0 comes
		// back without drawing, so the sequence does not advance.
		if( max <= 1 ){
			return 0;
		}
		return Random.Range( 0, max );
	}
	/**
	 * 0からmaxまで乱数を返してくれる
	 * @param max	最大値	例：max = 1.0f が引数 ⇒ 0.0f ~ 1.0f
	 */
	public static float RandGet (  float max )
	{
		if( max <= 0f ){
			return 0f;
		}
		// The float Random.Range includes both ends, so max itself can be returned.
		return Random.Range( 0f, max );
	}
	
	/**
	 * min~maxの範囲内で乱数を返してくれる
	 * @param min	最小値(含む)
	 * @param max	最大値(含む)
	 * @return	min~maxの値
	 */
	public static int   RandRange( int   min, int   max )
	{
		// Arguments are swapped when reversed, so RandRange(3, 1) behaves like RandRange(1, 3).
		// The +1 makes max inclusive despite the exclusive int upper bound.
		if( min > max ){
			int tmp = min;
			min = max;
			max = tmp;
		}
		return Random.Range( min, max + 1 );
	}
	public static float RandRange( float min, float max )
	{
		if( min > max ){
			float tmp = min;
			min = max;
			max = tmp;
		}
		// No +1 here, because the float overload of Random.Range already includes max.
		return Random.Range( min, max );
	}
	
	/**
	 * パーセントで指定した数値以内の場合はTrueを返す
	 * @param per	確変率
	 * @return	TRUE / FALSE
	 */
	public static bool  RandPer  (  int per            )
	{
		// Draws 0 to 99, so per 30 succeeds on 0 to 29, which is 30 out of 100. A per of 0 or less
		// never succeeds, and 100 or more always does.
		int value = Random.Range( 0, 100 );
		if( value < per ){
			return true;
		}
		return false;
	}
	
	
	/**
	 * 正規化する
	 * とりうる値を 0度〜360度未満に正規化します
	 */
	public static float AngleNormalize( float angle )
	{
		// The value is split into its floor and a fraction in [0, 1), so the loops step whole
		// turns on an int. For -30.5, the floor is -31 and the fraction 0.5; -31 + 360 = 329 gives
		// 329.5. For 725, two subtractions give 5. The loops run once per full turn.
		int int_angle = Mathf.FloorToInt( angle );
		float fraction = angle - int_angle;
		for( ; int_angle < 0; int_angle += 360 ){
		}
		for( ; int_angle >= 360; int_angle -= 360 ){
		}
		return int_angle + fraction;
	}
	
	/**
	 * Degree2Angle
	 * float型 度 ⇒ float型 角度
	 */
	public static float Degree2Angle( float degree ){ return AngleNormalize( degree - 90f ); }
	
	/**
	 * Angle2Degree
	 * float型 角度 ⇒ float型 度
	 */
	public static float Angle2Degree( float angle ){ return AngleNormalize( angle + 90f ); }
	
	/**
	 * Angle2Radian
	 * 角度 から ラジアンに変換する
	 * @param angle
	 * @return Radian
	 */
	public static float Angle2Radian( float angle ){ return Angle2Degree( angle ) * Mathf.Deg2Rad; }
	/**
	 * Radian2Angle
	 * ラジアンから 角度に変換する
	 * @param radian
	 * @return Angle
	 */
	public static float Radian2Angle( float radian ){ return Degree2Angle( radian * Mathf.Rad2Deg ); }
	
	/**
	 * Degree
	 * src_pos から見た dst_pos の角度（度)を求める
	 * @param src_pos
	 * @param dst_pos
	 * @return ≪Degree≫
	 */
	public static float Degree3 ( Vector3 src_pos, Vector3 dst_pos )
	{
		// Atan2 gives degrees in (-180, 180], counterclockwise from +x, and z is ignored. From
		// (0,0) to (0,1) the result is 90.
		float dx = dst_pos.x - src_pos.x;
		float dy = dst_pos.y - src_pos.y;
		return Mathf.Atan2( dy, dx ) * Mathf.Rad2Deg;
	}
	/// <summary>
	/// Z takes the role of the second axis, and y is ignored.
	/// </summary>
	public static float DegreeXZ( Vector3 src_pos, Vector3 dst_pos )
	{
		float dx = dst_pos.x - src_pos.x;
		float dz = dst_pos.z - src_pos.z;
		return Mathf.Atan2( dz, dx ) * Mathf.Rad2Deg;
	}
	public static float Degree2 ( Vector2 src_pos, Vector2 dst_pos )
	{
		float dx = dst_pos.x - src_pos.x;
		float dy = dst_pos.y - src_pos.y;
		return Mathf.Atan2( dy, dx ) * Mathf.Rad2Deg;
	}

	/**
	 * Angle
	 * src_pos から見た dst_pos の角度（角度)を求める
	 * @param src_pos
	 * @param dst_pos
	 * @return ≪Angle≫
	 */
	public static float Angle3 ( Vector3 src_pos, Vector3 dst_pos ){ return Degree2Angle( Degree3 ( src_pos, dst_pos ) ); }
	/// <summary>
	/// Degree2Angle subtracts 90 and wraps the result. A target straight along +y (degree 90) gives
	/// angle 0, and one along +x (degree 0) gives 270.
	/// </summary>
	public static float AngleXZ( Vector3 src_pos, Vector3 dst_pos ){ return Degree2Angle( DegreeXZ( src_pos, dst_pos ) ); }
	public static float Angle2 ( Vector2 src_pos, Vector2 dst_pos ){ return Degree2Angle( Degree2 ( src_pos, dst_pos ) ); }
	
	/**
	 * Point
	 * origin から 角度(角度) × 距離(dist)の場所を求める
	 * @param origin	原点
	 * @param angle		角度
	 * @param dist		距離
	 * @return 点座標 ≪Vector3≫
	 */
	public static Vector3 Point3 ( Vector3 origin, float angle, float dist )
	{
		// Angle2Radian adds the 90 back before converting, so this inverts Angle3. Angle 0 with
		// dist 2 from the zero origin lands near (0, 2, 0), and z is kept from origin.
		float radian = Angle2Radian( angle );
		Vector3 point = new Vector3( origin.x, origin.y, origin.z );
		point.x += dist * Mathf.Cos( radian );
		point.y += dist * Mathf.Sin( radian );
		return point;
	}
	public static Vector3 Point3 ( float angle, float dist ){ return Point3 ( Vector3.zero, angle, dist ); }
	public static Vector3 PointXZ( Vector3 origin, float angle, float dist )
	{
		// Same as Point3 but in the XZ plane: the sine term goes to z, and y is kept from origin.
		float radian = Angle2Radian( angle );
		Vector3 point = new Vector3( origin.x, origin.y, origin.z );
		point.x += dist * Mathf.Cos( radian );
		point.z += dist * Mathf.Sin( radian );
		return point;
	}
	public static Vector3 PointXZ( float angle, float dist ){ return PointXZ( Vector3.zero, angle, dist ); }
	
	/**
	 * Point
	 * origin から 角度(°) × 距離(dist)の場所を求める
	 * @param origin	原点
	 * @param angle		角度
	 * @param dist		距離
	 * @return 点座標 ≪Vector2≫
	 */
	public static Vector2 Point2 ( Vector2 origin, float angle, float dist )
	{
		// The 2D version of Point3, with the same angle convention, so it inverts Angle2.
		float radian = Angle2Radian( angle );
		Vector2 point = new Vector2( origin.x, origin.y );
		point.x += dist * Mathf.Cos( radian );
		point.y += dist * Mathf.Sin( radian );
		return point;
	}
	/// <summary>
	/// The origin is the zero vector, so the result is just the offset for that angle and distance.
	/// </summary>
	public static Vector2 Point2 ( float angle, float dist ){ return Point2 ( Vector2.zero, angle, dist ); }
}
