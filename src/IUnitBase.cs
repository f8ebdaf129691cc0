/*
 * Abstract battle behaviour whose one member, Run, each subclass must implement.
 */
using UnityEngine;

public abstract class IUnitBase : BattleBehaviour {
	#region PROPERTY
	#endregion

	#region STATIC METHOD
	#endregion

	#region METHOD
	#endregion

	#region VIRTUAL METHOD
	public abstract void Run();

    #endregion
}
