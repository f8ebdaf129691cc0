/*
 * Base attack action attached to a unit. Init binds it to a unit and its action data, and
 * SyncAttackInfo turns the unit's current collision index into an AttackInfo. Exec resyncs and
 * turns the unit toward its target, and Run applies the info through the unit's AttackProc.
 * Trigger counters fed by AddGauge, SetHp and AddDownCount decide in IsReady when the action may
 * be chosen.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommonActionBase : BattleBehaviour
{
	protected UnitBase m_unit;
	protected GameClass.CommonAction m_action;

	protected float m_gauge = 0f;
	protected float m_hp_rate = 100f;
	protected bool  m_hp_rate_trigger = false;
	protected int   m_down_count = 0;
	protected bool  m_down_count_trigger = false;
	protected AttackInfo m_attack_info;
	public string m_shell_name = string.Empty;

	public GameClass.CommonAction action { get { return m_action;} }
	public AttackInfo attackInfo { get { return m_attack_info; } }
	
	/// <summary>
	/// Resets all trigger counters. Collisions whose element value is zero or below take the unit's
	/// element type; with no collisions the method stops after the resets.
	/// </summary>
	public virtual void Init(UnitBase _unit, GameClass.CommonAction _action)
	{
		m_unit = _unit;
		m_action = _action;
		m_gauge = 0f;
		m_hp_rate = 100f;
		m_down_count = 0;
		m_hp_rate_trigger = false;
		m_down_count_trigger = false;
		if (_action.collisions == null) return ;
		for (int i = 0, max_i = m_action.collisions.Length; i < max_i; ++i)
		{
			if ((int)m_action.collisions[i].atk_element <= 0 )
			{
				m_action.collisions[i].atk_element = m_unit.elementType;
			}
		}
	}
	
	/// <summary>
	/// With no collisions, the previous info is kept. Otherwise the info is cleared and rebuilt
	/// only for a valid unit collision index, clamped into range: index 5 with three collisions
	/// uses index 2.
	/// </summary>
	public virtual void SyncAttackInfo()
	{
		if (m_action.collisions == null) return ;

		m_attack_info = null;
		if(m_unit.atkCollisionIndex != OKUtility.INVALID_VALUE)
		{
			List<GameClass.UnitAttackCollision> collisions = new List<GameClass.UnitAttackCollision>(m_action.collisions);
			if(collisions != null && collisions.Count > 0)
			{
				int index = Mathf.Clamp(m_unit.atkCollisionIndex, 0, collisions.Count-1);
				m_attack_info = new AttackInfo(collisions, index, m_unit.isNoneAtkEffect, null);
			}
		}
	}
	
	/// <summary>
	/// Skips the facing update for UnitScriptedBase units and when there is no main target. The
	/// unit faces left when its image lies to the right of the target's.
	/// </summary>
	public virtual void Exec(UnitBase _unit, int _atk_collisions_index)
	{
		SyncAttackInfo();
		if (_unit)
		{
			UnitBase target_unit = _unit.GetMainTarget();
			if( target_unit != null && (_unit as UnitScriptedBase) == null)
			{
				UnitBase.eMoveDirection direction = (_unit.unitImage.position.x > target_unit.unitImage.position.x) ? UnitBase.eMoveDirection.LEFT : UnitBase.eMoveDirection.RIGHT;
				if (_unit.moveDirection != direction)
				{
					_unit.SetDirection(direction, false);
				}
			}
		}
	}
	
	public virtual List<UnitBase> Run()
	{
		if ( m_attack_info == null) return null;
		return m_unit.AttackProc(m_attack_info);
	}
	
	/// <summary>
	/// Checking readiness consumes it: a gauge trigger resets the gauge to 0 when it fires, and HP
	/// and DOWN triggers fire only once. For example, an HP trigger of 50 fires the first time the
	/// rate is 50 or less. Other trigger types, including NONE, are never ready.
	/// </summary>
	public bool IsReady()
	{
		switch (m_action.trigger_type)
		{
		case GameClass.CommonAction.eTrigger.NORMAL_ATK:
			return true;
		case GameClass.CommonAction.eTrigger.GAUGE:
			if (m_gauge >= m_action.trigger_value)
			{
				m_gauge = 0f;
				return true;
			}
			break;
		case GameClass.CommonAction.eTrigger.HP:
			if (!m_hp_rate_trigger && m_hp_rate <= m_action.trigger_value)
			{
				m_hp_rate_trigger = true;
				return true;
			}
			break;
		case GameClass.CommonAction.eTrigger.DOWN:
			if (!m_down_count_trigger && m_down_count >= m_action.trigger_value)
			{
				m_down_count_trigger = true;
				return true;
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// Shown only when the action has dialogue text. The cut-in prefab is loaded from its bundle,
	/// placed at a fixed offset above this object and given the text.
	/// </summary>
	public void StartBossCutinEffect()
	{
		if(m_action.serif == null || m_action.serif.Length <= 0){ return; }
		if(!ResourceManager.IsOpenAB("Eff/Eff_Btl_Skl_CutIn/SMCutin/Prefab"))
		{
			ResourceManager.OpenAB("Eff/Eff_Btl_Skl_CutIn/SMCutin/Prefab");
		}

		GameObject cutin_obj = ResourceManager.LoadToAB<GameObject>("Eff/Eff_Btl_Skl_CutIn/SMCutin/Prefab", "BossCutin", true);
		cutin_obj.transform.parent = transform;
		cutin_obj.transform.localPosition = new Vector3(0f, 650f, -10f);
		cutin_obj.transform.localScale = Vector3.one;
		cutin_obj.transform.localEulerAngles = Vector3.zero;
		cutin_obj.GetComponentInChildren<TextMesh>().text = m_action.serif;
	}
	
	/// <summary>
	/// Each counter moves only for its matching trigger type, so the manager can broadcast to every
	/// action.
	/// </summary>
	public void AddGauge( float _gauge )
	{
		if (action.trigger_type != GameClass.CommonAction.eTrigger.GAUGE) return ;

		m_gauge += _gauge;
	}
	
	public void SetHp( float _hp_rate )
	{
		if (action.trigger_type != GameClass.CommonAction.eTrigger.HP) return ;

		m_hp_rate = _hp_rate;
	}
	
	public void AddDownCount()
	{
		if (action.trigger_type != GameClass.CommonAction.eTrigger.DOWN) return ;
		
		m_down_count++;
	}
}
