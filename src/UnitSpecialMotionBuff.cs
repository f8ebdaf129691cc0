/*
 * Applies a special motion's status alterations. A main instance applies the main alteration to
 * its own targets. A sub instance picks targets by the sub condition type and applies the sub
 * alteration. Sub effects are triggered from three places: OnEventAttack, which fires at once or
 * after a one-second delay that also waits out battle pauses, and OnEventSubPreAttack and
 * OnEventSubPostAttack, which split subs by area type and timing. Every alteration rolls against
 * its rate, and a rate of 0 always applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameClass;

public class UnitSpecialMotionBuff : UnitSpecialMotionBase
{
	/// <summary>
	/// Seconds that _delaySub waits before applying a sub effect that is not exempted in
	/// OnEventAttack.
	/// </summary>
	private const float DOUBLE_BUFF_DELAY = 1f;

	private bool m_is_sub;
	public bool isSub
	{
		set{ m_is_sub = value; }
	}

	private enum SUB_TIMING
	{
		PRE,
		POST,
	}

	public override void OnEventAttack()
	{
		if (!m_is_sub)
		{
			OnEventAttackForMain();
		}
		else if (m_sm_info.component_id == 0)
		{
			// Only component 0 of a sub motion gets here. The main and sub alteration kinds decide
			// whether the sub fires now or after DOUBLE_BUFF_DELAY.
			bool is_main_buff = StaticTextLoader.AlterationSettings.IsBuff(m_sm_info.main_alteration_id);
			bool is_main_status_change = StaticTextLoader.AlterationSettings.IsStateChange(m_sm_info.main_alteration_id);
			bool is_sub_buff = StaticTextLoader.AlterationSettings.IsBuff(m_sm_info.sub_alteration_id);
			bool is_sub_status_change = StaticTextLoader.AlterationSettings.IsStateChange(m_sm_info.sub_alteration_id);
			bool is_sub_conversion_or_drop = StaticTextLoader.AlterationSettings.IsEnergyConvertOrEnergyDrop(m_sm_info.sub_alteration_id);

			if( ( is_main_buff && is_sub_status_change )
				|| ( is_main_status_change && is_sub_buff )
				|| is_sub_conversion_or_drop)
			{
				// Buff and Status Change is no delay!
				OnEventAttackForSub();
			}
			else
			{
				// Other pairs wait, so, for example, a main buff followed by a sub buff fires one
				// second apart.
				StartCoroutine(_delaySub(DOUBLE_BUFF_DELAY));
			}
		}
	}
	
	IEnumerator _delaySub(float delay)
	{
		yield return new WaitForSeconds(delay);
		// After the fixed delay, this polls every frame until no pause applies. Skill pauses count
		// only while the battle state is BATTLE.
		while(battleManager.isPaused ||
		      battleManager.pauseShipAiming ||
		      battleManager.pauseScenario ||
		      (battleManager.state == BattleManager.eState.BATTLE && (battleManager.pauseActvSkill || battleManager.pauseEnemySkill)))
		{
			yield return null;
		}
		OnEventAttackForSub();
	}
	
	/// <summary>
	/// Returns true when the asked timing matches the sub condition. The four listed conditions run
	/// at POST and every other condition runs at PRE.
	/// </summary>
	private bool GetSubTiming(SUB_TIMING _timing)
	{
		switch(m_sm_info.sub_target_condition_type)
		{
		// ANTI_SELF_AREA, SAME_MAIN はメイン効果の結果を使うので、メインの効果を反映した後に発動
		case SpecialMotionInfo.eBuffTargetConditions.ANTI_SELF_AREA:
		case SpecialMotionInfo.eBuffTargetConditions.SAME_MAIN:
		case SpecialMotionInfo.eBuffTargetConditions.ANTI_HIGH_LEVEL:
		case SpecialMotionInfo.eBuffTargetConditions.ANTI_SPECIES:
			return (_timing == SUB_TIMING.POST) ;
		default:
			return (_timing == SUB_TIMING.PRE) ;
		}
	}

	public void OnEventSubPreAttack()
	{
		// Fires for every sub except single-area subs whose condition runs at POST.
		// OnEventSubPostAttack handles exactly those, so each sub fires from only one of the two.
		if (m_is_sub && !(m_sm_info.area_type == SpecialMotionInfo.eEffectAreaType.SINGLE && GetSubTiming(SUB_TIMING.POST)))
		{
			OnEventAttackForSub();
		}
	}
	public void OnEventSubPostAttack()
	{
		if (m_is_sub && m_sm_info.area_type == SpecialMotionInfo.eEffectAreaType.SINGLE && GetSubTiming(SUB_TIMING.POST))
		{
			OnEventAttackForSub();
		}
	}

	private void OnEventAttackForMain()
	{
		// An id of zero or less means there is no main alteration.
		if (m_sm_info.main_alteration_id <= 0) return;
		foreach (var target in m_targets)
		{
			// The float Random.Range includes both ends, so a rate of 30 applies when the roll is
			// at most 30. Each target rolls on its own.
			if (m_sm_info.main_alteration_rate == 0 ||
				UnityEngine.Random.Range(0f, 100f) <= m_sm_info.main_alteration_rate)
			{
				target.alterationController.Apply(m_sm_info.main_alteration_id, m_player, null, m_sm_info.main_alteration_value, m_sm_info.main_alteration_duration, m_sm_info.damage_coef);
			}
		}
	}

	private void OnEventAttackForSub()
	{
		// An id of zero or less means there is no sub alteration.
		if (m_sm_info.sub_alteration_id <= 0) return;

		List<UnitBase> target_units = new List<UnitBase>();

		// 対象選定条件設定
		switch(m_sm_info.sub_target_condition_type)
		{
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.NONE:
			target_units.AddRange(m_targets);
			break;
			
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.CATEGORY:
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_SPECIES:
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.SPECIFIC_UNIT:
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.JOB_TYPE:
			// メイン効果がある場合はメインの対象に対してのみ裏を効果をかける.
			List<UnitBase> main_targets = m_player.specialMotionMgr.GetMainTargets();
			// Keeps only those of this motion's targets that are also main targets, in m_targets
			// order. A null main list leaves no targets.
			if (main_targets != null)
			{
				for(int k=0; k < m_targets.Count; k++)
				{
					if(main_targets.Contains(m_targets[k]))
					{
						target_units.Add(m_targets[k]);
					}
				}
			}
			break;

		case GameClass.SpecialMotionInfo.eBuffTargetConditions.SELF_ONLY:
			// 自身だけ
			target_units.Add(m_player);
			break;
			
		case GameClass.SpecialMotionInfo.eBuffTargetConditions.SELF_AREA:
			// 指定エリア範囲内の味方を調べる
			List<UnitBase> own_units = unitManager.playerUnits;
			// The reach on each side of the player image's x, converted to world units by this
			// object's x scale.
			float area_width = (float) m_player.specialMotionMgr.GetAreaWidth() * transform.lossyScale.x;

			int added_unit_num = 0; // 実際にターゲットユニットに加えた数を格納
			foreach (var unit in own_units)
			{
				if (unit.isCoreUnit) continue;

				// 0番目はunitImage内のCollider、1番目はUnit直下のCollider
				if( (m_player.unitImage.position.x + area_width) < unit.checkedColliders[0].bounds.min.x) continue;
				if( (m_player.unitImage.position.x - area_width) > unit.checkedColliders[1].bounds.max.x) continue;
				
				target_units.Add(unit);
				
				added_unit_num++;
				// A positive condition param caps the count in list order, so param 2 stops after
				// the first two matching units. Zero or less means no cap.
				if (m_sm_info.sub_target_condition_param > 0 && added_unit_num >= m_sm_info.sub_target_condition_param)
				{
					break;
				}
			}
			break;

		case GameClass.SpecialMotionInfo.eBuffTargetConditions.ANTI_SELF_AREA:
			// 指定エリア範囲内で敵の数を調べる
			List<UnitBase> enemy_units = unitManager.enemyUnits;
			// Same area test as SELF_AREA, applied to enemy units.
			float area_width_2 = (float) m_player.specialMotionMgr.GetAreaWidth() * transform.lossyScale.x;

			int added_unit_num_2 = 0; // 実際にターゲットユニットに加えた数を格納
			foreach (var unit in enemy_units)
			{
				if (unit.isCoreUnit) continue;

				// 0番目はunitImage内のCollider、1番目はUnit直下のCollider
				if ((m_player.unitImage.position.x + area_width_2) < unit.checkedColliders[0].bounds.min.x) continue;
				if ((m_player.unitImage.position.x - area_width_2) > unit.checkedColliders[1].bounds.max.x) continue;

				target_units.Add(unit);
				
				added_unit_num_2++;
				if (m_sm_info.sub_target_condition_param > 0 && added_unit_num_2 >= m_sm_info.sub_target_condition_param)
				{
					break;
				}
			}
			break;
			
		case SpecialMotionInfo.eBuffTargetConditions.SAME_MAIN:
			// メイン効果
			List<UnitBase> main_targets_2 = m_player.specialMotionMgr.GetMainTargets();
			if (main_targets_2 != null)
			{
				// Adds every main target, as returned by a second GetMainTargets call.
				target_units.AddRange( m_player.specialMotionMgr.GetMainTargets() );
			}
			break;
		
		case  SpecialMotionInfo.eBuffTargetConditions.ANTI_HIGH_LEVEL:

			int highest_level = -1;
			List<UnitBase> targets = new List<UnitBase>();
			List<UnitBase> main_targets_3 = m_player.specialMotionMgr.GetMainTargets();

			if (main_targets_3 != null)
			{
				// 最も高レベルのものを選択
				for (int i=0; i<main_targets_3.Count; i++)
				{
					// Each main target is cast to UnitEnemyBase. Every unit tied at the highest
					// level is kept, so levels 5, 7, 7 yield both level-7 units.
					int current_lvl = (main_targets_3[i] as UnitEnemyBase).m_enemy_data.level;
					if (current_lvl > highest_level)
					{
						highest_level = current_lvl;
						targets.Clear();
						targets.Add(main_targets_3[i]);
						
					}
					else if (current_lvl == highest_level)
					{
						targets.Add(main_targets_3[i]);
					}
					
				}
				
				target_units.AddRange(targets);
			}

			break;
			
		}
		
		// 対象全てにかける
		foreach (var target in target_units)
		{
			// The same roll as the main path, made for each target.
			if (m_sm_info.sub_alteration_rate == 0 ||
				UnityEngine.Random.Range(0f, 100f) <= m_sm_info.sub_alteration_rate)
			{
				target.alterationController.Apply(m_sm_info.sub_alteration_id, m_player, null, m_sm_info.sub_alteration_value, m_sm_info.sub_alteration_duration, m_sm_info.damage_coef);
			}
		}
	}
}
