// Stands in for the Unity engine: UnityEngine.Touch, one finger on the screen.
namespace UnityEngine
{
	public struct Touch
	{
		Vector2 m_Position;

		public Vector2 position { get { return m_Position; } set { m_Position = value; } }
	}
}
