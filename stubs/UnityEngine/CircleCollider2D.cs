// Stands in for the Unity engine: UnityEngine.CircleCollider2D, a circle in the object's space.
namespace UnityEngine
{
	/// <summary>
	/// A circle whose world radius is radius times the larger absolute axis scale.
	/// </summary>
	public sealed class CircleCollider2D : Collider2D
	{
		float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }

		public override Bounds bounds
		{
			get { float r = WorldRadius; return new Bounds(transform.TransformPoint(offset), new Vector3(r * 2f, r * 2f, 0f)); }
		}

		public override bool OverlapPoint(Vector2 point)
		{
			float r = WorldRadius;
			return ((Vector2)transform.TransformPoint(offset) - point).sqrMagnitude <= r * r;
		}
	}
}
