/// <summary>
/// The part of StateMachine&lt;T&gt; that UnitBase drives without knowing the state type.
/// </summary>
public interface IStateMachine
{
	void ExecUpdate();
}
