using System;

namespace GameClass
{
	/// <summary>
	/// Growth of a unit or weapon by level: param_rates[level - 1] holds the rate that scales the
	/// base parameters and the total experience needed to reach that level.
	/// </summary>
	[Serializable]
	public class CharacterParamRateTable
	{
		[Serializable]
		public class ParamRate
		{
			public int level;
			public float param_rate;
			public int need_total_exp;
		}

		public ParamRate[] param_rates;

		/// <summary>
		/// Gives null for a level the table does not hold, which callers read as the level cap.
		/// </summary>
		public ParamRate FindParamRate(int _level)
		{
			if (param_rates == null) {
				return null;
			}
			return Array.Find(param_rates, (ParamRate _rate) => _rate.level == _level);
		}
	}
}
