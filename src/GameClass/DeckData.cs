using System;

namespace GameClass
{
	[Serializable]
	public class DeckData
	{
		public enum eDeckType
		{
		}
	}
}
