/*
 * Runs one unit's special motion as an ordered sequence of states: setup, step in, execute, step
 * out and a final wait. Init picks the attack component, loads step timings and builds the state
 * order from the step type. SetTargetParam must then supply the target data before ExecMotion
 * works out the step positions and enters the first state. After that, Run is called once per
 * frame, and each state's update advances to the next state when its animation ends and, for step
 * states, when the movement is done. Callers check IsNeedChangeAnimation,
 * GetAnimationNameByStateCur and isFinish to follow progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpecialMotionManager
{
	enum eSpecialMotionState
	{
		SM_SETUP,
		STEP_IN,
		SM_EXEC,
		STEP_OUT,
		WAIT_FINISH
	}

	/// <summary>
	/// Position in m_sm_state_list of the state now running; ExecMotion resets it to 0 and Next
	/// increments it.
	/// </summary>
	private int						m_state_index;
	private UnitBase				m_unit;
	/// <summary>
	/// Stays null when Init gets null info, and most public methods then return early on that null
	/// check.
	/// </summary>
	public	GameClass.SpecialMotionInfo m_sm_info;

	private UnitSpecialMotionBase	m_main_special_motion;
	private UnitSpecialMotionBuff	m_sub_special_motion;

	/// <summary>
	/// Order of states for the current step type, filled by SetStateList; every order it builds
	/// ends in WAIT_FINISH.
	/// </summary>
	private List<eSpecialMotionState> m_sm_state_list = new List<eSpecialMotionState>();

	/// <summary>
	/// Copy of the state last entered, kept so GetAnimationNameByStateCur can map it to a clip
	/// name.
	/// </summary>
	private eSpecialMotionState m_current_state;

	/// <summary>
	/// Set by Init, ExecMotion and every transition in Next; only ResetChangeAnimationFlag clears
	/// it.
	/// </summary>
	private bool				m_is_need_change_animation;
	private Vector3				m_target_position;
	private Bounds				m_target_bounds;
	private List<UnitBase>		m_main_targets;
	private List<UnitBase>		m_sub_targets;
	/// <summary>
	/// Facing saved before the step-in turns the unit, restored when the step-out ends.
	/// </summary>
	private UnitBase.eMoveDirection m_start_dir;

	private UnitSpecialMotionSetting			m_sm_setting;
	private readonly float		DEFAULT_STEP_TIME = 0.6f;
	/// <summary>
	/// True only from ExecMotion until the first Next call, so it marks the first state of the
	/// sequence.
	/// </summary>
	private bool				m_is_first_anm;
	private float				m_stepin_second;
	private float				m_stepout_second;
	private float				m_step_move_second;
	/// <summary>
	/// The start and target fields hold the current leg of movement; StmEnterStepOut swaps them so
	/// the same MoveStep code walks back.
	/// </summary>
	private float				m_stepin_start_world_x;
	private float				m_stepin_start_world_y;
	private float				m_stepin_target_world_x;
	private float				m_stepin_target_world_y;
	/// <summary>
	/// Starts large so MoveStep, clamped by Mathf.Min, would sit at the target if run before
	/// CalcStepInTargetWorldPos resets it to 0.
	/// </summary>
	private float				m_step_elapsed_time = 9999f;
	public  bool				isTargetEnemy { get;private set; }
	private Vector3				m_step_in_pos = Vector3.zero;
	private Vector3				m_step_out_pos = Vector3.zero;
	private bool				m_is_finish_step = false;

	private string				ANIM_NAME_BTL_SM_SETUP;
	private string				ANIM_NAME_BTL_SM_STEP_IN;
	private string				ANIM_NAME_BTL_SM_STEP_BACK;
	private string				ANIM_NAME_BTL_SM_NORMAL;

	public int skillRange {
		get {
			// Returns 0 for MYSELF or OTHER areas. The second test casts to TelvaTixBase without
			// the type check, because && binds tighter than ||.
			if(m_unit is TelvaTixBase && ((TelvaTixBase)m_unit).m_player_data.special_motion_info.area_type == GameClass.SpecialMotionInfo.eEffectAreaType.MYSELF ||
				((TelvaTixBase)m_unit).m_player_data.special_motion_info.area_type == GameClass.SpecialMotionInfo.eEffectAreaType.OTHER){
				return 0;
			}

			// Example: attackRange 2.5 plus range 1 gives 3.5, truncated to 3 by the int cast.
			return (int)(m_unit.attackRange + m_sm_info.range);
		}
	} 

	public UnitSpecialMotionBase specialMotion { get{ return m_main_special_motion; } }
	public bool isFinish { 
		get{
			// Every state order ends in WAIT_FINISH, and Next never leaves the last state, so this
			// stays true until ExecMotion starts again.
			if(stateMachine.stateCur == eSpecialMotionState.WAIT_FINISH){
				return true;
			}
			return false;
		} 
	} 

	public bool		isFirstAnimation { get{ return m_is_first_anm; } }

	public Vector3	StepInTargetWorldPos { get{return m_step_in_pos;} }
	public Vector3	StepOutTargetWorldPos { get{ return m_step_out_pos;} }

	private StateMachine<eSpecialMotionState> m_fsm_erty = null;
	private StateMachine<eSpecialMotionState> stateMachine
	{
		get
		{
			// initialize the first time the object is referenced
			if (m_fsm_erty == null)
			{
				// Built on first use, starting in SM_SETUP; STEP_IN and STEP_OUT also register
				// their StmEnter methods besides the update handlers.
				m_fsm_erty = new StateMachine<eSpecialMotionState>(eSpecialMotionState.SM_SETUP);
				m_fsm_erty.Add(eSpecialMotionState.SM_SETUP,		StmUpdateSMSetup,		null, 	null,	null,				null);
				m_fsm_erty.Add(eSpecialMotionState.STEP_IN,			StmUpdateStepIn,		null,	null,	StmEnterStepIn,		null);
				m_fsm_erty.Add(eSpecialMotionState.SM_EXEC,			StmUpdateSMExec,		null, 	null,	null,				null);
				m_fsm_erty.Add(eSpecialMotionState.STEP_OUT,		StmUpdateStepOut,		null,	null,	StmEnterStepOut,	null);
				m_fsm_erty.Add(eSpecialMotionState.WAIT_FINISH,		StmUpdateWaitFinish,	null, 	null,	null,				null);
			}
			return m_fsm_erty;
		}
	}

	public void Init( UnitBase _unit, GameClass.SpecialMotionInfo _sm_info )
	{
		// A null info leaves the manager unset, and calls that skip the m_sm_info check would then
		// fail on the null fields.
		if (_sm_info == null) {
			return;
		}
		m_unit = _unit;
		m_sm_info = _sm_info;

		m_is_need_change_animation = true;

		SetSMAnimationNames();

		m_sm_setting = m_unit.GetComponentInChildren<UnitSpecialMotionSetting>();
		// atk_motion_number is 1-based into smSettingParams, so number 2 reads element 1. Times
		// stay 0.6 when no setting exists, the array is too short, or a stored value is zero or
		// negative.
		m_stepin_second = m_stepout_second = DEFAULT_STEP_TIME;
		if (m_sm_setting != null && m_sm_setting.smSettingParams.Length >= m_sm_info.atk_motion_number) {
			m_stepin_second = m_sm_setting.smSettingParams [m_sm_info.atk_motion_number - 1].smStepinSecond;
			m_stepout_second = m_sm_setting.smSettingParams [m_sm_info.atk_motion_number - 1].smStepoutSecond;
			if( m_stepin_second <= 0f)
			{
				m_stepin_second = DEFAULT_STEP_TIME;
			}
			if( m_stepout_second <= 0f)
			{
				m_stepout_second = DEFAULT_STEP_TIME;
			}
		}
		// Ally and self area types mark the motion as not aimed at enemies; every other area type
		// counts as enemy-targeting.
		switch( m_sm_info.area_type ){
			case GameClass.SpecialMotionInfo.eEffectAreaType.PLAYER:
			case GameClass.SpecialMotionInfo.eEffectAreaType.MYSELF:
			case GameClass.SpecialMotionInfo.eEffectAreaType.OTHER:
				isTargetEnemy = false;
				break;
			default:
				isTargetEnemy = true;
				break;
		}

		// The component id picks which motion component is added to the unit's game object; an
		// unknown id logs an error and falls back to the plain base component.
		switch (m_sm_info.component_id) {
		case GameClass.SpecialMotionInfo.eComponentId.BUFF_DEBUFF:
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionBuff>();
			break;
		case GameClass.SpecialMotionInfo.eComponentId.MOTION: 
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionBase>();
			break;
		case GameClass.SpecialMotionInfo.eComponentId.THROW_SOMETHING: 
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionRapidFireArrows>();
			break;
		case GameClass.SpecialMotionInfo.eComponentId.FALL_SOMETHING: 
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionRainArrows>();
			break;
		case GameClass.SpecialMotionInfo.eComponentId.MAGIC_ATTACK: 
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionMagicExplosion>();
			break;
		default:
			Debug.LogError("スペモコンポーネントがないよ");
			m_main_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionBase>();
			break;
		}

		if (m_main_special_motion != null) {
			m_main_special_motion.Init ((TelvaTixBase)m_unit, m_sm_info);
		}

		// A buff component is always added as the sub motion, flagged isSub, whatever the main
		// component is.
		m_sub_special_motion = m_unit.gameObject.AddComponent<UnitSpecialMotionBuff>();
		m_sub_special_motion.Init((TelvaTixBase)m_unit, m_sm_info);
		m_sub_special_motion.isSub = true;

		SetStateList(m_sm_info.step_type);
	}

	public void		SyncAttackInfo()
	{
		if (m_main_special_motion == null) {
			return;
		}
		m_main_special_motion.SyncAttackInfo (); 
	}

	public void			OnEventAttack()
	{
		m_main_special_motion.OnEventAttack ();
		// The sub motion's attack event fires only when the main motion is itself a buff or
		// debuff.
		if (m_sm_info.component_id == GameClass.SpecialMotionInfo.eComponentId.BUFF_DEBUFF) {
			m_sub_special_motion.OnEventAttack ();
		}
	}

	/// <summary>
	/// サブによるEnemiesへの攻撃処理を行う
	/// _type == 0:PreAttack, otherwise: PostAttack
	/// </summary>
	/// <param name="_type">Type.</param>
	public void			OnEventSubAttack( int _type = 0 )
	{
		if (_type == 0) {
			m_sub_special_motion.OnEventSubPreAttack ();
		} else {
			m_sub_special_motion.OnEventSubPostAttack ();
		}
	}

	/// <summary>
	/// The lists are stored by reference, and ExecMotion later passes the main and sub lists to the
	/// two components. The call is ignored before a successful Init.
	/// </summary>
	public void		SetTargetParam( Vector3 _position, Bounds _bounds, List<UnitBase> _main_targets, List<UnitBase> _sub_targets )
	{
		if (m_sm_info == null) {
			return;
		}
		
		m_target_position = _position;
		m_target_bounds = _bounds;
		m_main_targets = _main_targets;
		m_sub_targets = _sub_targets;
	}

	public List<UnitBase>	GetTargets(int limit)
	{
		List<UnitBase> list = new List<UnitBase>();

		// Any limit of 0 or less, with -1 mapped to 0, means no cap. Only UnitEnemyBase entries
		// are kept: with limit 2 and targets [ally, enemyA, enemyB, enemyC], the result is
		// [enemyA, enemyB].
		if (limit == -1) {
			limit = 0;
		}
		int num = 0;
		if(m_main_targets == null){
			return list;
		}

		for (int i = 0; i < m_main_targets.Count; i++) {
			if (m_main_targets [i] as UnitEnemyBase == null) {
				continue;
			}
			list.Add (m_main_targets [i]);
			num++;
			if( limit > 0 && num >= limit ){
				return list;
			}
		}
		
		return list;
	}

	/// <summary>
	/// Returns the list the main component got from Exec, or null if no main component exists.
	/// </summary>
	public List<UnitBase> GetMainTargets()
	{
		if (m_main_special_motion != null) {
			return m_main_special_motion.GetTargets ();
		}
		return null;
	}

	public void ExecMotion()
	{
		if (m_sm_info == null) {
			return;
		}
		
		// SetTargetParam must have set a non-null main target list first, because
		// CalcStepInTargetWorldPos iterates it with foreach.
		m_state_index = 0;

		CalcStepInTargetWorldPos ();

		m_is_need_change_animation = true;

		// The camera call comes before both components get their targets and the first state is
		// entered.
		m_unit.battleCamera.OnCutSceneHide(true);

		m_main_special_motion.Exec( m_target_position, m_main_targets );
		m_sub_special_motion.Exec(m_target_position, m_sub_targets);
		
		m_is_first_anm = true;
		ChangeSMState(m_sm_state_list[0]);
	}

	public bool IsEnableSM()
	{
		if (m_sm_info == null){
			return false;
		}

		if( !m_unit.IsStateEnableSkill() ){
			return false;
		}

		return true;
	}
	
	public Transform GetTransform()
	{
		if (m_main_special_motion == null) {
			return null;
		}

		return m_main_special_motion.GetLeaderSkillTransform();
	}

	public float GetAreaWidth()
	{
		if (m_sm_info == null) {
			return 0f;
		}

		float width = 0f;
		// MOTION reads the width from the per-motion setting; ENEMY grows with hit_max. PLAYER is
		// 0 for a single hit, else it also grows with hit_max. MYSELF, OTHER and any other type
		// give 0.
		switch( m_sm_info.area_type ){
			case GameClass.SpecialMotionInfo.eEffectAreaType.MOTION:
				if (m_sm_setting != null && m_sm_setting.smSettingParams.Length >= m_sm_info.atk_motion_number) {
					width = m_sm_setting.smSettingParams [m_sm_info.atk_motion_number - 1].smAreaValue;
				}
				break;
			case GameClass.SpecialMotionInfo.eEffectAreaType.ENEMY:
				width = OKUtility.ARTS_AREA_DEFAULT + m_sm_info.hit_max * OKUtility.ARTS_AREA_INCREMENT_ENEMY;
				break;
			case GameClass.SpecialMotionInfo.eEffectAreaType.PLAYER:
				if (m_sm_info.hit_max == 1) {
					width = 0f;
				} else {
					width = OKUtility.ARTS_AREA_DEFAULT + m_sm_info.hit_max * OKUtility.ARTS_AREA_INCREMENT_PLAYER;
				}
				break;
			case GameClass.SpecialMotionInfo.eEffectAreaType.MYSELF:
			case GameClass.SpecialMotionInfo.eEffectAreaType.OTHER:
				width = 0f;
				break;
		}

		return width;
	}

	/// <summary>
	/// ステートリストを設定する
	/// </summary>
	/// <param name="_step_type"></param>
	private void	 SetStateList( UnitBase.eStepType _step_type )
	{
		// Each order decides where stepping happens relative to setup and execution, for example
		// LOOP_STEP_IN_OUT runs the loop before stepping in and out. An unlisted step type leaves
		// the list empty.
		m_sm_state_list.Clear ();
		switch( _step_type ){
			case UnitBase.eStepType.NONE:
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.STEP_IN_ONLY:
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.STEP_IN_OUT:
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_OUT );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.STEP_IN_SETUP_ATK:
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_OUT );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.LOOP_ONLY:
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.LOOP_STEP_IN_OUT:
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_OUT );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.STEP_IN_LOOP_OUT:
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.STEP_OUT );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
			case UnitBase.eStepType.STEP_IN_SETUP_LOOP:
				m_sm_state_list.Add ( eSpecialMotionState.STEP_IN );
				m_sm_state_list.Add ( eSpecialMotionState.SM_SETUP );
				m_sm_state_list.Add ( eSpecialMotionState.SM_EXEC );
				m_sm_state_list.Add ( eSpecialMotionState.WAIT_FINISH );
				break;
		}
	}

	/// <summary>
	/// Past the last entry it returns without a transition, so the final state, WAIT_FINISH, keeps
	/// running.
	/// </summary>
	private void Next()
	{
		m_state_index++;
		m_is_first_anm = false;
		if (m_state_index >= m_sm_state_list.Count) {
			return;
		}

		m_is_need_change_animation = true;

		ChangeSMState(m_sm_state_list[m_state_index]);
	}

	/// <summary>
	/// Returns 0 when no setting exists or the array has no entry for this motion number.
	/// </summary>
	private float   GetStepinDistance()
	{
		if( m_sm_setting == null || m_sm_setting.smSettingParams.Length < m_sm_info.atk_motion_number ){
			return 0f;
		}

		return m_sm_setting.smSettingParams[ m_sm_info.atk_motion_number - 1 ].smStepinValue;
	}

	/// <summary>
	/// ステップインによるY座標の補正が有効かどうか
	/// </summary>
	/// <returns></returns>
	private bool	UseStepinOffsetY()
	{
		if( m_sm_setting == null || m_sm_setting.smSettingParams.Length < m_sm_info.atk_motion_number ){
			return false;
		}

		return m_sm_setting.smSettingParams[ m_sm_info.atk_motion_number - 1 ].smUseStepinOffsetY;
	}

	/// <summary>
	/// ステップインのY座標の補正量
	/// </summary>
	/// <returns></returns>
	private float GetStepinOffsetY()
	{
		return m_sm_setting.smSettingParams[ m_sm_info.atk_motion_number - 1 ].smStepinOffsetY;
	}

		/// <summary>
	/// ステップインによるX座標の補正が有効かどうか
	/// </summary>
	/// <returns></returns>
	private bool	UseStepinOffsetX()
	{
		if( m_sm_setting == null || m_sm_setting.smSettingParams.Length < m_sm_info.atk_motion_number ){
			return false;
		}

		return m_sm_setting.smSettingParams[ m_sm_info.atk_motion_number - 1 ].smUseStepinOffsetX;
	}

	private void ChangeSMState( eSpecialMotionState _new_state )
	{
		m_current_state = _new_state;
		stateMachine.ChangeState( _new_state, false );
	}

	/// <summary>
	/// Counts only when animator layer 0 is actually playing the clip for the current state and has
	/// reached the end, so a frame still playing the previous clip does not advance the sequence.
	/// </summary>
	private bool IsFinishedAnimation()
	{
		if (m_unit.unitAnimation.GetCurrentAnimatorStateInfo (0).IsName (GetAnimationNameByStateCur()) == true) {
			if (m_unit.unitAnimation.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1f) {
				return true;
			}
		}
		return false;
	}

	public string GetAnimationNameByStateCur()
	{	
		switch (m_current_state) {
		case eSpecialMotionState.SM_SETUP:	return ANIM_NAME_BTL_SM_SETUP;
		case eSpecialMotionState.STEP_IN:	return ANIM_NAME_BTL_SM_STEP_IN;
		case eSpecialMotionState.SM_EXEC:	return ANIM_NAME_BTL_SM_NORMAL;
		case eSpecialMotionState.STEP_OUT:	return ANIM_NAME_BTL_SM_STEP_BACK;
		default:	break;
		}

		// WAIT_FINISH, and any state without a listed clip, maps to the idle clip.
		return "Btl_Idle";
	}

	/// <summary>
	/// 親玉(主人公)に対応したステートごとのアニメーション名を設定する
	/// </summary>
	private void SetSMAnimationNames()
	{
		// The names are fixed to motion 01 whatever atk_motion_number holds.
		ANIM_NAME_BTL_SM_SETUP	 = "Btl_Sp01_SetUp";
		ANIM_NAME_BTL_SM_STEP_IN = "Btl_Sp01_StepIn";
		ANIM_NAME_BTL_SM_STEP_BACK = "Btl_Sp01_StepOut";
		ANIM_NAME_BTL_SM_NORMAL = "Btl_Sp01_Loop";
	}

	#region public method

	public void Run()
	{
		// Runs the current state's update handler; call once per frame after ExecMotion.
		stateMachine.ExecUpdate();
	}

	public bool	IsNeedChangeAnimation()
	{
		return m_is_need_change_animation;
	}

	public void ResetChangeAnimationFlag()
	{
		m_is_need_change_animation = false;
	}

	#endregion

	#region private methods

	/// <summary>
	/// Interpolates from the start to the target over m_step_move_second. X moves the unit's
	/// transform, while Y moves only unitImage. Example: a 0.6 s step at deltaTime 0.25 gives t of
	/// 0.417, 0.833, then 1 after clamping, where it finishes.
	/// </summary>
	private void MoveStep()
	{
		if (m_is_finish_step == true) {
			return;
		}

		m_step_elapsed_time = Mathf.Min(m_step_move_second, m_step_elapsed_time + Time.deltaTime);
		Vector2 current_pos = Vector2.Lerp(new Vector2(m_stepin_start_world_x, m_stepin_start_world_y), new Vector2(m_stepin_target_world_x, m_stepin_target_world_y), m_step_elapsed_time/m_step_move_second );
		m_unit.transform.position = new Vector3 (current_pos.x, m_unit.transform.position.y, m_unit.transform.position.z);
		m_unit.unitImage.position = new Vector3 (m_unit.unitImage.transform.position.x, current_pos.y, m_unit.unitImage.transform.position.z);
		if (m_step_elapsed_time >= m_step_move_second) {
			m_is_finish_step = true;
		}
	}

	/// <summary>
	/// 親玉(主人公)のスペシャルモーションセットアップ
	/// </summary>
	private void StmUpdateSMSetup()
	{
		// The attack is processed each frame while the setup clip plays, and the state advances
		// once that clip has ended.
		m_main_special_motion.AttackProc();
		if (IsFinishedAnimation () == true) {
			Next ();
		}
	}

	private void StmEnterStepIn() 
	{		
	}

	private void	CalcStepInTargetWorldPos()
	{
		// The target bounds' horizontal edges are scaled by the image's world scale so they can be
		// added to the target position.
		float current_x_min = m_target_bounds.min.x * m_unit.unitImage.transform.lossyScale.x;
		float current_x_max = m_target_bounds.max.x * m_unit.unitImage.transform.lossyScale.x;

		const float CENTER_THRETSHOLD = 0.01f;

		m_is_finish_step = false;
		m_stepin_start_world_x = m_unit.unitImage.transform.position.x;
		m_stepin_start_world_y = m_unit.unitImage.transform.position.y;

		float target_y = 0f;
		int collider_num = 0;
		bool use_target_bounds = false;
		float target_y_min_w = float.MaxValue;
		float target_y_max_w = float.MinValue;

		// Targets on the ground add their image Y to the range. Flying targets count only when the
		// Y offset is on, and add their colliders' full vertical extent. The unit itself is
		// skipped if it is in the list.
		foreach( UnitBase target in m_main_targets ){
			if( m_unit == target ){
				continue;
			}

			if( !target.isFlying ){
				float tmp_y = target.unitImage.transform.position.y;
				if( tmp_y < target_y_min_w){
					target_y_min_w = tmp_y;
				}
				if( tmp_y > target_y_max_w){
					target_y_max_w = tmp_y;
				}
				collider_num++;
			} else {
				// 飛行キャラの場合(Y座標)

				if( !UseStepinOffsetY() ){
					continue;
				}
				use_target_bounds = true;
				collider_num++;
				foreach( CircleCollider2D collider in target.sphereColliders ){
					if( collider.bounds.min.y < target_y_min_w ){
						target_y_min_w = collider.bounds.min.y;
					}
					if( target_y_max_w < collider.bounds.max.y ){
						target_y_max_w = collider.bounds.max.y;
					}
				}
			}
		}
			
		// Midpoint of the collected range, for example ground targets at y 1 and 3 give 2. With no
		// counted target, the unit keeps its own Y.
		target_y = (target_y_min_w + target_y_max_w) * 0.5f;

		m_stepin_target_world_y = (collider_num <= 0 ? m_unit.unitImage.transform.position.y : target_y);
			
		// ターゲットが飛行キャラの場合
		if( UseStepinOffsetY() && use_target_bounds ){
			// The offset scales with the image's X scale, then half the unit's own collider height
			// is taken off the aim point.
			m_stepin_target_world_y += GetStepinOffsetY() * m_unit.unitImage.transform.lossyScale.x;
			// self stepin adjust
			float self_y_min_w = float.MaxValue;
			float self_y_max_w = float.MinValue;
			foreach( CircleCollider2D collider in m_unit.sphereColliders ){
				Debug.Log( collider.gameObject.name );
				if( collider.bounds.min.y < self_y_min_w ){
					self_y_min_w = collider.bounds.min.y;
				}
				if( self_y_max_w < collider.bounds.max.y ){
					self_y_max_w = collider.bounds.max.y;
				}
			}
			float self_target_diff = ( self_y_max_w - self_y_min_w ) * 0.5f ;
			m_stepin_target_world_y -= self_target_diff;
		}

		m_start_dir = m_unit.moveDirection;

		// ステップイン時のx座標補正がONの場合
		if( UseStepinOffsetX() ){
			float target_x = 0f;
			float target_x_min_w = float.MaxValue;
			float target_x_max_w = float.MinValue;

			foreach( UnitBase target in m_main_targets ){
				if( m_unit == target ){
					continue;
				}

				float tmp_x = target.unitImage.position.x;
				if( tmp_x < target_x_min_w){
					target_x_min_w = tmp_x;
				}
				if( tmp_x > target_x_max_w){
					target_x_max_w = tmp_x;
				}
			}

			target_x = (target_x_min_w + target_x_max_w) * 0.5f;

			// check center
			if( m_target_position.x > m_stepin_start_world_x || Mathf.Abs( m_target_position.x - m_stepin_start_world_x) <= CENTER_THRETSHOLD ){
				m_unit.SetDirection( UnitBase.eMoveDirection.RIGHT, false );
				m_stepin_target_world_x = target_x + (-GetStepinDistance() * m_unit.unitImage.transform.lossyScale.x);
			} else {
				m_unit.SetDirection( UnitBase.eMoveDirection.LEFT, false );
				m_stepin_target_world_x = target_x + (GetStepinDistance() * m_unit.unitImage.transform.lossyScale.x);
			}
		}else{
			if( m_target_position.x > m_stepin_start_world_x || Mathf.Abs( m_target_position.x - m_stepin_start_world_x) <= CENTER_THRETSHOLD ){
				m_unit.SetDirection( UnitBase.eMoveDirection.RIGHT, false );
				// Example: target x 5, start x 0, bounds min -1, scale 1, distance 2 faces right
				// and gives 5 - 1 - 2 = 2. Moving left uses the bounds max edge and adds the
				// distance instead.
				m_stepin_target_world_x = m_target_position.x + current_x_min + (-GetStepinDistance() * m_unit.unitImage.transform.lossyScale.x);
			} else {
				m_unit.SetDirection( UnitBase.eMoveDirection.LEFT, false );
				m_stepin_target_world_x = m_target_position.x +current_x_max + (GetStepinDistance() * m_unit.unitImage.transform.lossyScale.x);
			}
		}

		m_step_move_second = m_stepin_second;
		m_step_elapsed_time = 0f;

		// Both step positions are exposed with z set to 0; the step-out goes back to where the
		// image stood before the step-in.
		m_step_in_pos = new Vector3(m_stepin_target_world_x, m_stepin_target_world_y, 0f);
		m_step_out_pos = new Vector3(m_stepin_start_world_x, m_stepin_start_world_y, 0f);
	}

	private void StmUpdateStepIn()
	{
		m_main_special_motion.AttackProc();
		MoveStep();

		// Advances only when both the step-in clip and the movement have finished, whichever ends
		// later.
		if (IsFinishedAnimation() == true && m_is_finish_step) {
			Next();
		}
	}

	private void StmUpdateSMExec()
	{
		m_main_special_motion.AttackProc();
		if (IsFinishedAnimation() == true) {
			Next ();
		}
	}

	/// <summary>
	/// Swaps start and target so MoveStep returns to the pre-step-in position, and uses the
	/// step-out duration.
	/// </summary>
	private void StmEnterStepOut() 
	{
		m_is_finish_step = false;
		Vector2 temp_pos = new Vector2(m_stepin_target_world_x, m_stepin_target_world_y);
		m_stepin_target_world_x = m_stepin_start_world_x;
		m_stepin_target_world_y = m_stepin_start_world_y;
		m_stepin_start_world_x = temp_pos.x;
		m_stepin_start_world_y = temp_pos.y;

		m_step_move_second = m_stepout_second;
		m_step_elapsed_time = 0f;
	}

	private void StmUpdateStepOut()
	{
		m_main_special_motion.AttackProc();
		MoveStep();

		if (IsFinishedAnimation() == true && m_is_finish_step) {
			// Facing is restored to its pre-step-in value before moving to the next state.
			m_unit.SetDirection( m_start_dir, false );
			Next ();
		}
	}

	/// <summary>
	/// Terminal state; nothing runs until ExecMotion restarts the sequence.
	/// </summary>
	private void StmUpdateWaitFinish()
	{
	}

	#endregion
}
