/*
 * Passes grunt-enemy animation events to the unit's IEventEnemyZako, kept from the first cast of
 * eventBase that succeeds. Line moves, birth and birth-offset calls return when the interface is
 * missing. Birth is rolled against a failure percentage, and the normal-attack relay targets the
 * UnitEnemyZako two levels up.
 */
using UnityEngine;
using System;

public class EventReceiverEnemyZako : EventReceiverUnit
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

    // 生成開始(失敗率含む)
    public void OnInitiateBirth(int _fail_rate)
    {
		if (eventEnemyZako == null) return;
        // Random.Range on floats can return 0 to 100 inclusive, and birth starts only when the
        // roll exceeds the rate. A rate of 30 gives about a 70% chance, and a rate of 100 never
        // starts a birth.
        if (UnityEngine.Random.Range(0f, 100f) > _fail_rate)
        {
            eventEnemyZako.InitiateBirth(0);
        }
    }

    // 出現演出オフセット位置指定		(m_battle_manager.CreateBgAnimation参照)
    public void OnStartBirthOffset(AnimationEvent _anim_event)
    {
		if (eventEnemyZako == null) return;
		((eventEnemyZako as UnitEnemyZako)).StartBirthOffset(_anim_event.floatParameter, _anim_event.intParameter);
    }

    // 通常攻撃エフェクト手動生成
    public void OnBossNormalAttack(AnimationEvent _anim_event)
    {
        UnitEnemyZako comp = transformex.transform.parent.parent.GetComponent<UnitEnemyZako>();
        if (comp != null)
        {
            // Decoded as in the boss receiver: "1" becomes index 0 and an empty string gives -1.
            comp.OnChildNormalAttack((int)_anim_event.floatParameter,
                                           _anim_event.intParameter,
                                           _anim_event.stringParameter == string.Empty ? -1 : int.Parse(_anim_event.stringParameter) - 1);
        }
    }
}
