/*
 * Serializable record of one unit's medal object: ids, name and whether it is placed.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// ユニットのメダルオブジェクト
	/// </summary>
	[Serializable]
	public class UserTownObject
	{
		public int		unit_id;
		public int		object_id;
		public string	object_name;
		public bool		object_set_flag;	// 配置しているか
	}
}
