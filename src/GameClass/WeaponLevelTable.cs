using System;
using System.Collections.Generic;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// 武器のレベルアップ ( クラスアップ ) に要る素材とコイン. Each level has its coin and common materials;
	/// each weapon series ( base_weapon_id ) adds its own soul materials for a level.
	/// </summary>
	[Serializable]
	public class WeaponLevelTable
	{
		/// <summary>
		/// 強化できるか: UNKNOWN ( まだ調べていない ) / NONE ( できない ) / POSSIBLE / COMPENSATE ( 足りない素材を補填すればできる )
		/// </summary>
		public enum eReinforceState
		{
			UNKNOWN = 0,
			NONE,
			POSSIBLE,
			COMPENSATE,
		}

		/// <summary>
		/// 素材 1種類と個数
		/// </summary>
		[Serializable]
		public class RequireItem
		{
			public int item_id;
			public int count;
		}

		/// <summary>
		/// 武器シリーズ固有の素材 ( ソウル )
		/// </summary>
		[Serializable]
		public class WeaponMaterials
		{
			public int base_weapon_id;
			public int level;
			public RequireItem[] items;
		}

		/// <summary>
		/// レベル 1つ分の必要コインと共通素材
		/// </summary>
		[Serializable]
		public class Level
		{
			public int level;
			public int need_coin;
			public RequireItem[] items;

			public int FindRequireCoin( WeaponParams _weapon )
			{
				return need_coin;
			}

			/// <summary>
			/// 必要な素材: the level's common materials, and with _include_soul the weapon series' own ones.
			/// </summary>
			public ServerCache.VariableItem[] FindRequireItems( WeaponParams _weapon, bool _include_soul = false )
			{
				List<ServerCache.VariableItem> list = new List<ServerCache.VariableItem>();
				if( items != null )
				{
					list.AddRange( items.Select( _item => ServerCache.MakeVariableItem( _item.item_id, _item.count ) ) );
				}
				WeaponLevelTable table = ( ServerCache.cacheGameData != null ) ? ServerCache.cacheGameData.weaponLevelTable : null;
				if( _include_soul && _weapon != null && table != null && table.levels != null && table.levels.weapon_materials != null )
				{
					foreach( WeaponMaterials materials in table.levels.weapon_materials )
					{
						if( materials.base_weapon_id == _weapon.base_id && materials.level == level && materials.items != null )
						{
							list.AddRange( materials.items.Select( _item => ServerCache.MakeVariableItem( _item.item_id, _item.count ) ) );
						}
					}
				}
				return list.ToArray();
			}

			/// <summary>
			/// 足りないときジュエルで補填できる素材か ( the level's common material with an exchange value )
			/// </summary>
			public bool IsCompensateItem( int _item_id )
			{
				if( items == null || !items.Any( _item => _item.item_id == _item_id ) )
				{
					return false;
				}
				ItemInfo.ItemData item = ( ServerCache.cacheGameData != null && ServerCache.cacheGameData.itemInfo != null ) ? ServerCache.cacheGameData.itemInfo.Find( _item_id ) : null;
				return item != null && 0 < item.item_value && 0 < item.completion_value;
			}

			/// <summary>
			/// 手持ち ( キャッシュ ) で強化できるか
			/// </summary>
			public eReinforceState IsSufficeCacheData( WeaponParams _weapon )
			{
				if( ServerCache.cacheUserData == null || FindRequireCoin( _weapon ) > ServerCache.cacheUserData.money )
				{
					return eReinforceState.NONE;
				}
				ItemInfo item_info = ServerCache.cacheGameData.itemInfo;
				ServerCache.VariableItem[] lack = FindRequireItems( _weapon, true ).Where( _item => _item.count > item_info.CountItem( _item.id ) ).ToArray();
				if( lack.Length == 0 )
				{
					return eReinforceState.POSSIBLE;
				}
				return lack.All( _item => IsCompensateItem( _item.id ) ) ? eReinforceState.COMPENSATE : eReinforceState.NONE;
			}
		}

		/// <summary>
		/// レベルの一覧とシリーズ素材
		/// </summary>
		[Serializable]
		public class Levels
		{
			public Level[] level_datas;
			public WeaponMaterials[] weapon_materials;
		}

		public Levels levels = new Levels();

		/// <summary>
		/// そのレベルへ上げる条件 ( 無ければ null: もう上げられない )
		/// </summary>
		public Level FindLevel( int _level )
		{
			return ( levels != null && levels.level_datas != null ) ? Array.Find( levels.level_datas, _data => _data.level == _level ) : null;
		}

		/// <summary>
		/// 武器シリーズの素材情報 ( 無ければ null )
		/// </summary>
		public WeaponMaterials FindMaterials( int _base_weapon_id )
		{
			return ( levels != null && levels.weapon_materials != null ) ? Array.Find( levels.weapon_materials, _data => _data.base_weapon_id == _base_weapon_id ) : null;
		}
	}
}
