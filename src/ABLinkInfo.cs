/*
 * Describes, per prefab object, how a sprite, UI sprite, font, UI font, button or particle is
 * linked to its assets and whether each asset comes from local resources or an asset bundle. An
 * Infos list is parsed from JSON text through MiniJsonWrapper, then filtered by prefab name or by
 * entry type with the GetInfo helpers. Each Info constructor fills only the fields of its own kind
 * and sets mType, so every other field keeps its initializer value; readers should branch on
 * mType.
 */
using UnityEngine;
using System.Collections.Generic;

public class ABLinkInfo
{
	public enum LINK_TO
	{
		RESOURCES	= 0,	// 端末内リソースから参照する.
		ASSET_BUNDLE,		// 必ずAssetBundleから参照する.
		HERO_BUNDLE,		// ヒーローAB用
	}
	/// <summary>
	/// Stored in mType; each Info constructor sets one of these values, and GetInfo(datas, TYPE)
	/// filters on it.
	/// </summary>
	public enum TYPE
	{
		SPRITE = 0,
		UI_SPRITE,
		FONT,
		UI_FONT,
		UI_BUTTON,
		PARTICLE,
	}

	public class Info
	{
		public string		mPrefabName = string.Empty;
		public string		mObjName = string.Empty;
		public TYPE			mType;
		public LINK_TO		mLinkTo;

		// スプライト用.
		public string		mSprTexPath = string.Empty;
		public string		mSprTexName = string.Empty;
		public class SprRect
		{
			public int mX;
			public int mY;
			public int mWidth;
			public int mHeight;
		}
		/// <summary>
		/// Integer pixel rectangle in the texture; the sprite constructor truncates the Rect's
		/// floats toward zero, e.g. x 10.7 becomes 10.
		/// </summary>
		public SprRect		mSprRect = new SprRect();
		public class SprPivot
		{
			public float mX;
			public float mY;
		}
		public SprPivot		mSprPivot = new SprPivot();
		/// <summary>
		/// Only the sprite constructor overwrites this 1.0 default.
		/// </summary>
		public float		mSprPixelsPerUnit = 1.0f;
		/// <summary>
		/// The material fields are shared by the sprite, particle, font and UI font kinds, and each
		/// of those constructors sets them.
		/// </summary>
		public LINK_TO		mSprMatLinkTo;
		public string		mSprMatPath = string.Empty;
		public string		mSprMatName = string.Empty;

		// UIスプライト用.
		public string		mAtlasPath = string.Empty;
		public string		mAtlasName = string.Empty;
		public string		mSpriteName = string.Empty;

		// フォント用.
		public string		mFontPath = string.Empty;	// これだけLINK_TOは、ASSET_BUNDLE固定.
		public string		mFontName = string.Empty;

		// UIフォント用.
		public string		mUIFontPath = string.Empty;
		public string		mUIFontName = string.Empty;
		public int			mUIFontSize = 32;	// 少し大きめの値を初期値として入れておく.

		// ボタン用.
		public class UIButtonData
		{
			public LINK_TO	mLinkTo;
			public string	mPath = string.Empty;
			public string	mName = string.Empty;
			public string	mMethod = string.Empty;
		}
		/// <summary>
		/// Empty rather than null, so iterating it on a non-button entry yields nothing; the button
		/// constructor replaces it with the caller's array as given.
		/// </summary>
		public UIButtonData[]	mUIButtonDatas = new UIButtonData[0];

		public Info()
		{
		}

		/// <summary>
		/// Builds a SPRITE entry; spr_name is stored in mSpriteName, the same field the UI sprite
		/// overload uses for its atlas sprite name.
		/// </summary>
		public Info( string prefab_name,
					 string obj_name,
					 LINK_TO link_to,
					 string spr_tex_path,
					 string spr_tex_name,
					 Rect spr_rect,
					 Vector2 spr_pivot,
					 float spr_pixels_per_unit,
					 LINK_TO spr_mat_link_to,
					 string spr_mat_path,
					 string spr_mat_name,
					 string spr_name  )
		{
			mType				= TYPE.SPRITE;
			mPrefabName			= prefab_name;
			mObjName			= obj_name;
			mLinkTo				= link_to;
			mSprTexPath 		= spr_tex_path;
			mSprTexName			= spr_tex_name;
			mSprRect			= new SprRect();
			mSprRect.mX			= (int)spr_rect.x;
			mSprRect.mY			= (int)spr_rect.y;
			mSprRect.mWidth		= (int)spr_rect.width;
			mSprRect.mHeight	= (int)spr_rect.height;
			mSprPivot			= new SprPivot();
			mSprPivot.mX		= spr_pivot.x;
			mSprPivot.mY		= spr_pivot.y;
			mSprPixelsPerUnit	= spr_pixels_per_unit;
			mSprMatLinkTo		= spr_mat_link_to;
			mSprMatPath			= spr_mat_path;
			mSprMatName			= spr_mat_name;
			mSpriteName			= spr_name;
		}

		public Info( string prefab_name,
					 string obj_name,
					 LINK_TO link_to,
					 string atlas_path,
					 string atlas_name,
					 string sprite_name )
		{
			mType			= TYPE.UI_SPRITE;
			mPrefabName		= prefab_name;
			mObjName		= obj_name;
			mLinkTo			= link_to;
			mAtlasPath		= atlas_path;
			mAtlasName		= atlas_name;
			mSpriteName		= sprite_name;
		}

		/// <summary>
		/// Builds a PARTICLE entry that reuses the sprite texture and material fields but leaves
		/// rect, pivot and pixels per unit at their defaults.
		/// </summary>
		public Info( string prefab_name,
					 string obj_name,
					 LINK_TO link_to,
					 string spr_tex_path,
					 string spr_tex_name,
					 LINK_TO spr_mat_link_to,
					 string spr_mat_path,
					 string spr_mat_name
					)
		{
			mType				= TYPE.PARTICLE;
			mPrefabName			= prefab_name;
			mObjName			= obj_name;
			mLinkTo				= link_to;
			mSprTexPath 		= spr_tex_path;
			mSprTexName			= spr_tex_name;
			mSprMatLinkTo		= spr_mat_link_to;
			mSprMatPath			= spr_mat_path;
			mSprMatName			= spr_mat_name;
		}

		/// <summary>
		/// Builds a FONT entry from the font path and name plus the material fields.
		/// </summary>
		public Info( string prefab_name,
					 string obj_name,
					 LINK_TO link_to,
					 string font_path,
					 string font_name,
					 LINK_TO spr_mat_link_to,
					 string spr_mat_path,
					 string spr_mat_name,
					 TYPE _type )
		{
			mType				= TYPE.FONT;
			mPrefabName			= prefab_name;
			mObjName			= obj_name;
			mLinkTo				= link_to;
			mFontPath			= font_path;
			mFontName			= font_name;
			mSprMatLinkTo		= spr_mat_link_to;
			mSprMatPath			= spr_mat_path;
			mSprMatName			= spr_mat_name;
		}

		/// <summary>
		/// Builds a UI_FONT entry; ui_font_size replaces the default of 32.
		/// </summary>
		public Info( string prefab_name,
					 string obj_name,
					 LINK_TO link_to,
					 string ui_font_path,
					 string ui_font_name,
					 int ui_font_size,
					 LINK_TO spr_mat_link_to,
					 string spr_mat_path,
					 string spr_mat_name )
		{
			mType				= TYPE.UI_FONT;
			mPrefabName			= prefab_name;
			mObjName			= obj_name;
			mLinkTo				= link_to;
			mUIFontPath			= ui_font_path;
			mUIFontName			= ui_font_name;
			mUIFontSize			= ui_font_size;
			mSprMatLinkTo		= spr_mat_link_to;
			mSprMatPath			= spr_mat_path;
			mSprMatName			= spr_mat_name;
		}

		/// <summary>
		/// Builds a UI_BUTTON entry; mLinkTo keeps its default RESOURCES because this overload does
		/// not set it, and each button datum carries its own link target.
		/// </summary>
		public Info( string prefab_name,
					 string obj_name,
					 UIButtonData[] ui_button_datas )
		{
			mType				= TYPE.UI_BUTTON;
			mPrefabName			= prefab_name;
			mObjName			= obj_name;
			mUIButtonDatas		= ui_button_datas;
		}
	}

	public class Infos
	{
		public bool					mIsCutSprite = false;	// スプライトを切らないフラグ.
		public bool					mIsCutFont = false;		// フォントを切らないフラグ.
		public bool					mIsCutButton = false;	// ボタンを切らないフラグ.
		public List<Info>			mDatas = new List<Info>();

		public Infos()
		{
		}

		public int Count
		{
			get
			{
				return mDatas.Count;
			}
		}

		public void Add( Info info )
		{
			mDatas.Add( info );
		}
	}

	/// <summary>
	/// Name of the config asset and its file; Unity imports .bytes files as TextAsset.
	/// </summary>
	public const string		CONF_ASSET = "ABLinkInfoConf";
	public const string		CONF_FILE = "ABLinkInfoConf.bytes";


	/*
	JSONをパースして、Infosクラスを返す.
	 */
	public static Infos Get( string json_text )
	{
		// Null or empty text returns null rather than an empty Infos, so callers must check for
		// null.
		if( string.IsNullOrEmpty(json_text ) )
		{
			return null;
		}
		
		return MiniJsonWrapper.ToObject<Infos>( json_text );
	}

	public static List<Info> GetInfo( List<Info> datas, string prefab_name )
	{
		// Returns a new list of the entries whose mPrefabName matches exactly (ordinal,
		// case-sensitive), in their original order; no match gives an empty list, never null.
		List<Info> ret = new List<Info>();

		foreach( var data in datas )
		{
			if( data.mPrefabName != prefab_name )
			{
				continue;
			}
			ret.Add( data );
		}

		return ret;
	}

	public static List<Info> GetInfo( List<Info> datas, TYPE type )
	{
		// Filters the same way by mType, e.g. a list of a SPRITE, a FONT and a UI_FONT entry
		// passed with TYPE.FONT returns just the FONT entry.
		List<Info> ret = new List<Info>();

		foreach( var data in datas )
		{
			if( data.mType != type )
			{
				continue;
			}
			ret.Add( data );
		}

		return ret;
	}
}
