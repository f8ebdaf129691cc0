// Stands in for the Unity engine: UnityEngine.Collider, the base of 3D colliders (Physics.Raycast hits them).
namespace UnityEngine
{
	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!m_Enabled || !bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
			hitInfo.m_Collider = this;
			hitInfo.m_Distance = d;
			hitInfo.m_Point = ray.GetPoint(d);
			return true;
		}
	}
}
