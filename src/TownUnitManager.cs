/*
 * Owns every town unit: it creates them from the server town cache, keeps them in m_units, runs
 * them, and rebuilds or removes them when the cache changes. Awake publishes the instance and adds
 * the medal controller and waiting-position components. Init then starts Load, which loads the
 * unit prefab, sets up positions and medals, and creates units one at a time. Load then adds
 * medal-search icons and finally sets isLoaded. MakeUnit picks TownUnitBuilding or TownUnitBase by
 * unit id and hands out separate running indexes to town units and NPC units. Lookups search
 * m_units by unit id, unit type or the NPC tied to a quest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TownUnitManager : TouchController
{
    /// <summary>
    /// Set in Awake and null until one has run; if several managers wake, the last one wins.
    /// </summary>
    private static TownUnitManager s_instance = null;

    private GameObject m_base_unit_prefab;      // 生成するユニットのプレハブ
    /// <summary>
    /// Building units and town units share this counter; NPC units count separately in
    /// m_npc_unit_count.
    /// </summary>
    private int m_unit_count;                   // ユニットを何体生成したか
    private int m_npc_unit_count;               // NPCユニットを何体作成したか
    private TownQuest m_town_quest;             // タウンクエスト
    private GL3OrderInLayer m_gl3_orderInLayer; // ソービングレイヤ用

    private UnitMedalController m_medal_controller;     // ユニットのメダルコントローラー
    private TownUnitPosition m_unit_position;           // ユニットの待機場所管理クラス
    private List<TownUnitBase> m_units = new List<TownUnitBase>();

    private bool m_is_loaded;   // 読み込み完了チェック

    /****************************************************
    プロパティ
    *****************************************************/
    public TownQuest townQuest              { get { return m_town_quest; } }
    public List<TownUnitBase> townUnits     { get { return m_units; } }
    public UnitMedalController medalCtrl    { get { return m_medal_controller; } }
    public TownUnitPosition unitPos         { get { return m_unit_position; } }

    public bool isLoaded
    {
        get { return m_is_loaded; }
    }

    /****************************************************
    インスタンス
    *****************************************************/
    public static TownUnitManager instance
    {
        get 
        {
            return s_instance;
        }
    }

    /****************************************************
    Unity関数
    *****************************************************/
    private void Awake()
    {
        s_instance = this;

        // Each unit GameObject made in MakeUnit is passed to this object after the unit's Init.
        m_gl3_orderInLayer = new GL3OrderInLayer(-101, -1);
        // TownQuest is not added here, so townQuest is null unless that component already sits on
        // the same GameObject.
        m_town_quest = gameObject.GetComponent<TownQuest>();
        // Both components exist from Awake on, but they are only initialised inside Load.
        m_medal_controller = gameObject.AddComponent<UnitMedalController>();
        m_unit_position = gameObject.AddComponent<TownUnitPosition>();
    }

    /****************************************************
    初期化
    *****************************************************/
    public void Init()
    {
        StartCoroutine(Load());
    }

    /****************************************************
    プレハブ読み込み
    *****************************************************/
    private IEnumerator Load()
    {
        m_is_loaded = false;
        // The prefab must be loaded before CreateUnits, since MakeUnit instantiates it for every
        // unit.
        m_base_unit_prefab = Resources.Load<GameObject>("Prefabs/Units/UnitBase");

        m_unit_position.Init();
        // Each yield lets a frame pass between the setup steps.
        yield return null;

        m_medal_controller.Init();
        yield return null;

        // Load waits here until every unit has finished loading, so the medal icons and isLoaded
        // come only after that.
        yield return StartCoroutine(CreateUnits());

        InitInductionMedalIcon();

        m_is_loaded = true;
    }

    /****************************************************
    更新
    *****************************************************/
    public void Run()
    {
        // Run forwards to every unit in list order; during loading, CreateUnits runs each new unit
        // itself until it is loaded.
        for (int i = 0; i < m_units.Count; i++)
        {
            m_units[i].Run();
        }
    }

    /****************************************************
    ユニット情報を更新
    ****************************************************/
    public bool UpdateUnitActions()
    {
        bool is_update = false;

        // For each cache action, a missing unit whose start_point begins with "Unit_Position_MB"
        // is created, and a matching NPC unit is destroyed and rebuilt by ReplaceUnit. Other
        // matching units and missing ones at other start points are left alone. The result is true
        // if anything was created or replaced; units made here are not waited on, so IsLoading can
        // be polled afterwards.
        GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.ForEach((GameClass.UserTownUnitAction unit_action) =>
        {
            TownUnitBase town_unit = m_units.Find((TownUnitBase ttu) => {
                return ttu.unitType == unit_action.unit_type && ttu.unitId == unit_action.unit_id;
            });

            if (town_unit == null && unit_action.start_point.StartsWith("Unit_Position_MB"))
            {
                MakeUnit(unit_action);
                is_update = true;
            }
            else if (town_unit != null && town_unit.unitType == GameClass.eTownUnitType.NPC_UNIT)
            {
                ReplaceUnit(unit_action.unit_id);
                is_update = true;
            }
        });

        return is_update;
    }

    /****************************************************
    ロード中か？
    *****************************************************/
    public bool IsLoading()
    {
        // True while any non-null unit still reports isLoaded false; an empty list gives false.
        if (m_units.Count > 0)
        {
            for (int i = 0, max = m_units.Count; i < max; i++)
            {
                if (m_units[i] != null && !m_units[i].isLoaded)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /****************************************************
    ユニット達生成
    *****************************************************/
    private IEnumerator CreateUnits()
    {
        if (GlobalObject.Instance.serverTownUserChache != null)
        {
            List<GameClass.UserTownUnitAction> actions = GlobalObject.Instance.serverTownUserChache.user_town_unit_actions;

            if (actions != null && actions.Count > 0)
            {
                TownUnitBase unitBase = null;

                for (int i = 0, max = actions.Count; i < max; i++)
                {
                    if (actions[i] == null)
                    {
                        continue;
                    }

                    // Each unit is run and a frame yielded until it reports loaded before the next
                    // is made, so units load strictly one after another; null actions are skipped.
                    unitBase = MakeUnit(actions[i]);

                    if (unitBase != null)
                    {
                        while (unitBase.isLoaded == false)
                        {
                            unitBase.Run();

                            yield return null;
                        }
                    }
                }
            }
        }
    }

    /****************************************************
    ユニット生成
    *****************************************************/
    private TownUnitBase MakeUnit(GameClass.UserTownUnitAction _unit_action)
    {
        if (_unit_action == null)
        {
            return null;
        }

        GameObject base_unit = GL3UIUtility.CreateInstance(m_base_unit_prefab, transform);
        TownUnitBase unit   = null;
        int index           = -1;

        // 施設ユニット
        if (TownUtility.IsBuildingUnit(_unit_action.unit_id) == true)
        {
            // Building unit ids always get TownUnitBuilding and draw from m_unit_count whatever
            // their type, e.g. building, town, NPC, town units get indexes 0, 1, 0 and 2.
            unit = base_unit.AddComponent<TownUnitBuilding>();
            index = m_unit_count;
            m_unit_count++;
        }
        else
        {
            // A non-building action that is neither a town nor an NPC unit keeps index -1.
            unit = base_unit.AddComponent<TownUnitBase>();

            if (_unit_action.unit_type == GameClass.eTownUnitType.TOWN_UNIT)
            {
                index = m_unit_count;
                m_unit_count++;
            }
            else if (_unit_action.unit_type == GameClass.eTownUnitType.NPC_UNIT)
            {
                index = m_npc_unit_count;
                m_npc_unit_count++;
            }
        }

        if (unit != null)
        {
            unit.Init(_unit_action, index);
            // Ordering is applied after Init, and the unit is only then added to m_units.
            m_gl3_orderInLayer.Set(base_unit, true);
            m_units.Add(unit);
        }

        return unit;
    }

    /****************************************************
    誘導メダルのアイコン初期化
    *****************************************************/
    private void InitInductionMedalIcon()
    {
        // メダルタイプがセットされているユニットのアイコンを生成
        m_units.ForEach((TownUnitBase unit) =>
        {
            // Only town units with a nonzero medal_type get a search icon; this runs once in Load,
            // so units made later get none from here.
            if (unit.unitType != GameClass.eTownUnitType.TOWN_UNIT)
            {
                return;
            }

            if (unit.unitAction.medal_type == 0)
            {
                return;
            }

            TownPopupManager.instance.medal_search.AddIcon(unit);
        });
    }

    /****************************************************
    ユニットの置き換え
    *****************************************************/
    public void ReplaceUnit(int _unit_id)
    {
        // Every unit with this id is destroyed whatever its type, then a new unit is made for each
        // cache action with that id; the counters keep rising, so the new unit gets a fresh index.
        m_units.RemoveAll((TownUnitBase unit) =>
        {
            if (unit.unitId != _unit_id)
            {
                return false;
            }

            // Setting unit to null only clears the lambda parameter; removal comes from returning
            // true.
            Destroy(unit.gameObject);
            unit = null;

            return true;
        });

        GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.ForEach((GameClass.UserTownUnitAction unit_action) =>
        {
            if (unit_action.unit_id != _unit_id)
            {
                return;
            }
        
            MakeUnit(unit_action);
        });
    }

    /****************************************************
    消えたユニットを削除
    *****************************************************/
    public void DeleteTownUnit()
    {
        // Units whose id no longer appears in the cache are destroyed and removed from the list;
        // CheckDeleteTownUnit makes the same test without changing anything.
        m_units.RemoveAll((TownUnitBase unit) =>
        {
            if (GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.Find((GameClass.UserTownUnitAction unit_action) =>
            {
                return unit_action.unit_id == unit.unitId;
            }) != null)
            {
                return false;
            }

            Destroy(unit.gameObject);
            unit = null;

            return true;
        });
    }

    /****************************************************
    クエストに紐づいているユニットを取得
    *****************************************************/
    public TownUnitBase GetAddQuestUnitObject(int _id)
    {
        GameClass.UserTownQuest userTownQuest = TownUtility.GetAddUserTownQuestData(_id);

        if (userTownQuest != null)
        {
            // Only NPC units match the quest's npc_id; the result is null when there is no quest
            // data or no such unit.
            return m_units.Find((TownUnitBase unit) => { return unit.unitType == GameClass.eTownUnitType.NPC_UNIT && unit.unitId == userTownQuest.npc_id; });
        }

        return null;
    }

    /****************************************************
    クエストに紐づいているユニットの座標を取得
    addQuestUnitId:紐づいてるクエストのID
    *****************************************************/
    public Vector3 GetAddQuestUnitPos(int _id)
    {
        TownUnitBase unit = GetAddQuestUnitObject(_id);

        if (unit != null)
        {
            // The position is local to this manager's transform; Vector3.zero is returned when no
            // unit is found, which looks the same as a unit at the origin.
            return unit.transform.localPosition;
        }

        return Vector3.zero;
    }

    /****************************************************
    街に表示されているユニットから探す
    *****************************************************/
    public TownUnitBase GetTownUnit(int _unit_id)
    {
        if (m_units.Count > 0)
        {
            return m_units.Find((TownUnitBase unit) => { return unit.unitId == _unit_id; });
        }

        return null;
    }

    /****************************************************
    ユニットをMedalControllerに渡せるかチェック
    *****************************************************/
    public bool SetUnitToMedalCtrl(TownUnitBase _unitBase)
    {
        // The unit is handed over only when the medal controller reports IsEndState; otherwise
        // false is returned and nothing is passed.
        if (m_medal_controller.IsEndState() == false)
        {
            return false;
        }
        else
        {
            m_medal_controller.SetUnit(_unitBase);
        }

        return true;
    }

    /****************************************************
    削除するゲーム用データをチェック
    *****************************************************/
    public bool CheckDeleteTownUnit()
    {
        // Returns true as soon as one unit has no matching unit_id in the cache, and false for an
        // empty list.
        foreach (TownUnitBase townUnitBase in m_units)
        {
            TownUnitBase unit = townUnitBase;

            if (GlobalObject.Instance.serverTownUserChache.user_town_unit_actions.Find((GameClass.UserTownUnitAction new_unit) =>
            {
                return new_unit.unit_id == unit.unitId;
            }) == null)
            {
                return true;
            }
        }

        return false;
    }
}
