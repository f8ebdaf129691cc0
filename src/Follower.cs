/*
 * Makes this object copy a target's x and y position and its rotation each frame, optionally
 * keeping a fixed z offset from it. Init stores the target and applies it once; until then Update
 * does nothing.
 */
using UnityEngine;

public class Follower : GMonoBehaviour
{
    private Transform m_target;
    public bool usePosition = true;
    public bool useRotation = true;
    public bool useZPosition;
    public bool firstFrameOnly;

    private Vector3 tmp;
    private float zDiff;

    public void Init(Transform _target)
    {
        m_target = _target;
        if (useZPosition)
        {
            // Offset captured once at Init: an object at z 5 following a target at z 2 keeps z
            // equal to the target's z plus 3.
            zDiff = transformex.position.z - _target.position.z;
        }
        UpdateTransform();
    }

    void Update()
    {
        if (m_target != null)
        {
            UpdateTransform();
        }
    }

    void UpdateTransform()
    {
        if (usePosition)
        {
            tmp = transformex.position;
            tmp.x = m_target.position.x;
            tmp.y = m_target.position.y;
            if (useZPosition)
            {
                tmp.z = m_target.position.z + zDiff;
            }
            transformex.position = tmp;
        }
        if (useRotation)
        {
            transformex.transform.rotation = m_target.rotation;
        }
        // Init already calls this, so firstFrameOnly disables the component before any Update
        // runs, leaving a single snap to the target.
        if (firstFrameOnly)
        {
            enabled = false;
        }
    }
}
