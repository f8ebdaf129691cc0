/*
 * Runs the orthographic battle camera through a state machine keyed by eState, built lazily by the
 * stateMachine property. Most states only write m_target_camera_pos and m_target_camera_size, and
 * Update then eases the real camera toward those targets with SyncCameraSize and SyncCameraPos.
 * AUTO, CUTSCENE, FOCUS_CANNON and AIM_CANNON write the camera themselves, and MOVE_FREE leaves it
 * untouched. Outside callers switch states through StateChangeEeee, which prepares per-state
 * fields before the change. Cut scenes are driven by a CutSceneController installed with
 * SetCutSceneController and fed by the OnCutScene* calls. The class also turns drags into cannon
 * movement, runs two shake effects and sets Time.timeScale for speed-up and cut scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleCamera : CameraBase
{
	private const float DEFAULT_SCALE = 1.7f;

	private const string CANNON_CONTROL = "Prefabs/Battle/CannonControl";

	private const float WEAK_WAIT_TIME = 1.5f;

	private const float AUTO_CAM_MOVE_SPEED_X = 0.1f;

	private const float AUTO_CAM_MOVE_SPEED_Y = 0.1f;

	private const float AUTO_CAM_ZOOM_SPEED = 0.05f;

	private const float CAMERA_FOV_WIDTH = 2000f;

	private const float CUTIN_MERGE_TIME = 0.5f;

	[UnityEngine.SerializeField]
	private float m_target_camera_size;

	[UnityEngine.SerializeField]
	private UnityEngine.Vector3 m_target_camera_pos;

	[UnityEngine.SerializeField]
	private float m_camera_pos_xmin;

	[UnityEngine.SerializeField]
	private float m_camera_pos_xmax;

	/// <summary>
	/// Running offset added by SetCameraPositionMinXOff. It is the base of the left bound in
	/// MOVE_USER and of the positions set by SetTargetPosition and MOVE_SHIP.
	/// </summary>
	private float m_cur_cannon_pos;

	[UnityEngine.SerializeField]
	private float m_default_camera_pos_xmin;

	[UnityEngine.SerializeField]
	private float m_default_camera_pos_xmax;

	/// <summary>
	/// Camera root position captured in Init; UpdateShake keeps its y as the resting height.
	/// </summary>
	private UnityEngine.Vector3 m_default_root_pos;

	/// <summary>
	/// Clip planes captured in Init; SetFar and SetNear never set a plane closer in than these
	/// defaults.
	/// </summary>
	private float m_default_far;

	private float m_default_near;

	private static readonly float SYNC_VIW_SPEED_DEF = 7f;

	private static readonly float SYNC_POS_SPEED_DEF = 6f;

	private static readonly float DEFAULT_MOVE_EXIT_MOVE_SPEED = -10f;

	/// <summary>
	/// Signed x speed per second for MOVE_EXIT, reset to -10 by StateChangeEeee(MOVE_EXIT).
	/// </summary>
	private float m_next_wave_effect_movespeed_cur_value;

	private static readonly float DEFAULT_MOVE_EXIT_MOVE_SPEED_ADD_VALUE = 1f;

	/// <summary>
	/// Per-second increase applied to the MOVE_EXIT speed; this value itself grows by 0.1 per
	/// second.
	/// </summary>
	private float m_next_wave_effect_movespeed_add_value;

	private static readonly float MOVE_SPEED_COEF = 1f;

	/// <summary>
	/// Long screen side divided by short side, so it is at least 1 in either orientation.
	/// </summary>
	private float m_camera_aspect;

	/// <summary>
	/// Where the aspect falls between 1.33 and 1.77, clamped to 0..1; SyncCameraPos uses it to
	/// shrink the right bound on narrower screens.
	/// </summary>
	private float m_screen_ratio;

	private const float BASE_RIGHT_MARGIN = 150f;

	private const float MARGIN_AFTER_ENEMY_BASE = 250f;

	private float m_boss_warning_waittime;

	private float m_boss_warning_src_xpos;

	private float m_boss_warning_dst_xpos;

	private float m_boss_warning_src_camera_size;

	private float m_boss_warning_dst_camera_size;

	private bool m_boss_warning_finish;

	/// <summary>
	/// Serves as three values in the boss warning: the lerp rate per second, the snap distance in
	/// units, and the hold time in seconds.
	/// </summary>
	private static readonly float BOSS_WARNING_LERP_TIME = 2f;

	/// <summary>
	/// Countdown in seconds for the WAIT state; StateChangeEeee(WAIT) resets it to 1.5.
	/// </summary>
	private float wait_time = 1.5f;

	/// <summary>
	/// State that WAIT returns to once its countdown ends.
	/// </summary>
	private BattleCamera.eState back_state = BattleCamera.eState.WAIT;

	/// <summary>
	/// Speed-up requested through SpeedUpMode; while acceleration is available, Update keeps
	/// timeScale at SPEED_UP_MODE whatever the state.
	/// </summary>
	private bool m_accelerate;

	/// <summary>
	/// Speed-up toggled through SpeedUpToggle; Update applies it only while the state is AUTO.
	/// </summary>
	private bool m_accelerate_toggle;

	/// <summary>
	/// Set once Update has forced timeScale back to 1, so later frames do not assign it again;
	/// re-entering AUTO with the toggle on clears it.
	/// </summary>
	private bool m_accelerate_toggle_override;

	/// <summary>
	/// Static, so shared by every BattleCamera; tells whether Update applied speed-up on its last
	/// frame.
	/// </summary>
	public static bool Accelerated = false;

	/// <summary>
	/// Skill framing bounds in local x, written by StateChangeEeee(PREPARE_SKILL). A max of -1
	/// means no skill framing; AUTO and MOVE_SKILL requests reset it to that.
	/// </summary>
	private float m_skill_max_x = -1f;

	private float m_skill_min_x = -1f;

	private static readonly float START_UPDATE_CAMERA_POS_MAX = 1200f;

	/// <summary>
	/// Unit x beyond which SetCameraPositionMaxX starts pushing the right limit; reset to 1200 by
	/// Init and raised with each push.
	/// </summary>
	private float m_start_update_camera_pos_max;

	/// <summary>
	/// Size restored by ResetPositionAndSize and saved by BackupSize.
	/// </summary>
	private float m_backup_size = 1.7f;

	/// <summary>
	/// World x computed by SetWorldLimit from a right limit, exposed through worldLimit.
	/// </summary>
	private float m_world_limit = 9999.9f;

	/// <summary>
	/// Remaining frames of the simple shake; UpdateShake lowers it by one each frame.
	/// </summary>
	private int m_shate_frame_time;

	/// <summary>
	/// Unit the follow states track. SyncCameraPos also raises y for it and allows a faster pan
	/// while it is set.
	/// </summary>
	private UnitBase m_chase_unit;

	private float m_elapsed_time;

	/// <summary>
	/// Change in target size per second used by StmBcamUpdateMoveMems; its sign decides whether the
	/// size grows or shrinks.
	/// </summary>
	private float m_camera_resize_speed;

	[UnityEngine.SerializeField]
	private float m_revert_camera_size;

	/// <summary>
	/// Zero means MOVE_UNIT has not yet fetched the chased unit's rest time for the current shot;
	/// it then reads it once.
	/// </summary>
	private float m_rest_on_ground_time;

	private float m_knock_waittime;

	private static readonly float FOCUS_CANNON_TIME = 0.8f;

	private static readonly float CAMRA_KNOCK_YOIN_SEC = 1f;

	private static readonly float VIEW_POINT_CORRECTION_VALUE = -110f;

	/// <summary>
	/// ShakeEx state: seconds left, total seconds, sine frequency in radians per second, peak
	/// offset and direction.
	/// </summary>
	private float m_shake_ex_timer;

	private float m_shake_ex_timer_max;

	private float m_shake_ex_frequency = 50f;

	private float m_shake_ex_amplitude;

	private BattleCamera.SHAKE_DIRECTION m_shake_ex_direction;

	/// <summary>
	/// Noise sources for RANDOM shakes, created on the first RANDOM ShakeEx call and reused
	/// afterwards.
	/// </summary>
	private Randomizer m_xRd;

	private Randomizer m_yRd;

	/// <summary>
	/// Backing field of stateMachine. StateChangeEeee and the state methods call it directly, which
	/// only works once the property has built it (Init and Update read the property).
	/// </summary>
	private StateMachine<BattleCamera.eState> m_fsm_bcam;

	[UnityEngine.SerializeField]
	private UnityEngine.Camera m_camera_ui;

	/// <summary>
	/// Init's orthographic size, at least BATTLE_CAMERA_SIZE_MIN; divisor of the vertical
	/// correction in SyncCameraPos.
	/// </summary>
	private float m_camera_scale_org;

	/// <summary>
	/// Set by ExecFinish and ExecFail. Once set, AUTO computes its frame one more time, marks the
	/// snapshot as taken, and then keeps reusing that frame.
	/// </summary>
	private bool m_battle_over;

	private bool m_battle_result;

	private bool m_snapshot_taken;

	private UnityEngine.Animator m_anim;

	/// <summary>
	/// Set when a cut scene starts during the intro. The next StateChangeEeee(AUTO) then goes to
	/// MOVE_SHIP instead, and clearing the cut scene leaves the footer UI as it is.
	/// </summary>
	private bool m_intro;

	/// <summary>
	/// Override channel owning the current cut scene; 0 means none. SetCutSceneController only lets
	/// a clear with the same channel release it.
	/// </summary>
	private int m_cutscene_override;

	/// <summary>
	/// Current size divided by BATTLE_CAMERA_SIZE_MAX, refreshed by Update every frame, so it
	/// reaches 1 at full zoom-out.
	/// </summary>
	private float m_reverse_zoom;

	private bool m_is_ignore_cut_scene_camera_target;

	private BattleCamera.eState m_cached_state;

	/// <summary>
	/// Drag direction of the cannon: -1, 0 or +1. Zero means no drag is in progress, and the next
	/// OnDrag picks a side.
	/// </summary>
	private float m_cannonDirection;

	/// <summary>
	/// Animation speed and movement multiplier for the cannon: 2.2 forward, 1 reverse, 0 when
	/// stopped.
	/// </summary>
	private float m_cannonSpeed;

	private CannonControl m_controlUI;

	/// <summary>
	/// AUTO's framing center in local coordinates before it is lerped into m_target_camera_pos.
	/// </summary>
	private float m_target_x;

	private float m_target_y;

	/// <summary>
	/// Right framing limits computed in AUTO: m_max_x is the safe zone, and m_max_display_x also
	/// filters enemy targets.
	/// </summary>
	private float m_max_x;

	private float m_max_display_x;

	public int cutSceneOverrideChannel
	{
		get
		{
			return this.m_cutscene_override;
		}
	}

	public bool cutSceneOverride
	{
		get
		{
			return this.m_cutscene_override != 0;
		}
	}

	public float reverseZoom
	{
		get
		{
			return this.m_reverse_zoom;
		}
	}

	/// <summary>
	/// Looked up by object name on first read and cached afterwards.
	/// </summary>
	private UIRoot root
	{
		get
		{
			if (this.m_root == null)
			{
				this.m_root = UnityEngine.GameObject.Find("UIRoot").GetComponent<UIRoot>();
			}
			return this.m_root;
		}
	}

	/// <summary>
	/// Fixed expression that ignores Init's argument; MOVE_SHIP resets the left limit to the same
	/// value.
	/// </summary>
	private float cameraPosXMin
	{
		get
		{
			return -200f - OKUtility.PANEL_WIDTH_HALF;
		}
	}

	private float cameraPosXMax
	{
		get
		{
			return this.m_default_camera_pos_xmax;
		}
	}

	public float worldLimit
	{
		get
		{
			return this.m_world_limit;
		}
	}

	/// <summary>
	/// Parent of the camera object. UpdateShake moves this root rather than the camera, so the
	/// shake offset stays independent of the position the sync writes.
	/// </summary>
	private UnityEngine.GameObject cameraRoot
	{
		get
		{
			if (this.m_camera_root == null)
			{
				this.m_camera_root = base.transformex.transform.parent.gameObject;
			}
			return this.m_camera_root;
		}
	}

	private StageLayerScroll[] m_layers;

	private UIRoot m_root;

	private UnityEngine.GameObject m_camera_root;

	/// <summary>
	/// Camera on this GameObject, cached on first read.
	/// </summary>
	public UnityEngine.Camera mainCamera
	{
		get
		{
			if (this.m_main_camera == null)
			{
				this.m_main_camera = base.GetComponent<UnityEngine.Camera>();
			}
			return this.m_main_camera;
		}
	}

	public UnityEngine.Transform trsMainCamera
	{
		get
		{
			if (this.m_trs_main_camera == null)
			{
				this.m_trs_main_camera = this.mainCamera.transform;
			}
			return this.m_trs_main_camera;
		}
	}

	private UnityEngine.Camera m_main_camera;

	private UnityEngine.Transform m_trs_main_camera;

	/// <summary>
	/// Found by object name on first read; used to toggle background transparency in cut scenes.
	/// </summary>
	private StageBackgroundManager stageBackgroundManager
	{
		get
		{
			if (this.m_background_manager == null)
			{
				this.m_background_manager = UnityEngine.GameObject.Find("StageBackgroundManager").GetComponent<StageBackgroundManager>();
			}
			return this.m_background_manager;
		}
	}

	private StageBackgroundManager m_background_manager;

	/// <summary>
	/// Built on first read, starting in MOVE_USER. MOVE_FREE shares MOVE_USER's empty update, so
	/// neither moves the camera. Only MOVE_UNIT, FOCUS_CANNON, TUTORIAL_FOUCS and MOVE_FRONT get
	/// enter methods. MOVE_FINISH, MOVE_FAIL and PREPARE_SKILL get no method, and StateChangeEeee
	/// never switches the machine to them.
	/// </summary>
	private StateMachine<BattleCamera.eState> stateMachine
	{
		get
		{
			if (this.m_fsm_bcam == null)
			{
				this.m_fsm_bcam = new StateMachine<BattleCamera.eState>(BattleCamera.eState.MOVE_USER);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_USER, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveUser), null, null, null, null);
				StateMachine<BattleCamera.eState> fsm_bcam = this.m_fsm_bcam;
				BattleCamera.eState value = BattleCamera.eState.MOVE_UNIT;
				StateMachineContext.StateMethod update = new StateMachineContext.StateMethod(this.StmBcamUpdateMoveUnit);
				StateMachineContext.StateMethod enter = new StateMachineContext.StateMethod(this.StmBcamEnterMoveUnit);
				StateMachineContext.StateMethod exit = null;
				fsm_bcam.Add(value, update, null, null, enter, exit);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_MEMS, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveMems), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_MINX, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveMinx), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_SHIP, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveShip), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_FIRE, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveFire), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_EXIT, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveExit), null, null, null, null);
				fsm_bcam = this.m_fsm_bcam;
				value = BattleCamera.eState.FOCUS_CANNON;
				update = new StateMachineContext.StateMethod(this.StmBcamUpdateFocusCannon);
				enter = new StateMachineContext.StateMethod(this.StmBcamEnterFocusCannon);
				exit = null;
				fsm_bcam.Add(value, update, null, null, enter, exit);
				this.m_fsm_bcam.Add(BattleCamera.eState.AIM_CANNON, new StateMachineContext.StateMethod(this.StmBcamUpdateAimCannon), null, null, null, null);
				fsm_bcam = this.m_fsm_bcam;
				value = BattleCamera.eState.TUTORIAL_FOUCS;
				update = new StateMachineContext.StateMethod(this.StmBcamUpdateTutorialFoucs);
				enter = new StateMachineContext.StateMethod(this.StmBcamEnterTutorialFoucs);
				exit = null;
				fsm_bcam.Add(value, update, null, null, enter, exit);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_BOSS_BGN, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveBossBgn), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_BOSS_EXE, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveBossExe), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_BOSS_END, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveBossEnd), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.WAIT, new StateMachineContext.StateMethod(this.StmBcamUpdateWait), null, null, null, null);
				fsm_bcam = this.m_fsm_bcam;
				value = BattleCamera.eState.MOVE_FRONT;
				update = new StateMachineContext.StateMethod(this.StmBcamUpdateMoveFront);
				enter = new StateMachineContext.StateMethod(this.StmBcamEnterMoveFront);
				exit = null;
				fsm_bcam.Add(value, update, null, null, enter, exit);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_STOP, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveStop), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_SKILL, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveSM), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.AUTO, new StateMachineContext.StateMethod(this.StmBcamUpdateAuto), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.CUTSCENE, new StateMachineContext.StateMethod(this.StmBcamUpdateCutScene), null, null, null, null);
				this.m_fsm_bcam.Add(BattleCamera.eState.MOVE_FREE, new StateMachineContext.StateMethod(this.StmBcamUpdateMoveUser), null, null, null, null);
			}
			return this.m_fsm_bcam;
		}
	}

	public bool IsBossWarningFinish
	{
		get
		{
			return this.m_boss_warning_finish;
		}
	}

	/// <summary>
	/// Compares this transform's local x with the current left limit, not the target position.
	/// </summary>
	public bool IsMinX
	{
		get
		{
			return base.transformex.localPosition.x <= this.m_camera_pos_xmin;
		}
	}

	/// <summary>
	/// Loads the cannon control prefab, places it under the unit manager's parent, and points it at
	/// this camera; the later drag and AUTO code assumes m_controlUI exists.
	/// </summary>
	public void Awake()
	{
		UnityEngine.GameObject original = (UnityEngine.GameObject)UnityEngine.Resources.Load("Prefabs/Battle/CannonControl");
		this.m_controlUI = GL3UIUtility.CreateInstance(original, this.unitManager.transformex.transform.parent, "CannonControl").GetComponent<CannonControl>();
		this.m_controlUI.m_camera = this.mainCamera;
		this.m_controlUI.transformex.localScale = UnityEngine.Vector3.one * 2.5f;
	}

	/// <summary>
	/// Per frame: run the state, sync toward the targets for states that do not write the camera,
	/// then apply cut-scene effects and both shakes on top. Nothing runs while the battle manager
	/// refuses camera execution.
	/// </summary>
	private void Update()
	{
		if (!this.battleManager.CanExecuteCamera())
		{
			return;
		}
		this.stateMachine.ExecUpdate();
		this.m_cached_state = this.stateMachine.stateCur;
		// These five states either write the camera themselves or deliberately leave it still, so
		// running the sync would fight them.
		if (this.m_cached_state != BattleCamera.eState.AUTO && this.m_cached_state != BattleCamera.eState.CUTSCENE && this.m_cached_state != BattleCamera.eState.FOCUS_CANNON && this.m_cached_state != BattleCamera.eState.AIM_CANNON && this.m_cached_state != BattleCamera.eState.MOVE_FREE)
		{
			this.SyncCameraSize();
			this.SyncCameraPos();
		}
		this.m_reverse_zoom = this.mainCamera.orthographicSize / OKUtility.BATTLE_CAMERA_SIZE_MAX;
		this.UpdateCutSceneEffects();
		this.UpdateShake();
		this.UpdateShakeEx();
		if (this.IsCutScene())
		{
			this.battleUI.UpdateMaskPos();
		}
		// With acceleration unavailable, a raised timeScale is dropped to 1 only once; the
		// override flag stops later frames from assigning it again.
		if (!this.battleManager.IsAccelerationAvailable())
		{
			if (UnityEngine.Time.timeScale > 1f && !this.m_accelerate_toggle_override)
			{
				this.m_accelerate_toggle_override = true;
				UnityEngine.Time.timeScale = 1f;
			}
		}
		else if (this.m_accelerate)
		{
			UnityEngine.Time.timeScale = OKUtility.SPEED_UP_MODE;
			BattleCamera.Accelerated = true;
		}
		else if (this.m_accelerate_toggle)
		{
			if (this.m_cached_state == BattleCamera.eState.AUTO)
			{
				this.m_accelerate_toggle_override = false;
				UnityEngine.Time.timeScale = OKUtility.SPEED_UP_MODE;
				BattleCamera.Accelerated = true;
			}
			else if (UnityEngine.Time.timeScale > 1f)
			{
				if (!this.m_accelerate_toggle_override)
				{
					this.m_accelerate_toggle_override = true;
					UnityEngine.Time.timeScale = 1f;
				}
				BattleCamera.Accelerated = false;
			}
		}
		else
		{
			BattleCamera.Accelerated = false;
		}
	}

	private void FixedUpdate()
	{
		this.stateMachine.ExecFixedUpdate();
	}

	private void LateUpdate()
	{
		this.stateMachine.ExecLateUpdate();
	}

	/// <summary>
	/// Forward drags move the cannon at 2.2 times speed; reverse drags move at 1 with the animation
	/// reversed. The control UI is told the new direction.
	/// </summary>
	private void InitCannonDirection()
	{
		this.m_cannonSpeed = ((this.m_cannonDirection >= 0f) ? 2.2f : 1f);
		this.unitManager.cannonUnit.SetReverse(this.m_cannonDirection < 0f);
		this.unitManager.cannonUnit.SetAnimationSpeed(this.m_cannonSpeed);
		this.m_controlUI.SetDirection(this.m_cannonDirection);
	}

	/// <summary>
	/// Same conditions OnDrag uses to allow cannon movement, minus the entry-effect battle states
	/// and the gesture phase.
	/// </summary>
	public bool IsDraggable()
	{
		return !this.IsTouch2DUI() && this.battleManager.IsEnableScroll() && !this.battleManager.m_lsfs_skill_selectable && this.unitManager.cannonUnit.IsMoveable() && this.stateMachine.stateCur == BattleCamera.eState.AUTO;
	}

	/// <summary>
	/// Ignored during a tutorial, when the server disables speed mode, or before the stage is
	/// cleared. In AUTO without _battle it always turns speed-up off, resetting timeScale only if
	/// it was on. Otherwise it sets the flag and the speed UI, and Update applies the scale.
	/// </summary>
	public void SpeedUpMode(bool _on, bool _battle = false)
	{
		if (BattleTutorialManager.activeTutorialController != null || ServerCache.cacheGameData.speedModeAvailable == 0)
		{
			return;
		}
		if (!this.battleManager.isCleared)
		{
			return;
		}
		if (this.stateMachine.stateCur == BattleCamera.eState.AUTO && !_battle)
		{
			if (this.m_accelerate)
			{
				UnityEngine.Time.timeScale = 1f;
			}
			this.m_accelerate = false;
		}
		else
		{
			this.battleUI.SetActiveSpeedUI(_on);
			this.m_accelerate = _on;
			if (!_on)
			{
				UnityEngine.Time.timeScale = 1f;
			}
		}
	}

	/// <summary>
	/// Same gates as SpeedUpMode; turning it off restores timeScale at once, while turning it on
	/// waits for Update in AUTO.
	/// </summary>
	public void SpeedUpToggle(bool _on)
	{
		if (BattleTutorialManager.activeTutorialController != null || ServerCache.cacheGameData.speedModeAvailable == 0)
		{
			return;
		}
		if (!this.battleManager.isCleared)
		{
			return;
		}
		this.m_accelerate_toggle = _on;
		if (!_on)
		{
			UnityEngine.Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Turns a drag into cannon movement. Sides are compared in viewport x, so the screen-space
	/// drag and the world-space cannon share one 0..1 scale.
	/// </summary>
	private void OnDrag(DragGesture dragGesture)
	{
		if (this.battleManager.state == BattleManager.eState.ENTRY_CANNON_EFFECT || this.battleManager.state == BattleManager.eState.ENTRY_CANNON_EFFECT_WAIT)
		{
			return;
		}
		// Any blocking condition, or the end of the gesture, stops the cannon and zeroes the
		// direction, so the next drag picks its side afresh. Animation speed is 0 while an active
		// skill is paused.
		if (this.IsTouch2DUI() || !this.battleManager.IsEnableScroll() || this.battleManager.m_lsfs_skill_selectable || dragGesture.Phase == ContinuousGesturePhase.Ended || !this.unitManager.cannonUnit.IsMoveable() || this.stateMachine.stateCur != BattleCamera.eState.AUTO)
		{
			this.m_cannonSpeed = (this.m_cannonDirection = 0f);
			this.unitManager.cannonUnit.SetReverse(false);
			if (this.battleManager.pauseActvSkill)
			{
				this.unitManager.cannonUnit.SetAnimationSpeed(0f);
			}
			else
			{
				this.unitManager.cannonUnit.SetAnimationSpeed(1f);
			}
			this.unitManager.cannonUnit.StopMove();
			this.m_controlUI.Off();
			return;
		}
		float x = this.mainCamera.ScreenToViewportPoint(dragGesture.Position).x;
		float x2 = this.mainCamera.WorldToViewportPoint(this.unitManager.cannonUnit.transformex.position).x;
		// First frame of a drag: the side of the pointer relative to the cannon sets the
		// direction.
		if (this.m_cannonDirection == 0f)
		{
			this.m_cannonDirection = ((x >= x2) ? 1f : -1f);
			this.InitCannonDirection();
			this.m_controlUI.On();
		}
		else if ((this.m_cannonDirection < 0f && x > x2) || (this.m_cannonDirection > 0f && x < x2))
		{
			this.m_cannonDirection = -this.m_cannonDirection;
			this.InitCannonDirection();
		}
		else
		{
			UnityEngine.Vector3 dstPos = this.unitManager.cannonUnit.dstPos;
			// Example: move speed 100, deltaTime 0.02, forward gives 1 × 0.02 × 100 × 2.2 = 4.4
			// units right; reverse gives -2.
			dstPos.x += this.m_cannonDirection * UnityEngine.Time.deltaTime * this.unitManager.cannonUnit.GetMoveSpeed() * this.m_cannonSpeed;
			this.unitManager.cannonUnit.SetMove(dstPos);
		}
	}

	/// <summary>
	/// Prepares limits, targets, screen metrics, clip planes, scroll layers and the Animator. It
	/// must run before the states rely on them; it also forces the state to MOVE_USER.
	/// </summary>
	public void Init(float _camera_pos_xmin, float _camera_pos_xmax, StageLayerScroll[] _layers)
	{
		UnityEngine.Camera component = base.GetComponent<UnityEngine.Camera>();
		float orthographicSize = component.orthographicSize;
		this.SetWorldLimit(_camera_pos_xmax);
		UnityEngine.Vector3 localPosition = base.transformex.localPosition;
		float bATTLE_CAMERA_Z = OKUtility.BATTLE_CAMERA_Z;
		UnityEngine.Vector3 lossyScale = base.transformex.lossyScale;
		// Dividing by the lossy x scale sets the local z so that the world z comes out at
		// BATTLE_CAMERA_Z.
		localPosition.z = bATTLE_CAMERA_Z / lossyScale.x;
		base.transformex.localPosition = localPosition;
		this.m_cur_cannon_pos = 0f;
		this.stateMachine.ChangeState(BattleCamera.eState.MOVE_USER, false);
		this.m_target_camera_size = (this.m_revert_camera_size = this.mainCamera.orthographicSize);
		this.m_target_camera_pos = this.trsMainCamera.localPosition;
		this.m_start_update_camera_pos_max = BattleCamera.START_UPDATE_CAMERA_POS_MAX;
		this.m_default_root_pos = this.cameraRoot.transform.localPosition;
		this.m_camera_aspect = 1f;
		// Example: 1920×1080 gives about 1.778, and (1.778 - 1.33) / 0.44 clamps to 1. 1024×768
		// gives about 0.008. A square screen keeps aspect 1, and its negative ratio clamps to 0.
		if (component.pixelHeight > component.pixelWidth)
		{
			this.m_camera_aspect = (float)component.pixelHeight * 1f / ((float)component.pixelWidth * 1f);
		}
		else if (component.pixelHeight < component.pixelWidth)
		{
			this.m_camera_aspect = (float)component.pixelWidth * 1f / ((float)component.pixelHeight * 1f);
		}
		float num = 1.33f;
		float num2 = 1.77f;
		this.m_screen_ratio = (this.m_camera_aspect - num) / (num2 - num);
		this.m_screen_ratio = UnityEngine.Mathf.Clamp(this.m_screen_ratio, 0f, 1f);
		this.m_default_camera_pos_xmin = _camera_pos_xmin - OKUtility.PANEL_WIDTH_HALF;
		this.m_default_camera_pos_xmax = _camera_pos_xmax;
		this.m_camera_pos_xmin = this.m_default_camera_pos_xmin;
		this.m_camera_pos_xmax = this.m_default_camera_pos_xmax;
		this.m_camera_scale_org = UnityEngine.Mathf.Max(OKUtility.BATTLE_CAMERA_SIZE_MIN, orthographicSize);
		this.m_layers = _layers;
		this.m_default_far = this.mainCamera.farClipPlane;
		this.m_default_near = this.mainCamera.nearClipPlane;
		this.m_anim = base.GetComponent<UnityEngine.Animator>();
		this.m_anim.enabled = false;
	}

	/// <summary>
	/// Moves both the current and the default right limit for the next wave; the left limit is
	/// unchanged.
	/// </summary>
	public void StandbyNextWave(float _camera_pos_xmax)
	{
		this.SetWorldLimit(_camera_pos_xmax);
		this.m_camera_pos_xmax = (this.m_default_camera_pos_xmax = _camera_pos_xmax);
	}

	/// <summary>
	/// Briefly places this transform at local (xmax, 0, 0) to read that point's world x, adds half
	/// the scaled width b2.x, and then restores the world position. The limit therefore follows the
	/// parent's scale without moving the camera for more than this call.
	/// </summary>
	private void SetWorldLimit(float _camera_pos_xmax)
	{
		UnityEngine.Camera component = base.GetComponent<UnityEngine.Camera>();
		float orthographicSize = component.orthographicSize;
		UnityEngine.Vector3 a = component.ScreenToWorldPoint(UnityEngine.Vector3.zero);
		UnityEngine.Vector3 b = component.ScreenToWorldPoint(UnityEngine.Vector3.one);
		UnityEngine.Vector3 b2 = b - a;
		b2 = b2 * component.aspect * OKUtility.BATTLE_CAMERA_SIZE_MAX / orthographicSize;
		UnityEngine.Vector3 position = base.transformex.position;
		base.transformex.localPosition = new UnityEngine.Vector3(_camera_pos_xmax, 0f, 0f);
		this.m_world_limit = base.transformex.position.x + b2.x / 2f;
		base.transformex.position = position;
	}

	/// <summary>
	/// Only sets targets; the sync eases there over the next frames.
	/// </summary>
	public void ResetPositionAndSize()
	{
		this.m_target_camera_pos = new UnityEngine.Vector3(this.m_camera_pos_xmin, 0f, 0f);
		this.m_target_camera_size = this.m_backup_size;
	}

	/// <summary>
	/// Maps cannon power linearly onto the size range, so power midway between CANNON_POWER_MIN and
	/// MAX asks for the size midway between the size bounds. It only ever enlarges the target.
	/// </summary>
	public void SetViewSize(float scalar)
	{
		float num = (scalar - OKUtility.CANNON_POWER_MIN) / (OKUtility.CANNON_POWER_MAX - OKUtility.CANNON_POWER_MIN);
		float num2 = (OKUtility.BATTLE_CAMERA_SIZE_MAX - OKUtility.BATTLE_CAMERA_SIZE_MIN) * num;
		float num3 = OKUtility.BATTLE_CAMERA_SIZE_MIN + num2;
		if (num3 <= this.m_target_camera_size)
		{
			return;
		}
		this.SetCameraSize(num3);
	}

	/// <summary>
	/// Sets the left limit absolutely, relative to the default plus the cannon offset.
	/// </summary>
	public void SetCameraPositionMinXAbs(float value)
	{
		this.m_camera_pos_xmin = this.m_default_camera_pos_xmin + this.m_cur_cannon_pos + value;
	}

	/// <summary>
	/// Shifts the left limit and the cannon offset together, so later absolute settings keep the
	/// same base.
	/// </summary>
	public void SetCameraPositionMinXOff(float addValue)
	{
		this.m_camera_pos_xmin += addValue;
		this.m_cur_cannon_pos += addValue;
	}

	/// <summary>
	/// Ratchet. With threshold 1200, a unit at 1300 raises the right limit by 100, moves the
	/// threshold to 1300 and returns 100; a later unit at 1250 returns 0.
	/// </summary>
	public float SetCameraPositionMaxX(float unitPosX)
	{
		if (unitPosX <= this.m_start_update_camera_pos_max)
		{
			return 0f;
		}
		float num = unitPosX - this.m_start_update_camera_pos_max;
		this.m_camera_pos_xmax += num;
		this.m_start_update_camera_pos_max += num;
		return num;
	}

	/// <summary>
	/// Replaces any remaining frame count rather than adding to it.
	/// </summary>
	public void Shake(int shakeFrame)
	{
		this.m_shate_frame_time = shakeFrame;
	}

	/// <summary>
	/// Duration is in seconds and strength becomes the peak offset. The randomizers are created
	/// once, at rate 50 / 1000 = 0.05.
	/// </summary>
	public void ShakeEx(int _strength, float _duration, BattleCamera.SHAKE_DIRECTION _dir)
	{
		if (_dir == BattleCamera.SHAKE_DIRECTION.RANDOM && this.m_xRd == null)
		{
			this.m_xRd = new Randomizer();
			this.m_yRd = new Randomizer();
			this.m_xRd.Init(this.m_shake_ex_frequency / 1000f);
			this.m_yRd.Init(this.m_shake_ex_frequency / 1000f);
		}
		this.m_shake_ex_timer = (this.m_shake_ex_timer_max = _duration);
		this.m_shake_ex_amplitude = (float)_strength;
		this.m_shake_ex_direction = _dir;
	}

	/// <summary>
	/// Reports only the frame-based shake; ShakeEx is not checked.
	/// </summary>
	public bool IsShakeEnd()
	{
		return this.m_shate_frame_time <= 0;
	}

	/// <summary>
	/// One-sided check: true whenever the size is below target + yuragi, including when it is far
	/// smaller than the target.
	/// </summary>
	public bool IsSyncCameraSize(float yuragi = 0.05f)
	{
		return this.mainCamera.orthographicSize < this.m_target_camera_size + yuragi;
	}

	public void MoveForce(UnityEngine.Vector3 _vec)
	{
		this.m_target_camera_pos += _vec;
	}

	/// <summary>
	/// Sets the target and the transform together, so the sync has nothing to ease.
	/// </summary>
	public void SetPositionForce(UnityEngine.Vector3 _vec)
	{
		this.m_target_camera_pos = _vec;
		this.trsMainCamera.localPosition = _vec;
	}

	/// <summary>
	/// Closes a fraction 7 × deltaTime of the gap each frame, except in MOVE_USER, where it snaps
	/// to the target. Example: target 2, size 1.5, dt 0.02 gives 1.5 + 0.5 × 0.14 = 1.57.
	/// </summary>
	private void SyncCameraSize()
	{
		float num = this.m_target_camera_size - this.mainCamera.orthographicSize;
		if (UnityEngine.Mathf.Abs(num) > 0.0001f && this.stateMachine.stateCur != BattleCamera.eState.MOVE_USER)
		{
			this.mainCamera.orthographicSize += num * (BattleCamera.SYNC_VIW_SPEED_DEF * UnityEngine.Time.deltaTime);
		}
		else
		{
			this.mainCamera.orthographicSize = this.m_target_camera_size;
		}
		this.mainCamera.orthographicSize = this.ClampCameraSize(this.mainCamera.orthographicSize);
	}

	private void SyncCameraPos()
	{
		// Vertical correction is num / m_camera_scale_org × (1 - target size), so it is 0 at size
		// 1 and changes sign beyond it.
		float num = OKUtility.BATTLE_FIELD_Y + BattleCamera.VIEW_POINT_CORRECTION_VALUE * 2f;
		float num2 = 0f;
		// When the chased unit's y + 44 exceeds size × 160, the camera rises by the excess.
		// Example: size 1.5 gives 240, so a unit at y 300 adds 104.
		if (this.m_chase_unit != null && this.m_chase_unit.IsStateLiving() && !this.m_chase_unit.IsStatePlyStandBy() && this.m_chase_unit.transformex.localPosition.y + 44f > this.mainCamera.orthographicSize * 160f)
		{
			num2 = this.m_chase_unit.transformex.localPosition.y + 44f - this.mainCamera.orthographicSize * 160f;
		}
		this.m_target_camera_pos.y = num / this.m_camera_scale_org - num / this.m_camera_scale_org * this.m_target_camera_size + num2;
		// Pan speed cap per second: 2560 while a unit is chased, 256 otherwise. The x step is
		// capped only outside MOVE_USER, and the y step always, at twice the cap. Example: no
		// chase, dt 0.02 gives x at most 5.12 and y at most 10.24.
		float num3 = 2560f;
		if (this.m_chase_unit == null)
		{
			num3 = 256f;
		}
		float num4 = this.m_target_camera_pos.x - this.trsMainCamera.localPosition.x;
		float num5 = this.m_target_camera_pos.y - this.trsMainCamera.localPosition.y;
		if (this.stateMachine.stateCur != BattleCamera.eState.MOVE_USER)
		{
			float num6 = num3 * UnityEngine.Time.deltaTime;
			if (UnityEngine.Mathf.Abs(num4) > num6)
			{
				if (num4 < 0f)
				{
					num6 *= -1f;
				}
				num4 = num6;
			}
		}
		float num7 = num3 * 2f * UnityEngine.Time.deltaTime;
		if (UnityEngine.Mathf.Abs(num5) > num7)
		{
			if (num5 < 0f)
			{
				num7 *= -1f;
			}
			num5 = num7;
		}
		// Left bound grows with zoom-out, based on the default limit, or in MOVE_USER on the
		// cannon offset minus 350. Right bound example: size 1.5, ratio 1 gives xmax + 640 - 960 =
		// xmax - 320.
		float num8 = this.m_default_camera_pos_xmin - 640f + this.mainCamera.orthographicSize * 640f;
		if (this.stateMachine.stateCur == BattleCamera.eState.MOVE_USER)
		{
			num8 = this.m_cur_cannon_pos - 350f - 640f + this.mainCamera.orthographicSize * 640f;
		}
		float num9 = this.m_camera_pos_xmax + 640f - this.mainCamera.orthographicSize * 640f * UnityEngine.Mathf.Lerp(0.77f, 1f, this.m_screen_ratio);
		float num10 = UnityEngine.Mathf.Max(num8, UnityEngine.Mathf.Min(num9, this.trsMainCamera.localPosition.x + num4));
		// When the bound cuts the step, the target is moved to the bound, so it does not keep
		// pulling against the limit.
		if (num10 != this.trsMainCamera.localPosition.x + num4)
		{
			this.m_target_camera_pos.x = num10;
		}
		this.trsMainCamera.localPosition = new UnityEngine.Vector3(num10, this.trsMainCamera.localPosition.y + num5, this.trsMainCamera.localPosition.z);
		// Background layers scroll after the camera has moved, so they read this frame's position;
		// null entries are skipped.
		Array.ForEach<StageLayerScroll>(this.m_layers, delegate(StageLayerScroll layer)
		{
			if (layer != null)
			{
				layer.ScrollPosition();
			}
		});
	}

	/// <summary>
	/// While frames remain, it offsets the root by a random amount between -20 and 20 on each axis.
	/// Afterwards it puts the root back at x 0 and the default y every frame.
	/// </summary>
	private void UpdateShake()
	{
		if (this.m_shate_frame_time <= 0)
		{
			this.cameraRoot.transform.localPosition = new UnityEngine.Vector3(0f, this.m_default_root_pos.y, this.cameraRoot.transform.localPosition.z);
			return;
		}
		this.m_shate_frame_time--;
		float x = (float)OKUtility.GetRand(-20, 20);
		float y = (float)OKUtility.GetRand(-20, 20);
		this.cameraRoot.transform.localPosition = new UnityEngine.Vector3(x, this.m_default_root_pos.y + y, this.cameraRoot.transform.localPosition.z);
	}

	/// <summary>
	/// Skipped while deltaTime is 0, so the shake freezes during a pause. The amplitude falls
	/// smoothly from its peak at the start to 0 at the end.
	/// </summary>
	private void UpdateShakeEx()
	{
		if (this.m_shake_ex_timer > 0f && UnityEngine.Time.deltaTime > 0f)
		{
			this.m_shake_ex_timer -= UnityEngine.Time.deltaTime;
			float d = this.m_shake_ex_amplitude;
			d = Mathf.SmoothStep(0f, this.m_shake_ex_amplitude, this.m_shake_ex_timer / this.m_shake_ex_timer_max);
			UnityEngine.Vector3 a = UnityEngine.Vector3.zero;
			switch (this.m_shake_ex_direction)
			{
			case BattleCamera.SHAKE_DIRECTION.BOTTOM:
				// Sine of the remaining time at 50 radians per second; BOTTOM and TOP, and LEFT
				// and RIGHT, start in opposite directions.
				a.y = UnityEngine.Mathf.Sin(this.m_shake_ex_timer * this.m_shake_ex_frequency) * d;
				break;
			case BattleCamera.SHAKE_DIRECTION.TOP:
				a.y -= UnityEngine.Mathf.Sin(this.m_shake_ex_timer * this.m_shake_ex_frequency) * d;
				break;
			case BattleCamera.SHAKE_DIRECTION.LEFT:
				a.x -= UnityEngine.Mathf.Sin(this.m_shake_ex_timer * this.m_shake_ex_frequency) * d;
				break;
			case BattleCamera.SHAKE_DIRECTION.RIGHT:
				a.x += UnityEngine.Mathf.Sin(this.m_shake_ex_timer * this.m_shake_ex_frequency) * d;
				break;
			case BattleCamera.SHAKE_DIRECTION.RANDOM:
				a.x = this.m_xRd.Lerp() * d;
				a.y = this.m_yRd.Lerp() * d;
				break;
			}
			// The offset is added to the local position after the state and the sync have written
			// it this frame.
			base.transformex.localPosition += a;
			if (this.m_shake_ex_timer <= 0f)
			{
				this.m_shake_ex_timer = 0f;
			}
		}
	}

	/// <summary>
	/// Every target set through here stays within BATTLE_CAMERA_SIZE_MIN..MAX.
	/// </summary>
	private void SetCameraSize(float newSize)
	{
		this.m_target_camera_size = this.ClampCameraSize(newSize);
	}

	private float ClampCameraSize(float newSize)
	{
		return UnityEngine.Mathf.Clamp(newSize, OKUtility.BATTLE_CAMERA_SIZE_MIN, OKUtility.BATTLE_CAMERA_SIZE_MAX);
	}

	/// <summary>
	/// Casts from the UI camera through the mouse position. Any hit whose object is not named
	/// "CannonMock" counts as touching UI.
	/// </summary>
	private bool IsTouch2DUI()
	{
		if (this.m_camera_ui == null)
		{
			return false;
		}
		UnityEngine.Ray ray = this.m_camera_ui.ScreenPointToRay(UnityEngine.Input.mousePosition);
		UnityEngine.RaycastHit[] array = UnityEngine.Physics.RaycastAll(ray, float.PositiveInfinity);
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].collider.gameObject.name != "CannonMock")
			{
				return true;
			}
		}
		return false;
	}

	public void StartSkillActiveCutinZoomIn(UnitBase _target)
	{
		if (this.cameraCutinInfo.m_old_size == OKUtility.INVALID_VALUE)
		{
		}
	}

	/// <summary>
	/// Leaving a skill cut-in goes back to AUTO framing through the regular request path.
	/// </summary>
	public void StartSkillActiveCutinZoomOut()
	{
		this.StateChangeEeee(BattleCamera.eState.AUTO, null);
	}

	/// <summary>
	/// Clears the snapshot flag so AUTO computes the winning frame once and then holds it. Plays
	/// the win animation and finish sound.
	/// </summary>
	private void ExecFinish()
	{
		this.m_battle_result = true;
		this.m_battle_over = true;
		this.m_snapshot_taken = false;
		this.m_anim.enabled = true;
		this.m_anim.Play("BattleCameraWin");
		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_FINISH, false, 0f);
	}

	/// <summary>
	/// Same as ExecFinish with a losing result and no sound. With a losing result, AUTO keeps using
	/// every target instead of only bosses and the chased unit.
	/// </summary>
	private void ExecFail()
	{
		this.m_battle_result = false;
		this.m_battle_over = true;
		this.m_snapshot_taken = false;
		this.m_anim.enabled = true;
		this.m_anim.Play("BattleCameraFail");
	}

	/// <summary>
	/// Clears the battle-over flags so AUTO resumes live framing, and plays the idle clip before
	/// turning the Animator off.
	/// </summary>
	public void ResetContinue()
	{
		this.m_battle_result = false;
		this.m_battle_over = false;
		this.m_snapshot_taken = false;
		this.m_anim.enabled = true;
		this.m_anim.Play("BattleCameraIdle");
		this.m_anim.enabled = false;
	}

	/// <summary>
	/// Single request entry for state changes. Several requests are ignored: MOVE_USER always;
	/// MOVE_UNIT and TUTORIAL_FOUCS during CUTSCENE or without a target; MOVE_FRONT unless the
	/// target is already chased. MOVE_MEMS, MOVE_FIRE, MOVE_BOSS_EXE, MOVE_BOSS_END and CUTSCENE
	/// fall to the error log.
	/// </summary>
	public void StateChangeEeee(BattleCamera.eState _state, UnitBase _target = null)
	{
		switch (_state)
		{
		case BattleCamera.eState.MOVE_USER:
			break;
		case BattleCamera.eState.MOVE_UNIT:
			if (this.stateMachine.stateCur == BattleCamera.eState.CUTSCENE)
			{
				break;
			}
			// Unity's bool test on the target is also false for a destroyed object.
			if (_target)
			{
				this.m_chase_unit = _target;
				this.m_camera_resize_speed = OKUtility.BATTLE_CAMERA_AUTO_RESIZE_SPD;
				this.m_rest_on_ground_time = 0f;
				this.m_fsm_bcam.ChangeState(_state, false);
				if (this.battleManager.IsFinisherActive())
				{
					this.SetCameraSize(OKUtility.BATTLE_CAMERA_SIZE_FINISH);
				}
			}
			break;
		case BattleCamera.eState.MOVE_MINX:
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.MOVE_SHIP:
			if (_target)
			{
				this.m_chase_unit = _target;
				this.m_camera_resize_speed = OKUtility.BATTLE_CAMERA_AUTO_RESIZE_SPD;
				this.m_rest_on_ground_time = 0f;
				// Widening the right limit ten times lets the camera travel freely; the left limit
				// is reset to the fixed cameraPosXMin value.
				this.m_camera_pos_xmax *= 10f;
				this.m_camera_pos_xmin = -200f - OKUtility.PANEL_WIDTH_HALF;
			}
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.MOVE_EXIT:
			this.m_next_wave_effect_movespeed_cur_value = BattleCamera.DEFAULT_MOVE_EXIT_MOVE_SPEED;
			this.m_next_wave_effect_movespeed_add_value = BattleCamera.DEFAULT_MOVE_EXIT_MOVE_SPEED_ADD_VALUE;
			// Both limits are widened so the exit scroll is not clamped; the speed starts at -10
			// and moves left.
			this.m_camera_pos_xmin *= 10f;
			this.m_camera_pos_xmax *= 10f;
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.MOVE_BOSS_BGN:
			if (_target)
			{
				this.m_boss_warning_finish = false;
				this.m_boss_warning_dst_xpos = _target.transformex.localPosition.x;
				this.m_boss_warning_src_xpos = this.m_target_camera_pos.x;
				this.m_boss_warning_src_camera_size = this.m_target_camera_size;
				// Zooms to 1.2 and remembers the starting x and size, which MOVE_BOSS_EXE and
				// MOVE_BOSS_END restore.
				this.m_boss_warning_dst_camera_size = 1.2f;
				this.SetCameraSize(this.m_boss_warning_dst_camera_size);
				this.m_camera_pos_xmax *= 10f;
				this.m_fsm_bcam.ChangeState(_state, false);
			}
			break;
		case BattleCamera.eState.MOVE_FINISH:
			if (_target)
			{
				this.m_chase_unit = _target;
			}
			// While a cut scene controller is active, the finish is deferred:
			// SetCutSceneController(null) runs ExecFinish when it sees m_camera_cutscene.
			if (this.m_cutscene_controller != null)
			{
				this.m_camera_cutscene = true;
			}
			else
			{
				this.ExecFinish();
			}
			break;
		case BattleCamera.eState.MOVE_FRONT:
			// Only re-targets the unit already being chased, and never from MOVE_USER.
			if (_target && this.m_chase_unit == _target && this.m_fsm_bcam.stateCur != BattleCamera.eState.MOVE_USER)
			{
				this.m_chase_unit = _target;
				this.m_camera_resize_speed = OKUtility.BATTLE_CAMERA_AUTO_RESIZE_SPD;
				this.m_rest_on_ground_time = 0f;
				this.m_fsm_bcam.ChangeState(_state, false);
				if (this.battleManager.IsFinisherActive())
				{
					this.SetCameraSize(OKUtility.BATTLE_CAMERA_SIZE_FINISH);
				}
			}
			break;
		case BattleCamera.eState.MOVE_STOP:
			// The request switches to AUTO, not to the MOVE_STOP state, and is ignored during
			// FOCUS_CANNON.
			if (this.stateMachine.stateCur != BattleCamera.eState.FOCUS_CANNON)
			{
				this.m_fsm_bcam.ChangeState(BattleCamera.eState.AUTO, false);
			}
			break;
		case BattleCamera.eState.MOVE_SKILL:
			this.m_skill_max_x = -1f;
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.MOVE_FAIL:
			if (_target)
			{
				this.m_chase_unit = _target;
			}
			// Unlike MOVE_FINISH, a failure during a cut scene is not deferred; ExecFail runs only
			// when no controller is set.
			if (this.m_cutscene_controller == null)
			{
				this.ExecFail();
			}
			break;
		case BattleCamera.eState.TUTORIAL_FOUCS:
			if (this.stateMachine.stateCur == BattleCamera.eState.CUTSCENE)
			{
				break;
			}
			if (_target)
			{
				this.m_chase_unit = _target;
				this.m_camera_resize_speed = OKUtility.BATTLE_CAMERA_AUTO_RESIZE_SPD;
				this.m_rest_on_ground_time = 0f;
				this.m_fsm_bcam.ChangeState(_state, false);
			}
			break;
		case BattleCamera.eState.AUTO:
			this.m_skill_max_x = -1f;
			// The first AUTO request after an intro cut scene becomes a pass along the ship at
			// size 1.5 that follows the cannon.
			if (this.m_intro)
			{
				this.m_intro = false;
				this.m_chase_unit = this.unitManager.cannonUnit;
				this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_SHIP, false);
				this.m_target_camera_size = 1.5f;
			}
			else
			{
				this.m_fsm_bcam.ChangeState(_state, false);
			}
			break;
		case BattleCamera.eState.FOCUS_CANNON:
			if (_target)
			{
				this.m_fsm_bcam.ChangeState(_state, false);
			}
			break;
		case BattleCamera.eState.AIM_CANNON:
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.MOVE_FREE:
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.WAIT:
			// Remembers the current state so WAIT can return to it after 1.5 seconds.
			this.back_state = this.m_fsm_bcam.stateCur;
			this.wait_time = 1.5f;
			this.m_fsm_bcam.ChangeState(_state, false);
			break;
		case BattleCamera.eState.PREPARE_SKILL:
			// The target must be a TelvaTixBase. Bounds are its x ± (skill range + half the area
			// width) × 1.01. Example: x 500, range 200, width 100 gives max 752.5 and min 247.5.
			this.m_skill_max_x = (((TelvaTixBase)_target).specialMotionMgr.skillRange + ((TelvaTixBase)_target).specialMotionMgr.GetAreaWidth() / 2f) * 1.01f + _target.transformex.localPosition.x;
			this.m_skill_min_x = (-((TelvaTixBase)_target).specialMotionMgr.skillRange - ((TelvaTixBase)_target).specialMotionMgr.GetAreaWidth() / 2f) * 1.01f + _target.transformex.localPosition.x;
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.AUTO, false);
			break;
		default:
			Debug.LogError(string.Format("Error: Illegal state ({0})", _state));
			break;
		}
	}

	private void StmBcamUpdateMoveUser()
	{
	}

	/// <summary>
	/// Hands back to MOVE_USER once the camera y exactly equals the target y, or on any click.
	/// </summary>
	private void StmBcamUpdateMoveStop()
	{
		if (this.m_target_camera_pos.y == this.transformex.localPosition.y || UnityEngine.Input.GetMouseButtonDown(0))
		{
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_USER, false);
		}
	}

	/// <summary>
	/// Only caps the size at the shot-start size and never enlarges it.
	/// </summary>
	private void StmBcamEnterMoveUnit()
	{
		if (this.m_chase_unit != null && this.m_target_camera_size > OKUtility.BATTLE_CAMERA_SIZE_SHOT_BGN)
		{
			this.SetCameraSize(OKUtility.BATTLE_CAMERA_SIZE_SHOT_BGN);
		}
	}

	/// <summary>
	/// A click outside a tutorial hands control to MOVE_USER. A missing or dying unit falls back to
	/// AUTO, and a unit still on standby keeps the camera where it is.
	/// </summary>
	private void StmBcamUpdateMoveUnit()
	{
		if (UnityEngine.Input.GetMouseButtonDown(0) && BattleTutorialManager.activeTutorialController == null)
		{
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_USER, false);
			return;
		}
		if (this.m_chase_unit == null || this.m_chase_unit.IsStateDying())
		{
			this.m_chase_unit = null;
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.AUTO, false);
			return;
		}
		if (this.m_chase_unit.IsStatePlyStandBy())
		{
			return;
		}
		// Once a shot starts falling, the resize speed is set once so the size returns to
		// m_revert_camera_size in about a quarter second. Example: revert 1.7, size 1.2 gives 2
		// per second, 0.04 per 0.02 s frame.
		if (this.m_chase_unit.IsStateShotNormal() && this.m_chase_unit.shotMoveVector.y <= 0f)
		{
			if (this.m_rest_on_ground_time <= 0f)
			{
				this.m_rest_on_ground_time = this.m_chase_unit.GetRestOnGroundTime();
				this.m_camera_resize_speed = (this.m_revert_camera_size - this.mainCamera.orthographicSize) * 4f;
			}
			this.StmBcamUpdateMoveMems();
		}
		if (this.m_chase_unit)
		{
			this.m_target_camera_pos = new UnityEngine.Vector3(this.m_chase_unit.transformex.localPosition.x, this.m_chase_unit.transformex.localPosition.y, this.m_target_camera_pos.z);
		}
	}

	/// <summary>
	/// Runs one resize step on entry, using whatever resize speed the request set.
	/// </summary>
	private void StmBcamEnterMoveFront()
	{
		this.StmBcamUpdateMoveMems();
	}

	private void StmBcamUpdateMoveFront()
	{
		if (UnityEngine.Input.GetMouseButtonDown(0))
		{
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_USER, false);
			return;
		}
		// Follows the forefront player in x and y; a click hands control to MOVE_USER.
		if (this.unitManager.forefrontPlayer)
		{
			this.m_target_camera_pos = new UnityEngine.Vector3(this.unitManager.forefrontPlayer.transformex.localPosition.x, this.unitManager.forefrontPlayer.transformex.localPosition.y, this.m_target_camera_pos.z);
		}
	}

	/// <summary>
	/// Centers on the midpoint between the unit and its special-motion transform; it does nothing
	/// unless the chased unit is a TelvaTixBase with such a transform.
	/// </summary>
	private void StmBcamUpdateMoveSM()
	{
		if (this.m_chase_unit == null)
		{
			return;
		}
		if (this.m_chase_unit as TelvaTixBase == null)
		{
			return;
		}
		UnityEngine.Transform transform = ((TelvaTixBase)this.m_chase_unit).specialMotionMgr.GetTransform();
		if (transform == null)
		{
			return;
		}
		this.m_target_camera_pos = (this.m_chase_unit.transformex.localPosition + transform.localPosition) / 2f;
	}

	/// <summary>
	/// Steps the target size by speed × deltaTime and snaps to the revert size when it would pass
	/// it in the direction of the speed. On reaching it, control goes to MOVE_USER, except in
	/// MOVE_UNIT, which keeps following.
	/// </summary>
	private void StmBcamUpdateMoveMems()
	{
		float num = this.m_target_camera_size;
		float num2 = this.m_camera_resize_speed * UnityEngine.Time.deltaTime;
		num += num2;
		if ((this.m_camera_resize_speed >= 0f && num >= this.m_revert_camera_size) || (this.m_camera_resize_speed < 0f && num <= this.m_revert_camera_size))
		{
			num = this.m_revert_camera_size;
			if (this.stateMachine.stateCur != BattleCamera.eState.MOVE_UNIT)
			{
				this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_USER, false);
			}
		}
		this.SetCameraSize(num);
	}

	/// <summary>
	/// Moves the target x toward 0 at BATTLE_CAMERA_AUTO_MOVE_SPD per second and snaps once within
	/// one step; the state never ends by itself.
	/// </summary>
	private void StmBcamUpdateMoveMinx()
	{
		float num = 0f;
		float num2 = OKUtility.BATTLE_CAMERA_AUTO_MOVE_SPD * UnityEngine.Time.deltaTime;
		if (System.Math.Abs((double)(this.m_target_camera_pos.x - num)) < (double)num2)
		{
			this.m_target_camera_pos.x = num;
		}
		else if (this.m_target_camera_pos.x > num)
		{
			this.m_target_camera_pos.x = this.m_target_camera_pos.x - num2;
		}
		else
		{
			this.m_target_camera_pos.x = this.m_target_camera_pos.x + num2;
		}
	}

	/// <summary>
	/// With a unit to follow, it removes the right limit and sets size 3 without clamping;
	/// SyncCameraSize still clamps the camera itself.
	/// </summary>
	private void StmBcamEnterTutorialFoucs()
	{
		if (this.m_chase_unit != null)
		{
			this.m_camera_pos_xmax = 999999f;
			this.m_target_camera_size = 3f;
		}
	}

	private void StmBcamUpdateTutorialFoucs()
	{
		if (UnityEngine.Input.GetMouseButtonDown(0) && BattleTutorialManager.activeTutorialController == null)
		{
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_USER, false);
			return;
		}
		if (this.m_chase_unit)
		{
			this.m_target_camera_pos = new UnityEngine.Vector3(this.m_chase_unit.transformex.localPosition.x, this.m_chase_unit.transformex.localPosition.y, this.m_target_camera_pos.z);
		}
	}

	/// <summary>
	/// Units AUTO frames. AddTargetUnit skips duplicates, and AUTO itself removes null entries and
	/// dead units that are not core units.
	/// </summary>
	public List<UnitBase> m_cam_targets = new List<UnitBase>();

	/// <summary>
	/// Margins in world units added around AUTO's box when no skill framing is active.
	/// </summary>
	public float AUTO_CAM_LEFT_MARGIN = 1f;

	/// <summary>
	/// Scratch box shared by AUTO and CalculateTargetCenter. It also holds AUTO's frozen frame
	/// after the battle ends, so a cut-scene center calculation replaces that frame.
	/// </summary>
	private UnityEngine.Bounds m_bbox = default(UnityEngine.Bounds);

	public float AUTO_CAM_RIGHT_MARGIN = 0.2f;

	public float AUTO_CAM_BOTTOM_MARGIN = 0.4f;

	public float AUTO_CAM_TOP_MARGIN = 0.2f;

	public float AUTO_CAMERA_MAX_Y = 210f;

	/// <summary>
	/// Indices of targets to drop, collected during the scan so the list is not changed while
	/// indexed.
	/// </summary>
	private List<int> m_garbage = new List<int>();

	public void AddTargetUnit(UnitBase t)
	{
		if (!this.m_cam_targets.Contains(t))
		{
			this.m_cam_targets.Add(t);
		}
	}

	public void RemoveTargetUnit(UnitBase t)
	{
		if (this.m_cam_targets.Contains(t))
		{
			this.m_cam_targets.Remove(t);
		}
	}

	public float safeZone
	{
		get
		{
			return this.m_max_x;
		}
	}

	public float displayZone
	{
		get
		{
			return this.m_max_display_x;
		}
	}

	/// <summary>
	/// Builds a box around the live targets, then lerps the size and position toward it and writes
	/// the camera directly. Once the battle is over and the snapshot is taken, the box is reused as
	/// is.
	/// </summary>
	private void StmBcamUpdateAuto()
	{
		// Collider 4 of the cannon gives the screen point for the control UI.
		if (this.unitManager.cannonUnit.checkedColliders != null)
		{
			this.m_controlUI.SetPosition(this.mainCamera.WorldToScreenPoint(this.unitManager.cannonUnit.checkedColliders[4].bounds.center));
		}
		// World x of local -10000, used as the lowest left edge the box may take.
		float x = base.transformex.transform.TransformVector(new UnityEngine.Vector3(-10000f, 0f, 0f)).x;
		// Right framing limits sit 1700 and 1900 past the cannon, capped at the field width. On
		// infinite stages both come from the core enemy's right edge in local units plus 250.
		this.m_max_x = this.unitManager.cannonUnit.transformex.localPosition.x + 1700f;
		this.m_max_display_x = this.unitManager.cannonUnit.transformex.localPosition.x + 1900f;
		if (!this.battleManager.isInfiniteStage)
		{
			if (this.m_max_x > this.battleManager.fieldWidth)
			{
				this.m_max_x = this.battleManager.fieldWidth;
			}
			if (this.m_max_display_x > this.battleManager.fieldWidth)
			{
				this.m_max_display_x = this.battleManager.fieldWidth;
			}
		}
		else
		{
			UnitBase unitBase = null;
			for (int i = 0; i < this.unitManager.enemyUnits.Count; i++)
			{
				if (!(this.unitManager.enemyUnits[i] == null))
				{
					if (this.unitManager.enemyUnits[i].isCoreUnit)
					{
						unitBase = this.unitManager.enemyUnits[i];
						break;
					}
				}
			}
			if (unitBase != null)
			{
				this.m_max_x = unitBase.globalMaxX / unitBase.transform.lossyScale.x + 250f;
				this.m_max_display_x = this.m_max_x;
			}
		}
		float num2 = this.m_max_display_x * base.transformex.lossyScale.x;
		if (!this.m_snapshot_taken)
		{
			int count = this.m_cam_targets.Count;
			// Right cutoff at the image x of a boss or core enemy that is not a TelvaTixBase, plus
			// 150; the last match in the list wins, and 999999 means none.
			float num3 = 999999f;
			for (int j = 0; j < count; j++)
			{
				if (!(this.m_cam_targets[j] as TelvaTixBase != null))
				{
					if (this.m_cam_targets[j] as UnitEnemyBase != null)
					{
						if (this.m_cam_targets[j].isBoss || this.m_cam_targets[j].isCoreUnit)
						{
							num3 = this.m_cam_targets[j].unitImage.position.x + 150f;
						}
					}
				}
			}
			this.m_bbox.center = UnityEngine.Vector3.zero;
			this.m_bbox.extents = UnityEngine.Vector3.zero;
			bool flag = false;
			this.m_garbage.Clear();
			for (int k = 0; k < count; k++)
			{
				// After a win, only bosses and the chased unit are framed; null entries and other
				// units are skipped but stay in the list.
				if (this.m_battle_over)
				{
					if (this.m_battle_result)
					{
						if (this.m_cam_targets[k] == null)
						{
							continue;
						}
						if (this.m_cam_targets[k].isEnemy && !this.m_cam_targets[k].isBoss)
						{
							continue;
						}
						if (!this.m_cam_targets[k].isEnemy && !this.m_cam_targets[k].Equals(this.m_chase_unit))
						{
							continue;
						}
					}
				}
				else
				{
					// During battle, null entries and dead units other than core units are marked
					// for removal; units on standby are skipped.
					if (this.m_cam_targets[k] == null || (!this.m_cam_targets[k].isCoreUnit && !this.m_cam_targets[k].IsStateLiving()))
					{
						this.m_garbage.Add(k);
						continue;
					}
					if (this.m_cam_targets[k] == null || (!this.m_cam_targets[k].isCoreUnit && this.m_cam_targets[k].IsStatePlyStandBy()))
					{
						continue;
					}
					// During skill framing, headquarters and shooting TelvaTixBase units are left
					// out, so the skill bounds decide the width.
					if (this.m_skill_max_x != -1f && (this.m_cam_targets[k] as EnemyHeadquarterBase != null || (this.m_cam_targets[k] as TelvaTixBase != null && ((TelvaTixBase)this.m_cam_targets[k]).IsStateShot())))
					{
						continue;
					}
				}
				if (this.m_cam_targets[k].isEnemy)
				{
					// Enemies past the display limit are skipped unless scripted or the battle is
					// over, as are enemies past the boss cutoff.
					if (this.m_cam_targets[k] as UnitScriptedBase == null && !this.m_battle_over && this.m_cam_targets[k].transformex.localPosition.x > this.m_max_display_x)
					{
						continue;
					}
					if (this.m_cam_targets[k].transformex.position.x > num3)
					{
						continue;
					}
				}
				if (!flag)
				{
					this.m_bbox = this.m_cam_targets[k].GetDisplayFrame();
					flag = true;
				}
				else
				{
					this.m_bbox.Encapsulate(this.m_cam_targets[k].GetDisplayFrame());
				}
			}
			// Removes from the highest index down, so earlier indices stay valid.
			for (int l = this.m_garbage.Count - 1; l >= 0; l--)
			{
				this.m_cam_targets.RemoveAt(this.m_garbage[l]);
			}
			if (this.m_skill_max_x == -1f)
			{
				this.m_bbox.Encapsulate(this.m_bbox.max + new UnityEngine.Vector3(this.AUTO_CAM_RIGHT_MARGIN, this.AUTO_CAM_TOP_MARGIN, 0f));
				this.m_bbox.Encapsulate(this.m_bbox.min - new UnityEngine.Vector3(this.AUTO_CAM_LEFT_MARGIN, this.AUTO_CAM_BOTTOM_MARGIN, 0f));
			}
			if (this.m_skill_max_x != -1f)
			{
				float b = base.transformex.transform.TransformVector(new UnityEngine.Vector3(this.m_skill_max_x, 0f, 0f)).x;
				this.m_bbox.max = new UnityEngine.Vector3(b, this.m_bbox.max.y, this.m_bbox.max.z);
			}
			// The box bottom is always pinned at -1 and the top raised to at least 1.5. With no
			// targets, the box keeps its zero start, so min x becomes the larger of 0 and the left
			// floor.
			float min_y = -1f;
			if (this.m_skill_max_x != -1f)
			{
				float b2 = base.transformex.transform.TransformVector(new UnityEngine.Vector3(this.m_skill_min_x, 0f, 0f)).x;
				this.m_bbox.min = new UnityEngine.Vector3(b2, min_y, 0f);
			}
			else
			{
				this.m_bbox.min = new UnityEngine.Vector3(Mathf.Max(this.m_bbox.min.x, x), min_y, 0f);
			}
			float num4 = 1.5f;
			if (this.m_bbox.max.y < num4)
			{
				this.m_bbox.max = new UnityEngine.Vector3(this.m_bbox.max.x, num4, 0f);
			}
		}
		// InverseTransformVector converts the box center to local units without applying
		// translation.
		this.m_target_x = base.transformex.transform.InverseTransformVector(this.m_bbox.center).x;
		this.m_target_y = base.transformex.transform.InverseTransformVector(this.m_bbox.center).y;
		if (this.m_battle_over && !this.m_snapshot_taken)
		{
			this.m_snapshot_taken = true;
		}
		// Divisor for the size lerp: 2 when the height is clamped, giving 0.025 per frame; 0.25
		// during skill framing, giving 0.2; otherwise 0.05.
		float num5 = 1f;
		// Above AUTO_CAMERA_MAX_Y, the center is held at that height and the extents rebuilt so
		// the box top stays where it was.
		if (this.m_target_y > this.AUTO_CAMERA_MAX_Y)
		{
			this.m_target_y = this.AUTO_CAMERA_MAX_Y;
			float num6 = this.m_bbox.max.y - this.m_target_y * base.transformex.lossyScale.y;
			UnityEngine.Vector3 center = this.m_bbox.center;
			center.y = this.m_target_y * base.transformex.lossyScale.y;
			this.m_bbox.center = center;
			UnityEngine.Vector3 extents = this.m_bbox.extents;
			extents.y = num6;
			this.m_bbox.extents = extents;
			num5 = 2f;
		}
		if (this.m_skill_max_x != -1f)
		{
			num5 = 0.25f;
		}
		// Ratio of box size to visible size. Example: box 12 wide, view 10 gives 1.2, so size 1.5
		// lerps toward 1.8 and reaches 1.515 this frame.
		UnityEngine.Vector3 a = this.mainCamera.ViewportToWorldPoint(new UnityEngine.Vector3(0f, 0f, base.transformex.position.z)) - this.mainCamera.ViewportToWorldPoint(new UnityEngine.Vector3(1f, 1f, base.transformex.position.z));
		float num7 = this.m_bbox.size.x / UnityEngine.Mathf.Abs(a.x);
		float num8 = this.m_bbox.size.y / UnityEngine.Mathf.Abs(a.y);
		if (this.m_skill_max_x != -1f)
		{
			num8 = num7;
		}
		this.m_target_camera_size = this.mainCamera.orthographicSize;
		this.m_target_camera_size = UnityEngine.Mathf.Lerp(this.m_target_camera_size, this.m_target_camera_size * UnityEngine.Mathf.Max(num7, num8), 0.05f / num5);
		// If the view's right edge passes the display limit, the target shifts left by the excess,
		// converted to local units.
		float x2 = this.mainCamera.ViewportToWorldPoint(new UnityEngine.Vector3(1f, 1f, base.transformex.position.z)).x;
		if (this.m_skill_max_x == -1f && x2 > num2)
		{
			this.m_target_x -= (x2 - num2) / base.transformex.lossyScale.x;
		}
		float num9 = 1f;
		if (this.m_skill_max_x != -1f)
		{
			num9 = 0.5f;
			// During skill framing, any width the clamped size cannot show is added to the target
			// x, and the position lerp doubles to 0.2.
			if (this.m_target_camera_size > OKUtility.BATTLE_CAMERA_SIZE_MAX)
			{
				this.m_target_x += (this.mainCamera.orthographicSize * num8 - OKUtility.BATTLE_CAMERA_SIZE_MAX) / base.transformex.lossyScale.y / (float)UnityEngine.Screen.height * (float)UnityEngine.Screen.width;
			}
		}
		// Positions lerp 10 percent per frame and ignore gaps of 0.1 or less.
		if ((double)UnityEngine.Mathf.Abs(this.m_target_camera_pos.x - this.m_target_x) > 0.1)
		{
			this.m_target_camera_pos.x = UnityEngine.Mathf.Lerp(this.m_target_camera_pos.x, this.m_target_x, 0.1f / num9);
		}
		if ((double)UnityEngine.Mathf.Abs(this.m_target_camera_pos.y - this.m_target_y) > 0.1)
		{
			this.m_target_camera_pos.y = UnityEngine.Mathf.Lerp(this.m_target_camera_pos.y, this.m_target_y, 0.1f / num9);
		}
		// The camera takes the clamped size, while the target size keeps the unclamped value until
		// the next frame reads it back from the camera.
		this.mainCamera.orthographicSize = this.m_target_camera_size;
		this.mainCamera.orthographicSize = this.ClampCameraSize(this.mainCamera.orthographicSize);
		this.trsMainCamera.localPosition = new UnityEngine.Vector3(this.m_target_camera_pos.x, this.m_target_camera_pos.y, this.trsMainCamera.localPosition.z);
	}

	/// <summary>
	/// Countdown for easing from m_center_from into the computed cut-scene center.
	/// </summary>
	private float m_center_timer;

	private float m_center_timer_max;

	/// <summary>
	/// Countdown and endpoints for easing the vertical cut-scene offset m_offset.
	/// </summary>
	private float m_offset_timer;

	private float m_offset_timer_max;

	private float m_offset_from;

	private float m_offset_to;

	private float m_offset;

	/// <summary>
	/// Countdown for blending from the pre-cut-scene target position and size into the cut-scene
	/// framing.
	/// </summary>
	private float m_merge_timer;

	private float m_merge_timer_max;

	private UnityEngine.Vector3 m_center_from;

	private bool m_cutscene_over;

	/// <summary>
	/// Freeze flag, the world position captured for it (without the x offset), and the easing
	/// countdown; -1 marks the timer as reset by SetCutSceneController.
	/// </summary>
	private bool m_cutscene_freeze;

	private UnityEngine.Vector3 m_cutscene_freeze_from = default(UnityEngine.Vector3);

	private float m_cutscene_freeze_timer = -1f;

	private float m_cutscene_freeze_timer_max;

	/// <summary>
	/// Targets the cut scene centers on: one transform plus any number of units.
	/// </summary>
	public UnityEngine.Transform m_cutscene_targets_transform;

	public List<UnitBase> m_cutscene_targets_units = new List<UnitBase>();

	private CutSceneController m_cutscene_controller;

	/// <summary>
	/// Horizontal cut-in shift, and its starting value for easing it out while centering.
	/// </summary>
	private float m_offset_x;

	private float m_offset_x_max;

	private const float CUTSCENE_MERGE_TIME = 0.5f;

	private bool m_is_cutscene;

	private bool m_center_init;

	private bool m_camera_cutscene;

	/// <summary>
	/// Order each frame: tick the timers, update the cut-in shift, find the center, apply the
	/// freeze, add back the x shift, blend with the pre-cut-scene targets, and set the size from
	/// the controller.
	/// </summary>
	private void StmBcamUpdateCutScene()
	{
		float deltaTime = UnityEngine.Time.deltaTime;
		if (this.m_offset_timer > 0f)
		{
			this.m_offset_timer -= deltaTime;
			if (this.m_offset_timer < 0f)
			{
				this.m_offset_timer = 0f;
			}
			// Moves from m_offset_from at the start to m_offset_to when the timer reaches 0.
			this.m_offset = Mathf.Lerp(this.m_offset_to, this.m_offset_from, this.m_offset_timer / this.m_offset_timer_max);
		}
		if (this.m_merge_timer > 0f)
		{
			this.m_merge_timer -= deltaTime;
			if (this.m_merge_timer <= 0f)
			{
				this.m_merge_timer = 0f;
			}
		}
		bool flag = this.battleUI.IsInCutIn();
		if (flag && this.m_cutin_init > 0f)
		{
			// The cut-in shift is 30 percent of the view width in world units, negated unless the
			// unit moves right; it eases in from 0 over the 0.5 s of m_cutin_init.
			float cutinOffset = (this.mainCamera.ViewportToWorldPoint(new UnityEngine.Vector3(0.3f, 0f, this.trsMainCamera.position.z)) - this.mainCamera.ViewportToWorldPoint(new UnityEngine.Vector3(0f, 0f, this.trsMainCamera.position.z))).magnitude;
			if (this.battleUI.smUnit.moveDirection != UnitBase.eMoveDirection.RIGHT)
			{
				cutinOffset = -cutinOffset;
			}
			this.m_cutin_init -= deltaTime;
			if (this.m_cutin_init < 0f)
			{
				this.m_cutin_init = 0f;
			}
			this.m_offset_x = (this.m_offset_x_max = Easing.Ease(cutinOffset, 0f, this.m_cutin_init / 0.5f, Easing.EASING_TYPE.IN));
		}
		UnityEngine.Vector3 position = this.trsMainCamera.position;
		if (this.m_center_init)
		{
			if (this.m_center_timer > 0f)
			{
				this.m_center_timer -= deltaTime;
				if (this.m_center_timer < 0f)
				{
					this.m_center_timer = 0f;
				}
				position = (UnityEngine.Vector3)this.CalculateTargetCenter();
				position.z = this.trsMainCamera.position.z;
				position.y += this.m_offset;
				// SmoothStep on the remaining fraction eases from the start position into the live
				// center. The x shift eases out with the same curve and is cleared when the timer
				// ends.
				position = UnityEngine.Vector3.Lerp(position, this.m_center_from, Mathf.SmoothStep(0f, 1f, this.m_center_timer / this.m_center_timer_max));
				if (this.m_offset_x_max != 0f)
				{
					this.m_offset_x = Mathf.SmoothStep(0f, this.m_offset_x_max, this.m_center_timer / this.m_center_timer_max);
					if (this.m_center_timer == 0f)
					{
						this.m_offset_x_max = 0f;
					}
				}
			}
			else if (this.m_cutscene_targets_transform != null || this.m_cutscene_targets_units.Count > 0)
			{
				position = (UnityEngine.Vector3)this.CalculateTargetCenter();
				position.z = this.trsMainCamera.position.z;
				position.y += this.m_offset;
			}
		}
		else
		{
			// The shift is removed here and added back after the freeze step, so the freeze eases
			// between positions without it.
			position.x -= this.m_offset_x;
		}
		// Unfrozen: eases from the freeze start toward the computed position. Frozen: eases toward
		// m_cutscene_freeze_from, then holds it.
		if (!this.m_cutscene_freeze)
		{
			if (this.m_cutscene_freeze_timer > 0f)
			{
				this.m_cutscene_freeze_timer -= deltaTime;
				if (this.m_cutscene_freeze_timer <= 0f)
				{
					this.m_cutscene_freeze_timer = 0f;
				}
				position = Easing.Ease(this.m_cutscene_freeze_from, position, 1f - this.m_cutscene_freeze_timer / this.m_cutscene_freeze_timer_max, Easing.EASING_TYPE.OUT);
			}
		}
		else if (this.m_cutscene_freeze_timer > 0f)
		{
			this.m_cutscene_freeze_timer -= deltaTime;
			if (this.m_cutscene_freeze_timer <= 0f)
			{
				this.m_cutscene_freeze_timer = 0f;
			}
			position = Easing.Ease(position, this.m_cutscene_freeze_from, 1f - this.m_cutscene_freeze_timer / this.m_cutscene_freeze_timer_max, Easing.EASING_TYPE.OUT);
		}
		else
		{
			position = this.m_cutscene_freeze_from;
		}
		position.x += this.m_offset_x;
		if (this.m_merge_timer > 0f)
		{
			// Blends from the pre-cut-scene target (local × lossy scale) into the cut-scene
			// position. After the blend, the targets follow the camera, so the sync resumes from
			// wherever the cut scene left it.
			position = Easing.Ease(this.m_target_camera_pos * this.trsMainCamera.lossyScale.x, position, 1f - this.m_merge_timer / this.m_merge_timer_max, Easing.EASING_TYPE.OUT);
		}
		else
		{
			this.m_target_camera_pos.x = this.trsMainCamera.localPosition.x;
			this.m_target_camera_pos.y = this.trsMainCamera.localPosition.y;
		}
		this.trsMainCamera.position = position;
		// The controller gives either an explicit size or a zoom, where 0 maps to
		// BATTLE_CAMERA_SIZE_MAX and 1 to MIN; during the merge the size eases from the old
		// target.
		if (this.m_cutscene_controller != null && !this.m_cutscene_over)
		{
			float num = 0f;
			if (this.m_cutscene_controller.useSize)
			{
				num = this.m_cutscene_controller.cameraSize;
			}
			else
			{
				num = Mathf.Lerp(OKUtility.BATTLE_CAMERA_SIZE_MAX, OKUtility.BATTLE_CAMERA_SIZE_MIN, this.m_cutscene_controller.zoom);
			}
			if (this.m_merge_timer > 0f)
			{
				num = Easing.Ease(this.m_target_camera_size, num, 1f - this.m_merge_timer / this.m_merge_timer_max, Easing.EASING_TYPE.OUT);
			}
			else
			{
				this.m_target_camera_size = num;
			}
			this.mainCamera.orthographicSize = num;
		}
	}

	/// <summary>
	/// Runs every frame in every state while a controller is active and not stopped. timeScale is
	/// clamped to 0.1..1, which also overrides speed-up.
	/// </summary>
	private void UpdateCutSceneEffects()
	{
		if (this.m_cutscene_controller != null && !this.m_cutscene_over)
		{
			UnityEngine.Time.timeScale = Mathf.Clamp(this.m_cutscene_controller.timeScale, 0.1f, 1f);
		}
		if (this.m_cutscene_controller != null && !this.m_cutscene_over)
		{
			this.battleManager.battleUI.SetMaskColor(this.m_cutscene_controller.maskColor);
		}
		if (this.m_cutscene_controller != null && !this.m_cutscene_over)
		{
			this.m_cutscene_controller.UpdateParticleColor(this.m_cutscene_controller.particleAlpha);
		}
	}

	/// <summary>
	/// Builds a box from the transform target and then the units, using a unit's cut-scene target
	/// bounds when it has them and is not ignored, otherwise the center of collider 4.
	/// </summary>
	private UnityEngine.Vector2 CalculateTargetCenter()
	{
		this.m_bbox.center = UnityEngine.Vector3.zero;
		this.m_bbox.extents = UnityEngine.Vector3.zero;
		bool flag = true;
		if (this.m_cutscene_targets_transform != null)
		{
			this.m_bbox.center = this.m_cutscene_targets_transform.position;
			flag = false;
		}
		for (int i = 0; i < this.m_cutscene_targets_units.Count; i++)
		{
			if (!(this.m_cutscene_targets_units[i] == null))
			{
				if (flag)
				{
					if (this.m_is_ignore_cut_scene_camera_target || this.m_cutscene_targets_units[i].cutSceneCamTarget == null)
					{
						this.m_bbox.center = this.m_cutscene_targets_units[i].checkedColliders[4].bounds.center;
					}
					else
					{
						this.m_bbox = this.m_cutscene_targets_units[i].cutSceneCamTarget.GetTargetBounds();
					}
					flag = false;
				}
				else if (this.m_is_ignore_cut_scene_camera_target || this.m_cutscene_targets_units[i].cutSceneCamTarget == null)
				{
					this.m_bbox.Encapsulate(this.m_cutscene_targets_units[i].checkedColliders[4].bounds.center);
				}
				else
				{
					this.m_bbox.Encapsulate(this.m_cutscene_targets_units[i].cutSceneCamTarget.GetTargetBounds());
				}
			}
		}
		UnityEngine.Vector2 cameraSize = this.GetCameraSize();
		// If the box is taller than the view, its bottom is kept in view. Example: box min y 0,
		// height 20, view height 10 gives center y 5.
		if (cameraSize.y < this.m_bbox.size.y)
		{
			UnityEngine.Vector3 center = new UnityEngine.Vector3(this.m_bbox.center.x, this.m_bbox.min.y + cameraSize.y * 0.5f, this.m_bbox.center.z);
			this.m_bbox.center = center;
		}
		return this.m_bbox.center;
	}

	/// <summary>
	/// World width and height covered by the whole screen at the current size.
	/// </summary>
	private UnityEngine.Vector2 GetCameraSize()
	{
		UnityEngine.Vector2 result = UnityEngine.Vector2.zero;
		UnityEngine.Vector3 vector = this.mainCamera.ScreenToWorldPoint(UnityEngine.Vector3.zero);
		UnityEngine.Vector3 vector2 = this.mainCamera.ScreenToWorldPoint(new UnityEngine.Vector3((float)UnityEngine.Screen.width, (float)UnityEngine.Screen.height, 0f));
		result.x = vector2.x - vector.x;
		result.y = vector2.y - vector.y;
		return result;
	}

	public void OnCutSceneCenterClear()
	{
		this.m_cutscene_targets_transform = null;
		this.m_cutscene_targets_units.Clear();
		this.m_center_init = false;
		this.SetIgnoreCutSceneCameraTarget(false);
	}

	/// <summary>
	/// A zero delay lets the next update follow the center at once. A delay records the current
	/// position without the x shift as the easing start.
	/// </summary>
	public void OnCutSceneCenterStart(float delay)
	{
		this.m_center_init = true;
		if (delay == 0f)
		{
			UnityEngine.Vector3 vector = (UnityEngine.Vector3)this.CalculateTargetCenter();
			UnityEngine.Vector3 position = this.trsMainCamera.position;
			vector.z = position.z;
		}
		else
		{
			this.m_center_from = this.trsMainCamera.position;
			this.m_center_from.x -= this.m_offset_x;
			this.m_center_timer = (this.m_center_timer_max = delay);
		}
	}

	public void SetIgnoreCutSceneCameraTarget(bool ignore)
	{
		this.m_is_ignore_cut_scene_camera_target = ignore;
	}

	public void OnCutSceneStop()
	{
		this.m_cutscene_over = true;
	}

	public void OnCutSceneStopEffect()
	{
		if (this.m_cutscene_controller != null)
		{
			this.m_cutscene_controller.StopEffect();
		}
	}

	public void OnCutSceneCenter(UnityEngine.Transform t)
	{
		this.m_cutscene_targets_transform = t;
	}

	public void OnCutSceneCenter(UnitBase t)
	{
		this.m_cutscene_targets_units.Add(t);
	}

	public void OnCutSceneCenter(List<UnitBase> targets)
	{
		for (int i = 0; i < targets.Count; i++)
		{
			this.m_cutscene_targets_units.Add(targets[i]);
		}
	}

	/// <summary>
	/// The value is scaled through this transform's x axis and then used as the vertical offset in
	/// StmBcamUpdateCutScene; a zero delay applies it at once.
	/// </summary>
	public void OnCutSceneOffset(float y, float delay)
	{
		UnityEngine.Vector3 vector = base.transformex.transform.TransformVector(new UnityEngine.Vector3(y, 0f, 0f));
		y = vector.x;
		if (delay == 0f)
		{
			this.m_offset = y;
		}
		else
		{
			this.m_offset_from = this.m_offset;
			this.m_offset_to = y;
			this.m_offset_timer = (this.m_offset_timer_max = delay);
		}
	}

	public void OnCutSceneHide(bool on)
	{
		this.unitManager.OnCutSceneHide(on);
	}

	/// <summary>
	/// Uses the controller on this GameObject and keeps the current state, so the CUTSCENE state is
	/// not entered and only the effects, the UI and the m_is_cutscene flag change.
	/// </summary>
	public void OnCutSceneStart()
	{
		this.SetCutSceneController(base.GetComponent<CutSceneController>(), null, true, 0);
		this.battleUI.BeginDim(0f, false, 0f);
		this.battleUI.LockTankButton(true);
	}

	/// <summary>
	/// Clears with channel 0, so while an override channel owns the cut scene the clear is ignored;
	/// the Animator is turned off either way.
	/// </summary>
	public void OnCutSceneEnd()
	{
		this.SetCutSceneController(null, null, false, 0);
		this.m_anim.enabled = false;
	}

	public void SetCutSceneController(CutSceneController control, int overrideChannel)
	{
		this.SetCutSceneController(control, null, false, overrideChannel);
	}

	/// <summary>
	/// A nonzero channel with a controller claims the override, and clearing needs the same
	/// channel. Example: with channel 2 active, a clear with 0 returns early. Every start or clear
	/// resets all offsets and timers.
	/// </summary>
	public void SetCutSceneController(CutSceneController control, UnitBase caller = null, bool keepCurrentState = false, int overrideChannel = 0)
	{
		if (control != null && overrideChannel > 0)
		{
			this.m_cutscene_override = overrideChannel;
		}
		if (control == null)
		{
			if (overrideChannel != this.m_cutscene_override)
			{
				return;
			}
			this.m_cutscene_override = 0;
		}
		this.m_cutscene_controller = control;
		this.m_offset = 0f;
		this.m_offset_x = 0f;
		this.m_offset_x_max = 0f;
		this.m_cutscene_freeze = false;
		this.m_cutin_init = 0.5f;
		this.m_cutscene_freeze_timer = -1f;
		this.m_center_timer = 0f;
		this.m_center_timer_max = 0f;
		this.m_offset_timer = 0f;
		this.m_offset_timer_max = 0f;
		this.m_offset_from = 0f;
		this.m_offset_to = 0f;
		this.m_offset = 0f;
		if (control != null)
		{
			// Captures the current position and size so the 0.5 s merge (channel 0 only) starts
			// from them.
			this.m_target_camera_pos = this.trsMainCamera.localPosition;
			this.m_target_camera_size = this.mainCamera.orthographicSize;
			if (this.useMerge && overrideChannel == 0)
			{
				this.m_merge_timer = 0.5f;
				this.m_merge_timer_max = this.m_merge_timer;
			}
			if (!keepCurrentState)
			{
				this.stateMachine.ChangeStateImmediate(BattleCamera.eState.CUTSCENE);
			}
			this.m_cutscene_over = false;
			this.battleUI.SetActivePauseUI(false);
			this.battleUI.AwayHeaderUI(true);
			this.battleUI.AwayFooterUI(true);
			this.battleUI.AwayFooterTopUI(true);
			if (this.useTransparence && overrideChannel == 0)
			{
				this.stageBackgroundManager.SetTrans(true, 0f);
			}
			this.m_is_cutscene = true;
			if (this.battleManager.IsInIntro())
			{
				this.m_intro = true;
			}
		}
		else
		{
			// Clearing restores mask, dim, timeScale and UI, turns speed-up off in regular
			// battles, and runs a deferred ExecFinish. It does not leave the CUTSCENE state; a
			// later StateChangeEeee call does.
			this.battleUI.SetMaskColor(CutSceneController.DEFAULT_COLOR);
			this.battleUI.EndDim();
			this.battleUI.StopCutScene();
			UnityEngine.Time.timeScale = 1f;
			this.battleUI.AwayHeaderUI(false);
			if (this.battleManager.isBattle && !(this.battleManager is FlashbackManager))
			{
				this.battleUI.SetActivePauseUI(true);
				this.SpeedUpMode(false, false);
			}
			if (!this.m_intro)
			{
				this.battleUI.AwayFooterUI(this.m_footer_away);
				this.battleUI.AwayFooterTopUI(this.m_footer_away);
			}
			if (this.useTransparence)
			{
				this.stageBackgroundManager.SetTrans(false, 0.33f);
			}
			this.OnCutSceneCenterClear();
			this.m_is_cutscene = false;
			if (this.m_camera_cutscene)
			{
				this.m_camera_cutscene = false;
				this.ExecFinish();
			}
		}
	}

	public void SetCutSceneEffect(UnityEngine.GameObject effect)
	{
		if (effect == null || this.m_cutscene_controller == null)
		{
			return;
		}
		this.m_cutscene_controller.SetEffect(effect);
	}

	/// <summary>
	/// Freezing eases toward the recorded position and then holds it; unfreezing eases from it back
	/// to the live center. With delay 0 either change takes effect at once.
	/// </summary>
	public void OnCutSceneFreeze(bool on, float delay)
	{
		this.m_cutscene_freeze = on;
		this.m_cutscene_freeze_timer = (this.m_cutscene_freeze_timer_max = delay);
		this.m_cutscene_freeze_from = this.trsMainCamera.position;
		this.m_cutscene_freeze_from.x -= this.m_offset_x;
	}

	/// <summary>
	/// Moves the target left until its left edge (x - PANEL_WIDTH_HALF × size) reaches the left
	/// limit, then pins both at the cannon offset minus 200.
	/// </summary>
	private void StmBcamUpdateMoveShip()
	{
		float num = this.m_target_camera_pos.x - OKUtility.PANEL_WIDTH_HALF * this.mainCamera.orthographicSize;
		if (num <= this.m_camera_pos_xmin)
		{
			this.m_camera_pos_xmin = (this.m_target_camera_pos.x = this.m_cur_cannon_pos - 200f);
			return;
		}
		this.m_target_camera_pos.x = this.m_target_camera_pos.x - OKUtility.BATTLE_CAMERA_AUTO_MOVE_SPD * UnityEngine.Time.deltaTime;
	}

	private void StmBcamUpdateMoveFire()
	{
	}

	/// <summary>
	/// Speed starts at -10 while its increase grows by 0.1 per second, so the camera slows and then
	/// reverses: solving -10 + t + 0.05t² = 0 gives about 7.3 s.
	/// </summary>
	private void StmBcamUpdateMoveExit()
	{
		this.m_next_wave_effect_movespeed_add_value += 0.1f * BattleCamera.MOVE_SPEED_COEF * UnityEngine.Time.deltaTime;
		this.m_next_wave_effect_movespeed_cur_value += this.m_next_wave_effect_movespeed_add_value * BattleCamera.MOVE_SPEED_COEF * UnityEngine.Time.deltaTime;
		this.m_target_camera_pos.x = this.m_target_camera_pos.x + this.m_next_wave_effect_movespeed_cur_value * BattleCamera.MOVE_SPEED_COEF * UnityEngine.Time.deltaTime;
	}

	private void StmBcamUpdateFocus()
	{
	}

	private float begin_focus_camera_pos_x;

	private float begin_focus_camera_pos_y;

	/// <summary>
	/// Records the world start position for the 0.8 s ease toward the cannon.
	/// </summary>
	private void StmBcamEnterFocusCannon()
	{
		this.m_elapsed_time = 0f;
		this.begin_focus_camera_pos_x = this.trsMainCamera.position.x;
		this.begin_focus_camera_pos_y = this.trsMainCamera.position.y;
		this.m_target_camera_size = OKUtility.BATTLE_CAMERA_SIZE_MAX;
	}

	/// <summary>
	/// After 0.8 s the ease parameter stays at 1, so the camera keeps tracking the cannon center.
	/// Size moves 5 percent per frame toward the maximum, and the targets follow the camera.
	/// </summary>
	private void StmBcamUpdateFocusCannon()
	{
		if (this.m_elapsed_time < BattleCamera.FOCUS_CANNON_TIME)
		{
			this.m_elapsed_time += UnityEngine.Time.deltaTime;
		}
		else
		{
			this.m_elapsed_time = BattleCamera.FOCUS_CANNON_TIME;
		}
		float x = Easing.Ease(this.begin_focus_camera_pos_x, this.unitManager.cannonUnit.cannonCenterPoint.position.x, this.m_elapsed_time / BattleCamera.FOCUS_CANNON_TIME, Easing.EASING_TYPE.OUT);
		float y = Easing.Ease(this.begin_focus_camera_pos_y, this.unitManager.cannonUnit.cannonCenterPoint.position.y, this.m_elapsed_time / BattleCamera.FOCUS_CANNON_TIME, Easing.EASING_TYPE.OUT);
		this.trsMainCamera.position = new UnityEngine.Vector3(x, y, this.trsMainCamera.position.z);
		this.m_target_camera_pos.x = this.trsMainCamera.localPosition.x;
		this.m_target_camera_pos.y = this.trsMainCamera.localPosition.y;
		this.m_target_camera_size = this.mainCamera.orthographicSize;
		this.m_target_camera_size = Mathf.Lerp(this.m_target_camera_size, OKUtility.BATTLE_CAMERA_SIZE_MAX, 0.05f);
		this.mainCamera.orthographicSize = this.m_target_camera_size;
		this.mainCamera.orthographicSize = this.ClampCameraSize(this.mainCamera.orthographicSize);
	}

	/// <summary>
	/// Only zooms out toward the maximum; position is left to whoever moves the camera.
	/// </summary>
	private void StmBcamUpdateAimCannon()
	{
		this.m_target_camera_size = this.mainCamera.orthographicSize;
		this.m_target_camera_size = Mathf.Lerp(this.m_target_camera_size, OKUtility.BATTLE_CAMERA_SIZE_MAX, 0.05f);
		this.mainCamera.orthographicSize = this.m_target_camera_size;
		this.mainCamera.orthographicSize = this.ClampCameraSize(this.mainCamera.orthographicSize);
	}

	/// <summary>
	/// Lerps x at 2 × deltaTime per frame toward the boss and snaps when within 2 units, then holds
	/// for 2 seconds in MOVE_BOSS_EXE.
	/// </summary>
	private void StmBcamUpdateMoveBossBgn()
	{
		this.m_target_camera_pos.x = Mathf.Lerp(this.m_target_camera_pos.x, this.m_boss_warning_dst_xpos, BattleCamera.BOSS_WARNING_LERP_TIME * UnityEngine.Time.deltaTime);
		if (Mathf.Abs(this.m_target_camera_pos.x - this.m_boss_warning_dst_xpos) >= BattleCamera.BOSS_WARNING_LERP_TIME)
		{
			return;
		}
		this.m_target_camera_pos.x = this.m_boss_warning_dst_xpos;
		this.m_boss_warning_waittime = BattleCamera.BOSS_WARNING_LERP_TIME;
		this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_BOSS_EXE, false);
	}

	/// <summary>
	/// After the hold, it asks for the original size and starts the return.
	/// </summary>
	private void StmBcamUpdateMoveBossExe()
	{
		if (this.m_boss_warning_waittime > 0f)
		{
			this.m_boss_warning_waittime -= UnityEngine.Time.deltaTime;
		}
		if (this.m_boss_warning_waittime <= 0f)
		{
			this.m_boss_warning_waittime = 0f;
			this.SetCameraSize(this.m_boss_warning_src_camera_size);
			this.m_fsm_bcam.ChangeState(BattleCamera.eState.MOVE_BOSS_END, false);
		}
	}

	/// <summary>
	/// Returns x to the start and snaps within 2 units, restoring the default limits and setting
	/// the finish flag. The state stays MOVE_BOSS_END until someone requests another.
	/// </summary>
	private void StmBcamUpdateMoveBossEnd()
	{
		this.m_next_wave_effect_movespeed_add_value += 0.1f * BattleCamera.MOVE_SPEED_COEF * UnityEngine.Time.deltaTime;
		this.m_next_wave_effect_movespeed_cur_value += this.m_next_wave_effect_movespeed_add_value * BattleCamera.MOVE_SPEED_COEF * UnityEngine.Time.deltaTime;
		this.m_target_camera_pos.x = Mathf.Lerp(this.m_target_camera_pos.x, this.m_boss_warning_src_xpos, BattleCamera.BOSS_WARNING_LERP_TIME * UnityEngine.Time.deltaTime);
		if (Mathf.Abs(this.m_target_camera_pos.x - this.m_boss_warning_src_xpos) >= BattleCamera.BOSS_WARNING_LERP_TIME)
		{
			return;
		}
		this.m_target_camera_pos.x = this.m_boss_warning_src_xpos;
		this.m_camera_pos_xmin = this.m_default_camera_pos_xmin;
		this.m_camera_pos_xmax = this.m_default_camera_pos_xmax;
		this.m_boss_warning_finish = true;
	}

	/// <summary>
	/// Counts down, then returns to the state recorded by StateChangeEeee(WAIT).
	/// </summary>
	private void StmBcamUpdateWait()
	{
		this.wait_time -= UnityEngine.Time.deltaTime;
		if (this.wait_time <= 0f)
		{
			this.wait_time = 0f;
			this.m_fsm_bcam.ChangeState(this.back_state, false);
		}
	}

	/// <summary>
	/// Target x is the cannon offset - 300 - _x × size; clearing the chase lowers the SyncCameraPos
	/// pan cap to 256 per second.
	/// </summary>
	public void SetTargetPosition(float _x)
	{
		this.m_target_camera_pos.x = this.m_cur_cannon_pos - 300f - _x * this.mainCamera.orthographicSize;
		this.m_chase_unit = null;
	}

	/// <summary>
	/// Both sizes are set without the clamp; SyncCameraSize bounds the camera.
	/// </summary>
	public void SetCameraSizeDefault()
	{
		this.m_target_camera_size = 1.7f;
	}

	public void SetCameraSizeZoomout()
	{
		this.m_target_camera_size = 2.5f;
	}

	public void BackupSize()
	{
		this.m_backup_size = this.m_target_camera_size;
	}

	/// <summary>
	/// Differs from IsStateCutScene after OnCutSceneStart, which sets the flag without entering the
	/// CUTSCENE state.
	/// </summary>
	public bool IsCutScene()
	{
		return this.m_is_cutscene;
	}

	public bool IsStateCutScene()
	{
		return this.stateMachine.stateCur == BattleCamera.eState.CUTSCENE;
	}

	public void SetFar(float _value)
	{
		this.mainCamera.farClipPlane = Mathf.Max(_value, this.m_default_far);
	}

	public void SetNear(float _value)
	{
		this.mainCamera.nearClipPlane = Mathf.Min(_value, this.m_default_near);
	}

	private bool m_footer_away;

	/// <summary>
	/// Remembered and applied only outside a cut scene; clearing a cut scene (outside the intro)
	/// applies the stored value.
	/// </summary>
	public void AwayFooterUI(bool _flag)
	{
		this.m_footer_away = _flag;
		if (!this.m_is_cutscene)
		{
			this.battleUI.AwayFooterUI(this.m_footer_away);
			this.battleUI.AwayFooterTopUI(this.m_footer_away);
		}
	}

	public bool useTransparence = true;

	/// <summary>
	/// Holds a previous size that starts as OKUtility.INVALID_VALUE.
	/// </summary>
	private class CameraCutinInfo
	{
		public CameraCutinInfo()
		{
			this.m_old_size = OKUtility.INVALID_VALUE;
		}

		public float m_old_size;
	}

	public enum SHAKE_DIRECTION
	{
		RANDOM,
		BOTTOM,
		TOP,
		LEFT,
		RIGHT
	}

	public enum eState
	{
		MOVE_USER,
		MOVE_MEMS,
		MOVE_FIRE,
		MOVE_UNIT,
		MOVE_MINX,
		MOVE_SHIP,
		MOVE_EXIT,
		MOVE_BOSS_BGN,
		MOVE_BOSS_EXE,
		MOVE_BOSS_END,
		MOVE_FINISH,
		MOVE_FRONT,
		MOVE_STOP,
		MOVE_SKILL,
		MOVE_FAIL,
		TUTORIAL_FOUCS,
		AUTO,
		PREPARE_SKILL,
		CUTSCENE,
		FOCUS_CANNON,
		AIM_CANNON,
		WAIT,
		MOVE_FREE
	}

	public bool useMargin = true;

	/// <summary>
	/// Countdown for easing in the cut-in shift, reset to 0.5 by SetCutSceneController.
	/// </summary>
	private float m_cutin_init = 0.5f;

	private BattleCamera.CameraCutinInfo cameraCutinInfo = new BattleCamera.CameraCutinInfo();

	public bool useMerge = true;
}
