using System;

namespace GameClass
{
	[Serializable]
	public class SkillAbilityInfo
	{
		[Serializable]
		public class Condition
		{
		}
	}
}
