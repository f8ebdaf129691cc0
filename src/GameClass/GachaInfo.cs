using System;

namespace GameClass
{
	[Serializable]
	public class GachaInfo
	{
		[Serializable]
		public class Gacha
		{
		}
	}
}
