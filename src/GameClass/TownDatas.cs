using System;
using System.Collections.Generic;

namespace GameClass
{
	/// <summary>
	/// 街のダイナミックデータ
	/// The reply of town/town_user: the player's town and, when they changed, the town level table.
	/// </summary>
	[Serializable]
	public class TownDatas
	{
		public TownUserDatas	town_dynamic_datas;
		public List<TownParam>	town_params;
	}
}
