using System;

namespace GameClass
{
	/// <summary>
	/// ログインボーナスの報酬候補 ( サーバーから一覧で届く )
	/// </summary>
	[Serializable]
	public class LoginBonusData
	{
	}
}
