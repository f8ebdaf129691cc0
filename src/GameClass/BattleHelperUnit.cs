using System;

namespace GameClass
{
	/// <summary>
	/// 助っ人 ( フレンドのユニット ) : 味方のユニットと同じパラメータ
	/// </summary>
	[Serializable]
	public class BattleHelperUnit : BattlePlayerUnit
	{
	}
}
