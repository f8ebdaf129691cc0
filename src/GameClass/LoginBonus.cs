using System;

namespace GameClass
{
	/// <summary>
	/// ログインボーナスの受取状況: the last time it was taken and the wait until the next one.
	/// </summary>
	[Serializable]
	public class LoginBonus
	{
		public string loginBonusGetTime = string.Empty;
		public int loginBonusIntervalSec;
	}
}
