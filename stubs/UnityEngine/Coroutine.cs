// Stands in for the Unity engine: UnityEngine.Coroutine, a running coroutine; yielding it waits for its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Waiting;
		internal int m_YieldFrame;
		internal float m_ResumeTime;
		internal bool m_Finished;

		internal Coroutine() { }
	}
}
