// Stands in for the Unity engine: UnityEngine.Events.UnityEvent, a list of callbacks added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { Calls.Add(call); }
		public void RemoveListener(UnityAction call) { Calls.Remove(call); }
		public void RemoveAllListeners() { Calls.Clear(); }
		public void Invoke()
		{
			foreach (UnityAction call in Calls.ToArray()) call();
		}

		List<UnityAction> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction>()); } }
	}
}
