// Stands in for the Unity engine: UnityEngine.SceneManagement.Scene, a handle on a loaded scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public int handle { get { return m_Handle; } }
		public string name { get { return Engine.SceneName(m_Handle); } }
		public int buildIndex { get { return Engine.SceneBuildIndex(m_Handle); } }
		public bool isLoaded { get { return Engine.SceneLoaded(m_Handle); } }
		public bool IsValid() { return m_Handle != 0; }
		public GameObject[] GetRootGameObjects() { return Engine.Roots(m_Handle).ToArray(); }

		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}
}
