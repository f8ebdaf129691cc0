namespace GameClass
{
	/// <summary>
	/// 倉庫のアイテムの種類 (UserTownStorageItem.item_production_type); NONE are the processed goods
	/// </summary>
	public enum eProductionItemType
	{
		NONE						= 0,
		PRODUCTION_TYPE_FLOWER		= 1,
		PRODUCTION_TYPE_MATERIAL	= 2,
	}
}
