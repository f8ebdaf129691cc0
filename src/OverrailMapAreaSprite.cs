/*
 * Represents one selectable map region: serialized settings give its unlock chapter, map scale and
 * offset, and it tracks focus and whether it is enabled. A tap calls back the map control passed
 * to Init, choosing the enabled or disabled handler by IsCollideEnable.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverrailMapAreaSprite : MonoBehaviour {
	[SerializeField] private int areaCenterObjectIndex;
	[SerializeField] private int enableChapterId;
	[SerializeField] private float enableScale = 1.0f;
	[SerializeField] private Vector3 enablePositionOffset;

	public bool IsOnFocus { get; private set; }

	public int EnableChapterId {
		get { return enableChapterId; }
	}

	public float EnableScale {
		get { return enableScale; }
	}

	public Vector3 EnablePositionOffset {
		get { return enablePositionOffset; }
	}

	public bool IsCollideEnable { get; private set; }

	private SpriteRenderer coverSprite;

	private OverrailMapControl mapControll;

	private List<Collider> colliders;

	public void Init( OverrailMapControl inMapControll ) {
		this.mapControll = inMapControll;
	}

	public void SetColliderEnable( bool set ) {
		this.IsCollideEnable = set;

		// The cover is found lazily as the first SpriteRenderer among the children, inactive ones
		// included, so this and SetCoverSpriteVisible work in either call order.
		if( this.coverSprite == null ) {
			this.coverSprite = this.transform.GetComponentInChildren<SpriteRenderer>( true );
		}

		// Disabling shows the cover, but enabling leaves it as it is, so hiding it needs a
		// separate SetCoverSpriteVisible(false).
		if ( !this.IsCollideEnable ) {
			this.coverSprite.gameObject.SetActive( true );
		}
	}

	public void OnFocus() {
		IsOnFocus = true;
	}

	public void OnFocusOver() {
		IsOnFocus = false;
	}

	public void OnTap() {
		if( IsCollideEnable ) {
			this.mapControll.OnTapAreaSprite();
		}
		else {
			this.mapControll.OnTapDisableAreaSprite();
		}
	}

	public void SetCoverSpriteVisible( bool set ) {
		if( this.coverSprite == null ) {
			this.coverSprite = this.transform.GetComponentInChildren<SpriteRenderer>( true );
		}

		if( this.coverSprite.gameObject.activeSelf != set ) {
			this.coverSprite.gameObject.SetActive( set );
		}
	}
}
