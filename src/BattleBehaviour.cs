/*
 * Gives every battle component one shared way to reach the scene's managers and UI. Each static
 * CacheComponent field is built with a tag and FindType.WithTag, and each property returns that
 * field's Cache, so all subclasses and instances share the same eleven fields.
 */
using UnityEngine;

public class BattleBehaviour : GMonoBehaviour
{
    /// <summary>
    /// Four fields use the SceneRoot tag, one each for BattleManager, CutinManager, AnimaManager
    /// and Preloader, so these components are reached through objects carrying the same tag.
    /// </summary>
    static CacheComponent<BattleManager>		m_battle_manager = new CacheComponent<BattleManager>("SceneRoot",		FindType.WithTag, null);
    static CacheComponent<CutinManager>			m_cutin_manager	 = new CacheComponent<CutinManager>("SceneRoot",		FindType.WithTag, null);
    static CacheComponent<BattleCamera>			m_battle_camera	 = new CacheComponent<BattleCamera>("MainCamera",		FindType.WithTag, null);
    static CacheComponent<UnitManager>			m_unit_manager	 = new CacheComponent<UnitManager>("UnitManager",		FindType.WithTag, null);
    static CacheComponent<StageBackgroundManager>	m_stage_bg_manager = new CacheComponent<StageBackgroundManager>("StageBackgroundManager", FindType.WithTag, null);
    static CacheComponent<AnimaManager>			m_anima_manager  = new CacheComponent<AnimaManager>("SceneRoot",		FindType.WithTag, null);
    static CacheComponent<BattleEffectGenerator> m_effect_generator = new CacheComponent<BattleEffectGenerator>("BattleEffects", FindType.WithTag, null);
    static CacheComponent<UnitShellManager>		m_shell_manager	 = new CacheComponent<UnitShellManager>("BattleShells",	FindType.WithTag, null);
    static CacheComponent<JobEnergyPool>		m_job_energy_pool= new CacheComponent<JobEnergyPool>("BattleJobEnergyPool",FindType.WithTag, null);
    static CacheComponent<BattleUI>				m_battle_ui		 = new CacheComponent<BattleUI>("BattleUI",			FindType.WithTag, null);
    static CacheComponent<Preloader>			m_preloader	     = new CacheComponent<Preloader>("SceneRoot",           FindType.WithTag, null);

    /// <summary>
    /// Because the fields are static, they outlive any single behaviour, and whatever Cache holds
    /// is shared by every subclass instance that reads these properties.
    /// </summary>
    public BattleManager		battleManager		{ get { return m_battle_manager.Cache; } }
    public CutinManager			cutinManager		{ get { return m_cutin_manager.Cache; } }
    public BattleCamera			battleCamera		{ get { return m_battle_camera.Cache; } }
    public UnitManager			unitManager			{ get { return m_unit_manager.Cache; } }
    public StageBackgroundManager bgManager			{ get { return m_stage_bg_manager.Cache; } }
    public AnimaManager			animaManager		{ get { return m_anima_manager.Cache; } }
    public BattleEffectGenerator effectGenerator	{ get { return m_effect_generator.Cache; } }
    public UnitShellManager shellManager			{ get { return m_shell_manager.Cache; } }
    public JobEnergyPool		jobEnergyPool		{ get { return m_job_energy_pool.Cache; } }
    public BattleUI				battleUI			{ get { return m_battle_ui.Cache; } }
    public Preloader			preloader 		    { get { return m_preloader.Cache; } }
}
