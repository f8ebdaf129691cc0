using System;

namespace GameClass
{
	/// <summary>
	/// アイテム情報: every item the game knows, each with the count the user holds ( 0 when none ).
	/// </summary>
	[Serializable]
	public class ItemInfo
	{
		/// <summary>
		/// アイテムの種類
		/// </summary>
		public enum eItemType
		{
			NONE = 0,
			COIN,
			GR_EXP,
			RAINBOW_SHIORI,
			MEMORIAL_CAPSILE,
			ELEMENTAL,
			RUNE,
			SOUL_SKILL,
			KIZUNA_GROWTH,
			RENDO_GROWTH,
			LEGEND_GEAR,
			ARCANA,
			SHIP_BODY,
			SHIP_AIR_TANK,
			SHIP_GENERATOR,
			SHIP_CANNON,
			BATTLE_MONEY_VOLUME,
		}

		/// <summary>
		/// 倉庫の表示グループ
		/// </summary>
		public enum eITEM_GROUP
		{
			GROUP_NONE = 0,
			GROWTH,
			SOUL,
			TOWN,
			OTHER,
		}

		[Serializable]
		public class ItemData
		{
			public uint id;
			public int item_id;
			public eItemType item_type;
			public eITEM_GROUP item_group;
			public int weapon_type;
			public string name = string.Empty;
			public string desc = string.Empty;
			public string sprite_name = string.Empty;
			public int rarity;
			public int count;
			public int sale_price;
			public int item_value;
			public int completion_value;
			public int drop_quest_id1;
			public int drop_quest_id2;
			public int drop_quest_id3;

			public ItemData Clone()
			{
				return (ItemData)MemberwiseClone();
			}
		}

		public ItemData[] userItems;

		/// <summary>
		/// アイテムIDで探す ( 無ければ null )
		/// </summary>
		public ItemData Find( int _item_id )
		{
			return ( userItems != null ) ? Array.Find( userItems, _item => _item.item_id == _item_id ) : null;
		}

		/// <summary>
		/// 種類で最初の1件を探す
		/// </summary>
		public ItemData FindItemType( eItemType _type )
		{
			return ( userItems != null ) ? Array.Find( userItems, _item => _item.item_type == _type ) : null;
		}

		/// <summary>
		/// 持っている ( 1個以上 ) その種類のアイテム
		/// </summary>
		public ItemData[] GetUserItems( eItemType _type )
		{
			if( userItems == null )
			{
				return new ItemData[ 0 ];
			}
			return Array.FindAll( userItems, _item => _item.item_type == _type && 0 < _item.count );
		}

		/// <summary>
		/// 持っている数 ( 知らないアイテムは 0 )
		/// </summary>
		public int CountItem( int _item_id )
		{
			ItemData item = Find( _item_id );
			return ( item != null ) ? item.count : 0;
		}

		/// <summary>
		/// 必要な数を持っているか
		/// </summary>
		public bool Exists( ServerCache.VariableItem _item )
		{
			return _item != null && _item.count <= CountItem( _item.id );
		}

		/// <summary>
		/// How many of _value would not fit under the item type's maximum if received now ( 0 when all fit ).
		/// </summary>
		public int RecieveItemOverFlowValue( int _item_id, int _value )
		{
			ItemData item = Find( _item_id );
			if( item == null || ServerCache.cacheGameData == null || ServerCache.cacheGameData.itemMaxData == null )
			{
				return 0;
			}
			int max = ServerCache.cacheGameData.itemMaxData.getItemTypeMax( item.item_type );
			return Math.Max( 0, item.count + _value - max );
		}
	}
}
