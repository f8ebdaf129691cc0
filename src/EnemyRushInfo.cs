/// <summary>
/// Holds one rush trigger: its type, the HP-ratio threshold it fires at, and an enable time that
/// EntryEnemyManager counts down. IsAlive reports whether the owning unit exists and is living.
/// </summary>
public class EnemyRushInfo {
	public enum eRushTriggerType : int {
		REST_HP
	}
	private eRushTriggerType m_trigger_type;
	private float m_trigger_value;
	private float m_enable_time;
	
	private UnitBase m_unit;

	public EnemyRushInfo( UnitBase _parent, eRushTriggerType _trigger_type, float _trigger_value ) {
		m_unit = _parent;
		m_trigger_type = _trigger_type;
		m_trigger_value = _trigger_value;

		m_enable_time = OKUtility.RUSH_ENABLE_TIME;
	}

	/// <summary>
	/// Leaves type, threshold and enable time at their defaults.
	/// </summary>
	public EnemyRushInfo( UnitBase _parent ) {
		m_unit = _parent;
	}

	public eRushTriggerType triggerType {
		get {
			return m_trigger_type;
		}
	}

	public float triggerValue {
		get {
			return m_trigger_value;
		}
	}

	public float enableTime {
		get {
			return m_enable_time;
		}
		set {
			m_enable_time = value;
		}
	}

	public bool IsAlive() {
		return m_unit != null && m_unit.IsStateLiving();
	}
}
