using System;

namespace GameClass
{
	/// <summary>
	/// 砲艦の種類 ( data_name が見た目のプレハブ名 )
	/// </summary>
	[Serializable]
	public class CannonShip
	{
		public string data_name = string.Empty;
	}
}
