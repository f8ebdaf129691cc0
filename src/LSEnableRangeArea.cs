/*
 * Picks the units a special move can reach. A move aimed at the caster alone gets a list holding
 * just the caster. Any other move widens the area by the move's own width, tests each candidate's
 * collider span against that horizontal strip, and keeps units until the move's hit cap is
 * reached. GetOverlapUnits reads m_player_unit, m_unit_manager, m_width and m_cache_targets, which
 * belong to the base class, so those must be set up before it is called.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class LSEnableRangeArea : LSAreaBase
{
	public override List<UnitBase> GetOverlapUnits()
	{
		GameClass.SpecialMotionInfo skill_info = m_player_unit.m_player_data.special_motion_info;

		// 範囲が自分自身を指定している
		if (skill_info.area_type == SpecialMotionInfo.eEffectAreaType.MYSELF
			|| skill_info.area_type == SpecialMotionInfo.eEffectAreaType.OTHER)
		{
			List<UnitBase> list = new List<UnitBase>();
			list.Add(m_player_unit);
			return list;
		}
		
		
		float attackWidth = m_player_unit.specialMotionMgr.GetAreaWidth();
		
		// The half width is half the sum of both widths, times the area's world x scale. For
		// example, widths 200 and 100 at scale 1 give 150 on each side of the centre.
		float halfWidth		= (this.m_width + attackWidth) * 0.5F * transformex.lossyScale.x;

		float leftPos  =  transformex.position.x - halfWidth;
		float rightPos =  transformex.position.x + halfWidth;
	
		List<UnitBase> targets = null;
		
		// エリアの対象ユニットリストを取得
		switch (skill_info.area_type)
		{
			case SpecialMotionInfo.eEffectAreaType.PLAYER:
				targets = m_unit_manager.playerUnits;
				break;

			case SpecialMotionInfo.eEffectAreaType.MOTION:
			case SpecialMotionInfo.eEffectAreaType.ENEMY:
				targets = m_unit_manager.enemyUnits;
				break;
		}

		// 操作する用にリストをコピー
		m_cache_targets.Clear();
		m_cache_targets.AddRange(targets);

		// 表示可能なリストを作成
		List<UnitBase> tList = new List<UnitBase>();
		// 重なっている判定 //
		for( int i=0; i<m_cache_targets.Count; i++)
		{
			// 上限を超えた //
			if( tList.Count >= skill_info.hit_max){ break; }
			
			// NP演出に参加できない //
			bool isDrawList =
				(m_cache_targets [i].IsStateLiving() && 
				 !m_cache_targets [i].IsStatePlyStandBy() &&
				 !m_cache_targets [i].IsHidden()
				);
			if( !isDrawList ){ continue; }

			// プレイヤー城は参加しない //
			if(m_cache_targets [i].isCoreUnit){ continue; }
			
			// 地上ユニット専用 //
			if( skill_info.search_target_type == UnitBase.eFindTargetType.GROUND_ONLY && 
			    m_cache_targets[i].isFlying)
			{ continue; }
			
			// 飛行ユニット専用 //
			if( skill_info.search_target_type == UnitBase.eFindTargetType.FLY_ONLY && 
			    !m_cache_targets[i].isFlying)
			{ continue; }
			
			// 範囲内に居る場合は当たり判定を行う //
			if( leftPos <= m_cache_targets [i].checkedColliders[1].bounds.max.x && 
			    rightPos >= m_cache_targets [i].checkedColliders[0].bounds.min.x){
				
				// The overlap test passes when the strip's left edge is at or left of collider 1's
				// right side and its right edge is at or right of collider 0's left side. Cannon
				// units can pass this test and are still left out.
				if( !(m_cache_targets [i] is Cannon) ) {
					tList.Add (m_cache_targets [i]);
				}
			}
		}
	
		return tList;
	}
}
