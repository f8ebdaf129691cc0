// Stands in for the Unity engine: UnityEngine.MeshRenderer. Nothing is drawn.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
