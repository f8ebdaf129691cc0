/*
 * Serves the game's fixed text and settings tables from two asset bundle folders, loading each
 * table through ABLoader the first time a getter needs it. The key-text, reload-time, item-effect
 * and voice-cast tables are turned into dictionaries, and the other tables are kept as assets and
 * searched on each call. Each cache is a static field that is filled once and then shared by every
 * caller; a cache left null by a failed load is tried again on the next call.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static lookup of the game's fixed texts and settings tables. Each table is loaded on first use
/// from the text data folder and kept for the process lifetime; a failed load stays null and is
/// retried on the next access. A key that is not found gives an empty string (or null for the
/// record getters).
/// </summary>
public class StaticTextLoader
{
	// テキストデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";
	// 設定データのアセットバンドルパス
	private const string ASSET_BUNDLE_SETTING_DATA_PATH = "ABGameData/setting_datas";

	/// <summary>
	/// Dictionaries built from their tables; null means either not loaded yet or the last load gave
	/// nothing.
	/// </summary>
	private static Dictionary<string, string> m_common_text_list = null;
	private static Dictionary<string, string> m_system_text_list = null;
	private static Dictionary<string, string> m_local_text_list = null;
	private static Dictionary<string, int> m_reload_time_list = null;
	private static Dictionary<int, int> m_item_effect_view_size_list = null;
	private static Dictionary<int, string> m_cv_text_list = null;

	/// <summary>
	/// Table assets kept as loaded; the record getters scan their records lists on every call.
	/// </summary>
	private static s_window_text mWindowText;
	private static s_tips_text mTipsText;
	private static s_notification_text mNotificationText;
	private static s_town_billboard mTownBillBoard;
	private static s_cannon_ship_view mCannonShipView;
	private static s_town_unit_talks mTownUnitTalks;
	private static s_ng_word mNgWord;
	private static s_npc_name mNpcNameList;
	private static AlterationSettings mAlterationSettings;
	private static OptionSettings mOptionSettings;

	// テーブルを読み込む（未読み込みの場合のみ）
	private static T Load<T>( ref T _cache, string _path, string _name ) where T : Object
	{
		// T is constrained to UnityEngine.Object, so this comparison uses Unity's null check and a
		// destroyed asset is loaded again, the same as a missing one.
		if( _cache == null )
		{
			_cache = ABLoader.Load<T>( _path, _name, true );
		}
		return _cache;
	}

	// キーとテキストの表を読み込む。読み込めなかった場合はnullのまま
	private static Dictionary<string, string> LoadKeyTexts( ref Dictionary<string, string> _list, string _name )
	{
		// Only a successful load creates the dictionary, so after a failed load _list stays null
		// and the next call retries.
		if( _list == null )
		{
			s_key_text data = ABLoader.Load<s_key_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, _name, true );
			if( data != null )
			{
				// A repeated key keeps its first text.
				_list = new Dictionary<string, string>();
				foreach( s_key_text.Record record in data.records )
				{
					if( !_list.ContainsKey( record.key ) )
					{
						_list.Add( record.key, record.text );
					}
				}
			}
		}
		return _list;
	}

	private static string GetTextByKey( Dictionary<string, string> _list, string _key )
	{
		string text;
		// The null-key check matters because Dictionary.TryGetValue throws on a null key; a null
		// table, a null key and an absent key all give an empty string.
		if( _list != null && _key != null && _list.TryGetValue( _key, out text ) )
		{
			return text;
		}
		return string.Empty;
	}

	// 共通テキストを取得
	public static string GetCommonTextByKey( string _key )
	{
		return GetTextByKey( LoadKeyTexts( ref m_common_text_list, "s_common_text" ), _key );
	}

	// システムテキスト（URLや規約など）を取得
	public static string GetSystemTextByKey( string _key )
	{
		return GetTextByKey( LoadKeyTexts( ref m_system_text_list, "s_system_text" ), _key );
	}

	// 外部化テキスト（ダウンロード前から使えるテキスト）を取得
	public static string GetLocalTextByKey( string _key )
	{
		return GetTextByKey( LoadKeyTexts( ref m_local_text_list, "s_local_text" ), _key );
	}

	// ウィンドウテキストを取得。無ければnull
	public static s_window_text.Record GetWindowText( string _key )
	{
		s_window_text data = Load( ref mWindowText, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_window_text" );
		if( data == null )
		{
			return null;
		}
		// Scans the records in table order and gives the first one whose key matches.
		return data.records.Find( record => record.key == _key );
	}

	// Tipsを取得。_scenesがnullなら全て、指定があればそのシーンのTipsだけ
	public static s_tips_text.Record[] GetTipsTexts( string[] _scenes )
	{
		s_tips_text data = Load( ref mTipsText, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_tips_text" );
		if( data == null )
		{
			return new s_tips_text.Record[0];
		}
		if( _scenes == null )
		{
			return data.records.ToArray();
		}
		// An empty scene array gives no tips, unlike null, which gives all of them; for example {
		// "home" } keeps only the records whose scene is "home".
		List<string> scenes = new List<string>( _scenes );
		// Both branches copy the records into a new array, so a caller changing the result does
		// not touch the cached table.
		return data.records.FindAll( record => scenes.Contains( record.scene ) ).ToArray();
	}

	// ローカル通知の文言を取得。無ければnull
	public static s_notification_text.Record GetNotificationText( int _id )
	{
		s_notification_text data = Load( ref mNotificationText, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_notification_text" );
		if( data == null )
		{
			return null;
		}
		return data.records.Find( record => record.id == _id );
	}

	// 施設の看板テキストを取得。無ければnull
	public static s_town_billboard.Record GetTownBillBoardText( int _building_id )
	{
		s_town_billboard data = Load( ref mTownBillBoard, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_town_billboard" );
		if( data == null )
		{
			return null;
		}
		return data.records.Find( record => record.building_id == _building_id );
	}

	// サーバーデータの再取得間隔（秒）を取得。無ければ0
	public static int GetReloadTime( string _key )
	{
		if( m_reload_time_list == null )
		{
			s_reload_time data = ABLoader.Load<s_reload_time>( ASSET_BUNDLE_SETTING_DATA_PATH, "s_reload_time", true );
			if( data != null )
			{
				// Unlike the key-text tables, the indexer lets a later record overwrite an earlier
				// one: rows ("a", 30) then ("a", 60) give 60 for "a".
				m_reload_time_list = new Dictionary<string, int>();
				foreach( s_reload_time.Record record in data.records )
				{
					m_reload_time_list[record.key] = record.sec;
				}
			}
		}
		int sec;
		// A missing key and a failed load both give 0, so a caller cannot tell them apart from a
		// real zero interval.
		if( m_reload_time_list != null && m_reload_time_list.TryGetValue( _key, out sec ) )
		{
			return sec;
		}
		return 0;
	}

	// アイテムの効果量（表示用）を取得。無ければ0
	public static int GetItemEffectViewSize( int _item_id )
	{
		if( m_item_effect_view_size_list == null )
		{
			s_item_effect_view data = ABLoader.Load<s_item_effect_view>( ASSET_BUNDLE_SETTING_DATA_PATH, "s_item_effect_view", true );
			if( data != null )
			{
				m_item_effect_view_size_list = new Dictionary<int, int>();
				foreach( s_item_effect_view.Record record in data.records )
				{
					// A repeated item id keeps the size from its last record.
					m_item_effect_view_size_list[record.item_id] = record.size;
				}
			}
		}
		int size;
		if( m_item_effect_view_size_list != null && m_item_effect_view_size_list.TryGetValue( _item_id, out size ) )
		{
			return size;
		}
		return 0;
	}

	// 声優名を取得。_with_prefixなら「CV:」の前置きをつける。無ければ空文字
	public static string GetCvText( int _base_id, bool _with_prefix )
	{
		if( m_cv_text_list == null )
		{
			s_cv_text data = ABLoader.Load<s_cv_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_cv_text", true );
			if( data != null )
			{
				m_cv_text_list = new Dictionary<int, string>();
				foreach( s_cv_text.Record record in data.records )
				{
					m_cv_text_list[record.base_id] = record.text;
				}
			}
		}
		string text;
		// A record whose text is empty counts as missing, so the prefix is never returned on its
		// own.
		if( m_cv_text_list == null || !m_cv_text_list.TryGetValue( _base_id, out text ) || string.IsNullOrEmpty( text ) )
		{
			return string.Empty;
		}
		// The prefix is the common text under the key "CV"; if that key is missing it is an empty
		// string, so a name "X" comes back as just "X".
		return _with_prefix ? GetCommonTextByKey( "CV" ) + text : text;
	}

	// 大砲船の見た目データ
	public static s_cannon_ship_view CannonShipView
	{
		get { return Load( ref mCannonShipView, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_cannon_ship_view" ); }
	}

	// 城下町ユニットの会話データ
	public static s_town_unit_talks s_mTownUnitTalks
	{
		get { return Load( ref mTownUnitTalks, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_town_unit_talks" ); }
	}

	// NGワード
	public static s_ng_word s_mNgWord
	{
		get { return Load( ref mNgWord, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_ng_word" ); }
	}

	// NPC名
	public static s_npc_name s_NpcNameList
	{
		get { return Load( ref mNpcNameList, ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_npc_name" ); }
	}

	// 状態変化の設定
	public static AlterationSettings AlterationSettings
	{
		// The two settings assets are read from the settings folder, like the reload-time and
		// item-effect tables; every other table comes from the text folder.
		get { return Load( ref mAlterationSettings, ASSET_BUNDLE_SETTING_DATA_PATH, "AlterationSettings" ); }
	}

	// オプション効果の設定
	public static OptionSettings OptionSettings
	{
		// Each property read goes through Load, so while a load keeps failing every read tries the
		// bundle again and gets null.
		get { return Load( ref mOptionSettings, ASSET_BUNDLE_SETTING_DATA_PATH, "OptionSettings" ); }
	}
}
