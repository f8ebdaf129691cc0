/*
 * Keeps a UI gauge over one weak point of an enemy. While the target lives, the weak point's world
 * position goes through the main camera to viewport coordinates and back through the UI camera,
 * and the gauge keeps its own z. Init must provide all four values first.
 */
using UnityEngine;

public class TargetGauge : GMonoBehaviour
{
    private Camera ui_camera;
    private Camera main_camera;
    private UnitEnemyBase target;
    private int wp_index;

    private void Update()
    {
        if (target == null) { return; }
        if (!target.IsStateLiving()) { return; }

        Vector3 world_pos = this.ui_camera.ViewportToWorldPoint(this.main_camera.WorldToViewportPoint(target.GetWeakPointWorldPosition()[this.wp_index]));
        this.transform.position = new Vector3(world_pos.x, world_pos.y, this.transformex.positionZ);
    }

    public void Init(Camera _ui_camera, Camera _main_camera, UnitEnemyBase _target, int _wp_index )
    {
        this.ui_camera = _ui_camera;
        this.main_camera = _main_camera;
        this.target = _target;
        this.wp_index = _wp_index;
    }
}
