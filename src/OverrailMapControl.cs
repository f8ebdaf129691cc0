/*
 * Drives the overrail map overlay: it fades the map in and out, places stage, event and
 * camera-frame icons on it, and turns a tap on an unlocked area into a camera move on the world
 * map. StartFadeIn rebuilds the area sprites, which set scaleOffset and the position offset, and
 * then the icons. Each Update applies that scale and offset, eases alphas and ticks the ship. Area
 * sprites call OnTapAreaSprite or OnTapDisableAreaSprite. An accepted tap sets a target in
 * stageRoot space, and the frame marker lerps there; OnEndCameraFrameMove then converts back to
 * world-map units and closes the map. Start hands the worldMap and camera set by Init to the ship
 * and refreshes it, so Init has to run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class OverrailMapControl : GMonoBehaviour {
	/// <summary>
	/// Multiplier from world-map local coordinates to stageRoot coordinates, e.g. a stage at x =
	/// 500 sits at 500 * 0.032 = 16 on the overlay; OnEndCameraFrameMove divides by it to go back.
	/// </summary>
	public const float POS_ADJUST_X = 0.032f;
	public const float POS_ADJUST_Y = 0.032f;

	[SerializeField] private Transform stageRoot;
	[SerializeField] private Transform cloudRoot;
	[SerializeField] private GameObject areaSpriteRoot;
	[SerializeField] private BoxCollider movePosDetector;

	private List<OverrailMapAreaSprite> areaSprites = new List<OverrailMapAreaSprite>();

	private List<Material> materials = new List<Material>();
	private List<SpriteRenderer> cloudSpriteRenderers = new List<SpriteRenderer>();
	private List<SpriteRenderer> iconSpriteRenderers = new List<SpriteRenderer>();
	private List<SpriteRenderer> areaSpriteRenderers = new List<SpriteRenderer>();
	private List<GameObject> iconSpriteObjects = new List<GameObject>();
	/// <summary>
	/// Lerp factor for icon alpha: 0.3 while fading, raised to 0.5 once the fade has settled.
	/// </summary>
	private float iconAlphaFac = 0.3f;
	private float aimMaterialAlpha;
	private float materialAlpha;
	private float aimIconAlpha;
	private float iconAlpha;
	/// <summary>
	/// Set by both fade starts and cleared when UpdateAlpha snaps materialAlpha to its target;
	/// while set, Update does not move the camera-frame marker.
	/// </summary>
	private bool isFading;
	private bool isOnAreaFocus;
	/// <summary>
	/// Set by an accepted tap until the marker arrives; meanwhile both tap handlers return early
	/// and icon alpha targets are left alone.
	/// </summary>
	private bool isWaitingMove;
	private Vector3 defaultScale;
	private Vector3 defaultPopsition;
	/// <summary>
	/// Scale of the last unlocked area in chapter order; Update multiplies defaultScale by it and
	/// the ship receives its reciprocal.
	/// </summary>
	private float scaleOffset;
	private Vector3 scaledPositionOffset;

	private List<Collider> moveAreaColliders = new List<Collider>();
	private GameObject cameraFrameIcon;
	private Vector3 aimCameraFramePos;
	private Vector3 defaultCameraFramePos;
	private OverrailMapShip ship;

	private WorldMap worldMap;
	private Camera mainCamera;
	private Transform mainCameraTrans;

	[SerializeField] private GameObject shipAppearEffectPrefab;
	[SerializeField] private float shipFirstScaleVelocity = 0.1f;
	[SerializeField] private float shipScaleVelocityDecay = 0.01f;

	public void Init( WorldMap inWorldMap, Camera inCamera ) {
		worldMap = inWorldMap;
		mainCamera = inCamera;
		mainCameraTrans = inCamera.transform;
	}
	public void StartFadeIn() {
		movePosDetector.enabled = false;
		// Captured as the base that Update scales and offsets every frame.
		defaultScale = this.transform.localScale;
		defaultPopsition = this.transform.localPosition;

		foreach( var collider in moveAreaColliders ) {
			collider.gameObject.SetActive( true );
			collider.enabled = true;
		}

		// Starts transparent aiming at opaque; UpdateAlpha closes 30% of the remaining gap per
		// frame.
		aimMaterialAlpha = 1f;
		materialAlpha = 0f;
		aimIconAlpha = aimMaterialAlpha;
		iconAlpha = materialAlpha;
		iconAlphaFac = 0.3f;
		isFading = true;
		// Area setup comes first because it sets scaleOffset, which the ship refresh below reads.
		SetupAreaSprite();
		SetupIcons();
		
		if ( this.ship != null ) {
			this.ship.RefreshShip( 1f / scaleOffset );
		}
	}

	public void StartFadeOut() {
		foreach( var collider in moveAreaColliders ) {
			collider.gameObject.SetActive( false );
			collider.enabled = false;
		}

		// When UpdateAlpha reaches 0 it deactivates this whole object; clearing isWaitingMove also
		// drops any pending frame move.
		aimMaterialAlpha = 0f;
		materialAlpha = 1f;
		aimIconAlpha = aimMaterialAlpha;
		iconAlpha = materialAlpha;
		iconAlphaFac = 0.3f;
		isFading = true;
		isWaitingMove = false;
		if( this.ship != null ) {
			this.ship.OnFadeOut();
		}
		// cameraFrameIcon is created by SetupIcons, so this relies on StartFadeIn having run at
		// least once.
		var animators = this.cameraFrameIcon.GetComponentsInChildren<Animator>( true );
		for( int i = 0 ; i < animators.Length ; i++ ) {
			animators[i].Stop();
		}
	}

	//カメラフレーム移動
	public void OnTapAreaSprite () {
		if ( this.isWaitingMove ) { return; }
		SoundUtil.PlaySE_PositiveButton();

		if ( this.isWaitingMove ) {
			OnEndCameraFrameMove();
			this.isWaitingMove = false;
		} else {
			// The tap is ray-cast onto the map model; Update then eases the marker toward this
			// point and commits the camera move on arrival.
			this.aimCameraFramePos = InputWorldPosition();
			this.isWaitingMove = true;
		}
	}

	//範囲外タップ
	public void OnTapDisableAreaSprite () {
		if ( this.isWaitingMove ) { return; }
		SoundUtil.PlaySE_NegativeButton();
		// A tap on a locked area jumps the marker to the tapped point without setting a target, so
		// Update eases it back to defaultCameraFramePos.
		this.cameraFrameIcon.transform.localPosition = InputWorldPosition();
	}

	void Start() {
		// Cloud renderers are gathered once; UpdateAlpha fades them together with the map
		// materials.
		foreach( var renderer in cloudRoot.GetComponentsInChildren<SpriteRenderer>() ) {
			cloudSpriteRenderers.Add( renderer );
		}

		this.ship = new OverrailMapShip();
		this.ship.Init( stageRoot, this, mainCameraTrans, this.worldMap );
		this.ship.SetFlyParam( 0f, 0f, 0f, 0f, shipFirstScaleVelocity, shipScaleVelocityDecay, shipAppearEffectPrefab );
		this.ship.RefreshShip( 1f / scaleOffset );

		foreach( var renderer in this.transform.GetComponentsInChildren<MeshRenderer>() ) {
			// Renderer.material gives each renderer its own material instance, so alpha writes in
			// UpdateAlpha affect only these renderers.
			materials.Add( renderer.material );
		}

		// Collects colliders from whatever areaSprites holds at this point; the list is filled by
		// SetupAreaSprite.
		foreach( var sprite in areaSprites ) {
			foreach( var collider in sprite.GetComponentsInChildren<Collider>() ) {
				this.moveAreaColliders.Add( collider );
			}
		}
	}

	void Update() {
		// Recomputed every frame; any focused area makes UpdateAlpha fade the icons out.
		isOnAreaFocus = false;
		foreach( var item in areaSprites ) {
			if( item.IsOnFocus ) {
				isOnAreaFocus = true;
				break;
			}
		}

		if( isFading == false ) {
			if( isWaitingMove ) {
				// Each frame covers 10% of the remaining gap, and within 5 units the move counts
				// as done; from 100 units away that takes about 29 frames.
				this.cameraFrameIcon.transform.localPosition = Vector3.Lerp( cameraFrameIcon.transform.localPosition, aimCameraFramePos, 0.1f );
				if ( Vector3.Distance( this.cameraFrameIcon.transform.localPosition, aimCameraFramePos ) < 5.0f ) {
					this.isWaitingMove = false;
					OnEndCameraFrameMove();
				}
			}
			else {
				this.cameraFrameIcon.transform.localPosition = Vector3.Lerp( cameraFrameIcon.transform.localPosition, defaultCameraFramePos, 0.15f );
			}
		}

		this.transform.localScale = this.defaultScale * scaleOffset;
		// The area offset is rotated by the map's own rotation before being added to the base
		// position.
		this.transform.localPosition = this.defaultPopsition + ( this.transform.localRotation * this.scaledPositionOffset );

		UpdateAlpha();
		this.ship.Update();
	}

	private void SetupIcons() {
		// Old icons are destroyed first, so repeated StartFadeIn calls rebuild the icons instead
		// of stacking them.
		iconSpriteRenderers.Clear();

		foreach( var item in iconSpriteObjects ) {
			GameObject.Destroy( item );
		}

		iconSpriteObjects.Clear();

		var activeStage = worldMap.stageIconManager.activeStage;
		if( activeStage != null ) {
			// The active stage gets a destination marker at its position scaled into overlay
			// units.
			var activeObj = WorldMapManager.instance.InstantinateFromCommonWorld("Com_WldMap_Destination01", string.Empty );
			activeObj.transform.SetParent( this.stageRoot );
			activeObj.transform.localPosition = new Vector3(activeStage.transform.localPosition.x * POS_ADJUST_X, activeStage.transform.localPosition.y * POS_ADJUST_Y, 0f);
			activeObj.transform.localScale = Vector3.one;
			activeObj.name = "stage" + activeStage.stageData.id;
			this.iconSpriteObjects.Add( activeObj );

			foreach( var renderer in activeObj.GetComponentsInChildren<SpriteRenderer>( true ) ) {
				iconSpriteRenderers.Add( renderer );
			}
		}

		foreach( var stageIcon in worldMap.stageIconManager.GetVisibleStages() ) {
			// Default event icon; it becomes the boss icon if any enabled event quest of the stage
			// belongs to an active boss-stage event.
			var iconPath = "Com_WldMap_Event01";
			if( stageIcon.stageData != null && stageIcon.stageData.category == GameClass.Stage.eCategory.EVENT ) {
				var hasNormalEventQuest = false;
				var hasBossEventQuest = false;
				foreach( var quest in stageIcon.stageData.GetMyStageQuests( worldMap.difficulty, true, true ) ) {
					if( quest.isEnableEvent == true ) {
						if( EventManager.IsEnableEventsByCategory( quest.event_time_id, EventManager.eCategory.BOSS_STAGE ) == true ) {
							hasBossEventQuest = true;
						}
						else {
							hasNormalEventQuest = true;
						}
					}
				}
				if( hasBossEventQuest == true ) {
					 iconPath = "Com_WldMap_Boss01";
				}
				// Event stages with no enabled event quest get no icon.
				if( hasNormalEventQuest == true || hasBossEventQuest == true ) {
					var iconObj = WorldMapManager.instance.InstantinateFromCommonWorld( iconPath, string.Empty );
					iconObj.transform.SetParent( this.stageRoot );
					iconObj.transform.localPosition = new Vector3(stageIcon.transform.localPosition.x * POS_ADJUST_X, stageIcon.transform.localPosition.y * POS_ADJUST_Y, 0f);
					iconObj.transform.localScale = Vector3.one;
					iconObj.name = "stage" + stageIcon.stageData.id;
					foreach( var renderer in iconObj.GetComponentsInChildren<SpriteRenderer>( true ) ) {
						iconSpriteRenderers.Add( renderer );
					}
					this.iconSpriteObjects.Add( iconObj );
				}
				
			}
		}

		var groundHitCameraLookPos = worldMap.GetGroundHitCameraLookPos();
		this.cameraFrameIcon = WorldMapManager.instance.InstantinateFromCommonWorld( "Cam_Camera_Line", string.Empty );
		this.cameraFrameIcon.transform.SetParent( stageRoot );
		// The camera's ground look point in overlay units is where the frame marker rests and
		// returns to.
		this.defaultCameraFramePos = new Vector3( groundHitCameraLookPos.x * POS_ADJUST_X, groundHitCameraLookPos.y * POS_ADJUST_Y, 0f);
		this.cameraFrameIcon.transform.localPosition = defaultCameraFramePos;
		this.cameraFrameIcon.transform.localScale = Vector3.one;
		this.cameraFrameIcon.transform.localRotation = Quaternion.identity;

		foreach( var renderer in cameraFrameIcon.GetComponentsInChildren<SpriteRenderer>( true ) ) {
			iconSpriteRenderers.Add( renderer );
		}
		this.iconSpriteObjects.Add( this.cameraFrameIcon );

		// Starting the target at the marker makes a tap that misses the map fall back to the
		// current camera point in InputWorldPosition.
		this.aimCameraFramePos = this.cameraFrameIcon.transform.localPosition;
	}

	private void SetupAreaSprite() {
		areaSprites.Clear();
		foreach( var item in areaSpriteRoot.GetComponentsInChildren<OverrailMapAreaSprite>() ) {
			item.Init( this );
			areaSprites.Add( item );
		}
		// Ascending EnableChapterId, e.g. 3, 1, 2 becomes 1, 2, 3, so unlocked areas form a prefix
		// of the list.
		areaSprites.Sort( ( OverrailMapAreaSprite a, OverrailMapAreaSprite b ) => {
			return a.EnableChapterId - b.EnableChapterId;
		} );

		areaSpriteRenderers = new List<SpriteRenderer>();
		foreach( var renderer in areaSpriteRoot.GetComponentsInChildren<SpriteRenderer>() ) {
			areaSpriteRenderers.Add( renderer );
		}

		// Raised to the chapter of the first stage whose release list contains a playable
		// non-normal, non-debug stage; e.g. chapter 2 with such a stage released from chapter 4
		// gives 4.
		int currentChapterId = worldMap.currentChapterId;
		foreach( var stageData in ServerCache.cacheGameData.worldMapQuestInfo.stages ) {
			if( stageData.category != GameClass.Stage.eCategory.NORMAL &&
				stageData.category != GameClass.Stage.eCategory.DEBUG &&
				stageData.IsPlayable( worldMap.difficulty, false, true, true ) ) {
				GameClass.Stage parentStage = null;
				foreach( var data in ServerCache.cacheGameData.worldMapQuestInfo.stages ) {
					int index = Array.IndexOf( data.release_stage_ids, stageData.id );
					if( index >= 0 ) {
						parentStage = data;
						break;
					}
				}
				if( parentStage != null && currentChapterId < parentStage.chapter_id ) {
					currentChapterId = parentStage.chapter_id;
				}
			}
		}

		// Stays 1 if nothing is unlocked; otherwise the last unlocked area wins, e.g. areas at
		// chapters 1, 3 and 5 with chapter 4 use the chapter-3 scale and offset.
		scaleOffset = 1f;
		int enableCount = 0;
		foreach( var item in areaSprites ) {
			if( currentChapterId >= item.EnableChapterId ) {
				this.scaleOffset = item.EnableScale;
				this.scaledPositionOffset = item.EnablePositionOffset;
				++enableCount;
				item.SetColliderEnable( true );
			}
			else {
				item.SetColliderEnable( false );
			}
		}

		// With exactly one unlocked area, that area is index 0; it gets disabled-tap behavior, and
		// its cover, just shown by SetColliderEnable(false), is hidden again.
		if( enableCount == 1 ) {
			this.areaSprites[0].SetColliderEnable( false );
			this.areaSprites[0].SetCoverSpriteVisible( false );
		}
	}

	private void UpdateAlpha() {
		// Nothing fades until Start has collected the mesh materials.
		if( materials.Count == 0 )
			return;

		if( materialAlpha != aimMaterialAlpha ) {
			materialAlpha = Mathf.Lerp( materialAlpha, aimMaterialAlpha, 0.3f );
			// Lerp never lands exactly, so a gap under 0.001 snaps to the target and ends the
			// fade; from 0 toward 1 at 0.3 this takes about 20 frames.
			if( Mathf.Abs( aimMaterialAlpha - materialAlpha ) < 0.001f ) {
				materialAlpha = aimMaterialAlpha;
				isFading = false;
				if( materialAlpha == 0f ) {
					this.gameObject.SetActive( false );
				}
			}

			foreach( var material in materials ) {
				material.color = new Color( material.color.r, material.color.g, material.color.b, materialAlpha );
			}
			foreach( var renderer in cloudSpriteRenderers ) {
				renderer.color = new Color( renderer.color.r, renderer.color.g, renderer.color.b, materialAlpha );
			}
			// During a fade iconAlpha starts and aims at the same values with the same 0.3 factor,
			// so the icon write below matches this one.
			foreach( var renderer in iconSpriteRenderers ) {
				renderer.color = new Color( renderer.color.r, renderer.color.g, renderer.color.b, materialAlpha );
			}
			foreach( var renderer in areaSpriteRenderers ) {
				renderer.color = new Color( renderer.color.r, renderer.color.g, renderer.color.b, materialAlpha );
			}
			this.ship.SetAlpha( materialAlpha );
		}

		// Once settled, icons fade out while an area is focused and back in otherwise, at factor
		// 0.5.
		if( isFading == false && isWaitingMove == false ) {
			this.iconAlphaFac = 0.5f;
			this.aimIconAlpha = 1f;
			if( isOnAreaFocus ) {
				this.aimIconAlpha = 0f;
			}
		}

		if( iconAlpha != aimIconAlpha ) {
			iconAlpha = Mathf.Lerp( iconAlpha, aimIconAlpha, iconAlphaFac );
			if( Mathf.Abs( aimIconAlpha - iconAlpha ) < 0.001f ) {
				iconAlpha = aimIconAlpha;
			}
			foreach( var renderer in iconSpriteRenderers ) {
				renderer.color = new Color( renderer.color.r, renderer.color.g, renderer.color.b, iconAlpha );
			}
		}
	}

	private void OnEndCameraFrameMove () {
		// Undoes the POS_ADJUST scaling, e.g. 16 on the overlay becomes 500 in world-map units; z
		// passes through.
		Vector3 aimPos = new Vector3(this.aimCameraFramePos.x / POS_ADJUST_X, this.aimCameraFramePos.y / POS_ADJUST_Y, this.aimCameraFramePos.z);
		this.worldMap.cameraController.SetPositionToTargetPos( aimPos );
		this.worldMap.cameraController.SetIsOpenOverrailMap( false );

		WorldMapManager.instance.CloseOverrailMap();
	}

	public Vector2 InputPosition() {
		//入力位置を取得
		if( Input.touchSupported && 0 < Input.touchCount ) {
			// A current touch takes priority over the mouse position.
			return Input.GetTouch( 0 ).position;
		}
		else {
			return Input.mousePosition;
		}
	}

	//入力座標をワールド座標に変換
	public Vector3 InputWorldPosition() {
		//検出用コライダー有効から、ハズレ地形コライダを"Md_WldMap0001_Map01_Model_01"からレイキャストで検出してるから無効にしてはだめ

		this.movePosDetector.enabled = true;

		Vector3 retPos = Vector3.zero;

		Ray ray = mainCamera.ScreenPointToRay( this.InputPosition() );
		// The last hit in the array that is on the named map model gives the point, converted to
		// stageRoot space with z dropped.
		RaycastHit[] hit_list = Physics.RaycastAll ( ray );
		foreach ( RaycastHit hit in hit_list ) {
			if ( hit.collider.gameObject.name == "Md_WldMap0001_Map01_Model_01" ) {
				retPos = this.stageRoot.InverseTransformPoint ( hit.point );
				retPos = new Vector3 ( retPos.x , retPos.y , 0.0f );
			}
		}
		
		// A miss, or a hit exactly at the stageRoot origin, leaves zero and falls back to the
		// current target.
		if ( retPos == Vector3.zero ) {
			retPos = this.aimCameraFramePos;
		}

		this.movePosDetector.enabled = false;

		return retPos;
	}
}
