/*
 * Holds inspector-set tuning for normal attack steps. It has one step-in value per step and, for
 * each step, an array of cancel values. Both are exposed read-only.
 */
using UnityEngine;
using System;

public class UnitAttackMoveSetting : MonoBehaviour
{
    [Serializable]
    public class AtkCancelParam
    {
        [SerializeField] private float[] m_values;
        public float[] values
        {
            get { return m_values; }
        }
    }

    //** fields
    [SerializeField] private float[] m_normal_atk_stepin_values;
    public float[] normalAtkStepinValues { get { return m_normal_atk_stepin_values; } }

    [SerializeField] private AtkCancelParam[] m_normal_atk_cancel_params;
    public AtkCancelParam[] normalAtkCancelParams { get { return m_normal_atk_cancel_params; } }
}
