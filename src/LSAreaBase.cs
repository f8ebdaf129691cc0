/*
 * Base for a special-motion target area in battle. Init ties it to one player unit, sizes and
 * positions it, and works out the sub-effect targets once. GetOverlapUnits is called on demand to
 * pick up to hit_max units whose colliders fall within the area's horizontal span, nearest to the
 * area center first. Subclasses can override Init, Run and GetOverlapUnits.
 */
using UnityEngine;
using System.Collections.Generic;

/*-----------------------------------------------
 * ライオニックストラッグルの範囲指定基底クラス
--------------------------------------------------*/
public class LSAreaBase : GMonoBehaviour
{
    protected UISprite
        m_center_sprite;

    protected UnitManager
        m_unit_manager;

    protected BattleManager
        m_battle_manager;

    protected BattleUI
        m_battle_ui;
    
    protected TelvaTixBase
        m_player_unit;

    protected float
        m_width = 0;

    protected List<UnitBase>
        m_sub_target_units = new List<UnitBase>();

    protected List<UnitBase>
        m_cache_targets = new List<UnitBase>();

    /// <summary>
    /// Units higher than this count as airborne for GROUND_ONLY searches, even when they are not
    /// flying.
    /// </summary>
    private const float
        GROUND_MIN_Y = 150f;//階保持していない

    public List<UnitBase> subTargetUnits
    {
        get
        {
            return m_sub_target_units;
        }
    }

    /// <summary>
    /// Needs objects tagged UnitManager and BattleUI in the scene. The Range sprite is optional,
    /// and SetWidth skips it when it is missing.
    /// </summary>
    public virtual void Init( TelvaTixBase _player_unit )
    {
        m_player_unit = _player_unit;

        m_unit_manager   = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
        m_battle_manager = m_unit_manager.battleManager;
        m_battle_ui      = GameObject.FindGameObjectWithTag("BattleUI").GetComponent<BattleUI>();

        Transform _range = transformex.transform.FindChild( "Transform/Range" );
        if( _range )
        {
            m_center_sprite = _range.GetComponent<UISprite>();
        }  
        
        //イニシャライズが呼ばれる時点で幅広が確定
        float area_width = m_player_unit.specialMotionMgr.GetAreaWidth() ;
        SetWidth( area_width ); 
        
        //X軸はプレイヤーと同じ
        transformex.position = new Vector3( m_player_unit.transformex.position.x, transformex.position.y, transformex.position.z );
        
        m_sub_target_units.Clear();
        // Sub targets are fixed at Init. Units that move or die later are not re-evaluated.
        m_sub_target_units = GetSubTargets( m_player_unit.m_player_data.special_motion_info );
        
        // Only the area-based conditions show the SUB icon and force HP bars. The check does not
        // depend on the unit, so either every sub target is marked or none is.
        m_sub_target_units.ForEach( ( UnitBase unit ) =>
                                    {
            if( IsSubTargetConditionTypeArea() ) //エネミー扱い
            {
                unit.unitSkillTarget.Display( UnitSkillTarget.eIconType.SUB );
                unit.ForceDisplayHpBar( true );
            }
        } );
    }
    
    private List<UnitBase> GetSubTargets( GameClass.SpecialMotionInfo _sm_info )
    {
        List<UnitBase> targets = new List<UnitBase>();
        
        // A sub_alteration_id of 0 means there is no sub effect, so the list is empty.
        if( _sm_info.sub_alteration_id == 0 ) //サブ効果なし
        {
            return targets;
        }
        
        switch( _sm_info.sub_target_condition_type )
        {
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.NONE:
            //敵
            targets.AddRange( m_unit_manager.enemyUnits );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.SELF_ONLY:
            //自分
            targets.Add( m_player_unit );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.SELF_AREA:
            //自分エリア限定
            m_unit_manager.playerUnits.ForEach( ( UnitBase unit ) =>
                                                {
                // The horizontal distance is measured in local X against the caster. The condition
                // param is the maximum distance, and units exactly at that distance are included.
                float range = Mathf.Abs( unit.transformex.localPosition.x - m_player_unit.transformex.localPosition.x );
                if( range <= _sm_info.sub_target_condition_param )
                {
                    targets.Add( unit );
                }
            } );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_SELF_AREA:
            //敵の自分エリア限定
            m_unit_manager.enemyUnits.ForEach( ( UnitBase unit ) =>
                                               {
                float range = Mathf.Abs( unit.transformex.localPosition.x - m_player_unit.transformex.localPosition.x );
                if( range <= _sm_info.sub_target_condition_param )
                {
                    targets.Add( unit );
                }
            } );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.SAME_MAIN:
            //メインと同じスキルの人 バフ、デバフ時に参照する
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.JOB_TYPE:
            //指定したJobTypeに属するプレイヤー
            List<UnitBase> find_unit_list_by_jobtype = m_unit_manager.playerUnits.FindAll( ( UnitBase unit ) =>
                                                                                           {
                // The condition param is compared with the unit's job type as an int.
                return (int)unit.jobType == _sm_info.sub_target_condition_param;
            } );
            
            targets.AddRange( find_unit_list_by_jobtype );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.CATEGORY:
            //指定したCategoryに属するプレイヤー
            List<UnitBase> find_telvatix_unit_list = m_unit_manager.playerUnits.FindAll( ( UnitBase unit ) =>
                                                                                            {
                // Only TelvaTixBase units have a category. Other player units never match.
                return unit is TelvaTixBase
                    ? ( unit as TelvaTixBase ).m_player_data.category == _sm_info.sub_target_condition_param
                        : false;
            } );
            
            targets.AddRange( find_telvatix_unit_list );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_HIGH_LEVEL:
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_SPECIES:
            //mst_enemy.species_1/2 で使用可能のid※ param=0は無効
            if( _sm_info.sub_target_condition_param == 0 )
            {
                break;
            }
            // Param 0 means no species, so it is skipped above. Every enemy is cast to
            // UnitEnemyBase and matches if either of its species equals the param.
            List<UnitBase> find_species_lost = m_unit_manager.enemyUnits.FindAll( ( UnitBase unit ) =>
                                                                                  {
                return ( (UnitEnemyBase)unit ).m_enemy_data.species_1 == (GameClass.BattleEnemyUnit.eSpecies)_sm_info.sub_target_condition_param
                    || ( (UnitEnemyBase)unit ).m_enemy_data.species_2 == (GameClass.BattleEnemyUnit.eSpecies)_sm_info.sub_target_condition_param;
            } );
            targets.AddRange( find_species_lost );
            break;
            
        case GameClass.SpecialMotionInfo.eBuffTargetConditions.SPECIFIC_UNIT:
            //生きている特定のユニット限定
            UnitBase specific_unit = null;
            int unit_id = _sm_info.sub_target_condition_param;
            // If several living units share the unit id, the last one in the list wins. A dead
            // unit never matches.
            for( int i = m_unit_manager.playerUnits.Count, j = 0; j < i; j++ )
            {
                if( m_unit_manager.playerUnits[j] is TelvaTixBase == false )
                {
                    continue;
                }
                TelvaTixBase player_unit = (TelvaTixBase)m_unit_manager.playerUnits[j];
                if( player_unit.m_player_data.unit_id == unit_id && player_unit.IsStateLiving() )
                {
                    specific_unit = player_unit;
                }
            }
            if( specific_unit != null )
            {
                targets.Add( specific_unit );
            }
            break;
        }
        
        return targets;
    }

    /// <summary>
    /// True for the two distance-based conditions, SELF_AREA and ANTI_SELF_AREA.
    /// </summary>
    public bool IsSubTargetConditionTypeArea()
    {
        return m_player_unit.m_player_data.special_motion_info.sub_target_condition_type == GameClass.SpecialMotionInfo.eBuffTargetConditions.SELF_AREA
            || m_player_unit.m_player_data.special_motion_info.sub_target_condition_type == GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_SELF_AREA;
    }

    /// <summary>
    /// インジケーター非表示
    /// </summary>
    public void Hide()
    {
        // Deactivates each direct child. The area object itself stays active.
        foreach( Transform _child in transformex.transform )
        {
            _child.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// ターゲットのサーチ
    /// </summary>
    public virtual void Run()
    {

    }

    /// <summary>
    /// アートの有効範囲内の敵リストの取得
    /// </summary>
    /// <returns></returns>
    public virtual List<UnitBase> GetOverlapUnits()
    {
        // An empty list is returned when the battle is not playable.
        List<UnitBase> overlapUnits = new List<UnitBase>();

        if ( !m_battle_manager.isPlayable ) { return overlapUnits; }   

        GameClass.SpecialMotionInfo smInfo = m_player_unit.m_player_data.special_motion_info;

        // 効果対象が必ず見方・自分の場合、対象数が固定になるのでここで処理する
        if (smInfo.area_type == GameClass.SpecialMotionInfo.eEffectAreaType.MYSELF
                || smInfo.area_type == GameClass.SpecialMotionInfo.eEffectAreaType.OTHER)
        {
            // MYSELF and OTHER always return just the caster, ignoring width and position.
            List<UnitBase> result = new List<UnitBase>();
            result.Add(m_player_unit);
            return result;
        }

        // The span is the area width scaled to world units around the center. At x 10, width 200
        // and lossyScale.x 0.01, it covers 9 to 11.
        float minX = this.transformex.position.x - (m_width / 2) * this.transformex.lossyScale.x;
        float maxX = this.transformex.position.x + (m_width / 2) * this.transformex.lossyScale.x;

         List<UnitBase> targets = null;
        switch (smInfo.area_type)
        {
            case GameClass.SpecialMotionInfo.eEffectAreaType.PLAYER:
                targets = m_unit_manager.playerUnits;
                break;
            case GameClass.SpecialMotionInfo.eEffectAreaType.MOTION:
            case GameClass.SpecialMotionInfo.eEffectAreaType.ENEMY:
                targets = m_unit_manager.enemyUnits;
                break;
        }

        // アートに中心に近い順にターゲットを並び変える
        m_cache_targets.Clear();
        // Sorts a copy so that the unit manager's lists keep their order. Distance uses collider
        // 4's center, so when hit_max is reached the nearest units are kept.
        m_cache_targets.AddRange(targets);
        m_cache_targets.Sort((UnitBase u1, UnitBase u2) =>
        {
            float d1 = Mathf.Abs(transformex.position.x - u1.checkedColliders[4].bounds.center.x);
            float d2 = Mathf.Abs(transformex.position.x - u2.checkedColliders[4].bounds.center.x);

            return d1.CompareTo(d2);
        });

        // hit_max is checked before the filters, so only units that pass every filter count toward
        // it.
        for ( int i = 0; i < m_cache_targets.Count; i++ )
        {
            // 対象数に達してるなら抜ける
            if (overlapUnits.Count >= smInfo.hit_max)
            {
                break;
            }

            // Dead, standby and hidden units are skipped.
            bool bUseyForStandBy = m_cache_targets[i].IsStateLiving() && !m_cache_targets[i].IsStatePlyStandBy() && !m_cache_targets[i].IsHidden(); 
            if ( !bUseyForStandBy )
            {
                continue;
            }

            // コアユニットは除外
            if (m_cache_targets[i].isCoreUnit)
            {
                continue;
            }

            // GROUND_ONLY skips flying units and those above GROUND_MIN_Y. FLY_ONLY keeps flying
            // units only.
            if( smInfo.search_target_type == UnitBase.eFindTargetType.GROUND_ONLY )
            {
                if ( m_cache_targets[i].isFlying 
                    || m_cache_targets[i].height > GROUND_MIN_Y )
                {
                    continue;
                }
            }

            if( smInfo.search_target_type == UnitBase.eFindTargetType.FLY_ONLY )
            {
                if ( !m_cache_targets[i].isFlying )
                {
                    continue;
                }
            }

            // Overlap test on the X axis: collider 1's right edge must reach minX, and collider
            // 0's left edge must not pass maxX.
            if (minX <= m_cache_targets[i].checkedColliders[1].bounds.max.x)
            {
                if (maxX >= m_cache_targets[i].checkedColliders[0].bounds.min.x)
                {
                    // Cannon units are left out even when they overlap.
                    if (!(m_cache_targets[i] is Cannon))
                    {
                        overlapUnits.Add(m_cache_targets[i]);
                    }
                }
            }
        }

        return overlapUnits;
    }

    /// <summary>
    /// エリア横幅セッター
    /// </summary>
    public void SetWidth(float _width)
    {
        // The sprite width is an int, so the value is truncated, for example 120.7 becomes 120.
        // m_width keeps the exact value for GetOverlapUnits.
        m_width = _width;
        if( m_center_sprite != null )
        {
            m_center_sprite.width = (int)m_width;
        }
    }
}
