namespace GameClass
{
	/// <summary>
	/// Kind of thing a reward, a present or an achievement hands over; the server sends it as a number.
	/// </summary>
	public enum eAssetType
	{
		NONE = 0,
		ITEM,
		WEAPON,
		MONEY,
		JEWEL,
		USER_EXP,
		CAPSULE,
		TOWN_ITEM,
		JEWELRY_BOX,
		CARD_PACK,
		RUNE_SET,
		ELEMENTAL_SET,
	}
}
