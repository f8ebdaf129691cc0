/*
 * Turns the object each frame so its local Z angle follows the direction it moved in world space
 * since the previous frame, offset by m_default_rotation.
 */
using UnityEngine;

public class AffectedDirection : GMonoBehaviour
{
    private Vector3 m_pre_world_pos;
    [SerializeField]
    private float m_default_rotation;

    void Start()
    {
        m_pre_world_pos = transformex.position;
    }

    void Update()
    {
        var diff = transformex.position - m_pre_world_pos;
        // With no movement, Atan2(0, 0) gives 0, so the angle falls back to m_default_rotation
        // alone.
        transformex.localEulerAngles = new Vector3(transformex.localEulerAngles.x, transformex.localEulerAngles.y, m_default_rotation + Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);

        m_pre_world_pos = transformex.position;
    }
}
