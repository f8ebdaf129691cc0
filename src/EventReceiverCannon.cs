/*
 * Plays cannon sounds and passes cannon animation events to the owning unit's IEventCannon, which
 * it gets by casting the base class's eventBase and keeps once found. The standby and spawn relays
 * return quietly when the unit lacks that interface. Takeoff stops the ship sound before playing
 * it again, and landing only stops it.
 */
using UnityEngine;

public class EventReceiverCannon : EventReceiverUnit
{

    private IEventCannon m_event_cannon;
    private IEventCannon eventCannon
    {
        get
        {
            if (m_event_cannon == null)
            {
                m_event_cannon = eventBase as IEventCannon;
            }
            return m_event_cannon;
        }
    }


	// 移動SE
	public override void OnPlaySEMove(){
		SoundUtil.PlaySE (SoundInfo.eSeId.BATTLE_CANNON_WALK, false, 0f);
	}

	public void OnStandbySetUnit()
	{
		if (eventCannon == null) return;
		eventCannon.EventCannonStandbySetUnit();
	}

	public void OnSpawnUnit()
	{
		if (eventCannon == null) return;
		eventCannon.EventCannonSpawnUnit();
	}


    // 出発
    public void OnShipTakeOff()
    {
        SoundUtil.StopSE(SoundInfo.eSeId.MAP_MOVE_SHIP, 1f);
        SoundUtil.PlaySE(SoundInfo.eSeId.MAP_MOVE_SHIP, true, 1f);
    }

    // 着陸
    public void OnShipLanding()
    {
        SoundUtil.StopSE(SoundInfo.eSeId.MAP_MOVE_SHIP, 1f);
    }
}
