/*
 * Cycles groups of UI objects so that only the group for the current display type is active. Set
 * registers objects under a type and skips duplicates, and ChangeInfo advances the type and
 * toggles every registered object.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIChangeController
{
	public enum eDisplayType
	{
		PARAMETER,
		LEADER_SKILL,
		SPECIAL_MOTION,
	}

	Dictionary<eDisplayType, List<GameObject>> m_objects;

	public UIChangeController()
	{
		m_objects = new Dictionary<eDisplayType, List<GameObject>>();

		foreach (eDisplayType _display_type in System.Enum.GetValues(typeof(eDisplayType)))
		{
			m_objects.Add(_display_type, new List<GameObject>());
		}
	}

	/// <summary>
	/// Static, so every instance shares one current type. It starts at PARAMETER (0).
	/// </summary>
	static private eDisplayType m_desplay_type = 0;

	public void Set(eDisplayType _display_type , GameObject _obj)
	{
        if (!m_objects[_display_type].Contains(_obj))
        {
            m_objects[_display_type].Add(_obj);
        }
	}

	public void Set(eDisplayType _display_type, Transform _obj)
	{
		if (_obj)
		{
			Set(_display_type, _obj.gameObject);
		}
	}

	public void ChangeInfo()
	{
		m_desplay_type = (eDisplayType)m_desplay_type + 1;
		// Wraps past the last value: with three types, SPECIAL_MOTION (2) plus one gives 3, which
		// Repeat turns back into PARAMETER (0). The first call from the start therefore shows
		// LEADER_SKILL.
		m_desplay_type = (eDisplayType)(int)Mathf.Repeat((int)m_desplay_type, System.Enum.GetNames(typeof(eDisplayType)).Length);
		foreach (KeyValuePair<eDisplayType, List<GameObject>> _objects in m_objects)
		{
			foreach (GameObject _object in _objects.Value)
			{
				_object.SetActive(m_desplay_type == _objects.Key);
			}
		}
	}
}
