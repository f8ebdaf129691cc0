// Stands in for the Unity engine: UnityEngine.Rigidbody2D. There is no physics simulation: it keeps its
// settings, and a velocity set on it moves its object each frame.
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public bool simulated { get; set; } = true;
		public RigidbodyInterpolation2D interpolation { get; set; }
		public RigidbodyConstraints2D constraints { get; set; }

		internal override bool EngineTicks { get { return true; } }
		internal override void EngineUpdate(float deltaTime)
		{
			if (!simulated || constraints == RigidbodyConstraints2D.FreezeAll) return;
			if (velocity != Vector2.zero) transform.position += (Vector3)(velocity * deltaTime);
			if (angularVelocity != 0f) transform.Rotate(0f, 0f, angularVelocity * deltaTime, Space.World);
		}
	}
}
