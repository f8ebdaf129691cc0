// Stand-in for FingerGestures: a drag, as its recognizer hands it to an OnDrag(DragGesture) message.
// Position is the finger's screen position, DeltaMove how far it moved since the last message.
using UnityEngine;

public class DragGesture
{
	public ContinuousGesturePhase Phase { get; set; }
	public Vector2 Position { get; set; }
	public Vector2 DeltaMove { get; set; }
}
