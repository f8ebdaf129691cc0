/*
 * Passes animation events for a grunt-enemy variant to the IEventEnemyZako found by casting
 * eventBase, keeping it once found. It handles only the four down-state ends and the two line
 * moves, and the line-move relays return early when the unit does not implement the interface.
 */
using UnityEngine;

public class EventReceiverEnemyZakoFuwa : EventReceiverUnit
{
    private IEventEnemyZako m_event_enemy_zako;
    protected IEventEnemyZako eventEnemyZako
    {
        get
        {
            if (m_event_enemy_zako == null)
            {
                m_event_enemy_zako = eventBase as IEventEnemyZako;
            }
            return m_event_enemy_zako;
        }
    }

    public void OnZakoDownEnd()
    {
        eventEnemyZako.EventZakoDownEnd();
    }
    public void OnZakoDownIdleEnd()
    {
        eventEnemyZako.EventZakoDownIdleEnd();
    }
    public void OnZakoDownReverseEnd()
    {
        eventEnemyZako.EventZakoDownReverseEnd();
    }
    public void OnZakoDownDamageEnd()
    {
        eventEnemyZako.EventZakoDownDamageEnd();
    }

    public void OnZakoLineMove()
    {
		if (eventEnemyZako == null) return;
        eventEnemyZako.EventLineMove();
    }
    public void OnZakoLineBack()
    {
		if (eventEnemyZako == null) return;
        eventEnemyZako.EventLineBack();
    }
}
