/*
 * Picks one weapon sort key from nine buttons, starting from the saved sort_weapon setting. Awake
 * builds a map from each key to its button's Select child and registers click handlers that play a
 * sound, store the key and redraw. Draw leaves only the current key's marker active.
 * OnPressSortButton saves the choice to sort_weapon and closes, while OnPressClose closes without
 * saving.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupSortWeapon : PopupController
{
	[SerializeField]
	private UIButton m_button_type_rarity;

	[SerializeField]
	private UIButton m_button_type_level;

	[SerializeField]
	private UIButton m_button_cost;

	[SerializeField]
	private UIButton m_button_hp;

	[SerializeField]
	private UIButton m_button_atk;

	[SerializeField]
	private UIButton m_button_def;

	[SerializeField]
	private UIButton m_button_character_level;

	[SerializeField]
	private UIButton m_button_weapon_type;

	[SerializeField]
	private UIButton m_button_weapon_element;

	private const string SELECT_OBJECT_NAME = "Select";

	/// <summary>
	/// Overwritten in Awake from the saved sort_weapon before the first Draw.
	/// </summary>
	private UnitItemReduction.eUnitParameter m_sort_param = UnitItemReduction.eUnitParameter.RARITY;

	/// <summary>
	/// Holds nine entries, one per button. The saved sort_weapon must be one of these keys, or Draw
	/// throws on the lookup.
	/// </summary>
	private Dictionary<UnitItemReduction.eUnitParameter, GameObject> m_buttons_select;

	protected override void Awake()
	{
		base.Awake();
		this.m_sort_param = ServerCache.cacheGameData.userConfig.sort_weapon;
		// HERO_LEVEL is keyed to the character level button, while WEAPON_LEVEL belongs to the
		// plain level button.
		this.m_buttons_select = new Dictionary<UnitItemReduction.eUnitParameter, GameObject>
		{
			{
				UnitItemReduction.eUnitParameter.RARITY,
				this.m_button_type_rarity.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.WEAPON_LEVEL,
				this.m_button_type_level.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.COST,
				this.m_button_cost.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.HP,
				this.m_button_hp.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.ATK,
				this.m_button_atk.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.DEF,
				this.m_button_def.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.HERO_LEVEL,
				this.m_button_character_level.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.WEAPON_TYPE,
				this.m_button_weapon_type.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.ELEMENT_TYPE,
				this.m_button_weapon_element.transform.FindChild("Select").gameObject
			}
		};
		this.m_button_type_rarity.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.RARITY;
			this.Draw();
		}));
		this.m_button_type_level.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.WEAPON_LEVEL;
			this.Draw();
		}));
		this.m_button_cost.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.COST;
			this.Draw();
		}));
		this.m_button_hp.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.HP;
			this.Draw();
		}));
		this.m_button_atk.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.ATK;
			this.Draw();
		}));
		this.m_button_def.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.DEF;
			this.Draw();
		}));
		this.m_button_character_level.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.HERO_LEVEL;
			this.Draw();
		}));
		this.m_button_weapon_type.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.WEAPON_TYPE;
			this.Draw();
		}));
		this.m_button_weapon_element.onClick.Add(new EventDelegate(delegate()
		{
			SoundUtil.PlaySE_PositiveButton();
			this.m_sort_param = UnitItemReduction.eUnitParameter.ELEMENT_TYPE;
			this.Draw();
		}));
		// The first draw shows the saved key's marker as soon as the popup wakes, before any
		// click.
		this.Draw();
	}

	private void Draw()
	{
		foreach (GameObject current in this.m_buttons_select.Values)
		{
			current.SetActive(false);
		}
		// For example, after a click on ATK all nine markers are hidden and then only the ATK
		// marker is shown again.
		this.m_buttons_select[this.m_sort_param].SetActive(true);
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		this.Close(false, null);
	}

	public void OnPressSortButton()
	{
		SoundUtil.PlaySE_PositiveButton();
		// The only place the choice is persisted, and it is saved before closing so that it
		// outlasts the popup.
		ServerCache.cacheGameData.userConfig.sort_weapon = this.m_sort_param;
		if (this.yg != null)
		{
			this.yg.Execute();
		}
		this.Close(false, null);
	}
}
