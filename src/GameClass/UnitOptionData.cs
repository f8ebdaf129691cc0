/*
 * One unit option's master row: id, name, description and sprite name.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ユニットに付けられるオプションのマスター
	/// </summary>
	[Serializable]
	public class UnitOptionData
	{
		public int id;
		public string name = string.Empty;
		public string desc = string.Empty;
		public string sprite_name = string.Empty;
	}
}
