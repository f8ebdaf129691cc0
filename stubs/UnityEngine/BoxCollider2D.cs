// Stands in for the Unity engine: UnityEngine.BoxCollider2D, a rectangle in the object's space.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
		Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		public override Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(m_Size.x * scale.x), Mathf.Abs(m_Size.y * scale.y), 0f));
			}
		}
	}
}
