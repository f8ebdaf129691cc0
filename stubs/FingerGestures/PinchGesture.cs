// Stand-in for FingerGestures: a pinch, as its recognizer hands it to an OnPinch(PinchGesture) message.
// Delta is how much the gap between the two fingers changed since the last message (in pixels).
public class PinchGesture
{
	public float Delta { get; set; }
}
