namespace GameClass
{
	/// <summary>
	/// 建物の種類 (TownBuilding.type)
	/// </summary>
	public enum eBuildingType
	{
		NONE				= 0,
		CREATE_MATERIAL		= 1,	// 花、素材の生産
		PROCESSED_ITEM		= 2,	// 加工品の生産
		EXCHANGE			= 3,	// 交易小屋
		IMPORT_ITEM			= 4,	// 商館
		ITEMBOX_JUNIOR		= 5,	// 風車小屋(花、素材の倉庫)
		ITEMBOX				= 6,	// 倉庫
	}
}
