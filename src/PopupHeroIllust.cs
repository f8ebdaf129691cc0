/*
 * Shows a hero illustration popup for a WeaponParams. SetData adds a voice controller, wires the
 * voice button and fills the CV label. Load builds the illustration and shows the gacha button
 * only when the popup opens over an active gacha top screen.
 */
using UnityEngine;

public class PopupHeroIllust : PopupController
{
	[SerializeField]
	private global::UnityEngine.Transform m_hero_illust_attach;

	[SerializeField]
	private global::UnityEngine.GameObject m_cv_object;

	[SerializeField]
	private global::UILabel m_cv_name_label;

	private global::GameClass.WeaponParams m_weapon;

	private global::VoiceSoundController m_voice_sound_controller;

	public override void SetData(object _arg)
	{
		base.SetData(_arg);
		this.m_weapon = (global::GameClass.WeaponParams)_arg;
		// Each SetData call adds a further VoiceSoundController to this object.
		this.m_voice_sound_controller = base.gameObject.AddComponent<global::VoiceSoundController>();
		if (this.m_voice_sound_controller)
		{
			// The unit id is padded to four digits in the voice path, so a unit_id of 12 gives
			// "…/Unit/0012".
			this.m_voice_sound_controller.Init(this.m_weapon.weapon_id, "Sounds/VOICE/Unit/" + this.m_weapon.unit_id.ToString("D4"), null, null);
		}
		global::UIButton uIButton = global::Common.ComponentFindChild<global::UIButton>(base.gameObject, "TransformObject/VoiceButton");
		if (uIButton != null)
		{
			// Earlier handlers are cleared first so a tap starts one voice. Any playing voice is
			// stopped before it.
			uIButton.onClick.Clear();
			uIButton.onClick.Add(new EventDelegate(delegate
			{
				global::GlobalObject.Instance.soundManager.StopAllVoice(0f);
				if (this.m_voice_sound_controller != null)
				{
					this.m_voice_sound_controller.PlayVoice(VoiceSoundController.VoiceId.GACHA_FIRST, true, null, null);
				}
			}));
		}
		if (this.m_cv_name_label != null)
		{
			this.m_cv_name_label.text = global::StaticTextLoader.GetCvText(this.m_weapon.base_id, false);
			if (this.m_cv_object != null)
			{
				// The CV line is hidden when no CV text is found for the base id.
				this.m_cv_object.SetActive(!string.IsNullOrEmpty(this.m_cv_name_label.text));
			}
		}
	}

	protected override void Load()
	{
		base.Load();
		bool show_gacha_button = false;
		// Both conditions must hold: the scene root is named "Gacha" and its gacha top object is
		// active.
		if (SceneManager.Search().sceneRoot.name == "Gacha" && SceneManager.Search().sceneRoot.GetComponent<GachaScenesManager>().gachaTop.gameObject.activeSelf)
		{
			show_gacha_button = true;
		}
		global::UIHeroIllust uIHeroIllust = new global::UIHeroIllust(this.m_hero_illust_attach, this.m_weapon, show_gacha_button);
		uIHeroIllust.Load();
	}

	public void OnClickClose()
	{
		global::SoundUtil.PlaySE_NegativeButton();
		base.Close(false, null);
	}
}
