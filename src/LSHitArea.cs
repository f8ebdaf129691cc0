/*
 * Drives a skill target area the player drags. Init places the area beside the caster and sizes
 * its edge lines, circle and particle from the move width. Each Run makes the area follow the
 * pointer within skill range, pushes the battle camera at the screen edges, collects overlapping
 * units, and marks them with target icons and HP bars while re-sorting cut-scene depth.
 * m_target_units keeps the previous frame's set so units that drop out can be restored.
 * ResetTargetUnitsDepth and HideSkillTarget take the markers off main targets, sub targets and the
 * caster.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LSHitArea : LSAreaBase
{
	// ----------------------------------------
	// public
	// ----------------------------------------
	public Transform mLeftLine;
	public Transform mRightLine;
	public Transform mCircle;
	public ParticleSystem mBottomParticle;

	// -------------------------------------------------- //
	// property
	// -------------------------------------------------- //
	public List<UnitBase>	targetUnits		{ get { return m_target_units; } }
	public UseSkillNavigation skillNavi		{ get { return m_skill_navi; } 	set { m_skill_navi = value; } }
	public Camera			uiCamera		{ get { return m_ui_camera; }	set { m_ui_camera = value; } }

	// ----------------------------------------
	// private
	// ----------------------------------------
	private Vector3		m_particle_default_scale = Vector3.zero;
	/// <summary>
	/// Stays zero until SetRange first sees the circle. The first scale read then becomes the base
	/// that later widths multiply.
	/// </summary>
	private Vector3		m_circle_default_scale = Vector3.zero;
	
	private BattleCamera m_battle_camera;
	private Transform m_trs_battle_effects;
	/// <summary>
	/// At this width the circle and particle keep their captured scale, because SetRange divides
	/// the width by this value.
	/// </summary>
	private const float DEFAULT_AREA_WIDTH = 420.0f;
	/// <summary>
	/// This floor applies only to the scale step, so any width under 200 scales as 200, about 0.476
	/// of the default.
	/// </summary>
	private const float AREA_WIDTH_MIN = 200.0f;
	private const float AUTO_CAMERA_MOVE_SPEED = 45.0f;
	private List<UnitBase> m_target_units = new List<UnitBase>();

	private UseSkillNavigation m_skill_navi;
	private Camera			m_ui_camera;
	
	// -------------------------------------------------- //
	// public method
	// -------------------------------------------------- //
	
	public Bounds	CalculateBounds()
	{
		// The bounds are built in local space from the two edge lines. Setting min and max after
		// center moves the center to their midpoint.
		Bounds b = new Bounds();
		b.center	= Vector3.zero;
		b.min		= mLeftLine.localPosition;
		b.max		= mRightLine.localPosition;
		return b;
	}

	public override void Init( TelvaTixBase _player_unit )
	{
		base.Init( _player_unit );
	
		m_target_units.Clear();
		
		// The edge lines take the move's area width. They are shown only when the move can hit
		// more than one unit.
		SetRange(_player_unit.specialMotionMgr.GetAreaWidth());

		bool isActiveSide = ( m_player_unit.m_player_data.special_motion_info.hit_max > 1 );
		SetActiveSide ( isActiveSide );

		// The scene needs an object tagged MainCamera that carries a BattleCamera, and an object
		// tagged BattleEffects. Run and UpdateTransform use both.
		m_battle_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<BattleCamera>();
		m_trs_battle_effects = GameObject.FindGameObjectWithTag("BattleEffects").transform;

		// areaのデフォ位置を調整 //
		float area_width = (m_player_unit.specialMotionMgr.GetAreaWidth() / 2.0f);
		// The starting offset is half the area width, capped at half the skill range. For example,
		// width 400 with range 150 gives 75.
		if(area_width > m_player_unit.specialMotionMgr.skillRange){
			area_width = m_player_unit.specialMotionMgr.skillRange / 2.0f;
		}
		UnitBase.eMoveDirection player_direction = m_player_unit.moveDirection;
		// For a caster moving right the offset is negated, which puts the area on the side of
		// lower x.
		if( player_direction == UnitBase.eMoveDirection.RIGHT ){
			area_width = -area_width;
		}
		// World x is the caster's x plus the offset times this area's world x scale. The area's
		// own y and z are kept.
		transformex.position = new Vector3( m_player_unit.transformex.position.x + area_width * transformex.lossyScale.x
		                                   ,transformex.position.y, transformex.position.z);
	}
	
	public void SetActiveSide( bool active )
	{
		if ( mLeftLine  ) mLeftLine.gameObject.SetActive( active );
		if ( mRightLine ) mRightLine.gameObject.SetActive( active );
	}

	public void SetRange( float width )
	{
		// UpdateTransform reads m_width for its edge-of-screen check.
		m_width = width;

		float	range = width * 0.5F;
		// The lines sit at plus or minus half the width, never closer to the centre than 100. A
		// width of 120 puts them at -100 and 100.
		range = Mathf.Max( range, 100.0f );

		if ( mLeftLine  )
		{
			Vector3	pos = mLeftLine.localPosition;
			pos.x = -range;
			mLeftLine.localPosition = pos;
		}

		if ( mRightLine )
		{
			Vector3 pos = mRightLine.localPosition;
			pos.x = range;
			mRightLine.localPosition = pos;
		}

		width = Mathf.Max (width, AREA_WIDTH_MIN);
		// 拡縮
		float scale = width / DEFAULT_AREA_WIDTH;
		if ( mCircle ) {
			Vector3	s = mCircle.localScale;
			// A stored x under 0.01 means the base scale has not been captured yet.
			if (m_circle_default_scale.x < 0.01f) {
				m_circle_default_scale = s;
			}
			// Scaling starts from the captured base, not the current scale, so repeated calls
			// don't compound. A width of 840 doubles the base.
			s = m_circle_default_scale * scale;
			mCircle.localScale = s;
		}
		
		if ( mBottomParticle ) {
			Vector3	s = mBottomParticle.transform.localScale;
			if (m_particle_default_scale.x < 0.01f) {
				m_particle_default_scale = s;
			}
			s = m_particle_default_scale * scale;
			mBottomParticle.transform.localScale = s;
		}
		
	}

	public void ResetTargetUnitsDepth()
	{
		// Gathers main targets, sub targets and the caster, hiding each one's icon as it goes,
		// then passes the whole list to the battle UI to restore their depth.
		List<UnitBase>	list = new List<UnitBase>();

		int		count = m_target_units.Count;

		for( int i=0; i<count; i++ ){
			UnitBase	unit = m_target_units [i];
			list.Add ( unit );
			unit.unitSkillTarget.Hide( UnitSkillTarget.eIconType.MAIN );
		}
		
		count = m_sub_target_units.Count;
		for( int i=0; i<count; i++ ){
			UnitBase	unit = m_sub_target_units [i];
			list.Add ( unit );
			unit.unitSkillTarget.Hide( UnitSkillTarget.eIconType.SUB );
		}
		
		list.Add ( m_player_unit );
		// The caster is hidden for both icon types, since it can carry either.
		m_player_unit.unitSkillTarget.Hide( UnitSkillTarget.eIconType.MAIN );
		m_player_unit.unitSkillTarget.Hide( UnitSkillTarget.eIconType.SUB );

		m_battle_ui.ResetCutSceneUnitDepth( list );
	}

	public void HideSkillTarget()
	{
		foreach( UnitBase unit in m_target_units )
		{
			// This uses UnDisplay, not the Hide used in ResetTargetUnitsDepth and
			// UpdateUnitsDepth.
			unit.unitSkillTarget.UnDisplay( UnitSkillTarget.eIconType.MAIN );
		}

		foreach( UnitBase unit in m_sub_target_units ) {
			unit.unitSkillTarget.UnDisplay( UnitSkillTarget.eIconType.SUB );
		}

		m_player_unit.unitSkillTarget.UnDisplay( UnitSkillTarget.eIconType.MAIN );
		m_player_unit.unitSkillTarget.UnDisplay( UnitSkillTarget.eIconType.SUB );
	}
	
	public bool	IsExistUnitInArea()
	{
		return( m_target_units.Count > 0 );
	}
	
	// -------------------------------------------------- //
	// public override method
	// -------------------------------------------------- //
	
	public override void Run ()
	{
		// While the battle is paused nothing moves, and the previous frame's target set stays.
		if( m_battle_camera.battleManager.isPaused ){ return; }
		
		UpdateTransform();
		
		// The area moves first so the overlap test uses this frame's position. UpdateUnitsDepth
		// must then see the old m_target_units before it replaces the set.
		List<UnitBase>	units = GetOverlapUnits();
		UpdateUnitsDepth( units );
		
		units.ForEach (delegate(UnitBase unit) {
			unit.unitSkillTarget.Display (UnitSkillTarget.eIconType.MAIN);
			unit.ForceDisplayHpBar (true);
		} );
	}

	// -------------------------------------------------- //
	// private method
	// -------------------------------------------------- //

	private void	UpdateTransform()
	{
		// The area follows the pointer only while the primary mouse button is held.
		if( Input.GetMouseButton ( 0 ) )
		{
			Vector3 navi_pos = Vector3.zero;
			Vector3 screen_pos = Input.mousePosition;
			if (uiCamera && skillNavi) {
				navi_pos = uiCamera.WorldToScreenPoint (skillNavi.WindowTopWorldPosition);
			} 
			else {
				// Without a UI camera and navigation window, the cutoff is a quarter of the screen
				// height from the bottom.
				navi_pos.y = Screen.height * 0.25f;
			}
			// A press below that height leaves the area where it is.
			if( screen_pos.y < navi_pos.y ){ return; }

			Vector3 world_point = m_battle_camera.mainCamera.ScreenToWorldPoint( screen_pos );
			Vector3 battle_effects_point = m_trs_battle_effects.InverseTransformPoint(world_point);
			// The pointer x is converted into BattleEffects local space and clamped to the
			// caster's local x plus or minus skillRange. For example, a caster at 500 with range
			// 300 keeps x between 200 and 800.
			float new_localPositionX = Mathf.Clamp( battle_effects_point.x,
			                                        m_player_unit.transformex.localPosition.x - m_player_unit.specialMotionMgr.skillRange,
			                                        m_player_unit.transformex.localPosition.x + m_player_unit.specialMotionMgr.skillRange );
	
			battle_effects_point = new Vector3( new_localPositionX,
			                                  battle_effects_point.y,
			                                  battle_effects_point.z);
			// y and z are zeroed so the area stays on the base plane of the BattleEffects space.
			battle_effects_point.y = battle_effects_point.z = 0.0f;
			transformex.localPosition = battle_effects_point;
			
			// The edge points are half the width away in world units. If either point falls
			// outside the main camera's viewport, the camera is pushed along x toward that side
			// with a value of 45.
			float halfWidth = ((m_width / 2.0f) * transformex.lossyScale.x);
			Vector3 left_unit  = new Vector3(transformex.position.x - halfWidth, transformex.position.y, transformex.position.z);
			Vector3 right_unit = new Vector3(transformex.position.x + halfWidth, transformex.position.y, transformex.position.z); 
			
			Vector3 left_viewport  = m_battle_camera.mainCamera.WorldToViewportPoint(left_unit);
			Vector3 right_viewport = m_battle_camera.mainCamera.WorldToViewportPoint(right_unit);
			
			if( left_viewport.x <= 0.0f ){
				m_battle_camera.MoveForce( new Vector3(-AUTO_CAMERA_MOVE_SPEED, 0.0f, 0.0f) );
			}
			
			if( right_viewport.x >= 1.0f ){
				m_battle_camera.MoveForce( new Vector3(AUTO_CAMERA_MOVE_SPEED, 0.0f, 0.0f) );
			}
		}
	}
	
	private void	UpdateUnitsDepth( List<UnitBase> _units )
	{
		// Each unit in the old set but not in the new one gets its z reset, its main icon hidden,
		// its HP bar released and its sort order restored.
		int count = m_target_units.Count;
	
		for( int i=0; i<count; i++ ){
			UnitBase	unit = m_target_units [i];
			
			if( !_units.Contains( unit ) ){
				unit.transformex.localPositionZ = 0.0f;
				unit.unitSkillTarget.Hide( UnitSkillTarget.eIconType.MAIN );
				unit.ForceDisplayHpBar( false );
				unit.ResetOrderInLayer ();
			}
		}

		// The list passed in, which is GetOverlapUnits' result, is stored as is.
		m_target_units = _units;

		List<UnitBase> list = new List<UnitBase>();

		count = m_target_units.Count;

		for( int i=0; i<count; i++ ){
			UnitBase	unit = m_target_units [i];
			list.Add ( unit );
		}

		// Sub targets join the depth list only when IsSubTargetConditionTypeArea returns true.
		if (IsSubTargetConditionTypeArea()) {
			count = m_sub_target_units.Count;
			for( int i=0; i<count; i++ ){
				UnitBase	unit = m_sub_target_units [i];
				list.Add ( unit );
			}
		}
		
		// The caster joins once, so its depth is set together with the targets even when it is not
		// one of them.
		if( !list.Contains(m_player_unit) ){
			list.Add ( m_player_unit );
		}
		
		m_battle_ui.SetCutSceneUnitsDepth( m_player_unit, list );
	}
}
