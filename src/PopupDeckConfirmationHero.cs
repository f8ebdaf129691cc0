/*
 * Shows a side-by-side comparison of the hero weapon being replaced and the one replacing it,
 * driven by a DeckManager.ChangeUnit passed to SetData. Load finds the before and after child
 * transforms by path. It then fills each side with a weapon icon, a name, parameter labels, a
 * special motion, a battle unit preview, and option icons with their skill messages, looking each
 * weapon up by id in the cached user weapon list. When before_unit_id is 0 or less, the before
 * side shows a blank panel and an empty battle unit instead. OnPressChange plays the new hero's
 * voice and closes, and the option icons loaded here are unloaded once the close completes.
 */
using System;
using UnityEngine;

public class PopupDeckConfirmationHero : PopupController
{
	[SerializeField]
	private GameObject m_before_blank;

	[SerializeField]
	private GameObject m_info_before;

	[SerializeField]
	private GameObject m_info_after;

	[SerializeField]
	private GameObject m_param_before;

	[SerializeField]
	private GameObject m_param_after;

	[SerializeField]
	private GameObject m_grid_before_unit_icon;

	[SerializeField]
	private GameObject m_grid_after_unit_icon;

	[SerializeField]
	private Transform m_before_ability_icon_area;

	[SerializeField]
	private Transform[] m_before_ability_game_transforms;

	[SerializeField]
	private Transform m_after_ability_icon_area;

	[SerializeField]
	private Transform[] m_after_ability_game_transforms;

	/// <summary>
	/// Holds before_unit_id and after_unit_id. It is set by SetData, which must run before Load
	/// reads it.
	/// </summary>
	private DeckManager.ChangeUnit m_change_unit_weapon;

	private Transform m_battle_unit_obj_before;

	private Transform m_battle_unit_obj_after;

	private Transform m_special_motion_obj_before;

	private Transform m_special_motion_obj_after;

	private UIBattleUnit m_battle_unit_before;

	private UIBattleUnit m_battle_unit_after;

	private UIChangeController m_change_info_before;

	private UIChangeController m_change_info_after;

	/// <summary>
	/// Shared by both sides. Icons for the before and after weapons are loaded into this one
	/// instance and released together in OnPopupCloseDone.
	/// </summary>
	private readonly UIOptionIcons m_option_icons = new UIOptionIcons();

	public override void SetData(object _arg)
	{
		base.SetData(_arg);
		this.m_change_unit_weapon = (DeckManager.ChangeUnit)_arg;
	}

	protected override void Load()
	{
		base.Load();
		// These paths must exist under this popup's transform, because Find returns null for a
		// missing path and the .transform access would then throw.
		this.m_battle_unit_obj_before = base.transform.Find("TransformObject/Before/BattleUnit").transform;
		this.m_battle_unit_obj_after = base.transform.Find("TransformObject/After/BattleUnit").transform;
		this.m_special_motion_obj_before = base.transform.Find("TransformObject/Before/SpecialMotion").transform;
		this.m_special_motion_obj_after = base.transform.Find("TransformObject/After/SpecialMotion").transform;
		// Loads the weapon icon frame before either side creates an IconWeapon.
		IconWeapon.LoadFrame();
		// An id of 0 or less marks an empty slot. For example, a before_unit_id of 0 hides
		// m_info_before and shows m_before_blank.
		bool hasBeforeUnit = 0 < this.m_change_unit_weapon.before_unit_id;
		this.m_info_before.SetActive(hasBeforeUnit);
		this.m_before_blank.SetActive(!hasBeforeUnit);
		if (hasBeforeUnit)
		{
			this.CreateBeforeUnitObject();
		}
		else
		{
			// An empty slot still gets a UIBattleUnit with no weapon, so m_battle_unit_before is
			// never left unset. It is not loaded, and its element and weapon icons are cleared.
			this.m_battle_unit_before = new UIBattleUnit(this.m_battle_unit_obj_before, null, null, false);
			this.m_battle_unit_before.SetElementIcon(string.Empty);
			this.m_battle_unit_before.SetWeaponIcon(string.Empty);
		}
		this.CreateAfterUnitObject();
	}

	private void CreateBeforeUnitObject()
	{
		// Looks up the outgoing weapon by id in the cached user weapons. The id is expected to be
		// present, since the result is used directly below.
		GameClass.WeaponParams weaponParams = Array.Find<GameClass.WeaponParams>(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => w.id == this.m_change_unit_weapon.before_unit_id);
		IconWeapon iconWeapon = IconWeapon.Create(this.m_grid_before_unit_icon.transform, "WeaponIcon", null);
		iconWeapon.SetData(weaponParams, null);
		// Turns off the icon's button collider so the icon is display-only.
		iconWeapon.buttonCollider = false;
		// Moves the created icon onto this popup's layer, together with all of its children.
		OKUtility.SetLayerRecursive(iconWeapon.gameObject, base.gameObject.layer);
		UICharacterInfoHero uicharacterInfoHero = new UICharacterInfoHero(this.m_info_before.transform, weaponParams.unitData, false);
		// The name label combines the hero's name and the weapon's name through the
		// WeaponFullNameTemplate text.
		uicharacterInfoHero.SetLabel(UICharacterInfoBase.eLabelType.NAME, string.Format(StaticTextLoader.GetCommonTextByKey("WeaponFullNameTemplate"), weaponParams.unitData.name, weaponParams.name), null);
		UIParameterInfoWeapon uiparameterInfoWeapon = new UIParameterInfoWeapon(this.m_param_before.transform, weaponParams, false);
		// Only the labels listed here are set on the before parameter panel.
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, null, null);
		uiparameterInfoWeapon.SetActiveAirAttackIcon();
		UISpecialMotion uispecialMotion = new UISpecialMotion(this.m_special_motion_obj_before);
		uispecialMotion.SetSkill(weaponParams);
		// The preview unit is created with the weapon and loaded, and then its rarity, element and
		// weapon icons are reset.
		this.m_battle_unit_before = new UIBattleUnit(this.m_battle_unit_obj_before, weaponParams, null, false);
		this.m_battle_unit_before.Load(true);
		this.m_battle_unit_before.SetRarity(0, null);
		this.m_battle_unit_before.SetElementIcon(string.Empty);
		this.m_battle_unit_before.SetWeaponIcon(string.Empty);
		// Resolves the weapon's options into option info, loads their icons into the shared
		// m_option_icons, and draws them into the before ability transforms.
		GameClass.OptionInfo[] optionInfosFromServerCache = UIOptionIcons.GetOptionInfosFromServerCache(weaponParams.options);
		this.m_option_icons.LoadIcon(optionInfosFromServerCache);
		this.m_option_icons.DrawIcons(optionInfosFromServerCache, this.m_before_ability_game_transforms, weaponParams.options);
		// Inactive SkillMessage children are included so that previously hidden ones can be shown
		// again.
		SkillMessage[] componentsInChildren = this.m_before_ability_icon_area.GetComponentsInChildren<SkillMessage>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// Messages beyond the weapon's option count are hidden. For example, with 3 messages
			// and 2 options, index 2 is hidden while 0 and 1 show option info 0 and 1. Because of
			// this, the option info array must be at least as long as options.
			if (i >= weaponParams.options.Length)
			{
				componentsInChildren[i].gameObject.SetActive(false);
			}
			else
			{
				componentsInChildren[i].SetMessage(optionInfosFromServerCache[i]);
				componentsInChildren[i].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Mirrors CreateBeforeUnitObject for after_unit_id, but fills the option messages before
	/// building the battle unit preview. The after side is always built, so after_unit_id must
	/// match a cached weapon.
	/// </summary>
	private void CreateAfterUnitObject()
	{
		GameClass.WeaponParams weaponParams = Array.Find<GameClass.WeaponParams>(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => w.id == this.m_change_unit_weapon.after_unit_id);
		IconWeapon iconWeapon = IconWeapon.Create(this.m_grid_after_unit_icon.transform, "WeaponIcon", null);
		iconWeapon.SetData(weaponParams, null);
		iconWeapon.buttonCollider = false;
		OKUtility.SetLayerRecursive(iconWeapon.gameObject, base.gameObject.layer);
		UICharacterInfoHero uicharacterInfoHero = new UICharacterInfoHero(this.m_info_after.transform, weaponParams.unitData, false);
		uicharacterInfoHero.SetLabel(UICharacterInfoBase.eLabelType.NAME, string.Format(StaticTextLoader.GetCommonTextByKey("WeaponFullNameTemplate"), weaponParams.unitData.name, weaponParams.name), null);
		UIParameterInfoWeapon uiparameterInfoWeapon = new UIParameterInfoWeapon(this.m_param_after.transform, weaponParams, false);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.WEAPON_LEVEL_MAX, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.HP_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.HP_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.DEF_NOW, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.DEF_ORIGIN, null, null);
		uiparameterInfoWeapon.SetLabel(UIParameterInfoBase.eLabelType.COST_ETHER_NOW, null, null);
		uiparameterInfoWeapon.SetActiveAirAttackIcon();
		UISpecialMotion uispecialMotion = new UISpecialMotion(this.m_special_motion_obj_after);
		uispecialMotion.SetSkill(weaponParams);
		GameClass.OptionInfo[] optionInfosFromServerCache = UIOptionIcons.GetOptionInfosFromServerCache(weaponParams.options);
		this.m_option_icons.LoadIcon(optionInfosFromServerCache);
		this.m_option_icons.DrawIcons(optionInfosFromServerCache, this.m_after_ability_game_transforms, weaponParams.options);
		SkillMessage[] componentsInChildren = this.m_after_ability_icon_area.GetComponentsInChildren<SkillMessage>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (i >= weaponParams.options.Length)
			{
				componentsInChildren[i].gameObject.SetActive(false);
			}
			else
			{
				componentsInChildren[i].SetMessage(optionInfosFromServerCache[i]);
				componentsInChildren[i].gameObject.SetActive(true);
			}
		}
		// Preview for the incoming weapon, set up the same way as the before side.
		this.m_battle_unit_after = new UIBattleUnit(this.m_battle_unit_obj_after, weaponParams, null, false);
		this.m_battle_unit_after.Load(true);
		this.m_battle_unit_after.SetRarity(0, null);
		this.m_battle_unit_after.SetElementIcon(string.Empty);
		this.m_battle_unit_after.SetWeaponIcon(string.Empty);
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		this.Close(false, null);
	}

	public void OnPressChange()
	{
		SoundUtil.PlaySE_PositiveButton();
		if (this.yg != null)
		{
			this.yg.Execute();
		}
		// Looks up the incoming weapon again to play its hero's voice, using voice id 23, just
		// before closing.
		GameClass.WeaponParams weaponParams = Array.Find<GameClass.WeaponParams>(ServerCache.cacheGameData.userWeapons, (GameClass.WeaponParams w) => w.id == this.m_change_unit_weapon.after_unit_id);
		SoundUtil.PlayUnitVoiceById(weaponParams.unit_id, 23, true);
		this.Close(false, null);
	}

	public override void OnPopupCloseDone()
	{
		base.OnPopupCloseDone();
		// Releases the icons loaded for both sides after the base close handling has run.
		this.m_option_icons.UnLoadIcon();
	}
}
