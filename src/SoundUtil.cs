/*
 * Gives the rest of the game one-call access to the SoundManager held by GlobalObject, by sound
 * effect id, music id, or unit and NPC voice id. It also looks up the sound effect and music lists
 * that say which clip an id plays and from which folder. The two lists are read from the asset
 * bundle on first use and then kept. Voice calls turn their ids into the folder and clip name that
 * SoundManager.PlayVoice expects, and the checks and stops build the same pair so they match the
 * playing voice. While no GlobalObject instance exists, every play, stop or preload does nothing
 * and each voice check returns false.
 */
using System.Collections.Generic;

/// <summary>
/// Shortcuts to the sound manager by sound id, and the lookup of the sound effect and music
/// lists (which clip an id plays and from where).
/// </summary>
public class SoundUtil
{
	// サウンドデータのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/sound_datas";

	// ボイスの置き場所。ユニットIDとNPCIDは4桁
	private const string UNIT_VOICE_PATH_FORMAT = "Sounds/VOICE/Unit/{0}";
	private const string NPC_VOICE_PATH_FORMAT = "Sounds/VOICE/Npc/{0}";
	private const string UNIT_VOICE_NAME_FORMAT = "Battle/{0}";
	private const string NPC_VOICE_NAME_FORMAT = "{0}";

	private static s_se_data_list mSeDataList;
	private static s_bgm_data_list mBgmDataList;

	private static s_se_data_list s_SeDataList
	{
		get
		{
			// A failed load leaves the field null, so the next access tries the bundle again
			// instead of keeping the failure; the music list below works the same way.
			if( mSeDataList == null )
			{
				mSeDataList = ABLoader.Load<s_se_data_list>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_se_data_list", true );
			}
			return mSeDataList;
		}
	}

	private static s_bgm_data_list s_BgmDataList
	{
		get
		{
			if( mBgmDataList == null )
			{
				mBgmDataList = ABLoader.Load<s_bgm_data_list>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_bgm_data_list", true );
			}
			return mBgmDataList;
		}
	}

	private static SoundManager soundManager
	{
		get { return GlobalObject.Instance != null ? GlobalObject.Instance.soundManager : null; }
	}

	//----------------------------------------
	// データ
	//----------------------------------------

	// SEデータを取得。無ければnull
	public static s_se_data_list.Record GetSeDataById( int _se_id )
	{
		if( s_SeDataList == null )
		{
			return null;
		}
		// Find takes the first record with the id, so when an id appears twice in the list only
		// the earlier entry is ever played.
		return s_SeDataList.records.Find( record => record.id == _se_id );
	}

	// カテゴリのSEデータを全て取得
	public static List<s_se_data_list.Record> GetSeDataListByCategory( int _category )
	{
		if( s_SeDataList == null )
		{
			// A new empty list rather than null, so callers such as SeClipCacheByCategory can loop
			// over the result without checking it first.
			return new List<s_se_data_list.Record>();
		}
		return s_SeDataList.records.FindAll( record => record.category == _category );
	}

	// BGMデータを取得。無ければnull
	public static s_bgm_data_list.Record GetBgmDataById( int _bgm_id )
	{
		if( s_BgmDataList == null )
		{
			return null;
		}
		return s_BgmDataList.records.Find( record => record.id == _bgm_id );
	}

	// カテゴリのSEを先読みする
	public static void SeClipCacheByCategory( SoundInfo.eSeCategoryId _category )
	{
		SoundManager manager = soundManager;
		if( manager == null )
		{
			return;
		}
		foreach( s_se_data_list.Record record in GetSeDataListByCategory( (int)_category ) )
		{
			// This only fills SoundManager's clip cache and nothing plays; the clips stay until
			// ClearClipCache empties it. An is_bundle value other than 1 loads from Resources.
			manager.AddClipCache( record.path, record.name, record.is_bundle == 1 );
		}
	}

	//----------------------------------------
	// SE
	//----------------------------------------

	// 決定音
	public static void PlaySE_PositiveButton()
	{
		PlaySE( SoundInfo.eSeId.UI_DECIDE );
	}

	// キャンセル音
	public static void PlaySE_NegativeButton()
	{
		PlaySE( SoundInfo.eSeId.UI_CANCEL );
	}

	public static void PlaySE( SoundInfo.eSeId _se_id, bool _loop = false, float _delay = 0.0f )
	{
		SoundManager manager = soundManager;
		// NONE never reaches the data lookup; an id missing from the list is dropped later by
		// PlaySEById.
		if( manager != null && _se_id != SoundInfo.eSeId.NONE )
		{
			manager.PlaySEById( (int)_se_id, _loop, _delay );
		}
	}

	public static void StopSE( SoundInfo.eSeId _se_id, float _fade_time = 0.0f )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.StopSEById( (int)_se_id, _fade_time );
		}
	}

	//----------------------------------------
	// BGM
	//----------------------------------------

	public static void PlayBGM( int _bgm_id, float _volume = 1.0f, float _fade_time = 0.0f )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.PlayBGM( _bgm_id, _volume, _fade_time );
		}
	}

	public static void StopBGM( float _fade_time )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.StopBGM( _fade_time );
		}
	}

	// BGM・SE・ボイスを全て止める
	public static void StopAll( float _fade_time )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			// The same fade time goes to all three kinds, and 0 stops each of them at once.
			manager.StopBGM( _fade_time );
			manager.StopAllSE( _fade_time );
			manager.StopAllVoice( _fade_time );
		}
	}

	//----------------------------------------
	// ボイス
	//----------------------------------------

	private static string UnitVoicePath( int _unit_id )
	{
		// Ids are padded to four digits: unit 12 with voice 3 gives folder
		// "Sounds/VOICE/Unit/0012" and clip "Battle/0003", which LoadClip joins into the key
		// "Sounds/VOICE/Unit/0012/Battle/0003". Larger ids keep all their digits, so 12345 stays
		// "12345".
		return string.Format( UNIT_VOICE_PATH_FORMAT, _unit_id.ToString( "D4" ) );
	}

	private static string UnitVoiceName( int _voice_id )
	{
		return string.Format( UNIT_VOICE_NAME_FORMAT, _voice_id.ToString( "D4" ) );
	}

	private static string NpcVoicePath( int _npc_id )
	{
		return string.Format( NPC_VOICE_PATH_FORMAT, _npc_id.ToString( "D4" ) );
	}

	private static string NpcVoiceName( int _voice_id )
	{
		// The NPC clip name is the bare padded id, so voice 7 gives "0007", with no subfolder as
		// the unit voices have.
		return string.Format( NPC_VOICE_NAME_FORMAT, _voice_id.ToString( "D4" ) );
	}

	// ユニットのボイスを再生。_is_stop_otherなら他のボイスを止めてから
	public static void PlayUnitVoiceById( int _unit_id, int _voice_id, bool _is_stop_other = false )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			// The other voices stop with no fade. SoundManager removes them from its list on its
			// next Update, once it sees they are no longer playing.
			if( _is_stop_other ) manager.StopAllVoice( 0.0f );
			manager.PlayVoice( UnitVoicePath( _unit_id ), UnitVoiceName( _voice_id ) );
		}
	}

	// NPCのボイスを再生。_is_stop_otherなら他のボイスを止めてから
	public static void PlayNpcVoiceById( int _npc_id, int _voice_id, bool _is_stop_other = false )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			if( _is_stop_other ) manager.StopAllVoice( 0.0f );
			manager.PlayVoice( NpcVoicePath( _npc_id ), NpcVoiceName( _voice_id ) );
		}
	}

	public static bool IsPlayingUnitVoice( int _unit_id, int _voice_id )
	{
		SoundManager manager = soundManager;
		// This matches on both folder and clip name, so it is false while a different voice of the
		// same unit plays.
		return manager != null && manager.IsVoicePlaying( UnitVoicePath( _unit_id ), UnitVoiceName( _voice_id ) );
	}

	public static bool IsPlayingNpcVoice( int _npc_id, int _voice_id )
	{
		SoundManager manager = soundManager;
		return manager != null && manager.IsVoicePlaying( NpcVoicePath( _npc_id ), NpcVoiceName( _voice_id ) );
	}

	public static void StopPlayingUnitVoice( int _unit_id, int _voice_id )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.StopVoice( UnitVoicePath( _unit_id ), UnitVoiceName( _voice_id ) );
		}
	}

	public static void StopPlayingNpcVoice( int _npc_id, int _voice_id )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.StopVoice( NpcVoicePath( _npc_id ), NpcVoiceName( _voice_id ) );
		}
	}

	public static void StopAllVoice( float _fade_time = 0.0f )
	{
		SoundManager manager = soundManager;
		if( manager != null )
		{
			manager.StopAllVoice( _fade_time );
		}
	}
}
