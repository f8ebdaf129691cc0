public abstract partial class WorldMapState
{
	/// <summary>
	/// Registers a state run by a new StateClass (its Enter on entry, its Update every frame) and
	/// puts it next in the transition order that SetNextState follows.
	/// </summary>
	public static void AddState<StateClass>(eState _state) where StateClass : WorldMapState, new()
	{
		StateClass state = new StateClass();
		m_state_machine.Add(_state, state.Update, null, null, state.Enter, null);
		m_state_transitions.Add(_state);
	}
}
