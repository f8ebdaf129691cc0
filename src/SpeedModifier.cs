/*
 * Stores one public speed factor on a component, 1 by default.
 */
using UnityEngine;

public class SpeedModifier : MonoBehaviour
{
    public float factor = 1f;
}
