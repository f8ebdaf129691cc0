/*
 * Adds combo values onto the points display found at child path "Scaler/Points", accumulating
 * rather than replacing the shown value.
 */
using UnityEngine;

public class BattleEffectCombo : GMonoBehaviour {
	private CacheComponent<BattleEffectPoints>	m_points;

	// Use this for initialization
	void Awake() {
		m_points	= new CacheComponent<BattleEffectPoints>( "Scaler/Points", FindType.FindChild, this.transform );
	}

	public void SetValue( int _combo_value ) {
		m_points.Cache.Value	+= _combo_value;
	}
}
