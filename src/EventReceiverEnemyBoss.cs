/*
 * Passes boss animation events on. Normal-attack events go to the UnitScriptedBase two levels up
 * the hierarchy, and down-state ends go to the IEventEnemyBoss cast of eventBase, which is kept
 * once found. Each down relay returns quietly when the unit lacks that interface.
 */
using UnityEngine;

public class EventReceiverEnemyBoss : EventReceiverUnit
{

    private IEventEnemyBoss m_event_enemy_boss;
    private IEventEnemyBoss eventEnemyBoss
    {
        get
        {
            if (m_event_enemy_boss == null)
            {
                m_event_enemy_boss = eventBase as IEventEnemyBoss;
            }
            return m_event_enemy_boss;
        }
    }

    //----------------------------------------------------------------------------

    public void OnBossNormalAttack(AnimationEvent _anim_event)
    {
        UnitScriptedBase comp = transformex.transform.parent.parent.GetComponent<UnitScriptedBase>();
        if (comp != null)
        {
            // The float is truncated to int, and the string is a one-based number made zero-based:
            // "3" passes 2 and an empty string passes -1. Non-numeric text makes int.Parse throw.
            comp.OnChildNormalAttack((int)_anim_event.floatParameter,
                                           _anim_event.intParameter,
                                           _anim_event.stringParameter == string.Empty ? -1 : int.Parse(_anim_event.stringParameter) - 1);
        }
    }

    public void OnBossDownEnd()
    {
		if (eventEnemyBoss == null) return;
        Debug.Log("OnBossDownEnd called by motion");
        eventEnemyBoss.EventBossDownEnd();
    }
    public void OnBossDownIdleEnd()
    {
		if (eventEnemyBoss == null) return;
        eventEnemyBoss.EventBossDownIdleEnd();
    }
    public void OnBossDownReverseEnd()
    {
		if (eventEnemyBoss == null) return;
        eventEnemyBoss.EventBossDownReverseEnd();
    }
    public void OnBossDownDamageEnd()
    {
		if (eventEnemyBoss == null) return;
        eventEnemyBoss.EventBossDownDamageEnd();
    }

}
