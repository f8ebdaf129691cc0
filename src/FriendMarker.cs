/*
 * Holds this object's world rotation at its Awake value every frame, cancelling any rotation
 * inherited from parents.
 */
using UnityEngine;

public class FriendMarker : MonoBehaviour {

    private Quaternion quate;

    void Awake()
    {
        quate = new Quaternion(transform.rotation.x, transform.rotation.y, transform.rotation.z, transform.rotation.w);
    }

    void Update()
    {
        transform.rotation = quate;
    }
}
