namespace GameClass
{
	/// <summary>
	/// 街のユニットの種類 (UserTownUnitAction.unit_type); TownUtility.GetUserTownQuest takes NPC_UNIT as 1
	/// </summary>
	public enum eTownUnitType
	{
		NONE		= -1,
		TOWN_UNIT	= 0,	// 施設や住人
		NPC_UNIT	= 1,	// クエストを依頼するNPC
		PC_UNIT		= 2,	// ヒーロー
	}
}
