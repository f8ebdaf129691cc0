/*
 * Shows the player's selected cannon ship on the overrail map and animates it. Init builds the
 * ship visual under stageRoot and a four-state machine; RefreshShip places the ship at the world
 * map's ship position, restarts a scale pulse and the particle effect and returns to WAIT. Update
 * ticks the state machine and the pulse. MoveShip starts a takeoff that lerps toward the ship
 * position, for flyWaitTime at one factor and then flyingTime at another, and FLY_END keeps
 * lerping until another state change. SetFlyParam supplies these values and should come before
 * RefreshShip, whose pulse and effect use them.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverrailMapShip {
	private enum State {
		WAIT,		// 移動待ち
		FLY_IDLE,	// 飛行完了待ち
		FLY,		// 飛行移動中
		FLY_END		// 飛行終了
	}

	/// <summary>
	/// Base ship size; RefreshShip multiplies it by the reciprocal of the map scale, e.g. map scale
	/// 2 gives 0.5 * 0.04 = 0.02.
	/// </summary>
	private const float SHIPICONSIZE_ADJUST = 0.04f;

	public int ShipAreaId { get; private set; }

	private float flyWaitTime;
	private float flyingTime;
	private float flyWaitMoveLerpFactor;
	private float flyingMoveLerpFactor;
	private float firstScaleVelocity;
	private float scaleVelocityDecay;

	private Transform stageRoot;

	private CannonShip cannonShip;
	private Transform cannonShipTrans;

	private GameObject effectPrefab;
	private ParticleSystem emitter;

	private WorldMap worldMap;

	public float defaultScaleXY;
	private float scale = 1f;
	private float scaleVelocity;

	private StateMachine<State> stateMachine;
	private List<SpriteRenderer> cannonSprites = new List<SpriteRenderer>();
	/// <summary>
	/// +1 or -1 on X to mirror the ship toward its target; set in EnterFlyIdle.
	/// </summary>
	private float shipScaleFacX = 1f;
	private float startTime;
	private Vector3 aimPos;

	public Transform Transform {
		get { return this.cannonShipTrans; }
	}
	public void Init( Transform inStageRoot, OverrailMapControl inMapControl, Transform inMainCameraTrans, WorldMap inWorldMap ) {
		stageRoot = inStageRoot;

		this.worldMap = inWorldMap;

		// The state machine is built once, while SetupShipIcon below creates a new ship visual on
		// every Init.
		if ( stateMachine == null ) {
			stateMachine = new StateMachine<State>( State.WAIT );
			stateMachine.Add( State.WAIT, UpdateWait, null, null, EnterWait, null );
			stateMachine.Add( State.FLY_IDLE, UpdateFlyIdle, null, null, EnterFlyIdle, null );
			stateMachine.Add( State.FLY, UpdateFly, null, null, EnterFly, null );
			stateMachine.Add( State.FLY_END, UpdateFlyEnd, null, null, null, null );
		}

		SetupShipIcon();
	}

	public void Update() {
		if ( stateMachine != null ) {
			stateMachine.ExecUpdate();
		}
		UpdateScaleAnimation();
	}

	public void SpawnEffect() {
		if( effectPrefab != null ) {
			// Parented to the ship at local z 1, so it follows and scales with it; the
			// ParticleSystem is kept for later Play and Stop.
			var obj = GameObject.Instantiate<GameObject>( effectPrefab );
			obj.transform.parent = cannonShipTrans;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = new Vector3( 0f, 0f, 1f );
			obj.SetActive( true );
			this.emitter = obj.GetComponentInChildren<ParticleSystem>( true );
		}
	}
	
	public void MoveShip( int areaId ) {
		this.stateMachine.ChangeState( State.FLY_IDLE );
	}

	public void SetCamera( Transform inCamera ) {
	}

	public void SetAlpha( float alpha ) {
		foreach( var sprite in cannonSprites ) {
			sprite.color = new Color( 1f, 1f, 1f, alpha );
		}
	}

	public void SetFlyParam( float inFlyWaitTime, float inFlyingTime, float inFlyWaitMoveLerpFactor, float inFlyingMoveLerpFactor, float inFirstScaleVelocity, float inScaleVelocityDecay, GameObject inEffectPrefab ) {
		this.flyWaitTime = inFlyWaitTime;
		this.flyingTime = inFlyingTime;
		this.flyWaitMoveLerpFactor = inFlyWaitMoveLerpFactor;
		this.flyingMoveLerpFactor = inFlyingMoveLerpFactor;
		this.firstScaleVelocity = inFirstScaleVelocity;
		this.scaleVelocityDecay = inScaleVelocityDecay;
		this.effectPrefab = inEffectPrefab;
	}

	public void RefreshShip( float scaleFactor ) {
		Vector3 shipPos = this.worldMap.shipPos;
		this.defaultScaleXY = scaleFactor * SHIPICONSIZE_ADJUST;
		this.scale = 1f;

		// Placed at z -10, apart from the z 0 used by the map's icons.
		this.cannonShipTrans.localPosition = new Vector3( shipPos.x * OverrailMapControl.POS_ADJUST_X, shipPos.y * OverrailMapControl.POS_ADJUST_Y, -10f );
		this.cannonShip.PlayAnimation( CannonShip.eAnimationType.IDLE_WITH_SHADOW );
		this.scaleVelocity = firstScaleVelocity;

		// The effect is instantiated only the first time; later refreshes replay the existing
		// emitter.
		if( emitter == null ) {
			SpawnEffect();
		}
		else {
			emitter.Play( true );
		}

		this.stateMachine.ChangeState( State.WAIT );
	}

	public void RequestCancelMoveAnimation() {
		this.stateMachine.ChangeState( State.FLY_END );
	}

	public void OnFadeOut() {
		if( emitter != null ) {
			emitter.Stop( true );
		}
	}

	private void UpdateScaleAnimation() {
		// Frame-based pulse: velocity drops by a fixed step each frame, down to -20, and scale is
		// floored at 1; with 0.1 and 0.01, scale peaks near 1.45 after 9 frames, then settles back
		// at 1.
		scaleVelocity -= scaleVelocityDecay;
		if( scaleVelocity < -20f ) {
			scaleVelocity = -20f;
		}

		scale += scaleVelocity;
		if( scale < 1f) {
			scale = 1f;
		}

		// Negative shipScaleFacX mirrors the ship on X only.
		this.cannonShipTrans.localScale = new Vector3( scale * defaultScaleXY * shipScaleFacX, scale * defaultScaleXY, 1f );
	}

	private void SetupShipIcon() {
		GameClass.UserCannon userCannon = ServerCache.cacheGameData.userCannonList.selectCannonShip;
		this.cannonShip = new CannonShip( this.stageRoot, userCannon.cannonShip, true );
		this.cannonShip.SetFigure( userCannon );
		this.cannonShip.PlayAnimation( CannonShip.eAnimationType.IDLE_WITH_SHADOW );
		this.cannonShipTrans = cannonShip.gameObject.transform;
		this.cannonShipTrans.localPosition = Vector3.zero;
		// Only the ship's SpriteRenderers are collected, so SetAlpha fades just those.
		OKUtility.SetLayerRecursive(cannonShip.gameObject, "Main2D");
		this.defaultScaleXY = SHIPICONSIZE_ADJUST;

		cannonSprites.Clear();
		foreach( var spriteRender in this.cannonShipTrans.GetComponentsInChildren<SpriteRenderer>( true ) ) {
			cannonSprites.Add( spriteRender );
			spriteRender.sortingLayerName = "Default";
		}
	}

	//--------------------------------------------------------
	// ステートマシン
	//--------------------------------------------------------
	private void EnterWait() {
	}

	private void UpdateWait() {
	}

	private void EnterFlyIdle() {
		if( emitter != null ) {
			emitter.Stop( true );
		}
		// Takeoff restarts the scale pulse and stops the effect.
		scaleVelocity = firstScaleVelocity;

		startTime = Time.timeSinceLevelLoad;
		cannonShip.PlayAnimation( CannonShip.eAnimationType.TAKEOFF );
		// The target keeps the current z, so flight moves only x and y.
		aimPos = new Vector3( worldMap.shipPos.x * OverrailMapControl.POS_ADJUST_X, worldMap.shipPos.y * OverrailMapControl.POS_ADJUST_Y, cannonShipTrans.localPosition.z );

		// Normal X scale when the target lies at a larger x, mirrored otherwise, including equal
		// x.
		if( cannonShipTrans.localPosition.x < aimPos.x ) {
			shipScaleFacX = 1f;
		}
		else {
			shipScaleFacX = -1f;
		}
	}

	private void UpdateFlyIdle() {
		// Closes a fixed fraction of the remaining gap each frame until flyWaitTime seconds since
		// EnterFlyIdle have passed.
		cannonShipTrans.localPosition = Vector3.Lerp( cannonShipTrans.localPosition, aimPos, flyWaitMoveLerpFactor );

		if( Time.timeSinceLevelLoad - startTime > flyWaitTime ) {
			this.stateMachine.ChangeState( State.FLY );
		}
	}

	private void EnterFly() {
		startTime = Time.timeSinceLevelLoad;
	}

	private void UpdateFly() {
		cannonShipTrans.localPosition = Vector3.Lerp( cannonShipTrans.localPosition, aimPos, flyingMoveLerpFactor );

		// After flyingTime seconds from EnterFly the ship enters FLY_END.
		if( Time.timeSinceLevelLoad - startTime > flyingTime ) {
			this.stateMachine.ChangeState( State.FLY_END );
		}
	}

	private void UpdateFlyEnd() {
		// FLY_END has no exit of its own; it leaves only when RefreshShip or MoveShip changes the
		// state.
		cannonShipTrans.localPosition = Vector3.Lerp( cannonShipTrans.localPosition, aimPos, flyingMoveLerpFactor );
	}
}
