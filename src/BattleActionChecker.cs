/*
 * Records per-unit battle statistics, keyed by unit id and side, and sums them back out for
 * players or enemies. Measurement maps each UnitInfo to a list of TypeCounter entries, each
 * carrying an integer type code plus an int and a float value. Add, AddFloat and SetMax update the
 * matching counter or create it, and Get, GetFloat and GetMax filter by side, id and type, where 0
 * means any. The nested EnemyKillCount, EnemyBoundCount, OccurStatusChange, PlayerDeadCount and
 * TotalDamageCount classes each own their own Measurement instances and expose them as ResumeData,
 * so counts can be saved and restored.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
/// <summary>
/// バトル中の行動監視用クラス
/// </summary>
public class BattleActionChecker
{

    /// <summary>
    /// カウント集計
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// カウント記録マスター
        /// </summary>
        Dictionary<UnitInfo, List<TypeCounter>> m_measurement = new Dictionary<UnitInfo, List<TypeCounter>>();

        /// <summary>
        /// カウント記録マスターを返す
        /// </summary>
        public Dictionary<UnitInfo, List<TypeCounter>> measurementList
        {
            // Returns the live dictionary, not a copy, so changes made through it affect all later
            // queries.
            get { return m_measurement; }
        }

        /// <summary>
        /// カウント加算
        /// </summary>
        public void Add(UnitBase _target_unit, int _type, int _value = 1)
        {
            // A fresh UnitInfo is built on every call; the dictionary lookup still finds an
            // existing entry because UnitInfo equality compares id and side, not references.
            UnitInfo     unit_info = new UnitInfo(_target_unit);

            if (m_measurement.ContainsKey(unit_info))
            {   // 既に対象敵の項目が存在する場合
                // 同対象且つ同タイプのカウンター探索
                TypeCounter    type_counter = m_measurement[unit_info].Find(tc => tc.type == _type);
                // If the unit already has a counter of this type with value 3, a call with _value
                // 2 leaves it at 5; with the default _value of 1, each call counts one occurrence.
                if (type_counter != null)
                {
                    type_counter.value += _value;
                }
                else
                {   // 同タイプが登録されていない場合
                    m_measurement[unit_info].Add(new TypeCounter(_type, _value));
                }
            }
            else
            {
                m_measurement.Add(unit_info, new List<TypeCounter>() { new TypeCounter(_type, _value) });
            }
        }

        /// <summary>
        /// Uses the same lookup as Add but accumulates into valueFloat; the int field of the same
        /// counter is untouched, so a type code used with both methods keeps two independent
        /// totals.
        /// </summary>
        public void AddFloat(UnitBase _target_unit, int _type, float _value)
        {
            UnitInfo     unit_info = new UnitInfo(_target_unit);

            if (m_measurement.ContainsKey(unit_info))
            {   // 既に対象敵の項目が存在する場合
                // 同対象且つ同タイプのカウンター探索
                TypeCounter    type_counter = m_measurement[unit_info].Find(tc => tc.type == _type);
                if (type_counter != null)
                {
                    type_counter.valueFloat += _value;
                }
                else
                {   // 同タイプが登録されていない場合
                    // Passing a float selects the TypeCounter constructor that sets valueFloat,
                    // leaving value at 0.
                    m_measurement[unit_info].Add(new TypeCounter(_type, _value));
                }
            }
            else
            {
                m_measurement.Add(unit_info, new List<TypeCounter>() { new TypeCounter(_type, _value) });
            }
        }

        /// <summary>
        /// Keeps the largest value seen for this unit and type instead of a running total: with 4
        /// stored, a call with 3 changes nothing and a call with 6 stores 6. A first call stores
        /// _value as given.
        /// </summary>
        public void SetMax(UnitBase _target_unit, int _type, int _value)
        {
            UnitInfo     unit_info = new UnitInfo(_target_unit);

            if (m_measurement.ContainsKey(unit_info))
            {   // 既に対象敵の項目が存在する場合
                // 同対象且つ同タイプのカウンター探索
                TypeCounter    type_counter = m_measurement[unit_info].Find(tc => tc.type == _type);
                if (type_counter != null)
                {
                    if (type_counter.value < _value)
                    {
                        type_counter.value = _value;
                    }
                }
                else
                {   // 同タイプが登録されていない場合
                    m_measurement[unit_info].Add(new TypeCounter(_type, _value));
                }
            }
            else
            {
                m_measurement.Add(unit_info, new List<TypeCounter>() { new TypeCounter(_type, _value) });
            }
        }

        /// <summary>
        /// 値取得
        /// </summary>
        public int Get(UnitInfo.eUnitType _unit_type, int _unit_id = 0, int _type = 0)
        {
            // Adds up the int value of every counter whose unit is on the given side, whose unit
            // id matches unless _unit_id is 0, and whose type matches unless _type is 0; all other
            // counters add 0. Example: PLAYER 3 holds type 1 = 2 and type 2 = 5, PLAYER 4 holds
            // type 1 = 1, and ENEMY 3 holds type 1 = 7. Then Get(PLAYER, 0, 1) gives 3 and
            // Get(PLAYER, 3) gives 7. An empty dictionary gives 0.
            return m_measurement.Sum(unitCounter => unitCounter.Value.Sum(typeCounter => unitCounter.Key.type == _unit_type &&
                                                                                          (_unit_id == 0 || unitCounter.Key.id == _unit_id) &&
                                                                                          (_type == 0    || typeCounter.type    == _type) ? typeCounter.value : 0));
        }
        /// <summary>
        /// Applies the same filter as Get but sums valueFloat; counters filled only through Add
        /// contribute 0.
        /// </summary>
        public float GetFloat(UnitInfo.eUnitType _unit_type, int _unit_id = 0, int _type = 0)
        {
            return m_measurement.Sum(unitCounter => unitCounter.Value.Sum(typeCounter => unitCounter.Key.type == _unit_type &&
                                                                                          (_unit_id == 0 || unitCounter.Key.id == _unit_id) &&
                                                                                          (_type == 0    || typeCounter.type    == _type) ? typeCounter.valueFloat : 0f));
        }
        /// <summary>
        /// Unlike Get, this takes the largest filtered per-unit sum rather than the total over
        /// units. In the Get example, GetMax(PLAYER, 0, 1) is max(2, 1, 0) = 2, with the ENEMY
        /// entry counting as 0. The Count check matters because Enumerable.Max throws on an empty
        /// sequence; with no entries the result is 0.
        /// </summary>
        public int GetMax(UnitInfo.eUnitType _unit_type, int _unit_id = 0, int _type = 0)
        {
            int max = 0;
            if(0 < m_measurement.Count) {
                max = m_measurement.Max(unitCounter => unitCounter.Value.Sum(typeCounter => unitCounter.Key.type == _unit_type &&
                                                                                          (_unit_id == 0 || unitCounter.Key.id == _unit_id) &&
                                                                                          (_type == 0    || typeCounter.type    == _type) ? typeCounter.value : 0));
            }
            return max;
        }

        /// <summary>
        /// 中断再開用データの設定
        /// </summary>
        /// <param name="_resume_data"></param>
        public void SetResumeParam(ResumeData _resume_data)
        {
            // Replaces everything recorded so far. The two lists are paired by index only up to
            // the shorter length, so extra entries in the longer list are dropped; Dictionary.Add
            // throws if the data holds the same unit twice.
            m_measurement.Clear();
            for (int i = 0; i < _resume_data.unit_info_list.Count && i < _resume_data.type_counter_list.Count; ++i)
            {
                // The inner lists stored here are the ones from the resume data itself, not
                // copies.
                m_measurement.Add(_resume_data.unit_info_list[i], _resume_data.type_counter_list[i]);
            }
        }

        /// <summary>
        /// 中断再開用データの取得
        /// </summary>
        public ResumeData GetResumeParam()
        {
            // Dictionary Keys and Values enumerate in matching order, so index i of both lists
            // describes the same unit, which is the pairing SetResumeParam relies on. The outer
            // lists are new, but each inner List<TypeCounter> is the same object the dictionary
            // keeps using, so later counting also changes a snapshot taken here.
            return new ResumeData()
            {
                unit_info_list    = m_measurement.Keys.ToList(),
                type_counter_list = m_measurement.Values.ToList()
            };
        }

        /// <summary>
        /// カウント集計条件のlogを出力する
        /// </summary>
        void JudgeLog(UnitInfo.eUnitType _org_unit_type, UnitInfo.eUnitType _chk_unit_type,
                      int _org_unit_id, int _chk_unit_id,
                      int _org_type, int _chk_type)
        {
            // Writes each of the three filter conditions used by Get, with its operands and
            // boolean result, as one error-level log entry.
            Debug.LogError("unitCounter.Key.type(" + _org_unit_type + ") == _unit_type(" + _chk_unit_type + ") : " + (_org_unit_type == _chk_unit_type) + "\n" +
                           "(_unit_id(" + _chk_unit_id + ") == 0 || unitCounter.Key.id(" + _org_unit_id + ") == _unit_id(" + _chk_unit_id + ")) : " + (_chk_unit_id == 0 || _org_unit_id == _chk_unit_id) + "\n" +
                           "(_type(" + _chk_type + ") == 0 || typeCounter.Key(" + _org_type + ") == _type(" + _chk_type + ")) : " + (_chk_type == 0 || _org_type == _chk_type));

        }

        /// <summary>
        /// 中断再開用データ
        /// </summary>
        public class ResumeData
        {
            /// <summary>
            /// Paired by index with type_counter_list.
            /// </summary>
            public List<UnitInfo>              unit_info_list;     // key(Dictionary)
            public List<List<TypeCounter>> type_counter_list;  // 内容
        }

        /// <summary>
        /// 計測対象のユニット情報タイプクラス
        /// </summary>
        public class UnitInfo : System.IEquatable<UnitInfo>
        {
            /// <summary>
            /// ユニットタイプの種類
            /// </summary>
            public enum eUnitType
            {
                NONE,
                PLAYER,
                ENEMY,
            };
            public int id;
            public eUnitType type;
            public UnitInfo() {}
            /// <summary>
            /// If the unit is neither a player nor an enemy, type stays NONE and the entry is
            /// matched only by queries for NONE.
            /// </summary>
            public UnitInfo(UnitBase _unit)
            {
                id = _unit.unitId;
                if      (_unit.isPlayer)  type = eUnitType.PLAYER;
                else if (_unit.isEnemy)   type = eUnitType.ENEMY;
            }
            
            /// <summary>
            /// Combines the same two fields that Equals compares, so equal keys hash equally, as
            /// Dictionary requires.
            /// </summary>
            public override int GetHashCode()
            {
                return id.GetHashCode() ^ type.GetHashCode();
            }
            public bool Equals(UnitInfo other)
            {
                return id == other.id && type == other.type;
            }
        }

        /// <summary>
        /// カウントタイプクラス
        /// </summary>
        public class TypeCounter
        {
            public int type;     // カウント項目タイプ
            public int value;    // カウント数
            public float valueFloat;    // カウント数
            public TypeCounter() {}
            /// <summary>
            /// Sets only value; valueFloat stays 0.
            /// </summary>
            public TypeCounter(int _type, int _value)
            {
                type  = _type;
                value = _value;
            }
            public TypeCounter(int _type, float _value )
            {
                type  = _type;
                valueFloat = _value;
            }
        }
    }


    /// <summary>
    /// 敵撃破カウント
    /// </summary>
    public class EnemyKillCount
    {
        // 敵撃破カウント集計条件タイプ
        public enum eType
        {
            /// <summary>
            /// ALL is 0, which Measurement.Get treats as any type, so a query with ALL sums every
            /// recorded kind of kill, including any recorded under ALL itself.
            /// </summary>
            ALL,
            NORMAL,
            ARIAL,
            SKILL,
        };

        Measurement m_measurement = new Measurement();

        /// <summary>
        /// Each read builds a fresh snapshot through GetResumeParam; assigning replaces all counts.
        /// </summary>
        public Measurement.ResumeData resumeData
        {
            get
            {
                return m_measurement.GetResumeParam();
            }
            set
            {
                m_measurement.SetResumeParam(value);
            }
        }

        /// <summary>
        /// プレイヤー、エネミー間の撃破を集計する
        /// </summary>
        /// <param name="_player_unit"></param>
        /// <param name="_enemy_unit"></param>
        /// <param name="_type"></param>
        public void Add(UnitBase _player_unit, UnitBase _enemy_unit, eType _type)
        {
            // The same kill is counted once for the player unit and once for the enemy unit, so
            // GetForPlayer and GetForEnemy each see it from their own side.
            m_measurement.Add(_player_unit, (int)_type);
            m_measurement.Add(_enemy_unit, (int)_type);
        }

        /// <summary>
        /// プレイヤーが記録した集計結果を返す
        /// </summary>
        /// <param name="_player_id">プレイヤーID</param>
        /// <param name="_type">集計条件</param>
        public int GetForPlayer(int _player_id = 0, eType _type = 0)
        {
            // With the defaults, id 0 and type ALL, this is the total kill count over all players.
            return m_measurement.Get(Measurement.UnitInfo.eUnitType.PLAYER, _player_id, (int)_type);
        }

        /// <summary>
        /// エネミーが記録した集計結果を返す
        /// </summary>
        public int GetForEnemy(int _enemy_id = 0, eType _type = 0)
        {
            return m_measurement.Get(Measurement.UnitInfo.eUnitType.ENEMY, _enemy_id, (int)_type);
        }
    }

    /// <summary>
    /// 敵落とし計測クラス
    /// </summary>
    public class EnemyBoundCount
    {
        enum eType
        {
            /// <summary>
            /// Starts at 1 because type 0 in Measurement queries means any type; with 0,
            /// GetBoundTotal would also add the MAX counters.
            /// </summary>
            TOTAL = 1,
            MAX,
        }

        Measurement m_measurement = new Measurement();

        public Measurement.ResumeData resumeData
        {
            get
            {
                return m_measurement.GetResumeParam();
            }
            set
            {
                m_measurement.SetResumeParam(value);
            }
        }

        /// <summary>
        /// Each call counts one occurrence under TOTAL and keeps the largest _bound seen under MAX
        /// for the same unit. Example: calls with bounds 2, 5 and 3 leave TOTAL at 3 and MAX at 5.
        /// </summary>
        public void Add(UnitBase _target_unit, int _bound)
        {
            // 落とし回数加算
            m_measurement.Add(_target_unit, (int)eType.TOTAL);
            // 最大落とし数
            m_measurement.SetMax(_target_unit, (int)eType.MAX, _bound);
        }

        public int GetBoundTotal(int _player_id = 0)
        {
            return m_measurement.Get(Measurement.UnitInfo.eUnitType.PLAYER, _player_id, (int)eType.TOTAL);
        }

        /// <summary>
        /// Returns the highest MAX among players, or one player's MAX when an id is given, not a
        /// sum; the result is 0 when nothing is recorded.
        /// </summary>
        public int GetBoundMax(int _player_id = 0)
        {
            return m_measurement.GetMax(Measurement.UnitInfo.eUnitType.PLAYER, _player_id, (int)eType.MAX);
        }
    }

    /// <summary>
    /// ステータス異常計測クラス
    /// </summary>
    public class OccurStatusChange
    {
        /// <summary>
        /// Two independent measurements, saved and restored together through the nested ResumeData.
        /// </summary>
        Measurement m_target  = new Measurement();
        Measurement m_trigger = new Measurement();

        public ResumeData resumeData
        {
            get
            {
                return new ResumeData()
                {
                    target_resume  = m_target.GetResumeParam(),
                    trigger_resume = m_trigger.GetResumeParam(),
                };
            }
            set
            {
                // The setter reads both fields, so both must be set before assigning.
                m_target.SetResumeParam(value.target_resume);
                m_trigger.SetResumeParam(value.trigger_resume);
            }
        }

        public class ResumeData
        {
            public Measurement.ResumeData target_resume;
            public Measurement.ResumeData trigger_resume;
        }
    }

    /// <summary>
    /// プレイヤー死亡回数計測クラス
    /// </summary>
    public class PlayerDeadCount
    {
        Measurement m_measurement = new Measurement();

        public Measurement.ResumeData resumeData
        {
            get
            {
                return m_measurement.GetResumeParam();
            }
            set
            {
                m_measurement.SetResumeParam(value);
            }
        }

        public void Add(UnitBase _player_unit)
        {
            // Every death is recorded under type 0, and GetDeadCount's default type of 0 (any
            // type) counts them all.
            m_measurement.Add(_player_unit, 0);
        }

        public int GetDeadCount(int _player_id = 0)
        {
            return m_measurement.Get(Measurement.UnitInfo.eUnitType.PLAYER, _player_id);
        }
    }

    /// <summary>
    /// Sums float damage per unit, for players and enemies alike, under type code 0 in the
    /// valueFloat field.
    /// </summary>
    public class TotalDamageCount
    {
        Measurement m_measurement = new Measurement();

        public Measurement.ResumeData resumeData
        {
            get
            {
                return m_measurement.GetResumeParam();
            }
            set
            {
                m_measurement.SetResumeParam(value);
            }
        }

        public void Add(UnitBase _unit, float damage)
        {
            m_measurement.AddFloat(_unit, 0, damage);
        }

        /// <summary>
        /// With _id 0, the result is the total over every unit of the given side.
        /// </summary>
        public float GetTotalDamage(Measurement.UnitInfo.eUnitType _type, int _id = 0)
        {
            return m_measurement.GetFloat(_type, _id);
        }

    }
}
