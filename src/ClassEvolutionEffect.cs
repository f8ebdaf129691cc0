/*
 * Plays the before-and-after evolution effect for one weapon, and keeps one live instance in a
 * static field so that static callers can reach it. Awake stores that instance, lowers the BGM and
 * keeps the old volume, adds a voice controller and caches the clip of each SE member. Initialize
 * or InitializeEnumerator then fill in the names, illustrations, voice path and star icons from
 * the weapon and its baseWeapon. AnimationStart plays the intro state, AnimationEnd or the
 * animation event jumps to the end state, and ResetDefaultBgmVolume puts back the volume saved in
 * Awake. Every static method does nothing until an instance has run Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClassEvolutionEffect : MonoBehaviour 
{
	/// <summary>
	/// Each member shares its value with a sound id, so the cast in PlaySE maps straight back.
	/// Adding a member also adds it to the clip preload loop in Awake.
	/// </summary>
	public enum SE
	{
		START		= SoundInfo.eSeId.CLASSTUNIT_0013,
		SPOTLIGHT	= SoundInfo.eSeId.CLASSTUNIT_0014,
		PAGE		= SoundInfo.eSeId.CLASSTUNIT_0031,// ページをめくる
		SHINING		= SoundInfo.eSeId.CLASSTUNIT_0015,// 界隈のキラキラ
		TINCLE		= SoundInfo.eSeId.CLASSTUNIT_0018,// チリンチリン
		AFTER		= SoundInfo.eSeId.CLASSTUNIT_0016,
		COMPLETE	= SoundInfo.eSeId.CLASSTUNIT_0001,
	}

	// ----------------------

	private static ClassEvolutionEffect _instance;

	[SerializeField] private Transform m_illust_attach_before = null;
	[SerializeField] private Transform m_illust_attach_after = null;
	[SerializeField] private UILabel m_weapon_name = null;
	[SerializeField] private UILabel m_evolution_weapon_name = null;
	[SerializeField] private Transform m_before_star_parent = null;
	[SerializeField] private Transform m_after_star_parent = null;

	private Animator m_animator;
	private VoiceSoundController m_voice_sound_controller = null;
	/// <summary>
	/// Holds the BGM volume read in Awake, which ResetDefaultBgmVolume restores. The value of 1
	/// only lasts until Awake runs.
	/// </summary>
	float m_default_bgm_volume = 1f;

	//-----------------------------------------------------------
	private void Awake()
	{
		// The instance that ran Awake last replaces any earlier one, and every static method acts
		// on it.
		_instance = this;

		m_animator = GetComponent<Animator>();

		// 星の親への参照が外れていたら探す
		if (m_after_star_parent == null) {
			// This path lookup is only a fallback. If it finds nothing, the field stays null and
			// SetRedStarIcon skips that row.
			m_after_star_parent = transform.FindChild("Book/CharaPage/AfterParam/Star");
		}
		if (m_before_star_parent == null) {
			m_before_star_parent = transform.FindChild("Book/CharaPage/BeforeParam/Star");
		}

		// サウンド操作
		m_default_bgm_volume = GlobalObject.Instance.soundManager.GetBgmVolume();
		// The BGM is lowered to a fifth of its level while the effect runs, for example from 0.5
		// to 0.1.
		GlobalObject.Instance.soundManager.SetBgmVolume(m_default_bgm_volume * 0.2f);
		m_voice_sound_controller = gameObject.AddComponent<VoiceSoundController>();
		// SE
		foreach (SE id in System.Enum.GetValues(typeof(SE)))
		{
			// Each SE member's record is looked up by its numeric id, and its clip is added to the
			// sound manager's clip cache by path and name.
			s_se_data_list.Record se = SoundUtil.GetSeDataById((int)id);
			GlobalObject.Instance.soundManager.AddClipCache(se.path, se.name, true);
		}
	}

	//-----------------------------------------------------------
	public void PlayVoice(VoiceSoundController.VoiceId _voice_id)
	{
		// All voices are stopped first so that a new voice line never plays over an old one.
		GlobalObject.Instance.soundManager.StopAllVoice();

		if (m_voice_sound_controller != null)
		{
			m_voice_sound_controller.PlayVoice(_voice_id, true);
		}
	}

	//-----------------------------------------------------------
	public void PlaySE(SE id)
	{
		SoundUtil.PlaySE((SoundInfo.eSeId)id);
	}

	/// <summary>
	/// アニメイベント
	/// </summary>
	public void AnimationEndEvent()
	{
		// Setting the manager's end flag here means the next Done or Back press changes the scene
		// instead of starting another fade.
		ClassEvolutionEffectManager.endFlag = true;
		m_animator.Play("Paty_EvolutionEffect_End");
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public static void Initialize(GameClass.WeaponParams _target_weapon)
	{
		// Without an instance or a weapon, nothing on screen is touched.
		if (!_instance)
		{
			return;
		}

		if (_target_weapon == null)
		{
			return;
		}

		// 強化前データ
		{
            // The "before" label shows the base weapon, and the "after" label shows the evolved
            // weapon itself.
            UIUnitName ui_unit_name = new UIUnitName(_instance.m_weapon_name.transform.parent);
			ui_unit_name.SetName(_target_weapon.baseWeapon);
		}

		// 強化後データ
		{
            UIUnitName ui_unit_name = new UIUnitName(_instance.m_evolution_weapon_name.transform.parent);
            ui_unit_name.SetName(_target_weapon);
		}

		// 強化前
		{
			UIHeroIllust illust = new UIHeroIllust(_instance.m_illust_attach_before, _target_weapon.baseWeapon, false);
			illust.Load();
            illust.SetActiveIllust(true);
		}

		// 強化後
		{
			UIHeroIllust illust = new UIHeroIllust(_instance.m_illust_attach_after, _target_weapon, false);
			illust.Load();
            illust.SetActiveIllust(true);
		}

		if (_instance.m_voice_sound_controller)
		{
			// The unit id is padded to four digits, so unit 7 gives "Sounds/VOICE/Unit/0007".
			_instance.m_voice_sound_controller.Init(_target_weapon.weapon_id, "Sounds/VOICE/Unit/" + _target_weapon.unit_id.ToString("D4"));
		}

		if (_target_weapon.red_star)
		{
			_instance.SetRedStarIcon(_target_weapon);
		}
	}

	/// <summary>
	/// Does the same work as Initialize, but yields a frame after the names and again after the
	/// first illustration, so the two illustration loads fall on separate frames.
	/// </summary>
	public static IEnumerator InitializeEnumerator(GameClass.WeaponParams _target_weapon)
	{
		if (!_instance)
		{
			yield break;
		}

		if (_target_weapon == null)
		{
			yield break;
		}

		// 強化前データ
		{
            UIUnitName ui_unit_name = new UIUnitName(_instance.m_weapon_name.transform.parent);
			ui_unit_name.SetName(_target_weapon.baseWeapon);
		}

		// 強化後データ
		{
            UIUnitName ui_unit_name = new UIUnitName(_instance.m_evolution_weapon_name.transform.parent);
            ui_unit_name.SetName(_target_weapon);
		}

		
		yield return null;

		// 強化前
		{
			UIHeroIllust before_illust = new UIHeroIllust(_instance.m_illust_attach_before, _target_weapon.baseWeapon, false);
			before_illust.Load();
            before_illust.SetActiveIllust(true);
		}
		
		yield return null;

		// 強化後
		{
			UIHeroIllust after_illust = new UIHeroIllust(_instance.m_illust_attach_after, _target_weapon, false);
			after_illust.Load();
            after_illust.SetActiveIllust(true);
		}
		
		if (_instance.m_voice_sound_controller)
		{
			_instance.m_voice_sound_controller.Init(_target_weapon.weapon_id, "Sounds/VOICE/Unit/" + _target_weapon.unit_id.ToString("D4"));
		}

		if (_target_weapon.red_star)
		{
			_instance.SetRedStarIcon(_target_weapon);
		}
	}
	
	//-----------------------------------------------------------
	public static void AnimationStart(GameClass.WeaponParams _target_weapon = null)
	{
		if (!_instance)
		{
			return;
		}

		// With the default null argument, Initialize returns at once, so only the animation
		// starts. This relies on an earlier call having filled in the content.
		Initialize(_target_weapon);

		_instance.m_animator.Play("Party_EvolutionEffect");
	}
	
	//-----------------------------------------------------------
	public static void AnimationEnd()
	{
		if (_instance)
		{
			_instance.m_animator.Play("Paty_EvolutionEffect_End");
		}
	}
	
	//-----------------------------------------------------------
	public static bool EndedAnimation()
	{
		if (_instance)
		{
			// Returns true only while layer 0 is in the end state itself, not while it is still
			// moving into it.
			return _instance.m_animator.GetCurrentAnimatorStateInfo(0).IsName("Paty_EvolutionEffect_End");
		}

		return false;
	}

	//-----------------------------------------------------------
	public static void ResetDefaultBgmVolume()
	{
		if (_instance)
		{
			GlobalObject.Instance.soundManager.SetBgmVolume(_instance.m_default_bgm_volume);
		}
	}

	//---------------------------------------------------------------
	private void SetRedStarIcon(GameClass.WeaponParams _target_weapon)
	{
		if (m_after_star_parent != null)
		{
			// 星アイコンを全て赤にする
			var sprites = m_after_star_parent.GetComponentsInChildren<UISprite>(true);
			foreach (UISprite s in sprites) {
				// Turns every star in both rows, including inactive sprites, into the red star
				// sprite.
				s.spriteName = "Icon_GachaStar_03";
			}
		}
		if (m_before_star_parent != null)
		{
			// 星アイコンを全て赤にする
			var sprites = m_before_star_parent.GetComponentsInChildren<UISprite>(true);
			foreach (UISprite s in sprites) {
				s.spriteName = "Icon_GachaStar_03";
			}
		}
	}
}
