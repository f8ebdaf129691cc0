/*
 * Holds the town's named waiting positions and finds a route of DijkstraNode objects between two
 * of them. Init loads the "Point/AreaPosition" object from the bundle, moves it under the field
 * manager and records each child's node, name and local position before hiding it. GetPositionList
 * walks the graph from the start name's node, stepping to the cheapest unvisited neighbour and
 * backing up through recorded parents at dead ends; CheckEndNode and GetPrevNode support that
 * walk. GetPosition maps a node back to its recorded position. Init must run first, since every
 * lookup searches the recorded list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TownUnitPosition : GMonoBehaviour
{
    [System.Serializable]
    public class SetTownUnitInfo
    {
        public DijkstraNode node;   // 待機ポジションノード
        public string position_name;// 待機ポジションの名前
        public Vector3 position;    // 待機ポジション
        
        public SetTownUnitInfo(DijkstraNode _node, string _name, Vector3 _pos)
        {
            node = _node;
            position_name = _name;
            position = _pos;
        }
    }

    /// <summary>
    /// Per-search bookkeeping: cost -1 marks a node not yet reached, and search_flag marks nodes
    /// already stepped into.
    /// </summary>
    public class CheckNodeCost
    {
        public DijkstraNode node;       // ノード
        public DijkstraNode prev_node;  // 親
        public int cost;                // ノードコスト
        public bool search_flag;        // 探索用

        public CheckNodeCost(DijkstraNode _node, DijkstraNode _prev_node, int _cost, bool _flag = false)
        {
            node = _node;
            prev_node = _prev_node;
            cost = _cost;
            search_flag = _flag;
        }
    }

    [SerializeField]
    private List<SetTownUnitInfo> m_set_town_unit_info = new List<SetTownUnitInfo>();   // ユニットの待機ポジションリスト

    /****************************************************
    プロパティ
    *****************************************************/
    public List<SetTownUnitInfo> setTownUnitInfo { get { return m_set_town_unit_info; } }

    /****************************************************
    初期化
    *****************************************************/
    public void Init()
    {
        // オブジェクトセットアップ
        GameObject posParentObject = TownUtility.LoadAssetBundle(
            "Town",
            "Point/AreaPosition"
            );

        if (posParentObject != null)
        {
            Transform posParentTransform = posParentObject.transform;
            posParentTransform.parent = TownFieldManager.instance.transform;
            posParentTransform.localPosition = Vector3.zero;
            posParentTransform.localScale = Vector3.one;

            Transform parent = transform;

            foreach (Transform child in posParentTransform.transform)
            {
                DijkstraNode node = child.GetComponent<DijkstraNode>();
                // InverseTransformPoint stores each point in this component's local space, so
                // GetPosition returns coordinates relative to this object and not world ones.
                Vector3 pos = parent.InverseTransformPoint(child.position);

                m_set_town_unit_info.Add(new SetTownUnitInfo(node, child.name, pos));
            }

            // The source object is hidden once read; later lookups use only the stored list.
            posParentObject.SetActive(false);
        }
        
        // The bundle is closed even when the load failed and the list stayed empty.
        TownUtility.CloseAssetBundle("Town");
    }

    /****************************************************
    スタートからゴールまでの位置を取得する
    _start_position_name:スタートのポジション名
    _end_position_name:ゴールのポジション名
    *****************************************************/
    // ダイクストラ法
    public List<DijkstraNode> GetPositionList(string _start_position_name, string _end_position_name)
    {
        // 戻りクラス
        List<CheckNodeCost> check_node_cost = new List<CheckNodeCost>();
        List<DijkstraNode> dijkstra_node_list = new List<DijkstraNode>();

        // 初期化用
        bool end_flag = false;                                  // スタートポジション名・ゴールポジション名を見つけたか
        DijkstraNode now_node = null;
        // Find's predicate does the setup: it adds a CheckNodeCost for each entry in order and
        // notes the start and goal. The start entry gets cost 0, itself as parent and is already
        // marked searched. The scan stops early only when start and end names are equal, giving a
        // one-node list.
        SetTownUnitInfo set_town_unit_info = m_set_town_unit_info.Find((unit_info)=>
        {
            if (unit_info.position_name == _end_position_name)
            {
                end_flag = true;
            }

            if (unit_info.position_name == _start_position_name)
            {
                check_node_cost.Add(new CheckNodeCost(unit_info.node, unit_info.node, 0, true));
                now_node = unit_info.node;

                if (_start_position_name == _end_position_name)
                {
                    dijkstra_node_list.Add(now_node);
                    return true;
                }
            }
            else
            {
                check_node_cost.Add(new CheckNodeCost(unit_info.node, null, -1));
            }

            return false;
        });
        
        if (set_town_unit_info != null)
        {
            return dijkstra_node_list;
        }

        // A missing start name, or a start entry whose node is null, logs a warning and returns
        // null.
        if (now_node == null)
        {
            Debug.LogWarning("スタート地点のポジション名が見つからない : " + _start_position_name);
            return null;
        }

        // The goal name must exist among the recorded positions, or the search returns null.
        if (end_flag == false)
        {
            Debug.LogWarning("ゴール地点のポジション名が見つからない : " + _end_position_name);
            return null;
        }

        int now_cost = 0;
        int total_cost = 0;
        // Holds the cost of each forward step on the current path, seeded with 0; their sum is the
        // cost of reaching now_node.
        List<int> total_cost_list = new List<int>();
        total_cost_list.Add(0);

        DijkstraNode next_node = null;         // 次にいくノード
        DijkstraNode prev_node = null;         // 一個前にいたノード
        DijkstraNode path_node = null;
        {
            bool goal_flag = false;

            while (true)
            {
                // ここまでのコストを合計
                total_cost = 0;
                total_cost_list.ForEach((int cost) =>
                {
                    total_cost += cost;
                });

                next_node = null;   // 初期化
                CheckNodeCost next_check = null;

                // For each path from now_node, the first unsearched entry for its target is
                // checked, skipping the node just left. A first visit sets its cost to the path
                // sum plus the edge cost, e.g. 5 + 3 = 8, and later visits keep it. The
                // lowest-cost neighbour becomes next_node, and now_cost 0 means none is picked
                // yet.
                now_node.m_paths.ForEach((DijkstraPath path) =>
                {
                    path_node = path.m_node;

                    check_node_cost.Find((CheckNodeCost check_node) =>
                    {
                        if (check_node.search_flag == true)
                        {
                            return false;
                        }

                        if (path_node != check_node.node)
                        {
                            return false;
                        }

                        if (path_node == prev_node)
                        {
                            return false;
                        }

                        if (check_node.cost < 0)
                        {
                            check_node.cost = total_cost + path.m_cost;
                        }

                        if (now_cost == 0 || now_cost > check_node.cost)
                        {
                            now_cost = check_node.cost;
                            next_node = check_node.node;
                            check_node.prev_node = now_node;
                            next_check = check_node;
                        }

                        return true;
                    });
                });

                // Each forward step adds the node being left, so reaching the goal appends
                // now_node and the goal: from A through B to C the list ends as A, B, C.
                if (CheckEndNode(next_node, _end_position_name))
                {
                    dijkstra_node_list.Add(now_node);
                    dijkstra_node_list.Add(next_node);
    
                    goal_flag = true;

                    break;
                }
                
                if (next_node == null)
                {
                    // With nothing left to try from the start node (its own parent) the search gives
                    // up; otherwise it steps back to the parent node.
                    if (prev_node == null || GetPrevNode(check_node_cost, now_node) == now_node)
                    {
                        break;
                    }

                    // 戻る
                    prev_node = GetPrevNode(check_node_cost, now_node);
                    now_node = prev_node;
                    dijkstra_node_list.Remove(prev_node);

                    // An empty cost list gets a 0 again so the next sum stays defined.
                    if (total_cost_list.Count == 0)
                    {
                        total_cost_list.Add(0);
                    }
                    else
                    {
                        total_cost_list.RemoveAt(total_cost_list.Count - 1);
                    }
                }
                else
                {
                    // The chosen neighbour is marked searched and its cost recorded before the
                    // walk moves into it.
                    next_check.search_flag = true;
                    total_cost_list.Add(now_cost);
                    dijkstra_node_list.Add(now_node);
                    prev_node = now_node;
                    now_node = next_node;
                }

                // Reset so the first candidate of the next round is always taken.
                now_cost = 0;
            }

            // Leaving the loop without reaching the goal logs a warning and returns null.
            if (goal_flag == false)
            {
                Debug.LogWarning("ゴールが見つからなかった : " + _end_position_name);
                return null;
            }
        }

        return dijkstra_node_list;
    }

    /****************************************************
    ゴールに到着したか
    *****************************************************/
    private bool CheckEndNode(DijkstraNode _node, string _end_position_name)
    {
        // A null node never matches; otherwise any recorded entry that holds this node under the
        // goal name counts as arrival.
        if (_node == null)
        {
            return false;
        }
        
        for (int i = 0, max = m_set_town_unit_info.Count; i < max; i++)
        {
            SetTownUnitInfo set_town_unit_info = m_set_town_unit_info[i];

            if (set_town_unit_info == null)
            {
                continue;
            }

            if (set_town_unit_info.node == _node)
            {
                if (set_town_unit_info.position_name == _end_position_name)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /****************************************************
    親ノードを取得
    *****************************************************/
    private DijkstraNode GetPrevNode(List<CheckNodeCost> _check_node_cost, DijkstraNode _now_node)
    {
        // Returns the parent recorded during the search, or null when the node is not tracked; the
        // start node's parent is itself, which the back-up step uses to stop.
        CheckNodeCost check_node_cost = _check_node_cost.Find((check_node) =>
        {
            return check_node.node == _now_node;
        });

        if( check_node_cost == null)
        {
            return null;
        }

        return check_node_cost.prev_node;
    }

    /****************************************************
    座標を取得する
    *****************************************************/
    public Vector3 GetPosition(DijkstraNode _node)
    {
        // Returns the first recorded position for the node, or Vector3.zero when no entry holds
        // it.
        SetTownUnitInfo info = m_set_town_unit_info.Find((unit_info) => 
        {
            return unit_info.node == _node;
        });

        if (info == null)
        {
            return Vector3.zero;
        }

        return info.position;
    }
}
