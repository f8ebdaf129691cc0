/*
 * Builds a unit's action components from data, picks one when an attack motion starts, and routes
 * execution, damage and trigger counters to it. EnterMotion sets the current index, ExecMotion and
 * Run act on that action, and ExitMotion clears it. Between ExitMotion and the next EnterMotion,
 * ExecMotion and Run do nothing. Gauge, HP and down updates go to every action, and each action
 * filters them by its own trigger type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

//////////////////////////////////////////////////////////////////////////////////////////////////
///
/// CommonActionBase / CommonActionProjectile をまとめた感じ
///
//////////////////////////////////////////////////////////////////////////////////////////////////

public class CommonActionManager
{
	UnitBase m_unit;
	public List<CommonActionBase> m_common_actions = null;
	/// <summary>
	/// -1 means no action is selected; EnterMotion sets it and ExitMotion clears it.
	/// </summary>
	public int m_action_index = -1;
	private int attack_count;
	/// <summary>
	/// Last name returned by GetAnimationNameByStateCur. It is returned again when there is no
	/// valid current action.
	/// </summary>
	private string m_anim_name = "Btl_Atk";

	/// <summary>
	/// A null or empty data array returns at once, keeping any earlier list and unit. Component ids
	/// not in the switch create nothing and are skipped.
	/// </summary>
	public void Init( UnitBase _unit, GameClass.CommonAction[] _ca_infos )
	{
		if (_ca_infos == null) return ;
		if (_ca_infos.Length <= 0) return ;

		m_unit = _unit;

		if (m_common_actions == null) m_common_actions = new List<CommonActionBase>();
		else m_common_actions.Clear();
		m_action_index = -1;

		Array.ForEach(_ca_infos,
		              (GameClass.CommonAction ea_info) =>
		              {
						  CommonActionBase action = null;
						  switch (ea_info.component_id)
						  {
						  case GameClass.CommonAction.eComponentId.ENEMY_COLLISIONS_ATTACK:
							  action = m_unit.gameObject.AddComponent<CommonActionBase>();
							  break;
						  case GameClass.CommonAction.eComponentId.ENEMY_THROW_ATTACK:
							  action = m_unit.gameObject.AddComponent<EnemyActionThrow>();
							  break;
						  case GameClass.CommonAction.eComponentId.ENEMY_SUICIDE:
							  action = m_unit.gameObject.AddComponent<EnemyActionSuicide>();
							  break;
						  case GameClass.CommonAction.eComponentId.BEAST_COLLISIONS_ATTACK:
							  action = m_unit.gameObject.AddComponent<CommonActionBase>();
							  break;
						  case GameClass.CommonAction.eComponentId.BEAST_THROW_ATTACK:
							  action = m_unit.gameObject.AddComponent<CommonActionBase>();
							  break;
						  }

						  if(action != null)
						  {
							  action.Init(m_unit, ea_info);
							  m_common_actions.Add(action);
						  }
		              }
		             );

		// Non-boss actions are sorted by trigger type value, highest first, so EnterMotion checks
		// those trigger kinds before lower ones. Bosses keep the data order.
		if(!_unit.isBoss)
		{
			m_common_actions.Sort((a, b) => (int)b.action.trigger_type - (int)a.action.trigger_type);
		}
	}

	/// <summary>
	/// Assumes Init has already created the list.
	/// </summary>
	public void Add( CommonActionBase _action )
	{
		m_common_actions.Add(_action);
	}

	public void SyncAttackInfo()
	{
		if ( m_common_actions == null ) return ;
		foreach (CommonActionBase e in m_common_actions)
		{
			e.SyncAttackInfo();
		}
	}

	/// <summary>
	/// Falls back to index 0 when nothing is ready. The scan stops at the first ready action, so
	/// only that action's gauge or one-time trigger is consumed.
	/// </summary>
	public void EnterMotion()
	{
		m_action_index = 0;
		for (int i = 0; m_common_actions != null && i < m_common_actions.Count; ++i) 
		{
			if (m_common_actions[i].IsReady())
			{
				m_action_index = i;
				break;
			}
		}
	}

	public void ExitMotion()
	{
		m_action_index = -1;
	}

	public void ExecMotion( UnitBase _unit, int _atk_collisions_index )
	{
		if ( m_common_actions == null ) return ;
		if (m_action_index < 0 || m_common_actions.Count <= m_action_index) return ;
		m_common_actions[m_action_index].Exec(_unit, _atk_collisions_index);
	}

	public List<UnitBase> Run()
	{
		if ( m_common_actions == null ) return null;
		if (m_action_index < 0 || m_common_actions.Count <= m_action_index) return null;
		return m_common_actions[m_action_index].Run();
	}
	
	/// <summary>
	/// Skipped entirely while a gauge-triggered action is current, so the gauge does not build
	/// during a gauge attack. Otherwise every action receives it, and non-gauge actions ignore it.
	/// </summary>
	public void AddGauge( float _gauge )
	{
		if ( m_common_actions == null ) return ;
		if (0 <= m_action_index && m_action_index < m_common_actions.Count && m_common_actions[m_action_index].action.trigger_type == GameClass.CommonAction.eTrigger.GAUGE) return ;


		m_common_actions.ForEach( (CommonActionBase action) => 
		                         {
			action.AddGauge(_gauge);
		}
		                        );

	}
	
	public void SetHp( float _hp )
	{
		if ( m_common_actions == null ) return ;
		m_common_actions.ForEach( (CommonActionBase action) => 
		                         {
										action.SetHp(_hp);
										}
		                        );
	}
	
	public void AddDownCount()
	{
		if ( m_common_actions == null ) return ;
		m_common_actions.ForEach( (CommonActionBase action) => 
		                         {
										action.AddDownCount();
										}
		                        );
	}

	/// <summary>
	/// anime_index 0 maps to Btl_Atk and any other value to a two-digit special name, so 3 gives
	/// Btl_Sp03. If layer 0 of the unit's animator has no such state, Btl_Atk is used. The check
	/// uses the unit from Init, not _unit.
	/// </summary>
	public string GetAnimationNameByStateCur(UnitBase _unit)
	{
		int index = m_action_index;
		if (m_common_actions == null)
		{
			Debug.LogWarning("m_common_actions null.");
			return m_anim_name;
		}
		if (index < 0 || m_common_actions.Count <= index) 
		{
			Debug.LogWarning("m_action_index out of range. index = " + index + "/" + m_common_actions.Count );
			return m_anim_name;
		}
		int anime_index = (m_common_actions[index] as CommonActionBase).action.anime_index;

		switch (anime_index)
		{
		case 0:
			m_anim_name = "Btl_Atk";
			break;
		default:
			m_anim_name = string.Format("Btl_Sp{0:D2}", anime_index);
			break;
		}
		if (!m_unit.unitAnimation.HasState(0, Animator.StringToHash(m_anim_name)))
		{
			Debug.LogWarning("Do not found " + m_anim_name);
			m_anim_name = "Btl_Atk";
		}
		return m_anim_name;
		
	}

	/// <summary>
	/// Returns null when no action is selected or the index is out of range.
	/// </summary>
	public CommonActionBase GetCurrentAction()
	{
		if (m_common_actions == null || m_action_index < 0 || m_action_index >= m_common_actions.Count)
		{
			return null;
		}
		return m_common_actions[m_action_index];
	}
}
