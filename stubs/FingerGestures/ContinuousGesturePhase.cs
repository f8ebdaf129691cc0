// Stand-in for FingerGestures: the stage a gesture that lasts over several frames is in.
public enum ContinuousGesturePhase
{
	Started,
	Updated,
	Ended,
}
