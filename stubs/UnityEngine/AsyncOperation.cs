// Stands in for the Unity engine: UnityEngine.AsyncOperation, a load that finishes over frames.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		public bool isDone { get { return m_IsDone; } }
	}
}
