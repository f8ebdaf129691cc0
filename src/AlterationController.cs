/*
 * Tracks the timed status alterations on one unit and folds their continuous effects into per-type
 * values that the unit's getters read. Apply looks up a definition by id, checks resistances and
 * the same-id or group rules, adds it to the list, runs its START timing and effects, and
 * recomputes the arts flag. Run must be called each tick: it resets the merged values, ticks every
 * alteration from the back of the list, fires ATTACK timing if Attack was called since the last
 * tick, removes finished ones after their END timing, and merges the rest through the rule table.
 * One-off effects such as damage, recovery and energy changes go through ExecuteInstantAction.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class AlterationController
{
	/// <summary>
	/// How a new continuous value combines with the value already merged this tick for the same
	/// type; the switch in Run applies it.
	/// </summary>
	public enum OVERWRITE_RULE
	{
		ALWAYS,
		LOWER,
		HIGHER,
		ADDITIVE,
		MULTIPLICATIVE,
	};

	public enum DAMAGE_VALUE_TYPE
	{
		HP_MAX_PERCENTAGE,
		ATTACKER_ATTACK_PERCENTAGE,
		FIXED_DAMAGE,
	};

	public enum RECOVER_VALUE_TYPE
	{
		LATEST_DAMAGE_PERCENTAGE,
	};

	/// <summary>
	/// Indexes into an action's parameters array; each group starts again at zero, so a constant
	/// only has meaning for its own action type.
	/// </summary>
	public const int PARAMETER_DAMAGE_VALUE		= 0;
	public const int PARAMETER_DAMAGE_TYPE		= 1;
	public const int PARAMETER_DAMAGE_UI_SCALE	= 2;
	public const int PARAMETER_RECOVER_VALUE	= 0;
	public const int PARAMETER_RECOVER_TYPE		= 1;
	public const int PARAMETER_MISS_BASE_RATE	= 0;
	public const int PARAMETER_MISS_RANGE_RATE	= 1;
	public const int PARAMETER_CLEAR_ALTERATION_ID = 0;

	private UnitBase m_unit;
	/// <summary>
	/// HP damage from the last Apply call that carried damage info; LATEST_DAMAGE_PERCENTAGE
	/// recovery scales from it.
	/// </summary>
	private float m_latest_damage;
	private List<Alteration> m_alterations = new List<Alteration>();
	/// <summary>
	/// Merged continuous values indexed by alteration type, rebuilt on every Run; the getters at
	/// the end of the class read fixed slots of it.
	/// </summary>
	private float[] m_actions = new float[28];
	/// <summary>
	/// Highest weakness value per element index, rebuilt on every Run from WEAKNESS actions.
	/// </summary>
	private float[] m_weaknesses = new float[7];
	/// <summary>
	/// Combine rule per alteration type; slots not set in InitRules keep the default ALWAYS, the
	/// enum's first member.
	/// </summary>
	private OVERWRITE_RULE[] m_rules = new OVERWRITE_RULE[28];
	/// <summary>
	/// Set by Attack and cleared at the end of the next Run, during which every alteration still in
	/// the list gets its ATTACK timing.
	/// </summary>
	private bool m_attack_trigger;
	/// <summary>
	/// Recomputed by UpdateUseArtsFlag whenever alterations are added or removed.
	/// </summary>
	private bool m_can_use_arts = true;


	public AlterationController( UnitBase _parent )
	{
		m_unit = _parent;

		InitRules();
	}

	public bool canUseArts
	{
		get { return m_can_use_arts; }
	}


	/// <summary>
	/// Fills the rule table once at construction, before any Run can merge values.
	/// </summary>
	private void InitRules()
	{
		m_rules[1]			= OVERWRITE_RULE.LOWER;
		m_rules[(int)Alteration.ALTERATION_TYPE.ARTS_BLOCK]		= OVERWRITE_RULE.ALWAYS;
		m_rules[4]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[5]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[19]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[20]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[7]			= OVERWRITE_RULE.ALWAYS;
		m_rules[12]= OVERWRITE_RULE.ALWAYS;
		m_rules[(int)Alteration.ALTERATION_TYPE.MISS]			= OVERWRITE_RULE.HIGHER;
		m_rules[(int)Alteration.ALTERATION_TYPE.DOWN_DAMAGE]			= OVERWRITE_RULE.HIGHER;
		m_rules[(int)Alteration.ALTERATION_TYPE.ATTACK_RATE]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_RATE]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[(int)Alteration.ALTERATION_TYPE.DEFENSE_RATE]	= OVERWRITE_RULE.ADDITIVE;
		m_rules[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_CUT] = OVERWRITE_RULE.LOWER;
		m_rules[(int)Alteration.ALTERATION_TYPE.PHYSIC_ATTACK_CUT] = OVERWRITE_RULE.LOWER;
		m_rules[(int)Alteration.ALTERATION_TYPE.CRITICAL_RATE] = OVERWRITE_RULE.ADDITIVE;
	}

	/// <summary>
	/// Returns the listed slots to neutral values before Run accumulates them again; weaknesses all
	/// go back to zero.
	/// </summary>
	public void Reset()
	{
		m_actions[1]             = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.ARTS_BLOCK]         = 0;
		m_actions[4]       = 0;
		m_actions[5]     = 0;
		m_actions[19]     = 0;
		m_actions[20]= 0;
		m_actions[7]               = 0;
		m_actions[12]				  = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.MISS]               = 0;
		// DOWN_DAMAGE starts at 100 so downDamageRate reads 1.0 with nothing active; since its
		// rule is HIGHER, an active 50 doesn't replace it while 150 does.
		m_actions[(int)Alteration.ALTERATION_TYPE.DOWN_DAMAGE] = 100.0f;
		m_actions[(int)Alteration.ALTERATION_TYPE.ATTACK_RATE]        = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_RATE]        = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.DEFENSE_RATE]       = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_CUT] = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.PHYSIC_ATTACK_CUT] = 0;
		m_actions[(int)Alteration.ALTERATION_TYPE.CRITICAL_RATE] = 0;

		for( int i = 0; i < 7; i++ )
		{
			m_weaknesses[i] = 0;
		}
	}

	public void Run()
	{
		Reset();
		// Walks backwards so RemoveAt on a finished entry doesn't shift the entries still to
		// visit.
		for( int i=m_alterations.Count-1; i>=0; i-- )
		{
			m_alterations[i].Run();
			if( m_attack_trigger )
			{
				m_alterations[i].Execute( Alteration.ALTERATION_TIMING_TYPE.ATTACK );
			}
			if( m_alterations[i].IsFinished() )
			{
				// The entry leaves the list before its END timing runs, and the arts flag is
				// recomputed afterwards.
				Alteration alt = m_alterations[i];
				m_alterations.RemoveAt( i );
				alt.Execute( Alteration.ALTERATION_TIMING_TYPE.END );
				alt = null;
				UpdateUseArtsFlag();
			}
			else
			{
				float old_value = 0.0f;
				float new_value = 0.0f;
				for( int j=0; j<m_alterations[i].actions.Length; j++ )
				{
					if( m_alterations[i].actions[j].execution == Alteration.ALTERATION_EXECUTION_TYPE.CONTINUOUS )
					{
						// Value merged so far this tick for this type, starting from Reset's
						// neutral value.
						old_value = m_actions[(int)m_alterations[i].actions[j].type];
						new_value = 0.0f;
						// The action's first parameter wins over the alteration's own value when
						// present.
						if( m_alterations[i].actions[j].parameters.Length > 0 ){ new_value = m_alterations[i].actions[j].parameters[0];}
						else {new_value = m_alterations[i].value;}
						switch( m_rules[(int)m_alterations[i].actions[j].type] )
						{
						case OVERWRITE_RULE.ALWAYS:
							m_actions[(int)m_alterations[i].actions[j].type] = new_value;
							break;
						case OVERWRITE_RULE.HIGHER:
							// A zero slot counts as empty, so the first value always lands; e.g.
							// old 20, new 30 stores 30, new 10 keeps 20.
							if( old_value == 0.0f || new_value > old_value )
							{
								m_actions[(int)m_alterations[i].actions[j].type] = new_value;
							}
							break;
						case OVERWRITE_RULE.LOWER:
							// e.g. old 20, new 10 stores 10, new 30 keeps 20.
							if( old_value == 0.0f || new_value < old_value )
							{
								m_actions[(int)m_alterations[i].actions[j].type] = new_value;
							}
							break;
						case OVERWRITE_RULE.ADDITIVE:
							// Values stack; e.g. +20 and -10 give +10.
							m_actions[(int)m_alterations[i].actions[j].type] = old_value + new_value;
							break;
						case OVERWRITE_RULE.MULTIPLICATIVE:
							// Both are read as percentages; e.g. old 50 and new 80 give 40.
							m_actions[(int)m_alterations[i].actions[j].type] = ((old_value/100f)*(new_value/100f))*100f;
							break;
						}
					}
					else if( m_alterations[i].actions[j].execution == Alteration.ALTERATION_EXECUTION_TYPE.WEAKNESS )
					{
						// Weaknesses are indexed by the action's element and keep the highest
						// value, with zero meaning none yet.
						old_value = m_weaknesses[(int)m_alterations[i].actions[j].element];
						new_value = 0.0f;
						if( m_alterations[i].actions[j].parameters.Length > 0 ){ new_value = m_alterations[i].actions[j].parameters[0];}
						else {new_value = m_alterations[i].value;}
						if( old_value == 0.0f || new_value > old_value )
						{
							m_weaknesses[(int)m_alterations[i].actions[j].element] = new_value;
						}
					}
				}
			}
		}
		// Cleared only after every alteration has had its chance to see it.
		m_attack_trigger = false;
	}

	/// <summary>
	/// Only raises the flag; the ATTACK timing runs on the next Run.
	/// </summary>
	public void Attack()
	{
		m_attack_trigger = true;
	}

	/// <summary>
	/// A zero override value or duration means no override.
	/// </summary>
	public void Apply( int _id, UnitBase _attacker, UnitBase.DamageInfo _dmg_info=null, float _override_value=0.0f, float _override_duration=0.0f, float _damage_coef=1.0f )
	{
		if( _dmg_info != null )
		{
			m_latest_damage = _dmg_info.damage_hp;
		}

		// GetAlteration returns a Clone of the stored definition, and the per-unit settings below
		// are made on that.
		Alteration alt = StaticTextLoader.AlterationSettings.GetAlteration( _id );
		if( _override_value != 0.0f )
		{
			alt.SetValue( _override_value );
		}
		if( _override_duration != 0.0f )
		{
			// A one-shot id keeps its duration unless its definition already has a positive one.
			if( !StaticTextLoader.AlterationSettings.IsOneShot( _id ) || alt.duration > 0.0f )
			{
				alt.SetDuration( _override_duration );
			}
		}
		alt.damageCoef = _damage_coef;

		// Any matching resistance drops the alteration before it touches the list: an option
		// active on the unit, or a BOSS entry where param 1 blocks bosses and any other param
		// blocks non-bosses.
		for( int i=0; i<alt.resistance.Length; i++ )
		{
			if( alt.resistance[i].type == Alteration.MODIFIER_TYPE.OPTION && m_unit.IsOptionActivated( alt.resistance[i].param ) )
			{
				return;
			}
			if( alt.resistance[i].type == Alteration.MODIFIER_TYPE.BOSS && m_unit.isBoss == (alt.resistance[i].param==1) )
			{
				return;
			}
		}

		int alt_group_id = -1;
		bool is_allow_dupl = false;
		// An active entry with the same id blocks the new one; otherwise the first active entry
		// sharing a nonzero group id is replaced when the new priority is equal or higher, and
		// blocks it when lower.
		if( alt.sameId == Alteration.ALTERATION_OVERWRITE.IGNORE )
		{
			for( int i=0; i<m_alterations.Count; i++ )
			{
				if( m_alterations[i].IsFinished() ){ continue;}
				if( m_alterations[i].id == _id )
				{
					return;
				}
				if( m_alterations[i].group.id != 0 && m_alterations[i].group.id == alt.group.id )
				{
					if( alt.group.priority < m_alterations[i].group.priority )
					{
						return;
					}
					alt_group_id = i;
					break;
				}
			}
			if( alt_group_id > -1 )
			{
				Alteration old_alt = m_alterations[alt_group_id];
				m_alterations.RemoveAt( alt_group_id );
				// The replaced entry is taken out of the list before Clear is called on it, so its
				// END timing is not run here.
				old_alt.Clear();
				old_alt = null;
			}
		}
		else if( alt.sameId == Alteration.ALTERATION_OVERWRITE.ALLOW )
		{
			// 同じIDのものは上書き
			for( int i=0; i<m_alterations.Count; i++ )
			{
				if( m_alterations[i].IsFinished() ){ continue;}
				// The same id stacks instead of being blocked; the flag stops a second loop
				// effect, and when the old copy has less time left than the new duration its loop
				// effect is handed over.
				if( m_alterations[i].id == _id )
				{
					is_allow_dupl = true;

					if( m_alterations[i].timeRemaining < alt.duration )
					{
						var loopEffect = m_alterations[i].GetLoopEffect();
						if( loopEffect != null )
						{
							alt.SetLoopEffect( loopEffect );
							break;
						}
					}
				}
			}
		}

		// Added before Init and the START timing, so the entry is already in the list while they
		// run.
		m_alterations.Add( alt );
		alt.Init( this, m_unit, _attacker );

		// Only state-change ids applied to a TelvaTixBase unit notify the battle action manager.
		if( m_unit is TelvaTixBase && StaticTextLoader.AlterationSettings.IsStateChange( _id ) )
		{
			BattleActionManager.SetImplRecChangedStateAbnormally();
		}

		// No voice plays when a unit applies an alteration to itself.
		if( m_unit != _attacker )
		{
			PlayVoice( alt.voice );
		}

		alt.Execute( Alteration.ALTERATION_TIMING_TYPE.START );

		int i_;
		// Only the first shortener whose option is active applies, with the option param as a
		// percentage; e.g. param 30 passes 0.3.
		for( i_=0; i_<alt.shortener.Length; i_++ )
		{
			if( alt.shortener[i_].type == Alteration.MODIFIER_TYPE.OPTION && m_unit.IsOptionActivated( alt.shortener[i_].param ) )
			{
				alt.Shorten( m_unit.GetOptionParam( alt.shortener[i_].param ) / 100.0f );
				break;
			}
		}

		for( int i=0; i<alt.startEffect.Length; i++ )
		{
			// Entries with an empty path are skipped.
			if( alt.startEffect[i].path != string.Empty )
			{
				alt.PlayEffect( alt.startEffect[i] );
			}
		}

		// A same-id duplicate starts no loop effect of its own.
		if( alt.loopEffect.path != string.Empty && is_allow_dupl == false )
		{
			alt.SetEffect( alt.PlayEffect( alt.loopEffect ) );
			alt.SetupCounter();
		}

		// An alteration that already finished during START is removed at once and never reaches
		// Run.
		if( alt.IsFinished() )
		{
			m_alterations.Remove( alt );
		}

		UpdateUseArtsFlag();
	}

	/// <summary>
	/// Calls Clear on every entry with the id, finished or not, without removing anything from the
	/// list.
	/// </summary>
	public void Clear( int _id )
	{
		for( int i=0; i<m_alterations.Count; i++ )
		{
			if( m_alterations[i].id == _id )
			{
				m_alterations[i].Clear();
			}
		}
	}

	/// <summary>
	/// Calls Clear on every entry without removing any from the list.
	/// </summary>
	public void Clear()
	{
		for( int i=0; i<m_alterations.Count; i++ )
		{
			m_alterations[i].Clear();
		}
	}

	/// <summary>
	/// Passes the cancel type to every entry, back to front; each entry decides whether it reacts.
	/// </summary>
	public void Cancel( Alteration.ALTERATION_CANCEL_TYPE _type )
	{
		for( int i=m_alterations.Count-1; i>=0; i-- )
		{
			m_alterations[i].Cancel( _type );
		}
	}

	/// <summary>
	/// Applies a one-off action to the owning unit, with _attacker as the source where one is used;
	/// types not listed do nothing.
	/// </summary>
	public void ExecuteInstantAction( Alteration.AlterationDescriptor _action, UnitBase _attacker, Alteration _alt )
	{
		switch( _action.type )
		{
		case Alteration.ALTERATION_TYPE.DAMAGE:
			{
				UnitBase.DamageInfo info = new UnitBase.DamageInfo();

				float damage = 0;
				float ui_scale = 1f;
				// Parameter 1 picks the basis and parameter 0 gives the percentage or fixed
				// amount; e.g. HP_MAX_PERCENTAGE with 10 on a unit with 5000 max HP gives 500.
				switch( (DAMAGE_VALUE_TYPE)_action.parameters[PARAMETER_DAMAGE_TYPE] )
				{
				case DAMAGE_VALUE_TYPE.HP_MAX_PERCENTAGE:
					damage = m_unit.lifeHpMax * (_action.parameters[PARAMETER_DAMAGE_VALUE] / 100.0f);
					break;
				case DAMAGE_VALUE_TYPE.ATTACKER_ATTACK_PERCENTAGE:
					// Falls back to the unit's own attack power when there is no attacker.
					damage = (_attacker!=null ? _attacker.attackPower : m_unit.attackPower) * (_action.parameters[PARAMETER_DAMAGE_VALUE] / 100.0f);
					break;
				case DAMAGE_VALUE_TYPE.FIXED_DAMAGE:
					damage = _action.parameters[PARAMETER_DAMAGE_VALUE];
					break;
				}
				
				// The optional third parameter is a UI scale percentage; e.g. 150 gives 1.5, and a
				// missing one leaves 1.
				if(_action.parameters.Length >= PARAMETER_DAMAGE_UI_SCALE+1)
				{
					ui_scale = _action.parameters [PARAMETER_DAMAGE_UI_SCALE] * 0.01f;
				}

				info.attack_collision = new GameClass.UnitAttackCollision();
				info.attack_collision.hit_effect_type = UnitBase.eHitEffectType.NONE;
				// Damage is at least 1, even for a zero or negative result.
				damage = Mathf.Max( 1, damage );
				// An element above NONE books the damage as elemental, otherwise as physical.
				if( _action.element > UnitBase.eUnitElementType.NONE )
				{
					info.damage_hp_detail.element = damage;
					info.attack_collision.atk_element = _action.element;
				}
				else
				{
					info.damage_hp_detail.physics = damage;
				}
				info.damage_hp = damage;
				info.main_attacker = _attacker;
				info.is_none_effect = true;
				info.ui_scale = ui_scale;
				m_unit.Damaged( info );
				m_unit.PostDamage();
			}
			break;
		case Alteration.ALTERATION_TYPE.RECOVER:
			{
				float recover = 0f;

				// Recovery scales the damage stored by the last Apply with damage info; the
				// alteration's value overrides parameter 0 when nonzero, e.g. latest damage 800
				// and value 25 give 200.
				AlterationController.RECOVER_VALUE_TYPE rec_type = (AlterationController.RECOVER_VALUE_TYPE)_action.parameters[PARAMETER_RECOVER_TYPE];
				switch( rec_type )
				{
					case AlterationController.RECOVER_VALUE_TYPE.LATEST_DAMAGE_PERCENTAGE:
						var recover_val = _alt.value == 0f ? _action.parameters[PARAMETER_RECOVER_VALUE] : _alt.value;
						recover = m_latest_damage * (recover_val / 100f);
						break;
				}

				recover = Mathf.Max( recover, 1f );

				// When the unit's anti-drain ability procs, the unit itself heals; otherwise the
				// attacker heals, so _attacker must be non-null on that path.
				if( m_unit.AbilityProc_AntiDrain() )
				{
					m_unit.RecoverHp( (int)recover, true, true );
				}
				else
				{
					_attacker.RecoverHp((int)recover,true, true);
				}
			}
			break;
		case Alteration.ALTERATION_TYPE.HEAL:
			{
				float recover = 0f;
				// Percentage of the attacker's attack power, or the unit's own without an
				// attacker, scaled by the coefficient set in Apply; e.g. 1000 attack, value 20 and
				// coefficient 1.5 give 300.
				recover = _attacker!=null? 
					(_attacker.attackPower * (_alt.value / 100.0f)) :
					(m_unit.attackPower * (_alt.value / 100.0f));

				recover *= _alt.damageCoef;

				recover = Mathf.Max( recover, 1f );

				if( _attacker != null )
				{
					// The attacker's abilities may change the amount after the minimum of 1 is
					// applied.
					recover = _attacker.AbilityProc_HealProc( recover );

					// 継続的な回復でなければ、自分にバフをかける
					if( _alt.duration == 0.0f )
						_attacker.AbilityProc_HealBuff( m_unit );
				}

				m_unit.RecoverHp( (int)recover, true, true );
			}
			break;
		case Alteration.ALTERATION_TYPE.HEAL_FROM_HP:
			{
				float recover = 0f;
				// Percentage of the unit's own max HP; the minimum of 1 is applied before the
				// attacker's heal abilities, not after.
				recover = m_unit.lifeHpMax * (_alt.value / 100.0f);
				recover = Mathf.Max( recover, 1f );

				recover = _attacker!=null? 
					_attacker.AbilityProc_HealProc( recover ) :
					recover;
					
				m_unit.RecoverHp( (int)recover, true, true );
			}
			break;
		case Alteration.ALTERATION_TYPE.FORCE_DOWN:
			{
				m_unit.ForceDown();
			}
			break;
		case Alteration.ALTERATION_TYPE.CLEAR:
			{
				// Every parameter is an alteration id to clear.
				for( int i=0; i<_action.parameters.Length; i++ )
				{
					Clear( _action.parameters[i] );
				}
			}
			break;
		case Alteration.ALTERATION_TYPE.DOOM:
			{
				m_unit.ForceDeath();
			}
			break;
		case Alteration.ALTERATION_TYPE.ENERGY_CONVERT:
			// Converts from the job type in parameter 0 to the one in the alteration's value; when
			// nothing converts, every other AIR_BONUS action in the same alteration has its
			// parameter 0 zeroed.
			int drop_count = m_unit.battleUI.jobEnergyPool.ConvertEnergy( (WeaponParams.eJobType)_action.parameters[0], (WeaponParams.eJobType)_alt.value, 10 );
			if( drop_count == 0 )
			{
				for( int i=0; i<_alt.actions.Length; i++ )
				{
					if( _alt.actions[i] == _action ){ continue;}
					if( _alt.actions[i].type == Alteration.ALTERATION_TYPE.AIR_BONUS )
					{
						_alt.actions[i].parameters[0] = 0;
					}
				}
			}
			break;
		case Alteration.ALTERATION_TYPE.ENERGY_DROP:
			// Adds one energy per unit of value, each delayed 0.2 more than the last; e.g. value 3
			// gives delays 0, 0.2 and 0.4.
			int num = (int)_alt.value;
			for( int i=0; i<num; i++ )
			{
				m_unit.battleUI.jobEnergyPool.AddNewEnergy( (WeaponParams.eJobType)_action.parameters[0], i*0.2f );
			}
			break;
		case Alteration.ALTERATION_TYPE.AIR_BONUS:
			{
				// The alteration's duration serves as the step count and parameter 0 as a
				// per-mille rate; e.g. 500 gives 0.5, and each step adds 0.1 more to the second
				// argument of AddAnimaWithDelay.
				int step = (int)_alt.duration;
				var renzoku_rate = _action.parameters[0] * 0.001f;

				if( step > 0 )
				{
					m_unit.battleUI.jobEnergyPool.ChangeAnimaEffect( renzoku_rate );
					m_unit.battleManager.animaManager.AddAnimaEffect( step, renzoku_rate );
					for( int i=0; i<step; i++ )
					{
						m_unit.battleManager.animaManager.AddAnimaWithDelay( 1, renzoku_rate+(i*0.1f) );
					}
				}

				_alt.SetDuration( 0.0f );	// この状態は貯まるまで効果を維持しないので、永続させない
			}
			break;
		}
	}

	/// <summary>
	/// Non-enemy units get a random buff or debuff voice through the unit manager, which casts the
	/// unit to TelvaTixBase; enemies play their own.
	/// </summary>
	private void PlayVoice( Alteration.VOICE_TYPE type )
	{
		if( type != Alteration.VOICE_TYPE.NONE )
		{
			if( !m_unit.isEnemy )
			{
				if( type == Alteration.VOICE_TYPE.BUFF )
				{
					m_unit.unitManager.AddRandomVoiceBuff( (TelvaTixBase)m_unit, SoundInfo.eBattleVoiceGroup.BUFF );
				}
				else
				{
					m_unit.unitManager.AddRandomVoiceBuff( (TelvaTixBase)m_unit, SoundInfo.eBattleVoiceGroup.DEBUFF );
				}
			}
			else
			{
				m_unit.PlayVoiceBuff( type == Alteration.VOICE_TYPE.BUFF );
			}
		}
	}

	/// <summary>
	/// Arts are blocked only by an alteration with a FREEZE, STOP or ARTS_BLOCK action and no ARTS
	/// cancel trigger; the first such one ends the scan with the flag false.
	/// </summary>
	public void UpdateUseArtsFlag()
	{
		m_can_use_arts = true;
		if( m_alterations.Count > 0 )
		{
			foreach( Alteration alt in m_alterations )
			{
				if( IsCannotUseType( alt ) )
				{
					m_can_use_arts = containCanceledByArtsType( alt.canceledBy );
					if( !m_can_use_arts )
					{
						return;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// アルテが使用不能になるかどうか
	/// </summary>
	/// <returns><c>true</c> アルテが使用不能になる</returns>
	public bool IsCannotUseType( Alteration _alt )
	{
		foreach( var action in _alt.actions )
		{
			if( action.type == Alteration.ALTERATION_TYPE.FREEZE
			 || action.type == Alteration.ALTERATION_TYPE.STOP
			 || action.type == Alteration.ALTERATION_TYPE.ARTS_BLOCK )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// キャンセル条件にArtsが含まれるかどうか
	/// </summary>
	/// <returns><c>true</c>キャンセル条件にArtsが含まれる.</returns>
	public bool containCanceledByArtsType( Alteration.AlterationCancel[] _cancels )
	{
		foreach( var cancel  in _cancels )
		{
			if( cancel.trigger == Alteration.ALTERATION_CANCEL_TYPE.ARTS )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finished entries still in the list don't count.
	/// </summary>
	public bool HasAlteration( int _id )
	{
		for( int i=0; i<m_alterations.Count; i++ )
		{
			if( m_alterations[i].id == _id
			 && m_alterations[i].IsFinished() == false )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// These getters turn merged slots into multipliers, dividing percentages by 100.
	/// </summary>
	public float elementRatio{ get{ return (m_actions[1] / 100.0f); } }
	public bool  artsBlock   { get{ return (m_actions[3] > 0.0f); } }
	/// <summary>
	/// Slots 4 and 19 add as percentages; e.g. +30 and +40 give 1.7, clamped to 1.5; a stopped unit
	/// gets 0.
	/// </summary>
	public float attackSpeed { get{
		return ( stopMoving ? 0.0f : Mathf.Clamp( 1.0f + (m_actions[4]/100.0f) + (m_actions[19]/100.0f), 0.5f, 1.5f ) );
	} }
	/// <summary>
	/// e.g. -95 alone gives 0.05, clamped to 0.1.
	/// </summary>
	public float moveSpeed { get{
		return ( stopMoving ? 0.0f : Mathf.Clamp( 1.0f + (m_actions[5]/100.0f) + (m_actions[20]/100.0f), 0.1f, 3.0f ) );
	} }
	public float weakness( UnitBase.eUnitElementType _type ){ return (m_weaknesses[(int)(_type)] / 100.0f); }
	/// <summary>
	/// Miss and critical return the raw slot value, not divided by 100.
	/// </summary>
	public float missProbability{ get{ return m_actions[(int)Alteration.ALTERATION_TYPE.MISS]; } }
	public float downDamageRate{ get{ return m_actions[(int)Alteration.ALTERATION_TYPE.DOWN_DAMAGE] / 100.0f; } }
	/// <summary>
	/// e.g. a slot of -120 clamps to 0 and +80 to 1.5.
	/// </summary>
	public float attackRate { get{ return Mathf.Clamp( 1.0f + (m_actions[(int)Alteration.ALTERATION_TYPE.ATTACK_RATE] / 100.0f), 0.0f, 1.5f ); } }
	public float elementAttackRate { get{ return Mathf.Clamp( 1.0f + (m_actions[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_RATE] / 100.0f), 0.0f, 1.5f ); } }
	public float defenseRate { get{ return Mathf.Clamp( 1.0f + (m_actions[(int)Alteration.ALTERATION_TYPE.DEFENSE_RATE] / 100.0f), 0.0f, 1.5f ); } }
	/// <summary>
	/// The cut slots use the LOWER rule, so the most negative value wins; e.g. -20 and -40 merge to
	/// -40 and read 0.6.
	/// </summary>
	public float elementAttackCut { get{ return Mathf.Clamp( 1.0f + (m_actions[(int)Alteration.ALTERATION_TYPE.ELEMENT_ATTACK_CUT] / 100.0f), 0.0f, 1.5f ); } }
	public float physicAttackCut { get{ return Mathf.Clamp( 1.0f + (m_actions[(int)Alteration.ALTERATION_TYPE.PHYSIC_ATTACK_CUT] / 100.0f), 0.0f, 1.5f ); } }
	public float criticalRate { get{ return m_actions[(int)Alteration.ALTERATION_TYPE.CRITICAL_RATE]; } }

	// animationのみ止めるか、移動も止めるかを判別する必要があるので、クライアントはそのままとして残しておいて、必要なところではgetterを分けて使用する
	public bool stopMoving{ get{ return (m_actions[7] > 0.0f || m_actions[12] > 0.0f); } }
	public bool freezing    { get{ return m_actions[12] > 0.0f; } }														 // 動けない用途

	/// <summary>
	/// Also true when any listed alteration, finished or not, has a FREEZE or STOP action, without
	/// waiting for Run to merge the slots.
	/// </summary>
	public bool stopMovingEx{ get{ return (stopMoving || this.isReqStopMoving); } } 

	public bool stopAnimaion {   // アニメーション自体を止めたいときに使用
		get{ 
			return ( m_actions[12] > 0.0f );
		} 
	}
	public float attackAnmSpeed {   // アニメーションの停止を行っているときは、速度は０とする
		get{ 
			return ( m_actions[12] > 0.0f ? 
			         0.0f : 
			         Mathf.Clamp( 1.0f + ( m_actions[4]/100.0f ) + ( m_actions[19]/100.0f ),
			                         0.5f, 1.5f 
			                    ) 
			       );  
		} 
	}
	public float moveAnmSpeed {     // アニメーションの停止を行っているときは、速度は０とする
		get{ 
			return ( m_actions[12] > 0.0f ? 
			         0.0f : 
			         Mathf.Clamp( 1.0f + ( m_actions[5]/100.0f ) + ( m_actions[20]/100.0f ),
			                         0.1f, 3.0f 
			                    ) 
			       );
		} 
	}


	public bool isReqStopMoving {
		get{ 
			if( m_alterations.Count > 0 ) {
				foreach( Alteration alt in m_alterations ) {
					Alteration.AlterationDescriptor[] descriptors =  alt.actions ;
					if( descriptors.Length > 0 ) {
						foreach( var action in descriptors ) {
							if( action.type.IsStopMoving() ) return true ;
						}
					}
				}
			}
			return false; 
		} 
	}

	/// <summary>
	/// Starts at NORMAL and folds every alteration's face through CompareFace, skipping faces
	/// IsChangeValid rejects; any SAD ends as SAD, otherwise the lowest valid enum value wins.
	/// </summary>
	public TelvaTixBase.eFace faceId {
		get{ 
			var r = TelvaTixBase.eFace.NORMAL ;
			   if( m_alterations.Count > 0 ) for( int i = 0, iMax = m_alterations.Count; i < iMax; ++i ) {
				var face = m_alterations[i].face ;
				if( r == face ) continue ;
				if( face.IsChangeValid() ) r = AlterationUtil.CompareFace( face, r ) ;
			}
			return r; 
		} 
	}
}

public static class AlterationUtil
{
	public static bool IsStopMoving( this Alteration.ALTERATION_TYPE _type ) {
		if(       _type == Alteration.ALTERATION_TYPE.FREEZE ) return true ;
		else if ( _type == Alteration.ALTERATION_TYPE.STOP   ) return true ;
		return false ;
	}
	public static bool IsChangeValid( this TelvaTixBase.eFace _face ) {
		if ( _face == TelvaTixBase.eFace.NORMAL  ) return false ;
		if ( _face == TelvaTixBase.eFace.CUSTOM  ) return false ;
		if ( _face == TelvaTixBase.eFace.MAX     ) return false ;
		return true ;
	}
	/// <summary>
	/// SAD beats everything, then an invalid face yields to the other, then the smaller enum value
	/// wins; equal faces return _face1.
	/// </summary>
	public static TelvaTixBase.eFace CompareFace( this TelvaTixBase.eFace _face1, TelvaTixBase.eFace _face2 ) {

		   if ( _face1 == TelvaTixBase.eFace.SAD ) {
			return TelvaTixBase.eFace.SAD ;

		} else if ( _face2 == TelvaTixBase.eFace.SAD ) {
			return TelvaTixBase.eFace.SAD ;

		} else if ( _face1.IsChangeValid() == false ) {
			return _face2 ;

		} else if ( _face2.IsChangeValid() == false ) {
			return _face1 ;

		} else if ( _face1 < _face2 ) {
			return _face1 ;

		} else if ( _face2 < _face1 ) {
			return _face2 ;
		}
		return _face1 ;
	}
}
