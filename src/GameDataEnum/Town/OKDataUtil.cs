namespace GameDataEnum.Town
{
	/// <summary>
	/// 街データの定義
	/// </summary>
	public static class OKDataUtil
	{
		/// <summary>
		/// メダルの種類 (UserUnitMedal.medal_type、TownUtility.MEDAL_SPRITE_NAMEの添字)
		/// </summary>
		public enum TownMedalType
		{
			GOLD	= 1,
			SILVER	= 2,
			BRONZ	= 3,
		}
	}
}
