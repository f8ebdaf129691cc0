// Stands in for the Unity engine: UnityEngine.AnimatorStateInfo, the state an Animator layer is in.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		int m_Hash;
		float m_NormalizedTime;

		internal AnimatorStateInfo(int hash, float normalizedTime)
		{
			m_Hash = hash;
			m_NormalizedTime = normalizedTime;
		}

		public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
		public int fullPathHash { get { return m_Hash; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public bool loop { get { return false; } }
	}
}
