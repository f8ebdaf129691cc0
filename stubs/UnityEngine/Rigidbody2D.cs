// Stands in for the Unity engine: UnityEngine.Rigidbody2D. There is no physics simulation: it keeps its settings.
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public bool isKinematic { get; set; }
		public RigidbodyInterpolation2D interpolation { get; set; }
		public RigidbodyConstraints2D constraints { get; set; }
	}
}
