/*
 * Holds an option id set in the Unity inspector, NONE by default, and exposes it read-only through
 * GetOptionId.
 */
using UnityEngine;

public class UnitOptionId : MonoBehaviour
{
    public enum eOptionId : int
    {
        NONE = 0, // 初期化用
        OPTION_ID_1,
        OPTION_ID_2,
        OPTION_ID_3,
        OPTION_ID_4,
        MAX
    };

    [SerializeField]
    private eOptionId m_option_id = eOptionId.NONE;

    public eOptionId GetOptionId(){ return m_option_id; }
}
