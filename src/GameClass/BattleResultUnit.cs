using System;

namespace GameClass
{
	/// <summary>
	/// バトル前後のユニット
	/// </summary>
	[Serializable]
	public class BattleResultUnit
	{
		public UserUnit before;
		public UserUnit after;
		/// <summary>
		/// バトル前の経験値ゲージ ( % )
		/// </summary>
		public int before_exp_bar_rate;
	}
}
