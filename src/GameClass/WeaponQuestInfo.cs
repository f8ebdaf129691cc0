using System;

namespace GameClass
{
	[Serializable]
	public class WeaponQuestInfo
	{
		[Serializable]
		public class WeaponQuest
		{
		}
	}
}
