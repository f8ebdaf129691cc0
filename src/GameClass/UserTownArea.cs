using System;

namespace GameClass
{
	/// <summary>
	/// ユーザーのエリア
	/// </summary>
	[Serializable]
	public class UserTownArea
	{
		public int	area_id;
		public int	grade;
		public bool	is_new;		// 追加されたばかり
	}
}
