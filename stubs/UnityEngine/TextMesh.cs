// Stands in for the Unity engine: UnityEngine.TextMesh, 3D text; it keeps its text. Nothing is drawn.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
	}
}
