using System;

namespace GameClass
{
	/// <summary>
	/// 思い出の館のユニット
	/// </summary>
	[Serializable]
	public class UserTownUnit
	{
		public int		unit_id;
		public string	name;
		public string	PREAB_AB_NAME;		// サーバーから来るアセット名そのまま
		public string	medal_desc_1;		// 金メダルの説明
		public string	medal_desc_2;		// 銀メダルの説明
		public string	medal_desc_3;		// 銅メダルの説明
	}
}
