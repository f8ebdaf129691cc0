/*
 * Holds a public, serialized array of Transforms and has no behavior.
 */
using UnityEngine;

public class HeadquarterSettings : MonoBehaviour {

    public Transform[] flowers;

}
