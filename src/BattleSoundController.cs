/*
 * Maps string tags to battle sound effects for one unit and plays or stops them through the global
 * sound manager. Init works out each entry's bundle path and clip name from the unit's type. For a
 * TelvaTixBase unit it first replaces the list with one loaded from a bundle prefab and may append
 * special-skill entries. It then records the first index seen for each tag and pre-caches each
 * clip. The play and stop methods look the tag up in that index, calling Init(null) first if Init
 * has not run, and do nothing for tags not in the index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleSoundController : GMonoBehaviour
{
	public enum SOUND_PATH_TYPE
	{
		BUNDLE,
		SHARED,
	}

	/// <summary>
	/// One serialized sound entry: the tag callers play it by, a clip name that Init rewrites into
	/// a full asset name, playback settings, and which bundle the clip is resolved against.
	/// </summary>
	[System.Serializable]
	public class BattleSoundInfo
	{
		public string tag = string.Empty;
		public string name = string.Empty;
		public float volume = 1f;
		public float delayTime = 0f;
		public bool loop = false;
		public string bundle_path { get; set; }	//指定なしのとき、参照先Bundleへのパス
		public SOUND_PATH_TYPE path = SOUND_PATH_TYPE.BUNDLE;
	}

	public bool playOnStart;
	public bool useArtsBundle;
	public BattleSoundInfo[] soundList;

	/// <summary>
	/// Set at the start of Init so the play and stop methods run the lazy Init(null) at most once.
	/// </summary>
	private bool m_initialized;
	/// <summary>
	/// Scratch reference reused by the play and stop methods to hold the entry being acted on.
	/// </summary>
	private BattleSoundInfo _tmp;
	/// <summary>
	/// Optional sub-folder or suffix that selects a variant sound list: it is appended to the
	/// prefab name in Init and inserted into the folder path in AddBundleSpSoundList.
	/// </summary>
	public string sePath = string.Empty;

	/// <summary>
	/// Tag to index into soundList. Only the first entry with a given tag is stored, so later
	/// duplicates are never played.
	/// </summary>
	private Dictionary<string, int> m_indexes = new Dictionary<string, int>();
	private const string SHARED_BUNDLE_PATH = "Sounds/SE";

	private float m_volume_scale = 1.0f;	// 音量の倍率

	public float VolumeScale{
		get { return m_volume_scale; }
		set { m_volume_scale = value; }
	}

	// Use this for initialization
	void Start () {
		if(playOnStart)
		{
			PlayBattleSEAll();
		}
	}

	/// <summary>
	/// Must run before playback; the play methods call it with null when nobody has. With a null
	/// unit, GetPath falls back to the AnimationOverride motion path (or empty) and GetPrefix to an
	/// empty prefix. Because m_indexes is never cleared, a second call skips tags already indexed,
	/// which keeps their names from being prefixed twice.
	/// </summary>
	public void Init(UnitBase unit){
		m_initialized = true;
		string bundle_path = GetPath(unit);

		// Only player units load their list from the bundle; other units keep the soundList set on
		// this component.
		if(unit is TelvaTixBase)
		{
			if(!ResourceManager.IsOpenAB(bundle_path))
			{
				ResourceManager.OpenAB(bundle_path);
			}

			// For example, with sePath "X" the prefab loaded is "BattleSoundList_X"; with sePath
			// empty it is "BattleSoundList".
			string tmp_root_path = "BattleSoundList";
			if(!string.IsNullOrEmpty(sePath)){
				tmp_root_path = tmp_root_path + "_" + sePath;
			}
			GameObject sound_list_obj = ResourceManager.LoadToAB<GameObject>(bundle_path, tmp_root_path, false);
			BattleSoundController sound_controller = null;

			if(sound_list_obj != null)
			{
				sound_controller = sound_list_obj.GetComponent<BattleSoundController>();

				if(sound_controller != null)
				{
					// Adopts the bundle prefab's settings and list, replacing whatever was
					// serialized here, then destroys the prefab object, which was only needed for
					// its data.
					playOnStart = sound_controller.playOnStart;
					soundList = sound_controller.soundList;
				}

				Object.Destroy(sound_list_obj);
			}

			TelvaTixBase player_unit = unit as TelvaTixBase;

			// Special-skill sounds are merged only when the player data carries special motion
			// info; they are appended after the base list, so base entries win on duplicate tags.
			if(player_unit.m_player_data.special_motion_info != null)
			{
				string arts_bundle_path = player_unit.GetArtsPath();

				if(!ResourceManager.IsOpenAB(arts_bundle_path))
				{
					ResourceManager.OpenAB(arts_bundle_path);
				}

				AddBundleSpSoundList(arts_bundle_path, 1);
			}
		}

		// Used for entries with no explicit name: for an enemy whose prefab_ab_name is "E", the
		// tag "Hit" becomes "Sound/SE_E_Hit"; with a null unit it becomes "Sound/Hit".
		string prefix = "Sound/" + GetPrefix(unit);

		for(int index = 0, Max = soundList.Length; index < Max; ++index)
		{
			// Duplicate tags are skipped before any rewriting or caching, so only the first entry
			// per tag is prepared.
			if(m_indexes.ContainsKey(soundList[index].tag))
			{
				continue;
			}

			m_indexes.Add(soundList[index].tag, index);

			if(soundList[index].path == SOUND_PATH_TYPE.BUNDLE)
			{
				// Names containing "Btl_Sp" come from the arts bundle rather than the unit's own
				// bundle; the folder name is cut from the weapon prefab name at characters 4 to 8.
				if(soundList[index].name.IndexOf("Btl_Sp") >= 0)
				{
					soundList[index].bundle_path = "Unit/Arts/" + (unit as TelvaTixBase).m_player_data.weaponPrefabABName.Substring(4, 5);
				}
				else
				{
					soundList[index].bundle_path = bundle_path;
				}

				if(string.IsNullOrEmpty(soundList[index].name))
				{
					soundList[index].name = prefix + soundList[index].tag;
				}
				else
				{
					// Explicit names are made relative to the "Sound/" folder with forward
					// slashes, e.g. "Btl\Hit" becomes "Sound/Btl/Hit".
					soundList[index].name = "Sound/" + soundList[index].name.Replace("\\", "/");
				}
			}
			else if(soundList[index].path == SOUND_PATH_TYPE.SHARED)
			{
				// Shared names must start with "Sounds/SE" plus one separator, which is stripped:
				// "Sounds\SE\Hit" becomes "Hit" in bundle "Sounds/SE". A name shorter than ten
				// characters makes Substring throw.
				soundList[index].name = soundList[index].name.Replace("\\", "/");
				soundList[index].bundle_path = SHARED_BUNDLE_PATH;
				soundList[index].name = soundList[index].name.Substring(SHARED_BUNDLE_PATH.Length + 1);
			}

			// Pre-caches each newly indexed clip so the first play does not wait on loading.
			GlobalObject.Instance.soundManager.AddClipCache(
				soundList[index].bundle_path, soundList[index].name, true
			);
		}
	}

	/// <summary>
	/// Appends the entries of the prefab at Sound[/sePath]/Btl_SpNN/BattleSoundList in the given
	/// bundle to soundList. With sePath "X" and spNum 1 the path is
	/// "Sound/X/Btl_Sp01/BattleSoundList". It must run before the indexing loop in Init for the new
	/// entries to be indexed.
	/// </summary>
	private void AddBundleSpSoundList(string abPath, int spNum)
	{
		string skillPath = "Sound";

		if(!string.IsNullOrEmpty(sePath))
		{
			skillPath = skillPath + "/" + sePath;
		}

		skillPath = skillPath + "/Btl_Sp" + spNum.ToString("D2") + "/BattleSoundList";
		GameObject sound_list_obj = ResourceManager.LoadToAB<GameObject>(abPath, skillPath, false);

		if(sound_list_obj != null)
		{
			BattleSoundController sound_controller = sound_list_obj.GetComponent<BattleSoundController>();

			if(sound_controller != null)
			{
				List<BattleSoundInfo> tmp_SoundList;

				// A null soundList starts an empty list so the special entries still get added.
				if(soundList != null)
				{
					tmp_SoundList = new List<BattleSoundInfo>(soundList);
				}
				else
				{
					tmp_SoundList = new List<BattleSoundInfo>();
				}

				List<BattleSoundInfo> tmp_spSoundList = new List<BattleSoundInfo>(sound_controller.soundList);
				tmp_SoundList.AddRange(tmp_spSoundList);

				soundList = tmp_SoundList.ToArray();
			}

			Object.Destroy(sound_list_obj);
		}
	}

	/// <summary>
	/// Bundle path per unit type. An AnimationOverride on this object takes precedence for player
	/// units and for a null unit; a unit matching none of the types gets an empty path.
	/// </summary>
	private string GetPath(UnitBase unit)
	{
		if(unit == null)
		{
			var animation_override = GetComponent<AnimationOverride>();
			if(animation_override)
			{
				return animation_override.motionPath;
			}
			return string.Empty;
		}

		string bundle_path = string.Empty;

		if(unit is TelvaTixBase)
		{
			AnimationOverride animation_override = GetComponent<AnimationOverride>();

			if(animation_override == null)
			{
				bundle_path = (unit as TelvaTixBase).m_player_data.weaponPrefabABPath;
			}
			else
			{
				bundle_path = animation_override.motionPath;
			}
		}
		else if(unit is Cannon)
		{
			bundle_path = "Ship/Ship01//";
		}
		else if(unit is UnitEnemyBase)
		{
			bundle_path = (unit as UnitEnemyBase).m_enemy_data.prefab_ab_path;
		}

		return bundle_path;
	}

	/// <summary>
	/// Returns "SE_" plus a type-specific name plus "_", e.g. "SE_Cannon_" for a Cannon. A player
	/// without player data gets "SE__", and a null unit gets an empty string.
	/// </summary>
	private string GetPrefix(UnitBase unit)
	{
		if(unit == null)
		{
			return string.Empty;
		}

		string prefix = "SE_";

		if(unit is TelvaTixBase)
		{
			if((unit as TelvaTixBase).m_player_data != null)
			{
				prefix = prefix + (unit as TelvaTixBase).m_player_data.weaponPrefabABName;
			}
		}
		else if(unit is Cannon)
		{
			prefix = prefix + "Cannon";
		}
		else if(unit is UnitEnemyBase)
		{
			prefix = prefix + (unit as UnitEnemyBase).m_enemy_data.prefab_ab_name;
		}

		return prefix + "_";
	}


	private bool IsContainsTag(string _tag)
	{
		bool value = m_indexes.ContainsKey(_tag);
		return value;
	}

	/// <summary>
	/// Plays the entry's clip with its loop and delay settings; the volume is scaled, so volume 0.8
	/// with VolumeScale 0.5 plays at 0.4.
	/// </summary>
	public void PlayBattleSE(string tag)
	{
		if(!m_initialized)
		{
			Init(null);
		}

		if(IsContainsTag(tag))
		{
			_tmp = soundList[m_indexes[tag]];
			GlobalObject.Instance.soundManager.PlaySEDelayed(
				_tmp.bundle_path, _tmp.name, _tmp.loop, _tmp.volume*VolumeScale, _tmp.delayTime, null
			);
		}
	}

	/// <summary>
	/// Called from Start when playOnStart is set; the first PlayBattleSE call triggers Init(null),
	/// and each duplicate tag replays the first entry with that tag.
	/// </summary>
	public void PlayBattleSEAll()
	{
		if(soundList != null && soundList.Length > 0)
		{
			foreach(var _info in soundList)
			{
				PlayBattleSE(_info.tag);
			}
		}
	}

	public void StopBattleSE(string tag)
	{
		if(!m_initialized)
		{
			Init(null);
		}

		if(IsContainsTag(tag))
		{
			_tmp = soundList[m_indexes[tag]];
			// Stops immediately with a zero fade time.
			GlobalObject.Instance.soundManager.StopSE(_tmp.bundle_path, _tmp.name, 0f);
		}
	}

	/// <summary>
	/// Intended as an animation event target: stringParameter is the tag and floatParameter is
	/// passed to StopSE as the fade time.
	/// </summary>
	public void StopBattleSEWithFade(AnimationEvent anim_event)
	{
		if(!m_initialized)
		{
			Init(null);
		}

		if(IsContainsTag(anim_event.stringParameter))
		{
			_tmp = soundList[m_indexes[anim_event.stringParameter]];
			GlobalObject.Instance.soundManager.StopSE(_tmp.bundle_path, _tmp.name, anim_event.floatParameter);
		}
	}
}
