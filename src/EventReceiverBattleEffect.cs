/*
 * Message handlers on a battle effect object, called by name: they destroy the effect or its
 * parent. At cut-in end they refresh the energy sort and footer UI, notify the cut-in manager and
 * destroy the object. The camera hooks do nothing.
 */
using UnityEngine;

public class EventReceiverBattleEffect : BattleBehaviour
{
    private TelvaTixBase m_unit;

    public void SetUnit(TelvaTixBase unit)
    {
        m_unit = unit;
    }
    
    void OnBattleEffectFinishWithParent()
    {
        Destroy(transformex.transform.parent.gameObject);
    }

    void OnBattleEffectFinish()
    {
        Destroy(gameObject);
    }

   
    void OnCutinCameraZoomIn()
    {
    }
    void OnCutinCameraShake()
    {
    }
    void OnCutinCameraZoomOut()
    {
    }

    /// <summary>
    /// The footer branch needs SetUnit to have been called; without a unit only the cut-in finish
    /// and destroy run.
    /// </summary>
    void OnCutinFinish()
    {   
        // === カットイン---エナジー戦法で、エナジーソートが落ちた後のフッターUIを表示しなくするバグ ===
        if (m_unit != null && m_unit.battleManager.pauseActvSkill && m_unit.HasEnergyConvertArts == true)
        {
            jobEnergyPool.UpdateEnergySort();
            m_unit.battleUI.AwayFooterTopUI(false);
        }

        cutinManager.CutinFinish();
        Destroy(gameObject);
    }
}
