/*
 * Receives animation events on an object under an AIElement. Collider enables, animation end,
 * numbered callbacks and effects go to that parent and are dropped when Awake found none.
 * Notifications, shakes and cut-scene events go straight to the battle manager, camera and UI.
 */
using UnityEngine;

public class EventReceiverAi : BattleBehaviour {
	
	private AIElement m_parent;

	private void Awake() {
		m_parent = GetComponentInParent< AIElement >( );
	}

	public void OnNormalAttackColliderEnable( AnimationEvent _anim_event ) {
		if( m_parent == null ) {
			return;
		}
		// The float parameter carries the second integer argument, truncated by the cast.
		m_parent.EventBaseColliderAtkEnable( _anim_event.intParameter, ( int )_anim_event.floatParameter );
	}

	public void OnAnimOver() {
		if( m_parent == null ) {
			return;
		}
		m_parent.AnimOver();
	}

	public void OnCallback( int i ) {
		if( m_parent == null ) {
			return;
		}
		m_parent.Callback( i );
	}

	public void OnNotify( BattleManager.BATTLE_NOTIFICATION i ) {
		battleManager.OnNotify( i );
	}

	public void OnPlayEffectEx( AnimationEvent _anim_event ) {
		if( m_parent == null ) {
			return;
		}
		m_parent.parent.GetUnit().PlayEffect( _anim_event.stringParameter, _anim_event.intParameter, (EffectController.EffectFlag)_anim_event.floatParameter );
	}

	public void OnCameraShakeEx( AnimationEvent _anim_event ) {
		// An empty string selects the enum default; any other must name a SHAKE_DIRECTION member,
		// or Enum.Parse throws.
		battleCamera.ShakeEx( _anim_event.intParameter,  _anim_event.floatParameter, (_anim_event.stringParameter == string.Empty ? default( BattleCamera.SHAKE_DIRECTION ) : (BattleCamera.SHAKE_DIRECTION)System.Enum.Parse( typeof( BattleCamera.SHAKE_DIRECTION ), _anim_event.stringParameter )) );
	}
		
	public void OnStartCutScene( int channel ) {
		battleUI.BeginDim( 0.0f, false, 0.0f );
		battleCamera.SetCutSceneController( transformex.transform.GetComponentInChildren<CutSceneController>() , channel );
	}
	
	public void OnEndCutScene( int channel ) {
		// Only the channel that currently overrides the camera may end the cut scene; end events
		// from other channels are ignored.
		if( battleCamera.cutSceneOverrideChannel == channel ) {
			battleCamera.OnCutSceneStopEffect();
			battleCamera.OnCutSceneStop();
			battleCamera.SetCutSceneController( null , channel );
			battleCamera.StateChangeEeee( BattleCamera.eState.AUTO );
		}
	}
		
	public void OnCutSceneCenter( AnimationEvent _anim_event ) {
		battleCamera.OnCutSceneCenterClear();
		if( _anim_event.stringParameter != string.Empty ) {
			battleCamera.OnCutSceneCenter( transformex.transform.Find( _anim_event.stringParameter ) );
		}
		battleCamera.OnCutSceneCenterStart( _anim_event.floatParameter );
	}
}
