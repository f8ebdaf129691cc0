/*
 * Draws a weapon's skill name and description into two labels, either from a stored weapon or from
 * explicit text, showing ABILITY_NONE for null or empty text.
 */
using UnityEngine;
using GameClass;

/// <summary>
/// 武器のスキル用UI
/// </summary>
public class UIPassiveAbility : UIGameObjectParser
{
    private const string PATH_TITLE				= "Lbl1_Title";
    private const string PATH_DESCRIPTION		= "Lbl1_Description";

    private const string ABILITY_NONE = "なし";

	/// <summary>武器パラメーター</summary>
	private WeaponParams m_weapon;

	public UIPassiveAbility(Transform _parent,WeaponParams _weapon = null)
		:base(_parent)
	{
		SetSkill(_weapon);
	}

	/// <summary>
	/// Only stores the weapon; nothing is drawn until DrawSkill runs, and a null weapon makes
	/// DrawSkill() do nothing.
	/// </summary>
	public void SetSkill(WeaponParams _weapon = null)
	{
		m_weapon = _weapon;
	}

	public void DrawSkill()
	{
		if (m_weapon == null)
			return;

		DrawSkillName(m_weapon.ability_name);
		DrawSkillDesc(m_weapon.ability_desc);
	}

	public void DrawSkill(string _name, string _desc)
	{
		DrawSkillName(_name);
		DrawSkillDesc(_desc);
	}

	public void DrawSkillName(string _name = null)
	{
		UILabel label = ParseObject<UILabel>(PATH_TITLE);
		if (label)
		{
			label.text = string.IsNullOrEmpty(_name) ? ABILITY_NONE : _name;
		}
	}

	public void DrawSkillDesc(string _desc = null)
	{
		UILabel label = ParseObject<UILabel>(PATH_DESCRIPTION);
		if (label)
		{
			label.text = string.IsNullOrEmpty(_desc) ? ABILITY_NONE : _desc;
		}
	}
}
