/*
 * Shared base for quest tutorials. Init hides the tutorial mask and caches the world map camera
 * controller found under the current scene. SetFocusTargetStageIcon stores a target stage icon and
 * a next stage icon for derived classes to use. Run does nothing here, and both page queries
 * return 0.
 */
using UnityEngine;

//=========================================================================
//! クエストチュートリアル共通部品
//=========================================================================
public class UITutorialQuestBase : UITutorialController
{
    protected float                 m_wait_time;

    protected WorldMapCameraController m_world_map_camera;

    protected StageIcon               m_target_stage_icon;
    protected StageIcon               m_next_stage_icon;

    public override void Init(int _quest_id)
    {
        base.Init(_quest_id);

        tutorialMask.SetActive(false);

        m_world_map_camera = SceneManager.Search().GetComponentInChildren<WorldMapCameraController>();
    }

    /// <summary>
    /// フォーカスするターゲットのステージアイコン.
    /// </summary>
    public void SetFocusTargetStageIcon(StageIcon _target_stage_icon, StageIcon _next_stage_icon)
    {
        m_target_stage_icon = _target_stage_icon;
        m_next_stage_icon = _next_stage_icon;
    }

    public override void Run()
    {
    }

    public override int GetCurrentPage()
    {
        return 0;
    }

    public override int GetLastPage()
    {
        return 0;
    }
}
