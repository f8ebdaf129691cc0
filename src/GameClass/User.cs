/*
 * The user's data as the server sends it; jewel adds the free and paid counts, so 100 present and
 * 50 purchase give 150.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// サーバーのユーザー情報
	/// </summary>
	[Serializable]
	public class User
	{
		public int id;
		public int user_code;
		public string nickname = string.Empty;
		public int level;
		public int money;
		/// <summary>
		/// Kept apart from purchase_jewel; only their sum comes out through jewel.
		/// </summary>
		public int present_jewel;
		public int purchase_jewel;
		public int ring;
		public int genki_point;
		public int genki_point_max;
		public int genki_elapsed_time;
		public int active_deck_id;
		public int favorite_unit_id;
		public int favorite_weapon_id;
		public string export_pass = string.Empty;
		public string export_user_pass = string.Empty;
		public int is_export;

		/// <summary>
		/// 所持ジュエル ( 無償分 + 有償分 )
		/// </summary>
		public int jewel
		{
			get { return present_jewel + purchase_jewel; }
		}
	}
}
