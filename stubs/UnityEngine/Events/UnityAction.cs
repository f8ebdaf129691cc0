// Stands in for the Unity engine: UnityEngine.Events.UnityAction, the engine's callback delegate.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
