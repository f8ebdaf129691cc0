using System;

namespace GameClass
{
	[Serializable]
	public class BattleTalkData
	{
	}
}
