using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays the voice lines of one unit. The clips lie under the voice path given to Init, named by
/// the voice id padded to four digits ("Battle/0005"), the same names TelvaTixBase.CacheVoice
/// preloads.
/// </summary>
public class VoiceSoundController : MonoBehaviour
{
	/// <summary>
	/// One numbering with SoundInfo.eBattleVoiceId, eGachaVoiceId and eOtherVoiceId; the growth
	/// and party lines take the next free ids.
	/// </summary>
	public enum VoiceId
	{
		NONE					= 0,
		BATTLE_ARTS_01			= SoundInfo.eBattleVoiceId.ARTS_01,
		BATTLE_ARTS_02			= SoundInfo.eBattleVoiceId.ARTS_02,
		BATTLE_ARTS_03			= SoundInfo.eBattleVoiceId.ARTS_03,
		BATTLE_START_01			= SoundInfo.eBattleVoiceId.START_01,
		BATTLE_START_02			= SoundInfo.eBattleVoiceId.START_02,
		BATTLE_ATTACK_01		= SoundInfo.eBattleVoiceId.ATTACK_01,
		BATTLE_ATTACK_02		= SoundInfo.eBattleVoiceId.ATTACK_02,
		BATTLE_ATTACK_03		= SoundInfo.eBattleVoiceId.ATTACK_03,
		BATTLE_DAMAGE_01		= SoundInfo.eBattleVoiceId.DAMAGE_01,
		BATTLE_DAMAGE_02		= SoundInfo.eBattleVoiceId.DAMAGE_02,
		BATTLE_DAMAGE_03		= SoundInfo.eBattleVoiceId.DAMAGE_03,
		BATTLE_DEAD				= SoundInfo.eBattleVoiceId.DEAD,
		GACHA_FIRST				= SoundInfo.eGachaVoiceId.FIRST,
		BATTLE_BUFF				= SoundInfo.eBattleVoiceId.BUFF,
		BATTLE_DEBUFF			= SoundInfo.eBattleVoiceId.DEBUFF,
		BATTLE_LAST_ATTACK_WIN	= SoundInfo.eBattleVoiceId.LAST_ATTACK_WIN,
		BATTLE_LAST_DEAD_LOSE	= SoundInfo.eBattleVoiceId.LAST_DEAD_LOSE,
		GACHA_OVERLAP			= SoundInfo.eGachaVoiceId.OVERLAP,
		GROW_SKILLUP			= SoundInfo.eOtherVoiceId.SKILLUP,
		GROW_ENHANCE			= SoundInfo.eOtherVoiceId.ENHANCE,
		GROW_LEVEL_UP			= 22,
		PARTY_JOIN				= 23,		// PopupDeckConfirmationHero plays 23 when a hero joins
	}

	public static readonly List<VoiceId> battleArtsVoiceIDList = new List<VoiceId>() { VoiceId.BATTLE_ARTS_01, VoiceId.BATTLE_ARTS_02, VoiceId.BATTLE_ARTS_03 };
	public static readonly List<VoiceId> battleStartVoiceIDList = new List<VoiceId>() { VoiceId.BATTLE_START_01, VoiceId.BATTLE_START_02 };
	/// <summary>
	/// The last entry is the down-damage line; ordinary damage picks among the others.
	/// </summary>
	public static readonly List<VoiceId> battleDamageVoiceIDList = new List<VoiceId>() { VoiceId.BATTLE_DAMAGE_01, VoiceId.BATTLE_DAMAGE_02, VoiceId.BATTLE_DAMAGE_03 };

	private const string DEFAULT_VOICE_NAME_FORMAT = "Battle/{0}";
	private const string DEFAULT_SERIF_KEY_FORMAT = "Voice_{0}_{1}";

	private int m_weapon_id;
	private string m_voice_path;
	private string m_voice_name_format = DEFAULT_VOICE_NAME_FORMAT;
	private string m_serif_key_format = DEFAULT_SERIF_KEY_FORMAT;
	private List<VoiceId> m_battle_attack_voice_list = new List<VoiceId>() { VoiceId.BATTLE_ATTACK_01, VoiceId.BATTLE_ATTACK_02, VoiceId.BATTLE_ATTACK_03 };

	/// <summary>
	/// A null format keeps the default one.
	/// </summary>
	public void Init(int _weapon_id, string _voice_path, string _voice_name_format = null, string _serif_key_format = null)
	{
		m_weapon_id = _weapon_id;
		m_voice_path = _voice_path;
		if (_voice_name_format != null) {
			m_voice_name_format = _voice_name_format;
		}
		if (_serif_key_format != null) {
			m_serif_key_format = _serif_key_format;
		}
	}

	private string GetVoiceObjName(VoiceId _voice_id)
	{
		return string.Format(m_voice_name_format, ((int)_voice_id).ToString("D4"));
	}

	/// <summary>
	/// With _is_stop_playing any voice already playing is cut first. _on_end runs once the voice
	/// has finished.
	/// </summary>
	public void PlayVoice(VoiceId _voice_id, bool _is_stop_playing = false, System.Action _on_start = null, System.Action _on_end = null)
	{
		if (_voice_id == VoiceId.NONE || m_voice_path == null) {
			return;
		}
		SoundManager sound_manager = GlobalObject.Instance.soundManager;
		if (_is_stop_playing) {
			sound_manager.StopAllVoice(0f);
		}
		sound_manager.PlayVoice(m_voice_path, GetVoiceObjName(_voice_id));
		if (_on_start != null) {
			_on_start();
		}
		if (_on_end != null) {
			StartCoroutine(WaitVoiceEnd(_on_end));
		}
	}

	private IEnumerator WaitVoiceEnd(System.Action _on_end)
	{
		yield return null;
		while (GlobalObject.Instance.soundManager.IsVoicePlaying(m_voice_path)) {
			yield return null;
		}
		_on_end();
	}

	public List<VoiceId> GetBattleAttackVoiceList()
	{
		return m_battle_attack_voice_list;
	}

	/// <summary>
	/// The spoken line of a voice, from the local texts under "Voice_{weapon id}_{voice id}".
	/// </summary>
	public string GetSerifText(VoiceId _voice_id)
	{
		return StaticTextLoader.GetLocalTextByKey(string.Format(m_serif_key_format, m_weapon_id, ((int)_voice_id).ToString("D4")));
	}
}
