/*
 * Holds inspector-set attack tuning. Each entry pairs a step-in distance with an array of cancel
 * ranges. A separate flag chooses whether a shell element is used, and every value is read-only at
 * runtime.
 */
using UnityEngine;
using System;

public class UnitAttackSetting : MonoBehaviour
{
    [Serializable]
    public class AtkSettingParam
    {
        [SerializeField] private float m_stepin_distance;
        [SerializeField] private float[] m_cancel_ranges;

        public float stepinDistance { get { return m_stepin_distance; } }
        public float[] cancelRanges { get { return m_cancel_ranges; } }
    }

    //** fields
    [SerializeField] private AtkSettingParam[] m_atk_setting_params;
    public AtkSettingParam[] atkSettingParams { get { return m_atk_setting_params; } }

    /// <summary>
    /// Stays false unless it is ticked in the inspector.
    /// </summary>
    [SerializeField]
    private bool m_use_shell_element = false;
    public bool useShellElement { get { return m_use_shell_element; } }
}
