using System;

namespace GameClass
{
	[Serializable]
	public class ScenarioEvent
	{
		public enum eTiming
		{
		}
	}
}
