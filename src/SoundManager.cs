using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Plays the background music, sound effects and voices on the "SoundManager" object. Clips are
/// loaded by folder and name (from the data folder, or from the asset bundle data when is_bundle)
/// and kept in a cache until the scene ends. Volumes are 0 to 1; each play multiplies its own
/// volume by the volume of its kind.
/// </summary>
public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Cue names of the music tracks, valued as their BGM ids.
	/// </summary>
	public enum CueId
	{
		BGM_QE004 = SoundInfo.eBGMId.BGM_ID_BATTLE_LAST_BOSS,
	}

	// 再生中の音（SE・ボイス）
	private class Playing
	{
		public AudioSource source;
		public string path;
		public string name;
		public int se_id;
		public float volume;
		public float fade_time;
		public float fade_timer;
		public bool paused;
		public Action on_end;
	}

	private float m_bgm_volume = 1.0f;
	private float m_se_volume = 1.0f;
	private float m_voice_volume = 1.0f;

	private Dictionary<string, AudioClip> m_clip_cache = new Dictionary<string, AudioClip>();

	private AudioSource m_bgm_source;
	private int m_bgm_id;
	private float m_bgm_play_volume;
	private float m_bgm_fade_in_time;
	private float m_bgm_fade_in_timer;
	private float m_bgm_fade_out_time;
	private float m_bgm_fade_out_timer;

	private List<Playing> m_se_list = new List<Playing>();
	private List<Playing> m_voice_list = new List<Playing>();

	void Awake()
	{
		m_bgm_source = gameObject.AddComponent<AudioSource>();
		m_bgm_source.loop = true;
	}

	void Update()
	{
		float dt = Time.unscaledDeltaTime;
		UpdateBgm( dt );
		UpdatePlayings( m_se_list, m_se_volume, dt );
		UpdatePlayings( m_voice_list, m_voice_volume, dt );
	}

	private void UpdateBgm( float _dt )
	{
		if( m_bgm_fade_out_time > 0.0f )
		{
			m_bgm_fade_out_timer += _dt;
			if( m_bgm_fade_out_timer >= m_bgm_fade_out_time )
			{
				m_bgm_source.Stop();
				m_bgm_fade_out_time = 0.0f;
				m_bgm_id = 0;
			}
		}
		else if( m_bgm_fade_in_time > 0.0f )
		{
			m_bgm_fade_in_timer += _dt;
			if( m_bgm_fade_in_timer >= m_bgm_fade_in_time )
			{
				m_bgm_fade_in_time = 0.0f;
			}
		}
		m_bgm_source.volume = m_bgm_play_volume * m_bgm_volume * BgmFadeRate();
	}

	// フェード中の音量倍率
	private float BgmFadeRate()
	{
		if( m_bgm_fade_out_time > 0.0f )
		{
			return 1.0f - Mathf.Clamp01( m_bgm_fade_out_timer / m_bgm_fade_out_time );
		}
		if( m_bgm_fade_in_time > 0.0f )
		{
			return Mathf.Clamp01( m_bgm_fade_in_timer / m_bgm_fade_in_time );
		}
		return 1.0f;
	}

	// 再生の終わった音を片付け、フェードアウト中の音量を下げる
	private void UpdatePlayings( List<Playing> _list, float _kind_volume, float _dt )
	{
		for( int i = _list.Count - 1; i >= 0; i-- )
		{
			Playing p = _list[i];
			float rate = 1.0f;
			if( p.fade_time > 0.0f )
			{
				p.fade_timer += _dt;
				rate = 1.0f - Mathf.Clamp01( p.fade_timer / p.fade_time );
				if( p.fade_timer >= p.fade_time )
				{
					p.source.Stop();
				}
			}
			p.source.volume = p.volume * _kind_volume * rate;
			if( !p.paused && !p.source.isPlaying )
			{
				Finish( _list, i );
			}
		}
	}

	private void Finish( List<Playing> _list, int _index )
	{
		Playing p = _list[_index];
		_list.RemoveAt( _index );
		Destroy( p.source );
		if( p.on_end != null )
		{
			p.on_end();
		}
	}

	private static string ClipKey( string _path, string _name )
	{
		return _path + "/" + _name;
	}

	// クリップを読み込む（キャッシュが無ければ読み込んでキャッシュする）
	private AudioClip LoadClip( string _path, string _name, bool _is_bundle )
	{
		if( string.IsNullOrEmpty( _name ) )
		{
			return null;
		}
		string key = ClipKey( _path, _name );
		AudioClip clip;
		if( m_clip_cache.TryGetValue( key, out clip ) && clip != null )
		{
			return clip;
		}
		clip = _is_bundle ? ABLoader.Load<AudioClip>( _path, _name, true ) : Resources.Load<AudioClip>( key );
		if( clip == null && _is_bundle )
		{
			clip = Resources.Load<AudioClip>( key );
		}
		if( clip != null )
		{
			m_clip_cache[key] = clip;
		}
		return clip;
	}

	/// <summary>
	/// Loads a clip ahead of its first play.
	/// </summary>
	public void AddClipCache( string _path, string _name, bool _is_bundle )
	{
		LoadClip( _path, _name, _is_bundle );
	}

	/// <summary>
	/// Forgets the cached clips (at scene end); playing sounds keep their clip.
	/// </summary>
	public void ClearClipCache()
	{
		m_clip_cache.Clear();
	}

	//----------------------------------------
	// 音量
	//----------------------------------------
	public float GetBgmVolume() { return m_bgm_volume; }
	public float GetSeVolume() { return m_se_volume; }
	public float GetVoiceVolume() { return m_voice_volume; }

	public void SetBgmVolume( float _volume )
	{
		m_bgm_volume = Mathf.Clamp01( _volume );
	}

	public void SetSeVolume( float _volume )
	{
		m_se_volume = Mathf.Clamp01( _volume );
	}

	public void SetVoiceVolume( float _volume )
	{
		m_voice_volume = Mathf.Clamp01( _volume );
	}

	//----------------------------------------
	// BGM
	//----------------------------------------

	/// <summary>
	/// Plays the track of the id with _volume times the music volume, fading in over _fade_time
	/// seconds. The track already playing goes on unchanged.
	/// </summary>
	public void PlayBGM( int _bgm_id, float _volume = 1.0f, float _fade_time = 0.0f )
	{
		if( IsBGMPlaying( _bgm_id ) )
		{
			m_bgm_play_volume = _volume;
			return;
		}
		s_bgm_data_list.Record data = SoundUtil.GetBgmDataById( _bgm_id );
		if( data == null )
		{
			return;
		}
		AudioClip clip = LoadClip( data.path, data.name, data.is_bundle == 1 );
		if( clip == null )
		{
			return;
		}
		m_bgm_source.Stop();
		m_bgm_source.clip = clip;
		m_bgm_id = _bgm_id;
		m_bgm_play_volume = _volume;
		m_bgm_fade_out_time = 0.0f;
		m_bgm_fade_in_time = _fade_time;
		m_bgm_fade_in_timer = 0.0f;
		m_bgm_source.volume = m_bgm_play_volume * m_bgm_volume * BgmFadeRate();
		m_bgm_source.Play();
	}

	/// <summary>
	/// True while the track of the id plays and is not fading out.
	/// </summary>
	public bool IsBGMPlaying( int _bgm_id )
	{
		return m_bgm_id == _bgm_id && m_bgm_source.isPlaying && m_bgm_fade_out_time <= 0.0f;
	}

	/// <summary>
	/// Fades the music out over _fade_time seconds (at once for 0).
	/// </summary>
	public void StopBGM( float _fade_time )
	{
		if( !m_bgm_source.isPlaying )
		{
			m_bgm_id = 0;
			return;
		}
		if( _fade_time <= 0.0f )
		{
			m_bgm_source.Stop();
			m_bgm_fade_out_time = 0.0f;
			m_bgm_id = 0;
			return;
		}
		if( m_bgm_fade_out_time <= 0.0f )
		{
			m_bgm_fade_out_time = _fade_time;
			m_bgm_fade_out_timer = 0.0f;
		}
	}

	//----------------------------------------
	// SE
	//----------------------------------------

	private Playing Play( List<Playing> _list, AudioClip _clip, string _path, string _name, bool _loop, float _volume, float _kind_volume, float _delay, Action _on_end )
	{
		Playing p = new Playing();
		p.source = gameObject.AddComponent<AudioSource>();
		p.source.clip = _clip;
		p.source.loop = _loop;
		p.path = _path;
		p.name = _name;
		p.volume = _volume;
		p.on_end = _on_end;
		p.source.volume = _volume * _kind_volume;
		if( _delay > 0.0f )
		{
			p.source.PlayDelayed( _delay );
		}
		else
		{
			p.source.Play();
		}
		_list.Add( p );
		return p;
	}

	/// <summary>
	/// Plays the sound effect of the id after _delay seconds; _on_end runs when it has ended.
	/// </summary>
	public void PlaySEById( int _se_id, bool _loop, float _delay = 0.0f, Action _on_end = null )
	{
		s_se_data_list.Record data = SoundUtil.GetSeDataById( _se_id );
		if( data == null )
		{
			return;
		}
		AudioClip clip = LoadClip( data.path, data.name, data.is_bundle == 1 );
		if( clip == null )
		{
			return;
		}
		Playing p = Play( m_se_list, clip, data.path, data.name, _loop, 1.0f, m_se_volume, _delay, _on_end );
		p.se_id = _se_id;
	}

	/// <summary>
	/// Plays the clip _name of the folder _path at _volume after _delay seconds.
	/// </summary>
	public void PlaySEDelayed( string _path, string _name, bool _loop, float _volume, float _delay, Action _on_end )
	{
		AudioClip clip = LoadClip( _path, _name, true );
		if( clip == null )
		{
			return;
		}
		Play( m_se_list, clip, _path, _name, _loop, _volume, m_se_volume, _delay, _on_end );
	}

	// 条件に合うSEを止める（_fade_time秒でフェードアウト）
	private void StopSEWhere( Predicate<Playing> _match, float _fade_time )
	{
		for( int i = m_se_list.Count - 1; i >= 0; i-- )
		{
			Playing p = m_se_list[i];
			if( !_match( p ) )
			{
				continue;
			}
			if( _fade_time <= 0.0f )
			{
				p.source.Stop();
				p.paused = false;
			}
			else if( p.fade_time <= 0.0f )
			{
				p.fade_time = _fade_time;
				p.fade_timer = 0.0f;
			}
		}
	}

	public void StopSEById( int _se_id, float _fade_time = 0.0f )
	{
		StopSEWhere( p => p.se_id == _se_id, _fade_time );
	}

	public void StopSE( string _path, string _name, float _fade_time )
	{
		StopSEWhere( p => p.path == _path && p.name == _name, _fade_time );
	}

	public void StopAllSE( float _fade_time )
	{
		StopSEWhere( p => true, _fade_time );
	}

	public void PauseAllSE()
	{
		foreach( Playing p in m_se_list )
		{
			if( p.source.isPlaying )
			{
				p.source.Pause();
				p.paused = true;
			}
		}
	}

	public void UnPauseAllSE()
	{
		foreach( Playing p in m_se_list )
		{
			if( p.paused )
			{
				p.source.UnPause();
				p.paused = false;
			}
		}
	}

	/// <summary>
	/// Sets the volume the playing effects of the id are heard at (the effect volume included), so
	/// ChangeSEVolume(id, GetSeVolume()) gives them back their normal volume.
	/// </summary>
	public void ChangeSEVolume( SoundInfo.eSeId _se_id, float _volume )
	{
		foreach( Playing p in m_se_list )
		{
			if( p.se_id == (int)_se_id )
			{
				p.volume = m_se_volume > 0.0f ? _volume / m_se_volume : 0.0f;
			}
		}
	}

	//----------------------------------------
	// ボイス
	//----------------------------------------

	/// <summary>
	/// Plays the voice clip _name of the folder _path (looped with _loop). Other voices go on; the
	/// callers stop them first when a voice must play alone.
	/// </summary>
	public void PlayVoice( string _path, string _name, bool _loop = false )
	{
		AudioClip clip = LoadClip( _path, _name, true );
		if( clip == null )
		{
			return;
		}
		Play( m_voice_list, clip, _path, _name, _loop, 1.0f, m_voice_volume, 0.0f, null );
	}

	public bool IsVoicePlaying()
	{
		return m_voice_list.Exists( p => p.source.isPlaying );
	}

	public bool IsVoicePlaying( string _path )
	{
		return m_voice_list.Exists( p => p.path == _path && p.source.isPlaying );
	}

	public bool IsVoicePlaying( string _path, string _name )
	{
		return m_voice_list.Exists( p => p.path == _path && p.name == _name && p.source.isPlaying );
	}

	public void StopAllVoice( float _fade_time = 0.0f )
	{
		foreach( Playing p in m_voice_list )
		{
			if( _fade_time <= 0.0f )
			{
				p.source.Stop();
			}
			else if( p.fade_time <= 0.0f )
			{
				p.fade_time = _fade_time;
				p.fade_timer = 0.0f;
			}
		}
	}

	// 指定のボイスを止める
	public void StopVoice( string _path, string _name )
	{
		foreach( Playing p in m_voice_list )
		{
			if( p.path == _path && p.name == _name )
			{
				p.source.Stop();
			}
		}
	}

	/// <summary>
	/// Pauses all sound while the application is in the background.
	/// </summary>
	public void OnAppPause( bool _is_pause )
	{
		if( _is_pause )
		{
			m_bgm_source.Pause();
			PauseAllSE();
		}
		else
		{
			m_bgm_source.UnPause();
			UnPauseAllSE();
		}
	}
}
