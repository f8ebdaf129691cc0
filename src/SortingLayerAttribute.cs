/*
 * Marker attribute with no data or behaviour of its own.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute {
    public SortingLayerAttribute() { }
}
