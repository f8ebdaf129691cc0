/*
 * Picks one hero sort key from four buttons, starting from the saved sort_hero setting, and marks
 * the choice by activating that button's Select child. Button clicks only change the local choice,
 * while OnPressSortButton writes it to the user config and closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupSortUnit : PopupController
{
	[SerializeField]
	private UIButton m_button_hero_id;

	[SerializeField]
	private UIButton m_button_level;

	[SerializeField]
	private UIButton m_button_hero_name;

	[SerializeField]
	private UIButton m_button_kizuna_level;

	private const string SELECT_OBJECT_NAME = "Select";

	/// <summary>
	/// Replaced in Awake by the saved sort_hero before the first Draw.
	/// </summary>
	private UnitItemReduction.eUnitParameter m_sort_param = UnitItemReduction.eUnitParameter.RARITY;

	/// <summary>
	/// The only keys are ID, HERO_LEVEL, HERO_NAME and KIZUNA_LEVEL. Draw looks up m_sort_param
	/// here, so the saved key must be one of them.
	/// </summary>
	private Dictionary<UnitItemReduction.eUnitParameter, GameObject> m_buttons_select;

	protected override void Awake()
	{
		base.Awake();
		this.m_sort_param = ServerCache.cacheGameData.userConfig.sort_hero;
		this.m_buttons_select = new Dictionary<UnitItemReduction.eUnitParameter, GameObject>
		{
			{
				UnitItemReduction.eUnitParameter.ID,
				this.m_button_hero_id.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.HERO_LEVEL,
				this.m_button_level.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.HERO_NAME,
				this.m_button_hero_name.transform.FindChild("Select").gameObject
			},
			{
				UnitItemReduction.eUnitParameter.KIZUNA_LEVEL,
				this.m_button_kizuna_level.transform.FindChild("Select").gameObject
			}
		};
		this.m_button_hero_id.onClick.Add(new EventDelegate(delegate()
		{
			this.m_sort_param = UnitItemReduction.eUnitParameter.ID;
			this.Draw();
		}));
		this.m_button_level.onClick.Add(new EventDelegate(delegate()
		{
			this.m_sort_param = UnitItemReduction.eUnitParameter.HERO_LEVEL;
			this.Draw();
		}));
		this.m_button_hero_name.onClick.Add(new EventDelegate(delegate()
		{
			this.m_sort_param = UnitItemReduction.eUnitParameter.HERO_NAME;
			this.Draw();
		}));
		this.m_button_kizuna_level.onClick.Add(new EventDelegate(delegate()
		{
			this.m_sort_param = UnitItemReduction.eUnitParameter.KIZUNA_LEVEL;
			this.Draw();
		}));
		this.Draw();
	}

	private void Draw()
	{
		foreach (GameObject current in this.m_buttons_select.Values)
		{
			current.SetActive(false);
		}
		// All markers are deactivated first so that only the selected one stays on.
		this.m_buttons_select[this.m_sort_param].SetActive(true);
	}

	public void OnPressSortButton()
	{
		// Only this path stores the choice, and closing in any other way leaves sort_hero as it
		// was.
		ServerCache.cacheGameData.userConfig.sort_hero = this.m_sort_param;
		if (this.yg != null)
		{
			this.yg.Execute();
		}
		this.Close(false, null);
	}
}
