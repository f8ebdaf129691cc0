/*
 * Holds an arbitrary data object for a list row and labels the row with its name when it is a
 * WeaponParams or Quest.
 */
using GameClass;
using UnityEngine;

/// <summary>
/// パーティカスタムで利用するリストオブジェクト
/// </summary>
public class DebugPartyCustomListContent : MonoBehaviour
{

    [SerializeField]
    private UILabel m_label;

    private object m_base_data;

    public void SetBaseData( object _base_data )
    {
        m_base_data = _base_data;

        // Other types are stored but leave the label unchanged.
        if ( m_base_data is GameClass.WeaponParams )
        {
            GameClass.WeaponParams weapon = ( GameClass.WeaponParams )m_base_data;
            m_label.text = weapon.name;
        }
        else if ( m_base_data is GameClass.Quest )
        {
            GameClass.Quest quest = ( GameClass.Quest )m_base_data;
            m_label.text = quest.name;
        }
    }

    public object GetBaseData()
    {
        return m_base_data;
    }

}
