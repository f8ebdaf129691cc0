/*
 * Assigns each enemy a depth line and a slot within it, and converts slots into position offsets.
 * Init ranks unit ids by body size so that each id owns one line. Register places ordinary units
 * into their line's list and hands out slots in LINE_ORDER sequence. Scripted, friend-range, core
 * and boss units get fixed lines and the center slot without joining a list. Delete, Reset and
 * GetMaxDepth read or change those shared lists, so Init must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyPositionManager : MonoBehaviour
{
    private const float UNIT_DEPTH_DISTANCE = 20;       // 手前ｚ-奥ｚ移動の値。

    private const int ORDER_LIMIT = 3;      // 同じライン内の最大値。

    /// <summary>
    /// Slot indices into m_line_order_pos in the order a line fills; the first entry is the center
    /// slot, and with 15 entries the sequence wraps after 15 units.
    /// </summary>
    private int[] LINE_ORDER = new int[] { 7, 9, 5, 6, 4, 10, 8, 3, 11, 0, 13, 1, 14, 2, 12 };
    public const int HEADQUATER_LINE = 4;       // 本拠地攻撃時の位置調整用の数値。
    public const int BRANCH_LINE = 5;       // 本拠地攻撃時の位置調整用の数値。
    public const int BOSS_LINE = 4;             // ボスの位置をすべてこの数値にする
    public const int BOSS_LINE_FLY = 3;         // ボスが空を飛ぶ場合ちょっと上がる

    /// <summary>
    /// Each entry is an x offset and a y factor that GetOffset multiplies by the slot spacing; the
    /// y factors fall into five groups of three, from -2 to 2.
    /// </summary>
    private UnityEngine.Vector2[] m_line_order_pos = new Vector2[]{
        new Vector2( 30.0f, -2.0f),
        new Vector2( 50.0f, -1.99f),
        new Vector2(110.0f, -1.98f),

        new Vector2( 20.0f, -1.0f),
        new Vector2( 80.0f, -0.99f),
        new Vector2(120.0f, -0.98f),

        new Vector2( 40.0f, 0),
        new Vector2( 90.0f, 0.01f),
        new Vector2(150.0f, 0.02f),

        new Vector2(  0.0f, 1.0f),
        new Vector2( 60.0f, 0.99f),
        new Vector2(130.0f, 0.98f),

        new Vector2( 10.0f, 2.0f),
        new Vector2( 70.0f, 1.99f),
        new Vector2(140.0f, 1.98f),
    };

    /// <summary>
    /// One list per line, indexed by body size rank.
    /// </summary>
    private List<UnitBase>[] m_unit_lines;
    /// <summary>
    /// Unit ids sorted by ascending body size; an id's index here is its line.
    /// </summary>
    private List<int> m_body_size_list;
    private float m_unit_distance_y;

    private int LINE_ORDER_CENTER
    {
        get { return LINE_ORDER[0]; }
    }
    public int LINE_MAX{
        get{return m_body_size_list.Count;}
    }

    /// <summary>
    /// 引数を、ID、体長の値の順に並んでいるようにしておくこと！
    /// </summary>
    /// <param name="_body_size_list"></param>
    public void Init(System.Collections.Generic.Dictionary<int, int> _body_size_list)
    {
        m_body_size_list = new List<int>();
        int[] id_list = new int[_body_size_list.Count];
        int[] body_sizes_value = new int[_body_size_list.Count];
        _body_size_list.Keys.CopyTo(id_list, 0);
        _body_size_list.Values.CopyTo(body_sizes_value, 0);
        System.Array.Sort(body_sizes_value, id_list); // 体長順に並び変える。
        for (int i = 0; i < id_list.Length; ++i)
        {
            m_body_size_list.Add(id_list[i]);
        }

        m_unit_lines = new List<UnitBase>[LINE_MAX];
        for (int i = 0; i < LINE_MAX; ++i)
        {
            m_unit_lines[i] = new List<UnitBase>();
        }
        // Spacing that splits the line range into LINE_MAX times ORDER_LIMIT equal steps.
        m_unit_distance_y = OKUtility.BATTLE_UNIT_LINE_RANGE / LINE_MAX / ORDER_LIMIT;
    }

    public void Register(UnitBase _unit, UnitBase.eComponentId _id = UnitBase.eComponentId.ENEMY_BASE_S)
    {
        var unit_lines = m_unit_lines;
        if (_unit.isEnemy == false)
        {
            Debug.LogError("This method must called from ENEMY unit.");
            return;
        }
        int line_index = 0;
        int line_order = 0;
        // Units in these fixed-line branches never join a line list, which is why Delete returns
        // early for scripted, core and boss units.
        if (_unit is UnitScriptedBase)
        {
            // ラインを直接指定
            UnitScriptedBase unit_scripted = _unit as UnitScriptedBase;
            line_index = unit_scripted.GetLineIndex();
            line_order = LINE_ORDER_CENTER;
        }
        else if (UnitBase.eComponentId.ENEMY_FRIEND_S <= _id && _id <= UnitBase.eComponentId.ENEMY_FRIEND_E)
        {
            line_index = 5;
            line_order = LINE_ORDER_CENTER;
        }
        else if (_unit.isCoreUnit)
        {
            line_index = BOSS_LINE;
            line_order = LINE_ORDER_CENTER;
        }
        else if (_unit.isBoss)
        {
            line_index = BOSS_LINE;
            line_order = LINE_ORDER_CENTER;
        }
        else
        {
            // 普段通り
            line_index = m_body_size_list.IndexOf(_unit.unitId);
            List <UnitBase> unit_list = unit_lines[line_index];
            line_order = LINE_ORDER[unit_list.Count % LINE_ORDER.Length];
            unit_list.Add(_unit);
        }

        _unit.lineIndex = line_index;
        _unit.lineOrder = line_order;
    }

    public void Delete(UnitBase _unit)
    {
        var unit_lines = m_unit_lines;

        if (_unit.isBoss)
        {
            return;
        }
        if (_unit.isCoreUnit)
        {
            return;
        }
        if (_unit is UnitScriptedBase)
        {
            return;
        }

        unit_lines[_unit.lineIndex].Remove(_unit);
    }

    public Vector2 GetOffset(int _line_order)
    {
        // Out-of-range slots return entry 0 without y scaling; slot 7 returns x 90 and y 0.01
        // times the spacing.
        if (_line_order < 0 || m_line_order_pos.Length <= _line_order)
        {
            return m_line_order_pos[0];
        }
        Vector2 ret = m_line_order_pos[_line_order];
        ret.y = m_unit_distance_y * ret.y;
        return ret;
    }

    public void Reset()
    {
        var unit_lines = m_unit_lines;

        foreach (List<UnitBase> unit_list in unit_lines)
        {
            foreach (UnitBase unit in unit_list)
            {
                unit.depth = 0;
            }
            unit_list.Clear();
        }
    }

    /// <summary>
    /// Looks at lines before the unit's line, the smaller body sizes, and returns the point 65
    /// percent of the way from the lowest to the highest local image y found there: 10 and 30 give
    /// 23. With no units in those lines, or an unknown id, it returns 0.
    /// </summary>
    public float GetMaxDepth(int unitId)
    {
        var unit_lines = m_unit_lines;

        float min_value = OKUtility.BATTLE_UNIT_LINE_RANGE;
        float max_value = 0;
        int line_index = m_body_size_list.IndexOf(unitId);

        for (int i = line_index - 1; 0 <= i; --i)
        {// 前方の空気はずしをできるようなポジション調整
            List<UnitBase> unit_list = unit_lines[i];
            if (unit_list == null || unit_list.Count <= 0)
            {
                continue;
            }
            foreach (UnitBase unit in unit_list)
            {
                if (unit == null)
                {
                    continue;
                }
                float pos = unit.unitImage.localPosition.y;
                if (max_value < pos)        // Max
                {
                    max_value = pos;
                }
                if (pos < min_value) // Min
                {
                    min_value = pos;
                }
            }
        }

        float ret = max_value;
        if (min_value < max_value)
        {
            ret = min_value + (max_value - min_value) * 0.65f;
        }

        return ret;
    }
}
