// Stand-in for FingerGestures' PinchRecognizer: the component that turns two-finger pinches into
// OnPinch(PinchGesture) messages while it is enabled. The stand-in engine has no touches, so it never
// sees a pinch; it keeps its enabled state.
using UnityEngine;

public class PinchRecognizer : MonoBehaviour
{
}
