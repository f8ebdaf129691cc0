// Stands in for the Unity engine: UnityEngine.RaycastHit2D, what Physics2D.Raycast hit.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;
		internal float m_Distance;
		internal Vector2 m_Point;

		public Collider2D collider { get { return m_Collider; } }
		/// <summary>
		/// Gives the collider's transform; Unity prefers an attached Rigidbody2D's.
		/// </summary>
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public float distance { get { return m_Distance; } }
		public Vector2 point { get { return m_Point; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}
}
