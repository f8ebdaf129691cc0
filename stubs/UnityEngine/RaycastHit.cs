// Stands in for the Unity engine: UnityEngine.RaycastHit, what Physics.Raycast hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal float m_Distance;
		internal Vector3 m_Point;

		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public float distance { get { return m_Distance; } }
		public Vector3 point { get { return m_Point; } }
	}
}
