/*
 * Base class for battle tutorials. Subclasses get the battle state machine through Init, run their
 * steps in Run, and report page positions. Clear unpauses the scenario and empties the tutorial
 * dialogue and attention UI. The battle manager is looked up once, through the object tagged
 * SceneRoot, and then cached.
 */
using UnityEngine;

public abstract class BattleTutorialController
{
    protected bool m_draw_target_effect = true;
    protected StateMachine<BattleManager.eState> m_battle_stm = null;
    private BattleManager m_battle_manager = null;
    protected BattleManager battleManager
    {
        get
        {
            if (m_battle_manager == null)
            {
                m_battle_manager = GameObject.FindWithTag("SceneRoot").GetComponent<BattleManager>();
            }
            return m_battle_manager;
        }
    }

    public bool drawTargetEffect { get { return m_draw_target_effect; } }

    /// <summary>
    /// Returns true unless a subclass overrides it.
    /// </summary>
    public virtual bool CanShot() { return true; }
    public virtual void Init(StateMachine<BattleManager.eState> _battle_stm)
    {
        m_battle_stm = _battle_stm;
    }
    public abstract void Run();
    public void Clear()
    {
        battleManager.pauseScenario = false;
        battleManager.battleUI.tutorialSerif.Clear();
        battleManager.battleUI.tutorialAttention.Clear();
    }
    public abstract int GetCurrentPage();
    public abstract int GetLastPage();
}
