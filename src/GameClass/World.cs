using System;

namespace GameClass
{
	/// <summary>
	/// ワールド
	/// </summary>
	[Serializable]
	public class World
	{
		public int id;
	}
}
