/*
 * Plays and stops sound effects by id through the global sound manager, triggered by enabling the
 * object, by a click, or by animation events. An optional callback plays a voice on request.
 */
using UnityEngine;

public class PlaySE : GMonoBehaviour {
	public delegate void PlayVoiceFunc();
	public enum ePlayTiming{
		ON_EVENT_TRIGER,
		ON_ACTIVE,
		ON_CLICK,
	}

	[SerializeField] public int sound_id;
	[SerializeField] public bool loop;
	private PlayVoiceFunc m_play_voice_func;

	[SerializeField] public ePlayTiming e_play_timing = ePlayTiming.ON_CLICK;

	void OnEnable()
	{
		if(e_play_timing == ePlayTiming.ON_ACTIVE){
			GlobalObject.Instance.soundManager.PlaySEById(sound_id, loop);
		}
	}

	/// <summary>
	/// Only looping sounds started by OnEnable are stopped here.
	/// </summary>
	void OnDisable()
	{
		if(e_play_timing == ePlayTiming.ON_ACTIVE)
		{
			if(loop){
				GlobalObject.Instance.soundManager.StopSEById(sound_id);
			}
		}
	}

	void OnClick()
	{
		// Click playback is ignored unless the timing is ON_CLICK.
		if(e_play_timing != ePlayTiming.ON_CLICK){
			return;
		}
		GlobalObject.Instance.soundManager.PlaySEById(sound_id, loop);
	}

	public void PlaySeOnAnimationEvent(AnimationEvent _event)
	{
		// The event's intParameter is the sound id, and any positive floatParameter requests
		// looping.
		int _soundId = _event.intParameter;
		bool _loop = _event.floatParameter > 0f;
		GlobalObject.Instance.soundManager.PlaySEById(_soundId, _loop);
	}

	public void StopSeOnAnimationEvent(int sound_id)
	{
		GlobalObject.Instance.soundManager.StopSEById(sound_id);
	}

	public void PlaySe(SoundInfo.eSeId id)
	{
		SoundUtil.PlaySE(id);
	}

	public void StopSe(SoundInfo.eSeId id)
	{
		SoundUtil.StopSE(id);
	}

	/// <summary>
	/// Write-only; PlayVoice calls whatever callback was last assigned and does nothing while it is
	/// null.
	/// </summary>
	public PlayVoiceFunc playVoiceFunc
	{
		set{
			m_play_voice_func = value;
		}
	}

	public void PlayVoice()
	{
		if(m_play_voice_func != null)
		{
			m_play_voice_func();
		}
	}
}
