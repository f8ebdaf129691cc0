/*
 * Builds the player's selected cannon ship as a camera-facing icon on the world map and animates
 * it flying between stage icons. CreateShipIconInstance must run first to create the root
 * transform and the hidden ship. Init then loads the world's stage icon data, builds the
 * three-state machine once and shows the ship, and Update must run every frame to face the camera
 * and tick the machine. RequestMoveShip sets a target and drives WAIT, then FLY_IDLE (a 1.5 s
 * takeoff), then FLY, then back to WAIT on landing, while SetShipPos jumps to the target directly;
 * both enable the foundation of the current target stage only.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapShip
{
	enum State
	{
		WAIT,
		FLY_IDLE,
		FLY,
	}

	public const float SCALE = 0.25f;

    public const float FLY_WAIT_TIME = 1.5f;
    public const float FLYING_TIME = 2.0f;

	private CannonShip cannonShip;
	private Transform cannonShipTrans;
	private List<SpriteRenderer> cannonSprites = new List<SpriteRenderer>();

	private Transform rootTrans;
	private Transform mainCameraTrans;

	private StateMachine<State> stateMachine;

	private float startTime;

	private Vector3 aimPos;

	public StageIcon AimStage
	{
		get;
		private set;
	}

	StageIconDatas stageIconDatas;

	public void CreateShipIconInstance( Transform inParent, Transform inMainCameraTrans )
	{
		mainCameraTrans = inMainCameraTrans;

		GameClass.UserCannon cannonShipData = ServerCache.cacheGameData.userCannonList.selectCannonShip;

		var rootObj = new GameObject( "shipRootObj" );
		rootTrans = rootObj.transform;
		rootTrans.parent = inParent;
		rootTrans.localPosition = Vector3.zero;
		rootTrans.localScale = Vector3.one;
		rootTrans.localRotation = Quaternion.identity;

		cannonShip = new CannonShip( rootTrans, cannonShipData.cannonShip, true );
		cannonShip.SetFigure( cannonShipData );

		OKUtility.SetLayerRecursive( cannonShip.gameObject, "Main2D" );

		cannonShip.PlayAnimation( CannonShip.eAnimationType.IDLE_WITH_SHADOW );

		cannonShipTrans = cannonShip.gameObject.transform;
		cannonShipTrans.localPosition = Vector3.zero;
		cannonShipTrans.localScale = new Vector3( SCALE, SCALE, 10.0f );
		cannonShipTrans.localRotation = Quaternion.Euler( 0.0f, 180.0f, 0.0f );

		// Passing true includes inactive children, so renderers on hidden parts are also collected
		// and moved to the Default sorting layer.
		foreach( var r in cannonShipTrans.GetComponentsInChildren<SpriteRenderer>( true ) )
		{
			cannonSprites.Add( r );
			r.sortingLayerName = "Default";
		}

		cannonShip.SetActive( false );
	}

    public void Init( int worldId )
    {
		stageIconDatas = GlobalObject.Instance.stageIconDataManager.GetData( worldId );

		// The machine is built only on the first Init; later calls keep it and its current state,
		// only reloading stageIconDatas and showing the ship.
		if( stateMachine == null )
		{
			stateMachine = new StateMachine<State>( State.WAIT );
			stateMachine.Add( State.WAIT, UpdateWait, null, null, EnterWait, null );
			stateMachine.Add( State.FLY_IDLE, UpdateFlyIdle, null, null, EnterFlyIdle, null );
			stateMachine.Add( State.FLY, UpdateFly, null, null, EnterFly, null );
		}

		cannonShip.SetActive( true );
    }

	public void Update()
	{
		if( rootTrans != null )
		{
			// Points the root's forward axis at the camera every frame, using the camera's up as
			// the up direction.
			rootTrans.LookAt( mainCameraTrans.position, mainCameraTrans.up );
		}

		if( stateMachine != null )
		{
			stateMachine.ExecUpdate();
		}
	}

	public void RequestMoveShip( StageIcon stage )
	{
		// Requesting the current target again changes nothing.
		if( stage != AimStage )
		{
			Vector3 OffsetPos;
			if( stage.specialStageIconData == null )
			{
				OffsetPos = stageIconDatas.GetIconData( stage.stageData.id ).ShipPositionOffset;
			}
			else
			{
				OffsetPos = stageIconDatas.GetIconSpecialData( stage.specialStageIconData.SpecialIconId ).ShipPositionOffset;
			}

			// Target is the icon's local position moved 8 units toward negative Z plus the icon's
			// offset, e.g. icon (3,2,0) with offset (0,1,0) gives (3,3,-8).
			aimPos = new Vector3( stage.transform.localPosition.x , stage.transform.localPosition.y , stage.transform.localPosition.z - 8.0f ) + OffsetPos;

			// Only a resting ship starts takeoff; a request during FLY_IDLE or FLY just replaces
			// aimPos, and the flight already under way heads for the new point.
			if( stateMachine.stateCur == State.WAIT )
			{
				stateMachine.ChangeStateImmediate( State.FLY_IDLE );
			}

			if( AimStage != null )
			{
				AimStage.SetFoundationEnable( false );
			}

			AimStage = stage;

			AimStage.SetFoundationEnable( true );
		}
	}

	public void SetShipPos( StageIcon stage )
	{
		Vector3 OffsetPos;
		if( stage.specialStageIconData == null )
		{
			OffsetPos = stageIconDatas.GetIconData( stage.stageData.id ).ShipPositionOffset;
		}
		else
		{
			OffsetPos = stageIconDatas.GetIconSpecialData( stage.specialStageIconData.SpecialIconId ).ShipPositionOffset;
		}

		aimPos = new Vector3( stage.transform.localPosition.x , stage.transform.localPosition.y , stage.transform.localPosition.z - 8.0f ) + OffsetPos;

		// Places the ship at once without changing the state machine.
		rootTrans.localPosition = aimPos;

		if( AimStage != null )
		{
			AimStage.SetFoundationEnable( false );
		}

		AimStage = stage;

		AimStage.SetFoundationEnable( true );
	}

	public Vector3 GetShipLocalPos()
	{
		return rootTrans.localPosition;
	}

	void EnterWait()
	{

	}

	void UpdateWait()
	{

	}

	void EnterFlyIdle()
	{
		startTime = Time.timeSinceLevelLoad;

		cannonShip.PlayAnimation( CannonShip.eAnimationType.TAKEOFF );
		// Takeoff plays at double speed; UpdateFly sets 1.0 again on landing.
		cannonShip.SetAnimationSpeed( 2.0f );
	}

	void UpdateFlyIdle()
	{
		if( Time.timeSinceLevelLoad - startTime > FLY_WAIT_TIME )
		{
			stateMachine.ChangeStateImmediate( State.FLY );
		}
	}

	void EnterFly()
	{
		startTime = Time.timeSinceLevelLoad;
	}

	void UpdateFly()
	{
		float now = Time.timeSinceLevelLoad - startTime;

		if( now > FLYING_TIME )
		{
			rootTrans.position = aimPos;
		}

		// Lerps from the current position, not the start, so each frame covers fraction t of the
		// remaining gap; e.g. 0.5 s into the flight t is 0.25, and from 2 s on t is at least 1 and
		// the result is aimPos.
		float t = now / FLYING_TIME;

		rootTrans.localPosition = Vector3.Lerp( rootTrans.localPosition, aimPos, t );

		// Within 0.01 units the ship counts as landed, plays LANDING at normal speed and goes back
		// to WAIT.
		if( ( rootTrans.localPosition - aimPos ).magnitude < 0.01f )
		{
			cannonShip.PlayAnimation( CannonShip.eAnimationType.LANDING );
			cannonShip.SetAnimationSpeed( 1.0f );
			stateMachine.ChangeStateImmediate( State.WAIT );
		}
	}
}
