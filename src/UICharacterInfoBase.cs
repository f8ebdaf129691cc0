/*
 * Base for character info panels that write values into labels found by path under the info
 * transform. Each label type maps to a fixed path, for example LEVEL_NOW to Level/Lbl1_Count.
 * Derived classes fill m_label_values with default values, which the SetLabel overloads show,
 * recolour or toggle. SetExpGauge sets the fill amount of a sprite at a given path.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UICharacterInfoBase : UIGameObjectParser
{
	// =================================================================================================
	// --------------------------------------
	// Enum
	// --------------------------------------
    public enum eLabelType
    {
        NAME,
        LEVEL_NOW,
        LEVEL_MAX,
        LEVEL_REMAIN_EXP,
    }

	// --------------------------------------
	// const
	// --------------------------------------
    public const string PATH_NAME  = "Name";
    public const string PATH_LEVEL = "Level";

	public const string LABEL_HERO_NAME = "/Lbl1_HeroName";
	public const string LABEL_NOW = "/Lbl1_Count";
	public const string LABEL_MAX = "/Lbl1_Max";
	public const string LABEL_EXP = "/Lbl1_Exp";

	public const string SPRITE_EXP_GAUGE = "/Gauge/ForeGround";

	// --------------------------------------
	// static
	// --------------------------------------
    protected static readonly Dictionary<eLabelType, string> m_label_path_list = new Dictionary<eLabelType, string>() {
        { eLabelType.NAME,             PATH_NAME + LABEL_HERO_NAME },
        { eLabelType.LEVEL_NOW,        PATH_LEVEL + LABEL_NOW },
        { eLabelType.LEVEL_MAX,        PATH_LEVEL + LABEL_MAX },
        { eLabelType.LEVEL_REMAIN_EXP, PATH_LEVEL + LABEL_EXP },
    };

	// =================================================================================================
	// methods
	// public
	// --------------------------------------

	// constructor
    public UICharacterInfoBase(Transform _info) : base(_info)
	{
	}

	// メンバ
    protected Dictionary<eLabelType, object> m_label_values;

	// protected
	// --------------------------------------
    protected void SetExpGauge(string _level_path, float _rate)
    {
        UISprite level_gauge = ParseObject<UISprite>(_level_path);
        if (level_gauge != null)
        {
            // The rate is passed through as given, where 0 is an empty gauge and 1 a full one.
            level_gauge.fillAmount = _rate;
        }
    }

	// public
	// --------------------------------------
    public void SetLabel(eLabelType _label_type, object _value = null, Color? _color = null)
    {
        // An explicit value is shown even for a type with no stored default, and a null value
        // falls back to the stored default. For example, SetLabel(LEVEL_NOW) shows the stored
        // level and SetLabel(LEVEL_NOW, 5) shows 5. The colour is applied only when a label is
        // written.
        if (m_label_values.ContainsKey(_label_type) || (_value != null))
        {
            SetLabelValue(_label_type, _value ?? m_label_values[_label_type]);
            if (_color.HasValue)
            {
                SetLabelColor(_label_type, (Color)_color);
            }
        }
    }
    public void SetLabel(eLabelType _label_type, Color _color)
    {
        // Rewrites the stored default and recolours it. Types without a default are left
        // untouched.
        if (m_label_values.ContainsKey(_label_type))
        {
            SetLabelValue(_label_type, m_label_values[_label_type]);
            SetLabelColor(_label_type, _color);
        }
    }
    public void SetLabel(eLabelType _label_type, bool _flag)
    {
        // Visibility changes only for types that have a stored default.
        if (m_label_values.ContainsKey(_label_type))
        {
            GameObject obj = GetLabelGameObject(_label_type);
            if (obj)
            {
                obj.SetActive(_flag);
            }
        }
    }

    // label mothods
    public GameObject GetLabelGameObject(eLabelType _label_type)
    {
        return ParseObject<GameObject>(m_label_path_list[_label_type]);
    }

    private void SetLabelValue(eLabelType _label_type, object _val)
    {
        UILabel label = ParseObject<UILabel>(m_label_path_list[_label_type]);
        if (label != null)
        {
            // Values are shown through ToString, so ints and strings are both accepted.
            label.text = _val.ToString();
        }
    }

    private void SetLabelColor(eLabelType _label_type, Color _color)
    {
        UILabel label = ParseObject<UILabel>(m_label_path_list[_label_type]);
        if (label != null)
        {
            label.color = _color;
        }
    }
	
}
