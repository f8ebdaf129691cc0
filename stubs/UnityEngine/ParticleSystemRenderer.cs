// Stands in for the Unity engine: UnityEngine.ParticleSystemRenderer. Nothing is drawn.
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
