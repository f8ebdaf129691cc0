/*
 * Shows an enemy's details in a popup. SetData stores the StageEnemyInfo and turns its five
 * elemental resistances into radar chart rates. Load then builds the enemy model, name, species,
 * size, background and option icons, and OnActivePopup starts the model and chart animations.
 * SetData must run before Load, because Load draws nothing while no enemy data is set, and
 * OnActivePopup uses the battle unit and chart that those two calls create. Option icons loaded in
 * Load are released in OnPopupCloseDone, and Update advances the chart each frame once it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupEnemyInfo : PopupController
{
	[SerializeField]
	private global::UILabel m_enemy_name;

	[SerializeField]
	private global::UILabel m_enemy_desc;

	[SerializeField]
	private global::UILabel m_enemy_species;

	[SerializeField]
	private global::UILabel m_double_species1;

	[SerializeField]
	private global::UILabel m_double_species2;

	[SerializeField]
	private global::UnityEngine.Transform m_enemy_attach;

	[SerializeField]
	private global::UnityEngine.GameObject m_background_zoko;

	[SerializeField]
	private global::UnityEngine.GameObject m_background_boss;

	[SerializeField]
	private global::UILabel m_size_label;

	[SerializeField]
	private global::RaderChart.Data m_rader_chart_data;

	[SerializeField]
	private global::UnityEngine.GameObject m_zako_option_icon;

	[SerializeField]
	private global::UIGrid m_zako_option_grid;

	[SerializeField]
	private global::UnityEngine.GameObject m_boss_option_icon;

	[SerializeField]
	private global::UIGrid m_boss_option_grid;

	/// <summary>
	/// Set by SetData; while it is null, Load skips all drawing, including base.Load.
	/// </summary>
	private global::GameClass.StageEnemyInfo m_enemy_data;

	private global::UIBattleEnemyUnit m_battle_unit;

	private readonly global::UIOptionIcons m_option_icons = new global::UIOptionIcons();

	private global::RaderChart m_rader_chart;

	public override void SetData(object _enemy_data)
	{
		base.SetData(_enemy_data);
		this.m_enemy_data = (global::GameClass.StageEnemyInfo)_enemy_data;
		// The chart is created on the first SetData call only; later calls reuse it and only
		// rewrite the point rates.
		if (this.m_rader_chart == null)
		{
			this.m_rader_chart = new global::RaderChart();
		}
		// The point index picks the resistance: 0 fire, 1 water, 2 wood, 3 light, 4 dark. Any
		// further point keeps 0 and is drawn like a zero resistance.
		int count = this.m_rader_chart_data.pointDataList.Count;
		for (int i = 0; i < count; i++)
		{
			float num = 0f;
			switch (i)
			{
			case 0:
				num = (float)this.m_enemy_data.regist_fire;
				break;
			case 1:
				num = (float)this.m_enemy_data.regist_water;
				break;
			case 2:
				num = (float)this.m_enemy_data.regist_wood;
				break;
			case 3:
				num = (float)this.m_enemy_data.regist_light;
				break;
			case 4:
				num = (float)this.m_enemy_data.regist_dark;
				break;
			}
			// The valid range is -50 to 200. num4 is the amount that shifts the minimum up to
			// zero, here 50, so the rate below runs from 0 to 1.
			float num2 = -50f;
			float num3 = 200f;
			float num4 = 0f;
			if (num2 < 0f)
			{
				num4 = Mathf.Abs(num2);
			}
			if (num < num2 || num > num3)
			{
				Debug.LogError(string.Concat(new object[]
				{
					this.m_enemy_data.name,
					"の属性耐性値が正しく設定されていません。",
					num2,
					"から",
					num3,
					"の間で設定してください。id:",
					this.m_enemy_data.unit_id,
					" regist:",
					num
				}));
				// An out-of-range value is logged with the enemy name, unit id and value, then
				// clamped, so a resistance of 300 is drawn as 200.
				num = Mathf.Clamp(num, num2, num3);
			}
			// The rate is (value + 50) / 250: -50 gives 0, 0 gives 0.2, 100 gives 0.6 and 200
			// gives 1.
			this.m_rader_chart_data.pointDataList[i].rate = (num + num4) / (num3 + num4);
		}
		this.m_rader_chart.Setup(this.m_rader_chart_data);
	}

	protected override void Load()
	{
		if (this.m_enemy_data != null)
		{
			// No position override is passed, so the unit is placed under the attach transform
			// with the default Vector3?.
			this.m_battle_unit = new global::UIBattleEnemyUnit(this.m_enemy_attach, this.m_enemy_data, default(global::UnityEngine.Vector3?));
			this.m_battle_unit.LoadInfo();
			this.m_battle_unit.SetActive(true);
			global::UnityEngine.Debug.Log(this.m_enemy_data.japanese_name);
			if (!string.IsNullOrEmpty(this.m_enemy_data.japanese_name))
			{
				this.m_enemy_name.text = this.m_enemy_data.japanese_name + "：" + this.m_enemy_data.name;
			}
			else
			{
				this.m_enemy_name.text = this.m_enemy_data.name;
			}
			this.m_enemy_desc.text = this.m_enemy_data.desc;
			// A species_2 of 0 means one species, shown in the single label. Otherwise both
			// species texts go into the paired labels and the single label's parent is hidden.
			if (this.m_enemy_data.species_2 == 0)
			{
				this.m_enemy_species.text = global::ParameterTextLoader.GetParameterText_EnemySpeciesType(this.m_enemy_data.species_1);
				this.m_enemy_species.transform.parent.gameObject.SetActive(true);
				this.m_double_species1.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				this.m_double_species1.text = global::ParameterTextLoader.GetParameterText_EnemySpeciesType(this.m_enemy_data.species_1);
				this.m_double_species2.text = global::ParameterTextLoader.GetParameterText_EnemySpeciesType(this.m_enemy_data.species_2);
				this.m_enemy_species.transform.parent.gameObject.SetActive(false);
				this.m_double_species1.transform.parent.gameObject.SetActive(true);
				this.m_double_species2.transform.parent.gameObject.SetActive(true);
			}
			// A nonzero boss_flag shows the boss background and a zero one shows the other. The
			// same flag picks the option icon template and grid below.
			this.m_background_zoko.SetActive(this.m_enemy_data.boss_flag == 0);
			this.m_background_boss.SetActive(this.m_enemy_data.boss_flag != 0);
			if (this.m_size_label != null)
			{
				this.m_size_label.text = global::ParameterTextLoader.GetParameterText_EnemySize(this.m_enemy_data.size);
			}
			global::GameClass.OptionInfo[] optionInfosFromServerCache = global::UIOptionIcons.GetOptionInfosFromServerCache(this.m_enemy_data.options);
			global::UnityEngine.GameObject icon_base = (this.m_enemy_data.boss_flag != 0) ? this.m_boss_option_icon : this.m_zako_option_icon;
			global::UIGrid grid = (this.m_enemy_data.boss_flag != 0) ? this.m_boss_option_grid : this.m_zako_option_grid;
			List<global::UnityEngine.Transform> list = new List<global::UnityEngine.Transform>();
			// One clone of the template is made under the grid for each option and activated. The
			// clones are collected in option order for DrawIcons.
			for (int i = 0; i < optionInfosFromServerCache.Length; i++)
			{
				global::UnityEngine.GameObject gameObject = (global::UnityEngine.GameObject)global::UnityEngine.Object.Instantiate(icon_base, grid.transform);
				gameObject.gameObject.SetActive(true);
				list.Add(gameObject.transform);
			}
			this.m_option_icons.LoadIcon(optionInfosFromServerCache);
			this.m_option_icons.DrawIcons(optionInfosFromServerCache, list.ToArray(), this.m_enemy_data.options);
			// Inactive children are searched too, and the template is filtered out in case it sits
			// under the grid. The i-th remaining message is then paired with the i-th option,
			// which relies on the clones being found in creation order.
			global::SkillMessage[] componentsInChildren = grid.GetComponentsInChildren<global::SkillMessage>(true);
			componentsInChildren = (from _icon in componentsInChildren
			where _icon.gameObject != icon_base
			select _icon).ToArray<global::SkillMessage>();
			var indexedMessages = componentsInChildren.Select((_value, _index) => new
			{
				_value,
				_index
			});
			foreach (var entry in indexedMessages)
			{
				entry._value.SetMessage(optionInfosFromServerCache[entry._index]);
			}
			grid.repositionNow = true;
			base.Load();
		}
	}

	public override void OnActivePopup()
	{
		base.OnActivePopup();
		// Uses the battle unit from Load and the chart from SetData.
		this.m_battle_unit.animator.Play("Btl_Move");
		this.m_rader_chart.StartAnimation();
	}

	public void OnTapClose()
	{
		global::SoundUtil.PlaySE_NegativeButton();
		base.Close(false, null);
	}

	public override void OnPopupCloseDone()
	{
		// Returning early when already CLOSE_DONE means the icon unload and the base close
		// handling run once per close.
		if (this.state == global::PopupController.eState.CLOSE_DONE)
		{
			return;
		}
		this.m_option_icons.UnLoadIcon();
		base.OnPopupCloseDone();
	}

	public override void Update()
	{
		base.Update();
		if (this.m_rader_chart != null)
		{
			this.m_rader_chart.Update();
		}
	}
}
