namespace GameDefine
{
	/// <summary>
	/// 建物の種類 (値は建物ID、TownUtility.TownBuildingIdと同じ)
	/// </summary>
	public enum eTownBuildingKind
	{
		CHILLSOUCE_S	= 11,	// お土産品屋さん
		GOODS_S			= 12,	// 特産物工房
		WORKSHOP		= 13,	// からくり工房
		MATERIALSHOP_S	= 52,	// 来交易客の受付
		WFORTUNE		= 91,	// 占いの館
	}
}
