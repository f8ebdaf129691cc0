using System;

namespace GameClass
{
	[Serializable]
	public class EnemyGroup
	{
		public enum eAiType
		{
		}
	}
}
