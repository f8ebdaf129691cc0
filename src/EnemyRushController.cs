/*
 * Fires enemy rushes as a unit's HP falls. Thresholds added through AddRushInfo are sorted highest
 * first by Optimize. Each Run compares the HP ratio with the threshold at a forward-only index; on
 * a hit it reserves that rush with the scene's EntryEnemyManager, hooks RUSH_TIME on the unit and
 * moves to the next threshold.
 */
using System.Collections.Generic;

public class EnemyRushController {
	protected int m_rest_hp_index;
	protected List<EnemyRushInfo> m_rest_hp_infos = new List<EnemyRushInfo> ();
	private UnitBase m_unit;
	private EntryEnemyManager m_entry_enemy_manager;
	private EntryEnemyManager entryEnemyManager {
		get {
			if( m_entry_enemy_manager == null )  {
				m_entry_enemy_manager = UnityEngine.GameObject.FindGameObjectWithTag( "SceneRoot" ).GetComponent<EntryEnemyManager>();
			}
			return m_entry_enemy_manager;
		}
	}

	public void Init( UnitBase _unit ) {
		m_unit = _unit;
	}
	
	public void Run() {
		CheckRushTrigger();
	}

	public void AddRushInfo( EnemyRushInfo _info ) {
		m_rest_hp_infos.Add( _info );
	}

	public void Optimize() {
		m_rest_hp_infos.Sort( delegate( EnemyRushInfo a, EnemyRushInfo b ) {
			// Sorts descending after truncating to hundredths, e.g. 0.75 before 0.5, while 0.501
			// and 0.509 compare equal.
			return( ( int )( b.triggerValue * 100 ) - ( int )( a.triggerValue * 100 ) );
		 } );
	}

	private void CheckRushTrigger() {
		CheckRushTriggerByRestHp();
	}

	private void CheckRushTriggerByRestHp() {
		if( m_rest_hp_infos.Count <= m_rest_hp_index ) {
			return;
		}
		if( m_rest_hp_infos[ m_rest_hp_index ] == null ) {
			return;
		}

		// At most one threshold fires per Run, so a drop past several fires them on successive
		// frames.
		if( m_unit.lifeHp / m_unit.lifeHpMax <= m_rest_hp_infos[ m_rest_hp_index ].triggerValue ) {
			entryEnemyManager.ReserveRush( m_rest_hp_infos[ m_rest_hp_index ] );
			( m_unit as UnitEnemyBase ).Hook( UnitEnemyBase.eHookType.RUSH_TIME );
			m_rest_hp_index++;
		}
	}
}
