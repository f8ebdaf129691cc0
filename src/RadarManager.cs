/*
 * Draws a minimap with one icon per active player unit and per enemy. Each icon's x maps the
 * unit's world x, between the cannon unit and the field width, onto 0 to 320. Its y maps the
 * unit's default depth onto -16 to 16. Init clears old icons and records the stage span. Run
 * creates icons for new units, moves every icon, and removes icons whose unit is dead or
 * destroyed. An icon's look is chosen once, when it is created, from the kind of unit.
 */
using UnityEngine;
using System.Collections.Generic;


public class RadarManager : BattleBehaviour {
	#region constant

	// レーダー //
	private const float	RADAR_W_MIN			= 0.0f;
	private const float	RADAR_W_MAX			= 320.0f;
	private const float	RADAR_W_DISTANCE	= RADAR_W_MAX - RADAR_W_MIN;

	private const float	RADAR_H_MIN			= -16.0F;
	private const float	RADAR_H_MAX			= 16.0f;
	private const float	RADAR_H_DISTANCE	= RADAR_H_MAX - RADAR_H_MIN;

	private const float	WORLD_H_MIN			= -30.0f;
	private const float	WORLD_H_MAX			= 210.0f;
	/// <summary>
	/// This is min minus max, -240, so the factor is negative and larger depths map lower. Depth
	/// -30 gives 16, 90 gives 0, and 210 gives -16.
	/// </summary>
	private const float	WORLD_H_DISTANCE	= WORLD_H_MIN - WORLD_H_MAX;
	#endregion
	#region serialize variable

	[SerializeField]
	private Transform	m_base_transform;

	[SerializeField]
	private GameObject	m_icon_base;
	#endregion

	private Dictionary<UnitBase, GameObject> m_tmp_units = new Dictionary<UnitBase, GameObject>();
	
	StageLength m_stage_len = new StageLength();
	class StageLength{
		public float	min;
		public float	max;
		public float	distance{	get{ return max - min; }}
		/// <summary>
		/// The rate is radar units per world unit, and a zero span gives 0, so every unit lands at
		/// radar x 0. A span of 0 to 1600 gives 0.2, which puts world x 800 at 160.
		/// </summary>
		public float	rate{	get{ if( distance == 0f ){ return 0f; } else{ return RADAR_W_DISTANCE / distance; } }}
		
		public float GetRadarPos( float _world_pos )
		{
			float w_pos = ( _world_pos - min ) * rate;
			w_pos = Mathf.Clamp( w_pos, RADAR_W_MIN, RADAR_W_MAX );
			return w_pos;
		}
	};

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		m_icon_base.SetActive( false );

		foreach( KeyValuePair<UnitBase, GameObject> item in m_tmp_units ){
			Destroy( item.Value );
		}
		m_tmp_units.Clear();

		// Must run before Run. The span starts at the cannon unit's local x and ends at the field
		// width.
		m_stage_len.min = this.unitManager.cannonUnit.transformex.localPositionX;
		m_stage_len.max = this.battleManager.fieldWidth;
	}

	private List<UnitBase> all_units = new List<UnitBase>();
	
	private List<UnitBase> delete_list = new List<UnitBase>();
	private List<GameObject> null_list = new List<GameObject>();
	
	/// <summary>
	/// 実行.
	/// </summary>
	public void Run()
	{
		all_units.Clear();
		delete_list.Clear();
		null_list.Clear();

		// Player units on standby are left out; every enemy is included.
		all_units.AddRange( this.unitManager.playerUnits.FindAll(
			delegate(UnitBase pu){
				return !pu.IsStatePlyStandBy();
			}
		) );
		all_units.AddRange( this.unitManager.enemyUnits );
		all_units.ForEach(
			delegate( UnitBase u ){
				if ( ! m_tmp_units.ContainsKey( u ) ) {
					GameObject icon = this.InstantiateIcon ( u );
					m_tmp_units.Add ( u, icon );
					icon.name = u.name + "_icon";
				}
				GameObject	t = m_tmp_units [u];
				float world_x = m_stage_len.GetRadarPos( u.transformex.localPositionX );
				float world_y = GetRadarVerticalPos ( u.depthAdjuster.defaultDepth );
				// The enemy core unit is centred vertically whatever its depth.
				if ( u.isCoreUnit && u.isEnemy ) 
					world_y = 0F;
				t.transform.localPosition = new Vector3( world_x, world_y, 0.0f );
			}
		);
		// Entries whose unit reads as null have their icon destroyed. Entries for dead units are
		// removed after the loop, because the dictionary can't be changed while it is being
		// enumerated.
		foreach( KeyValuePair<UnitBase, GameObject> item in m_tmp_units ){
			if( item.Key == null ){
				null_list.Add (item.Value);
				continue;
			}

			if( item.Key.isDeadEnd ){
				delete_list.Add (item.Key);
			}
		}

		for( int i = 0 ; i < delete_list.Count ; ++i ){
			Destroy( m_tmp_units[ delete_list[i] ] );
			m_tmp_units.Remove( delete_list[i] );
		}
		for( int i = 0 ; i < null_list.Count ; ++i ){
			Destroy( null_list[i] );
		}
	}
	
	private GameObject InstantiateIcon( UnitBase _unit ){
		// Clones the hidden template, parents it under m_base_transform with an identity local
		// transform, and shows it. Core units and bosses get their own sprite and size; other
		// units are only tinted, red for enemies and cyan for allies.
		GameObject	instance = (GameObject)GameObject.Instantiate( m_icon_base );
		instance.transform.parent = m_base_transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localEulerAngles = Vector3.zero;
		instance.transform.localScale = Vector3.one;
		instance.SetActive( true );
		UISprite t = instance.GetComponent<UISprite>();
		
		if( _unit.isCoreUnit ){
			if( !_unit.isEnemy )
			{
				t.spriteName = "Icon_Radar_PlayerBase";
				t.height = 40;
				t.width = 42;
			}
			else{
				t.spriteName = "Icon_Radar_EnemyBase";
				t.height = 34;
				t.width = 18;
			}
		}
		else if( _unit.isBoss ){
			t.spriteName = "Icon_Radar_EnemyBoss";
			t.height = 40;
			t.width = 40;
		}
		else if( _unit.isEnemy ){
			t.color = Color.red;
		}
		else{
			t.color = Color.cyan;
		}

		return instance;
	}

	private float GetRadarVerticalPos( float _world_pos ){
		float w_pos = RADAR_H_MAX + ( _world_pos - WORLD_H_MIN ) * ( RADAR_H_DISTANCE / WORLD_H_DISTANCE );
		w_pos = Mathf.Clamp( w_pos, RADAR_H_MIN, RADAR_H_MAX );
		return w_pos;
	}
}
