// Stands in for the Unity engine: UnityEngine.MeshFilter, holds the mesh a MeshRenderer would draw.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
