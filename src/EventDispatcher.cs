/*
 * Forwards each OnPress message it receives to the target's OnPress through SendMessage; target
 * must be assigned.
 */
using UnityEngine;

public class EventDispatcher : MonoBehaviour {

    public Transform target;

    void OnPress(bool _is_pressed)
    {
        target.SendMessage("OnPress" , _is_pressed);
    }
}
