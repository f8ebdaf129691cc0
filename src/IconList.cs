/// <summary>
/// Sprite names of the small icons listed on the quest popup: an item icon by its id, or the
/// currency (orb) icon.
/// </summary>
public class IconList
{
	public enum eIconType
	{
		ITEM,	// アイテム
		ORB,	// 通貨
	}

	private const string ITEM_SPRITE_NAME_FORMAT = "Icon_Item{0:D2}";
	private const string ORB_SPRITE_NAME = "Icon_Orb";

	/// <summary>
	/// The sprite name of the icon: "Icon_Item07" for item 7, "Icon_Orb" for a currency.
	/// </summary>
	public static string FindPath( eIconType _type, int _id )
	{
		switch( _type )
		{
		case eIconType.ITEM:	return string.Format( ITEM_SPRITE_NAME_FORMAT, _id );
		default:				return ORB_SPRITE_NAME;
		}
	}
}
