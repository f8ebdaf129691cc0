/*
 * Holds one unit's master and user values, and derives its weapon lists by filtering the cached
 * weapon array on unit_id, plus its icon asset path and name.
 */
using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// ユニット ( キャラクター ) : every unit, with the user's values on the ones held ( id 0: not held ).
	/// </summary>
	[Serializable]
	public class UserUnit
	{
		private const string ICON_AB_PATH_FORMAT = "IconUnit/Hero/NAtlas/{0}";

		public int id;
		public int unit_id;
		public string name = string.Empty;
		public string data_name = string.Empty;
		public int level;
		public int level_max;
		public int exp;
		public int[] unit_option;

		private static WeaponParams[] allWeapons
		{
			// Falls back to an empty array when the cache or its weapon list is missing, so the
			// filters below work on an empty list instead of null.
			get { return ( ServerCache.cacheGameData != null && ServerCache.cacheGameData.userWeapons != null ) ? ServerCache.cacheGameData.userWeapons : new WeaponParams[ 0 ]; }
		}

		/// <summary>
		/// このユニットの武器 ( 全て )
		/// </summary>
		public WeaponParams[] weapons
		{
			get { return Array.FindAll( allWeapons, _weapon => _weapon.unit_id == unit_id ); }
		}

		/// <summary>
		/// このユニットの持っている武器
		/// </summary>
		public WeaponParams[] hasWeapons
		{
			// A weapon is held when its user weapon id is positive; unheld entries carry id 0.
			get { return Array.FindAll( allWeapons, _weapon => _weapon.unit_id == unit_id && 0 < _weapon.id ); }
		}

		/// <summary>
		/// 武器のシリーズごとに最初の1つ
		/// </summary>
		public WeaponParams[] baseWeapons
		{
			// Groups by series and keeps the lowest-rarity entry of each; a series with rarities
			// 3, 4 and 5 yields its rarity 3 weapon.
			get { return weapons.GroupBy( _weapon => _weapon.base_id ).Select( _group => _group.OrderBy( _weapon => _weapon.rarity ).First() ).ToArray(); }
		}

		public string ICON_AB_PATH
		{
			get { return string.Format( ICON_AB_PATH_FORMAT, ICON_AB_NAME ); }
		}

		public string ICON_AB_NAME
		{
			// Without data_name the name is built from the zero-padded id, e.g. unit 42 gives
			// Unit_0042.
			get { return string.IsNullOrEmpty( data_name ) ? "Unit_" + unit_id.ToString( "D4" ) : data_name; }
		}
	}
}
