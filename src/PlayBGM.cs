/*
 * Plays or stops one background track chosen by bgm_id through SoundUtil, either when the object
 * is enabled or when called from an event. Start pre-caches the track's clip, and OnDestroy can
 * stop the music.
 */
using UnityEngine;

public class PlayBGM : MonoBehaviour
{
	public enum ePlayTiming{
		ON_EVENT_TRIGER,
		ON_ACTIVE,
	}

	//id変わっても対応できる様にする
	[SerializeField] public int bgm_id;
	[SerializeField] public ePlayTiming e_play_timing = ePlayTiming.ON_EVENT_TRIGER;
	[SerializeField] public bool stopOnDestroy;
	[SerializeField] public float fade_time = 1f;

	private void OnEnable()
	{
		if(e_play_timing == ePlayTiming.ON_ACTIVE){
			SoundUtil.PlayBGM(bgm_id, 1f, 1f);
		}
	}

	// Use this for initialization
	void Start () {
		var data = SoundUtil.GetBgmDataById(bgm_id);

		if(data != null)
		{
			// The clip is cached only if the id resolves to data; is_bundle equal to 1 selects
			// bundle loading.
			GlobalObject.Instance.soundManager.AddClipCache(data.path, data.name, data.is_bundle == 1);
		}
	}

	void OnDestroy()
	{
		if(stopOnDestroy)
		{
			SoundUtil.StopBGM(1f);
		}
	}

	public void PlayBgm()
	{
		SoundUtil.PlayBGM(bgm_id, 1f, 1f);
	}

	/// <summary>
	/// Same call as PlayBgm but with the caller's value as the third argument instead of 1.
	/// </summary>
	public void PlayBgmWithFadeIn(float fade_in_time)
	{
		var fade_time = fade_in_time;
		SoundUtil.PlayBGM(bgm_id, 1f, fade_time);
	}

	public void PlayBgmById(SoundInfo.eBGMId id)
	{
		SoundUtil.PlayBGM((int)id);
	}

	public void StopBgm(float fade_time)
	{
		SoundUtil.StopBGM(fade_time);
	}
}
