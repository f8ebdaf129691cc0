/*
 * Resets the world Y Euler angle to zero every frame, cancelling any Y rotation.
 */
using UnityEngine;

public class FlipBlocker : GMonoBehaviour
{
    void Update()
    {
        var euler = transformex.eulerAngles;
        euler.y = 0;
        transformex.eulerAngles = euler;
    }
}
