/*
 * Stores an arbitrary data object and exposes the name label; subclasses may override SetBaseData
 * to react to the stored data.
 */
using UnityEngine;

/// <summary>
/// 仮のオブジェクト
/// </summary>
public class DebugPartyCustomObj : MonoBehaviour
{

    [SerializeField]
    protected UILabel m_name;

    private object m_base_data;

    public UILabel nameLabel { get { return m_name; } }

    public virtual void SetBaseData( object _data )
    {
        m_base_data = _data;
    }

    public object GetBaseData()
    {
        return m_base_data;
    }

}
