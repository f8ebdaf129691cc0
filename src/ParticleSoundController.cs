/*
 * Plays sound effects for a particle system, either on request by tag or automatically as
 * particles are born or die. Init indexes the entries by tag, resets their counters, splits shared
 * names into bundle path and clip name, and sorts BIRTH and DEATH entries into their own lists.
 * Each Update compares the current particles' random seeds with last frame's to count births and
 * deaths. These counts feed per-entry counters that limit playback to once per playPerParticles
 * particles. Start runs Init and then plays CUSTOM entries if playOnStart is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticleSoundController : MonoBehaviour {
	public enum SOUND_PATH_TYPE{
		SHARED,
	}

	/// <summary>
	/// CUSTOM entries play only when called by tag; BIRTH and DEATH entries are played by
	/// UpdateParticleSounds.
	/// </summary>
	public enum TIMING{
		CUSTOM,
		BIRTH,
		DEATH,
	}
	[System.Serializable]
	public class ParticleSoundInfo{
		public string tag = string.Empty;
		public string name = string.Empty;
		public float volume = 1f;
		public float delayTime = 0f;
		public bool loop = false;
		/// <summary>
		/// Particles needed per playback; Init turns 0 into 1, and negative values make
		/// UpdateParticleSounds skip the entry.
		/// </summary>
		public int playPerParticles = 1;
		public int play_birth_counter {get; set;}
		public int play_death_counter {get; set;}
		public bool can_play_birth {get; set;}
		public bool can_play_death {get; set;}
		public string bundle_path { get; set; }
		public SOUND_PATH_TYPE path = SOUND_PATH_TYPE.SHARED;
		public TIMING timing = TIMING.CUSTOM;
	}

	public List<ParticleSoundInfo> soundList = new List<ParticleSoundInfo>();
	/// <summary>
	/// Tag to first index in soundList; later duplicates are neither indexed nor added to the
	/// timing lists.
	/// </summary>
	private Dictionary<string, int> m_indexes = new Dictionary<string, int>();
	/// <summary>
	/// Init fills this list and the death list below from soundList; they hold the same entry
	/// objects, so counter changes are shared.
	/// </summary>
	private List<ParticleSoundInfo> m_birth_soundList = new List<ParticleSoundInfo>();
	private List<ParticleSoundInfo> m_death_soundList = new List<ParticleSoundInfo>();

	private float m_volume_scale = 1.0f;	// 音量の倍率
	public float VolumeScale{
		get { return m_volume_scale; }
		set { m_volume_scale = value; }
	}

	public ParticleSystem m_target_particle_system;
	public bool playOnStart;
	private bool m_initialized;

	/// <summary>
	/// Random seeds of last frame's particles, used as particle identities to detect births and
	/// deaths.
	/// </summary>
	private List<uint> m_active_particle_list = new List<uint>();
	/// <summary>
	/// Buffer for GetParticles, sized in Init to the system's maxParticles.
	/// </summary>
	private ParticleSystem.Particle[] m_particles;
	private ParticleSoundInfo _tmp;

	/// <summary>
	/// Start runs Init before the first Update, so the particle buffer exists before
	/// UpdateParticleSounds reads into it.
	/// </summary>
	private void Start() {
		Init();
		if(playOnStart && soundList.Count > 0){
			foreach(var _info in soundList){
				if(_info.timing == TIMING.CUSTOM){
					PlayBattleSE(_info.tag);
				}
			}
		}
	}

	private void Update() {
		if(m_target_particle_system != null){
			UpdateParticleSounds();
		}
	}

	/// <summary>
	/// パーティクルの発生・消滅タイミングで効果音を発生させる
	/// </summary>
	private void UpdateParticleSounds()
	{
		// current_count is the number of live particles copied into the buffer.
		int current_count = m_target_particle_system.GetParticles (m_particles);
		int birth_count = 0;
		List<uint> current_particle_list = new List<uint>();

		for (int i = 0; i < current_count; i++) {
			// A seed missing from last frame's list counts as a new particle.
			if(!m_active_particle_list.Contains(m_particles[i].randomSeed)){
				birth_count++;
			}
			current_particle_list.Add(m_particles[i].randomSeed);
		}

		if(birth_count > 0){
			foreach(var _info in m_birth_soundList){
				// Entries with a negative playPerParticles never play or count.
				if(_info.playPerParticles <= 0){
					continue;
				}
				// The flag starts true, so the first birth batch plays at once. It is then
				// re-armed only when the counter reaches the threshold. With playPerParticles 3,
				// one birth plays and counts 1; two more make 3, which re-arms and resets to 0;
				// the next birth plays again.
				if(_info.can_play_birth){
					_info.can_play_birth = false;
					PlayBattleSE(_info.tag);
				}
				_info.play_birth_counter += birth_count;
				if(_info.play_birth_counter >= _info.playPerParticles){
					_info.can_play_birth = true;
					// The remainder carries over, so with threshold 3 a count of 5 keeps 2 toward
					// the next playback.
					_info.play_birth_counter %= _info.playPerParticles;
				}
			}
		}

		// Deaths are last frame's count minus survivors (current minus births). For example, 5
		// before and 4 now with 2 new gives 2 survivors and 3 deaths.
		int death_count = (m_active_particle_list.Count - (current_count - birth_count));
		if(death_count > 0){
			foreach(var _info in m_death_soundList){
				if(_info.playPerParticles <= 0){
					continue;
				}
				if(_info.can_play_death){
					_info.can_play_death = false;
					PlayBattleSE(_info.tag);
				}
				_info.play_death_counter += death_count;
				if(_info.play_death_counter >= _info.playPerParticles){
					_info.can_play_death = true;
					_info.play_death_counter %= _info.playPerParticles;
				}
			}
		}

		// Replaced only after both passes, since the death count needs last frame's list.
		m_active_particle_list = current_particle_list;
	}

	/// <summary>
	/// Rebuilds per-entry counters on each call, but indexing and sorting into timing lists happen
	/// only for tags not yet indexed, so repeated calls do not add duplicates.
	/// </summary>
	public void Init(){
		m_initialized = true;

		if(m_target_particle_system != null){
			// The buffer is reallocated only if missing or smaller than maxParticles.
			if(m_particles == null || m_particles.Length < m_target_particle_system.maxParticles){
				m_particles = new ParticleSystem.Particle[m_target_particle_system.maxParticles];
			}
		}

		for(int index = 0, Max = soundList.Count; index < Max; ++index)
		{
			soundList[index].play_birth_counter = 0;
			soundList[index].play_death_counter = 0;
			soundList[index].can_play_birth = true;
			soundList[index].can_play_death = true;
			if(soundList[index].playPerParticles == 0){
				soundList[index].playPerParticles = 1;
			}

			if(m_indexes.ContainsKey(soundList[index].tag)){
				continue;
			}

			m_indexes.Add(soundList[index].tag, index);

			// Shared names are split after normalising slashes: the part before the last separator
			// becomes the bundle path and the last segment the clip name.
			if(soundList[index].path == SOUND_PATH_TYPE.SHARED){
				soundList[index].name = soundList[index].name.Replace("\\", "/");
				soundList[index].bundle_path = System.IO.Path.GetDirectoryName(soundList[index].name);
				soundList[index].name = System.IO.Path.GetFileName(soundList[index].name);
			}

			// CUSTOM entries go into neither list and play only through PlayBattleSE.
			switch(soundList[index].timing){
				case TIMING.BIRTH:
					m_birth_soundList.Add(soundList[index]);
					break;
				case TIMING.DEATH :
					m_death_soundList.Add(soundList[index]);
					break;
			}

			// Pre-caches each newly indexed clip so its first play does not wait on loading.
			GlobalObject.Instance.soundManager.AddClipCache(
				soundList[index].bundle_path, soundList[index].name, true
			);
		}
	}

	private bool IsContainsTag(string _tag)
	{
		bool value = m_indexes.ContainsKey(_tag);
		return value;
	}

	/// <summary>
	/// Volume is the entry volume times VolumeScale; calls Init first if it has not run.
	/// </summary>
	public void PlayBattleSE(string tag)
	{
		if(!m_initialized)
		{
			Init();
		}

		if(IsContainsTag(tag))
		{
			_tmp = soundList[m_indexes[tag]];
			GlobalObject.Instance.soundManager.PlaySEDelayed(
				_tmp.bundle_path, _tmp.name, _tmp.loop, _tmp.volume*VolumeScale, _tmp.delayTime, null
			);
		}
	}

	public void StopBattleSE(string tag)
	{
		if(!m_initialized)
		{
			Init();
		}

		if(IsContainsTag(tag))
		{
			_tmp = soundList[m_indexes[tag]];
			GlobalObject.Instance.soundManager.StopSE(_tmp.bundle_path, _tmp.name, 0f);
		}
	}

	public void StopBattleSEWithFade(AnimationEvent anim_event)
	{
		if(!m_initialized)
		{
			Init();
		}

		if(IsContainsTag(anim_event.stringParameter))
		{
			// stringParameter is the tag and floatParameter is passed as the fade time.
			_tmp = soundList[m_indexes[anim_event.stringParameter]];
			GlobalObject.Instance.soundManager.StopSE(_tmp.bundle_path, _tmp.name, anim_event.floatParameter);
		}
	}
}
